/*
 * Two engine tests run under the de-DE culture, which writes decimals with a comma. The first
 * copies the bundled tour to a temporary folder and turns on sendUpdates there. Its server answers
 * update requests, and it checks the update format, a reload after the answer "B", and the update
 * rate. The second joins a remote channel by connectCode and reads the messages PubNub.Channels
 * collects for it. It checks the connection notices, a head turn, the floor plan toggles and a
 * move, and that no update reaches the server.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using PubNubAPI;
using UnityEngine;
using Xunit;

/// <summary>On a device whose locale writes decimals with a comma (the engine runs on the test's thread).</summary>
[Collection("engine")]
public class AgentTests : IDisposable
{
    readonly CultureInfo culture = CultureInfo.CurrentCulture;
    /// <summary>
    /// Updates formatted with the current culture would carry commas, and the regex below allows
    /// only digits, '.', 'E' and '-'. Dispose puts back the saved culture for the tests that
    /// follow.
    /// </summary>
    public AgentTests() => CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    public void Dispose() => CultureInfo.CurrentCulture = culture;

    [Fact]
    public void UpdatesGoToTheAgentAndAnswerBReloadsTheTour()
    {
        string tour = Path.Combine(Path.GetTempPath(), "agent-tour-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(TourServer.BundledTour, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(tour, Path.GetRelativePath(TourServer.BundledTour, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        string json = Path.Combine(tour, "tourData.json");
        // The change is made only in the copy, because the second test relies on the bundled tour
        // keeping sendUpdates false.
        File.WriteAllText(json, File.ReadAllText(json).Replace("\"sendUpdates\": false", "\"sendUpdates\": true"));
        using var server = new TourServer(tour);
        int updates = 0;
        // The server thread calls this, so the count uses Interlocked. Updates 1 and 2 get "A",
        // update 3 gets "B", and every later one gets "A" again. For any other path it returns
        // null.
        server.Answer = path => path.StartsWith("/tour/Update?") ? (Interlocked.Increment(ref updates) == 3 ? "B" : "A") : null;
        // Viewpoint 2 faces 270 degrees: the rotation's parts have decimals.
        using var app = new TestApp(Steps.Link(server, 2));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        var first = Navigation.Inst;

        // A second fetch of tourData.json and a new Navigation.Inst show that the tour was loaded
        // again after "B".
        app.WaitFor(() => server.Count("/tour/tourData.json") == 2 && Navigation.Inst != first && app.ViewpointShown());
        app.WaitFor(() => updates >= 6);
        var requests = server.Requests.ToList();
        var sent = Enumerable.Range(0, requests.Count).Where(i => requests[i].StartsWith("/tour/Update?")).ToList();
        // The first update starts with 1,2,False, carries four point-decimal numbers and ends with
        // the device id.
        Assert.Matches(@"^/tour/Update\?1,2,False(,-?[0-9.E-]+){4}," + SystemInfo.deviceUniqueIdentifier + "$", requests[sent[0]]);
        // After the answer "B" the tour data is fetched again before anything more is sent.
        Assert.Equal("/tour/tourData.json", requests[sent[2] + 1]);
        // "A" changes nothing; the updates go at most fifteen a second.
        int before = updates;
        // The condition is never true, so this only lets the player run, bounded by the second
        // argument.
        app.Player.WaitFor(() => false, 1);
        Assert.Equal(2, server.Count("/tour/tourData.json"));
        // An upper bound of 16 allows one update above fifteen a second.
        Assert.InRange(updates - before, 1, 16);
        Directory.Delete(tour, true);
    }

    [Fact]
    public void ARemoteChannelHearsConnectionHeadTurnsFloorPlanAndMoves()
    {
        using var server = new TourServer(TourServer.BundledTour);
        string code = "agent-" + Guid.NewGuid().ToString("N");
        using var app = new TestApp(Steps.Link(server, 1) + ",connectCode=" + code);
        // This copies the channel's messages as strings under the same lock, and gives an empty
        // list while the channel does not exist yet.
        List<string> Sent() { lock (PubNub.Channels) return PubNub.Channels.TryGetValue(code, out var l) ? l.ConvertAll(m => m.ToString()) : new List<string>(); }
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        app.WaitFor(() => Sent().Count > 0);
        Assert.Equal("{ \"name\": \"mobileConnectedNotification\" }", Sent()[0]);
        app.Player.Wait(2.1f);
        // After 2.1 seconds there must be exactly two connection notices.
        Assert.Equal(2, Sent().Count(m => m.Contains("mobileConnectedNotification")));

        app.Player.Look(90, -10);
        app.Player.Wait(0.4f);
        app.Player.Look(93, -12);
        app.Player.Wait(0.4f);
        // Two turns 0.4 seconds apart must give a single rotate message.
        var turn = JObject.Parse(Assert.Single(Sent().FindAll(m => m.Contains("\"rotate\""))));
        // The values are in radians: 270° is about 4.712 and -10° about -0.175, checked to three
        // decimals.
        Assert.Equal(270 * Mathf.Deg2Rad, (float)turn["yaw"], 3);
        Assert.Equal(-10 * Mathf.Deg2Rad, (float)turn["pitch"], 3);

        app.Player.Press("Navigation.LoadFeatureSpot", "floorplan False");
        app.Player.Wait(1.5f);
        app.Player.Press("Navigation.LoadFeatureSpot", "floorplan True");
        app.Player.Wait(1.5f);
        app.Player.Press("Navigation.LoadFeatureSpot", "move 2");
        app.WaitFor(() => Sent().Any(m => m.Contains("clickFeatureSpot")));
        var events = Sent().FindAll(m => m.Contains("floorPlanToggled") || m.Contains("clickFeatureSpot"));
        // The first toggle is expected to report the floor plan active, the second inactive, and
        // the move carries "2" as its data.
        Assert.Equal(3, events.Count);
        Assert.Contains("\"floorPlanActive\": true", events[0]);
        Assert.Contains("\"floorPlanActive\": false", events[1]);
        Assert.Contains("\"data\":\"2\"", events[2]);
        // The sample tour has sendUpdates false: nothing goes to the agent.
        Assert.Equal(0, server.Count("/Update"));
    }
}
