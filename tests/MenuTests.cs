/*
 * Covers the ViewerMenu onboarding and launch paths: what is kept across restarts on the same data
 * folder, and viewer setup by scanner. It also covers launch links that wait for onboarding,
 * reloading from a link, going back to the menu, a tour that cannot be fetched, and the tour link
 * button. Launch presses Continue and waits until the twelve faces are textured.
 */
using Gvr.Internal;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MenuTests
{
    static string Link(string baseUrl, string referer = "Agent") =>
        $"viewer://open?baseUrl={Uri.EscapeDataString(baseUrl)},startViewPoint=2,referer={referer}";

    void Launch(TestApp app)
    {
        app.Player.Press("ViewerMenu.Continue_Click");
        app.WaitFor(app.ViewpointShown);
    }

    [Fact]
    public void OnboardingIsKeptAcrossStartsAndKeysNAndOClearIt()
    {
        using var app = new TestApp();
        Assert.True(app.Shows("panel Welcome"));
        app.Onboard();
        Assert.True(app.Shows("panel MainMenu"));
        // Start makes a new Player on the same data folder, so the main menu showing means
        // onboarding was stored.
        app.Start();
        Assert.True(app.Shows("panel MainMenu") && !app.Shows("panel Welcome"));
        app.Player.Press("ViewerMenu.Tutorial_Click");
        app.Player.Wait(1.2f);
        Assert.True(app.Shows("panel Tutorial1"));
        app.Player.Press("ViewerMenu.Goto_Tutorial_Page", "Tutorial2");
        app.Player.Press("ViewerMenu.Finished_Tutorial");
        app.Player.Wait(1.2f);
        Launch(app);
        Assert.Equal(GvrDeviceProfile.DEVICE_CARDBOARDV2, CameraManager.Inst.gvrViewer.DeviceProfile);
        // Keys N and O clear the stored onboarding, so the next start shows welcome again.
        app.Player.Key("N");
        app.Player.Key("O");
        app.Start();
        Assert.True(app.Shows("panel Welcome"));
    }

    [Fact]
    public void SetupAgainWithTheIOSScannerReplacesTheStoredPreset()
    {
        using var app = new TestApp();
        app.Onboard();
        app.Start();
        app.Player.Press("ViewerMenu.Setup_Click");
        app.Player.Press("ViewerMenu.QR_Yes");
        app.Player.Press("ViewerMenu.Open_QRScannerIOS");
        app.Player.Wait(1.2f);
        Assert.True(app.Shows("panel MainMenu"));
        Launch(app);
        // After the scanner, configuredViewer holds -1 and the profile is no longer the one the
        // onboarding launch used.
        Assert.Equal(-1, PlayerPrefs.GetInt("configuredViewer"));
        Assert.NotEqual(GvrDeviceProfile.DEVICE_CARDBOARDV2, CameraManager.Inst.gvrViewer.DeviceProfile);

        // The scanner's one-shot marker opens the settings dialog on the next launch only.
        PlayerPrefs.SetInt("OpenedQR", 1);
        app.Start();
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured to count how often the settings dialog is logged across two
        // launches.
        Console.SetOut(output);
        try { Launch(app); app.Player.Back(); Launch(app); }
        finally { Console.SetOut(console); }
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(output.ToString(), "settings dialog"));
    }

    [Fact]
    public void LaunchLinkWaitsForOnboardingThenOpensItsViewpointOverHttp()
    {
        using var server = new TourServer(TourServer.BundledTour);
        using var app = new TestApp(Link(server.BaseUrl) + ",startYaw=45");
        Assert.True(app.Shows("panel Welcome") && app.Shows("text RefererText \"Agent\""));
        // A second of waiting before onboarding brings no request for tourData.json, so the link
        // is held until onboarding ends.
        app.Player.Wait(1);
        Assert.Equal(0, server.Count("tourData.json"));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        Assert.Equal(2, Navigation.Inst.currentViewPoint.fpv_id);
        Assert.Equal(1, server.Count("tourData.json"));
        app.Player.Press("ViewerManager.SwitchViewMode");
        // The startYaw of 45 in the link becomes the flat view's yaw.
        Assert.Equal(45, Steps.View(app)[0]);
    }

    [Fact]
    public void KeyWSendsTheSampleLinkThroughTheSamePath()
    {
        using var app = new TestApp();
        // W sends a link whose referer is TESTING, and one frame later the referer text shows it.
        app.Player.Key("W");
        app.Player.Frames(1);
        Assert.True(app.Shows("text RefererText \"TESTING\""));
    }

    [Fact]
    public void LinkWhileATourIsOpenReloadsTheViewer()
    {
        using var server = new TourServer(TourServer.BundledTour);
        using var app = new TestApp();
        app.Onboard();
        Launch(app);
        app.Player.Press("ViewerMenu.OpenFromURL", Link(server.BaseUrl));
        app.WaitFor(() => Navigation.Inst.currentViewPoint?.fpv_id == 2 && app.ViewpointShown());
        // A single pedestal and a single fetch show the linked tour replaced the open one rather
        // than adding to it.
        Assert.Equal(1, app.Count("Pedestal(Clone)"));
        Assert.Equal(1, server.Count("tourData.json"));
    }

    [Fact]
    public void BackInTheHeadsetAndEscapeInFlatViewReturnToTheMenu()
    {
        using var app = new TestApp();
        app.Onboard();
        Launch(app);
        app.Player.Back();
        app.Player.Wait(0.1f);
        Assert.True(app.Shows("panel MainMenu") && !app.Shows("CubeFace"));
        Launch(app);
        app.Player.Press("ViewerManager.SwitchViewMode");
        app.Player.Key("Escape");
        app.Player.Wait(0.1f);
        Assert.True(app.Shows("panel MainMenu") && !app.Shows("CubeFace"));
    }

    [Fact]
    public void TourThatCannotBeFetchedReturnsToTheMenuWithTheError()
    {
        // FreePort stops its listener before returning, so nothing listens on that port and the
        // fetch fails.
        using var app = new TestApp(Link($"http://127.0.0.1:{TourServer.FreePort()}/tour"));
        app.Onboard();
        // The error names the link's referer.
        app.WaitFor(() => app.Shows("text UserErrorMessage \"There was an error loading the tour from Agent\""));
        Assert.True(app.Shows("panel MainMenu") && !app.Shows("CubeFace"));
    }

    [Fact]
    public void OnTourClickOpensTheProductSite()
    {
        using var app = new TestApp();
        app.Onboard();
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { app.Player.Press("ViewerMenu.OnTourClick"); }
        finally { Console.SetOut(console); }
        // Opening a URL shows up as a console line starting "OpenURL http".
        Assert.StartsWith("OpenURL http", output.ToString());
    }
}
