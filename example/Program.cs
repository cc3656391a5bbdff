// Starts the app as the phone would: dotnet run --project example -- [--menu1] [--data DIR] [LINK]
// Commands, one a line on standard input: wait SECONDS, press Type[#N].Method [ARG], tap X Y,
// drag X1 Y1 X2 Y2, pinch X Y FROM TO, look YAW PITCH, back, key NAME, show, quit. Screen points
// are Unity's: from the bottom left of a 1920 x 1080 screen.
using System.Collections.Concurrent;
using System.Globalization;

bool menu1 = false;
string data = "viewer-data", link = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--menu1") menu1 = true;
    else if (args[i] == "--data") data = args[++i];
    else link = args[i];
}

var player = new Player(data, link, menu1) { Paced = true };
player.Frames(3);
var commands = new BlockingCollection<string>();
new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();

float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
while (true)
{
    if (!commands.TryTake(out var line)) { if (commands.IsCompleted) break; player.Frames(1); continue; }
    var w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith('#')) continue;
    var a = w.Length > 1 ? w[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (w[0])
        {
            case "wait": player.Wait(F(a[0])); break;
            case "press": player.Press(a[0], a.Length > 1 ? w[1].Substring(a[0].Length + 1) : null); break;
            case "tap": player.Tap(F(a[0]), F(a[1])); break;
            case "drag": player.Drag(F(a[0]), F(a[1]), F(a[2]), F(a[3])); break;
            case "pinch": player.Pinch(F(a[0]), F(a[1]), F(a[2]), F(a[3])); break;
            case "look": player.Look(F(a[0]), F(a[1])); break;
            case "back": player.Back(); break;
            case "key": player.Key(a[0]); break;
            case "show": foreach (var s in player.Show()) Console.WriteLine("  " + s); break;
            case "quit": return;
            default: Console.WriteLine("unknown command " + w[0]); break;
        }
    }
    catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
}
