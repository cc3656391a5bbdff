/*
 * Walks the ViewerMenu1 panels from welcome to an open tour. The user chooses a viewer or scans,
 * then opens the bundled tour, a folder in the app's data folder or a served URL, flat or in the
 * headset, and follows links. CopyTour builds the tours to open, and Open waits until the wanted
 * tour is on show in the wanted mode.
 */
using Gvr.Internal;
using Xunit;

/// <summary>The older menu (ViewerMenu1), started as the example's --menu1 starts it.</summary>
[Collection("engine")]
public class Menu1Tests
{
    /// <summary>A copy of the bundled tour whose first viewpoint is captioned "room" instead of "Living room".</summary>
    static string CopyTour(string to, string room)
    {
        // Copies every file below the bundled tour, keeping its relative path, so the copy is a
        // complete tour. File.Copy here does not overwrite, so each target folder must be new.
        foreach (var file in Directory.GetFiles(TourServer.BundledTour, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(TourServer.BundledTour, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        var json = Path.Combine(to, "tourData.json");
        // Only the caption text changes, which lets Open tell the copies apart.
        File.WriteAllText(json, File.ReadAllText(json).Replace("Living room", room));
        return to;
    }

    static void Open(TestApp app, string caption, string view)
    {
        // Ready means the viewpoint is shown, its caption holds the given text, and a hotspot line
        // carries " look " for the headset or " tap " for flat view.
        app.WaitFor(() => app.ViewpointShown() && app.Show().Any(l => l.StartsWith("text Caption") && l.Contains(caption))
            && app.Show().Any(l => l.StartsWith("Hotspot(Clone)") && l.Contains(" " + view + " ")));
    }

    [Fact]
    public void WelcomeLeadsThroughTheViewerPanelOrScanToTheMainPanel()
    {
        using var app = new TestApp(menu1: true);
        Assert.True(app.Shows("text Title \"Welcome\""));
        app.Player.Press("ViewerMenu1.OnViewerButtonPressed");
        Assert.True(app.Shows("text Title \"Choose your viewer\""));
        app.Player.Press("ViewerMenu1.OnCardboardV1ButtonPressed");
        Assert.Equal(GvrDeviceProfile.DEVICE_CARDBOARDV1, CameraManager.Inst.gvrViewer.DeviceProfile);
        Assert.True(app.Shows("text Title \"Open a tour\""));
        app.Player.Back();
        Assert.True(app.Shows("text Title \"Welcome\""));
        // Scanning selects VR and goes straight to the open-a-tour panel, which must be the only
        // title listed.
        app.Player.Press("ViewerMenu1.OnScanButtonPresses");
        Assert.True(CameraManager.Inst.gvrViewer.VRSelected);
        Assert.Equal(new[] { "text Title \"Open a tour\"" }, app.Show().Where(l => l.StartsWith("text Title")));
    }

    [Fact]
    public void MainPanelOpensBundledLocalFolderAndUrlToursFlatOrInTheHeadset()
    {
        using var app = new TestApp(menu1: true);
        // Tour and Other sit in the app's own data folder. The local button opens Tour, and Other
        // is named in the folder input. Served goes out over HTTP.
        CopyTour(Path.Combine(app.Data, "Tour"), "Local room");
        CopyTour(Path.Combine(app.Data, "Other"), "Folder room");
        using var server = new TourServer(CopyTour(Path.Combine(app.Data, "Served"), "Served room"));
        app.Player.Press("ViewerMenu1.OnCallibratedButtonPressed");
        app.Player.Press("ViewerMenu1.On3DHouseButtonPressed");
        Open(app, "Living room", "look");
        app.Player.Back();
        app.Player.Press("ViewerMenu1.On2DLocalButtonPressed");
        Open(app, "Local room", "tap");
        app.Player.Key("Escape");
        app.Player.Press("ViewerMenu1.On2DDirButtonPressed");
        app.Player.Press("ViewerMenu1.OnDirCancelButtonPressed");
        Assert.True(app.Shows("text Title \"Open a tour\""));
        app.Player.Press("ViewerMenu1.On3DDirButtonPressed");
        app.Player.Press("InputField.text", "Other");
        app.Player.Press("ViewerMenu1.OnDirOKButtonPressed");
        Open(app, "Folder room", "look");
        app.Player.Back();
        app.Player.Press("ViewerMenu1.On2DUrlButtonPressed");
        app.Player.Press("ViewerMenu1.OnUrlCancelButtonPressed");
        app.Player.Press("ViewerMenu1.On2DUrlButtonPressed");
        app.Player.Press("InputField.text", server.BaseUrl + "/");
        app.Player.Press("ViewerMenu1.OnUrlOKButtonPressed");
        Open(app, "Served room", "tap");
        Assert.Equal(1, server.Count("tourData.json"));
    }

    [Fact]
    public void LinksOpenMoveOrReloadAndBackReturnsToMenuThenWelcome()
    {
        using var first = new TourServer(TourServer.BundledTour);
        using var app = new TestApp(Steps.Link(first, 2) + ",startYaw=45", menu1: true);
        // The second server starts after the app because its copy lives in app.Data.
        using var second = new TourServer(CopyTour(Path.Combine(app.Data, "Second"), "Second room"));
        app.WaitFor(() => app.ViewpointShown() && Navigation.Inst.currentViewPoint.fpv_id == 2);
        app.Player.Press("ViewerManager.SwitchViewMode");
        Assert.Equal(45, Steps.View(app)[0]);
        app.Player.Press("ViewerManager.SwitchViewMode");
        // Another viewpoint of the same tour is reached without fetching its data again, as the
        // count of one shows.
        app.Player.Press("ViewerMenu1.OpenFromURL", Steps.Link(first, 3));
        app.WaitFor(() => app.ViewpointShown() && Navigation.Inst.currentViewPoint.fpv_id == 3);
        Assert.Equal(1, first.Count("tourData.json"));
        app.Player.Press("ViewerMenu1.OpenFromURL", Steps.Link(second, 1));
        Open(app, "Second room", "look");
        app.Player.Back();
        app.Player.Frames(1);
        Assert.True(app.Shows("text Title \"Open a tour\""));
        Assert.Equal(0, app.Count("CubeFace(Clone)"));
        app.Player.Back();
        Assert.True(app.Shows("text Title \"Welcome\""));
    }
}
