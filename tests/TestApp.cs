using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// <summary>The app started as the example starts it, on a fresh data folder of its own.</summary>
public sealed class TestApp : IDisposable
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "viewer-test-" + Guid.NewGuid().ToString("N"));
    public Player Player;

    public TestApp(string link = null, bool menu1 = false) => Start(link, menu1);

    /// <summary>Starts the app again on the same data folder.</summary>
    public void Start(string link = null, bool menu1 = false)
    {
        Player = new Player(Data, link, menu1);
        Player.Frames(3);
    }

    public void Onboard()
    {
        foreach (var step in new[] { "Welcome_Continue", "QR_No" }) Player.Press("ViewerMenu." + step);
        Player.Press("Toggle#1.isOn", "true");
        foreach (var step in new[] { "PresetSelect_Done", "QRSelect_Done", "Finished_Tutorial" }) Player.Press("ViewerMenu." + step);
        Player.Wait(1.2f);
    }

    public List<string> Show() => Player.Show();
    public bool Shows(string prefix) => Show().Any(l => l.StartsWith(prefix));
    public int Count(string prefix) => Show().Count(l => l.StartsWith(prefix));

    /// <summary>The viewpoint on show once its twelve faces are textured and the loading screen is gone.</summary>
    public bool ViewpointShown() => Count("CubeFace(Clone) 64x64") == 12 && !Shows("image BrandImage");

    public void WaitFor(Func<bool> condition, float seconds = 20) => Assert.True(Player.WaitFor(condition, seconds), "timed out");

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
