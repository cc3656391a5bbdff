/*
 * Drives the floor plan through the running app in both view modes: the flat panel with its
 * button, floor menu and markers, and the headset's floor-plan room reached by gaze. Every check
 * reads the lines that show lists, parsed by Markers, Spots and Gaze. The later tests hold the
 * server's /floorplans/ requests behind a gate to see what shows while the plan images are still
 * on their way.
 */
using System.Globalization;
using Xunit;

[Collection("engine")]
public class FloorPlanTests
{
    /// <summary>Where the flat plan's markers stand on the panel.</summary>
    static string[] Markers(TestApp app) =>
        app.Show().Where(l => l.StartsWith("image FloorPlanMarker")).Select(l => l.Split(" at ")[1].Split(" scale")[0]).ToArray();

    /// <summary>The viewpoint spots in the headset's floor-plan room, by viewpoint id.</summary>
    static string[] Spots(TestApp app) =>
        app.Show().Where(l => char.IsDigit(l[0])).Select(l => l.Split(' ')[0]).ToArray();

    /// <summary>Turns the head to what show lists under that prefix and holds it there.</summary>
    static void Gaze(TestApp app, string prefix, float seconds)
    {
        // Takes the two numbers after " look " on the first line with that prefix as the direction
        // to look in; show must list such a line or First throws.
        string[] look = app.Show().First(l => l.StartsWith(prefix)).Split(" look ")[1].Split(' ');
        app.Player.Look(float.Parse(look[0], CultureInfo.InvariantCulture), float.Parse(look[1], CultureInfo.InvariantCulture));
        app.Player.Wait(seconds);
    }

    [Fact]
    public void FlatPlanOpensOnTheViewpointsFloorSwitchesFloorsAndAMarkerTapMovesThere()
    {
        using var app = Steps.OpenBundled();
        app.Player.Press("ViewerManager.SwitchViewMode");
        // BottomLeft: the 64 px button 10 px in from the corner of the 1920 x 1080 panel.
        Assert.True(app.Shows("image FloorPlanButton 64x64 at (-918.0, -498.0, 0.0)"));
        app.Player.Press("FloorPlanManager.OnFloorPlanButtonPressed");
        // The 64 px plan fills the panel's height and sits 192 px right of its centre, so the
        // marker at (x, y) on the plan stands at (-348 + 1080 x, 540 - 1080 y).
        Assert.Equal(new[] { "(-24.0, 0.0, 0.0)", "(408.0, 0.0, 0.0)" }, Markers(app));
        // Worked from the formula above: (-24, 0) is the plan point (0.3, 0.5) and (408, 0) is
        // (0.7, 0.5). The second floor entry puts its markers at (0.7, 0.4) and (0.3, 0.6).
        app.Player.Press("FloorPlanMenu#1.OnPressed");
        Assert.Equal(new[] { "(408.0, 108.0, 0.0)", "(-24.0, -108.0, 0.0)" }, Markers(app));

        // The second marker of this floor leads to viewpoint 4. Once there the plan closes and
        // only its button stays.
        app.Player.Press("FloorPlanFeature#1.OnPressed");
        app.WaitFor(() => Navigation.Inst.currentViewPoint.fpv_id == 4);
        app.Player.Wait(2);
        Assert.False(app.Shows("image FloorPlan 64x64"));
        Assert.True(app.Shows("image FloorPlanButton"));

        // Reopened, the plan starts on the floor of viewpoint 4, so the markers match the second
        // floor's, not the first.
        app.Player.Press("FloorPlanManager.OnFloorPlanButtonPressed");
        Assert.Equal(new[] { "(408.0, 108.0, 0.0)", "(-24.0, -108.0, 0.0)" }, Markers(app));
        app.Player.Press("FloorPlanManager.OnFloorPlanMenuExitPressed");
        Assert.False(app.Shows("image FloorPlan 64x64"));
        Assert.Empty(Markers(app));
        Assert.True(app.Shows("image FloorPlanButton"));
    }

    [Fact]
    public void HeadsetPlanOpensOnAGazeAtThePedestalAndGazeSwitchesFloorsMovesAndLeaves()
    {
        using var app = Steps.OpenBundled();
        // Three quarters of a second of gaze leaves the reticle about half filled, so the fill
        // runs to full over about 1.5 s.
        Gaze(app, "spot FloorPlanSpot", 0.75f);
        Assert.InRange(float.Parse(app.Show().First(l => l.StartsWith("reticle ")).Split(" fill ")[1], CultureInfo.InvariantCulture), 0.4f, 0.6f);
        app.WaitFor(() => app.Shows("text ExitButton"));
        // The room opens on the starting viewpoint's floor, whose spots are viewpoints 1 and 2.
        Assert.Equal(new[] { "1", "2" }, Spots(app));

        Gaze(app, "text FloorButton(Clone) \"First floor\"", 1.6f);
        Assert.Equal(new[] { "3", "4" }, Spots(app));
        // The trailing space keeps the prefix to the line of spot 3 itself.
        Gaze(app, "3 ", 1.6f);
        app.WaitFor(() => Navigation.Inst.currentViewPoint.fpv_id == 3 && !app.Shows("text ExitButton"));

        app.Player.Wait(2);
        // Reopened from viewpoint 3, the room starts on the first floor.
        Gaze(app, "spot FloorPlanSpot", 1.6f);
        app.WaitFor(() => app.Shows("text ExitButton"));
        Assert.Equal(new[] { "3", "4" }, Spots(app));
        Gaze(app, "text ExitButton", 1.6f);
        // Leaving by the exit button keeps the viewpoint reached from the room.
        app.WaitFor(() => !app.Shows("text ExitButton") && app.ViewpointShown());
        Assert.Equal(3, Navigation.Inst.currentViewPoint.fpv_id);
    }

    [Fact]
    public void AFloorPlanStillDownloadingReadsDownloadingAndItsMarkersComeWhenItArrives()
    {
        using var server = new TourServer(TourServer.BundledTour);
        var gate = new ManualResetEventSlim();
        // Requests under /floorplans/ block on the gate for up to 20 s and then fall back to the
        // folder, so the plan stays in flight until gate.Set.
        server.Answer = path => { if (path.Contains("/floorplans/")) gate.Wait(20000); return null; };
        using var app = new TestApp(Steps.Link(server, 1));
        app.Onboard();
        app.WaitFor(() => server.Count("/floorplans/") > 0);
        // The ground plan's status is read straight from the DownloadManager while its request is
        // held.
        Assert.Equal(DownloadStatus.STATUS_DOWNLOADING, ((DownloadManager)Player.Find("DownloadManager", 0)).GetFloorPlanStatus("ground"));
        gate.Set();
        app.WaitFor(app.ViewpointShown);
        app.Player.Press("ViewerManager.SwitchViewMode");
        app.Player.Press("FloorPlanManager.OnFloorPlanButtonPressed");
        // After arrival the plan shows the same markers as a tour whose images were there from the
        // start.
        Assert.Equal(new[] { "(-24.0, 0.0, 0.0)", "(408.0, 0.0, 0.0)" }, Markers(app));
    }

    [Fact]
    public void APlanOpenedBeforeItsImagesArriveShowsTheViewpointsFloorWhenTheyDo()
    {
        using var server = new TourServer(TourServer.BundledTour);
        var gate = new ManualResetEventSlim();
        server.Answer = path => { if (path.Contains("/floorplans/")) gate.Wait(20000); return null; };
        using var app = new TestApp(Steps.Link(server, 1));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        app.Player.Press("ViewerManager.SwitchViewMode");
        app.WaitFor(() => app.Shows("image FloorPlanButton"));
        // The button is pressed while the gate still holds the images. The markers must appear
        // once the images are released, without another press.
        app.Player.Press("FloorPlanManager.OnFloorPlanButtonPressed");
        gate.Set();
        app.WaitFor(() => Markers(app).Length > 0);
        Assert.True(app.Shows("image FloorPlan 64x64"));
        Assert.Equal(new[] { "(-24.0, 0.0, 0.0)", "(408.0, 0.0, 0.0)" }, Markers(app));
    }

    [Fact]
    public void ATourThatIgnoresItsPlanStillOpensAndLeavesItInTheHeadsetAndFlat()
    {
        using var server = new TourServer(TourServer.BundledTour);
        // The served tour data differs from the bundled one only in having ignoreFloorPlan turned
        // on.
        string json = Steps.TourData("\"ignoreFloorPlan\": false", "\"ignoreFloorPlan\": true");
        server.Answer = p => p == "/tour/tourData.json" ? json : null;
        using var app = new TestApp(Steps.Link(server, 1));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        Gaze(app, "spot FloorPlanSpot", 1.6f);
        app.WaitFor(() => app.Shows("text ExitButton"));
        Gaze(app, "text ExitButton", 1.6f);
        app.WaitFor(() => !app.Shows("text ExitButton"));

        app.Player.Press("ViewerManager.SwitchViewMode");
        app.Player.Press("FloorPlanManager.OnFloorPlanButtonPressed");
        app.Player.Press("FloorPlanManager.OnFloorPlanMenuExitPressed");
        Assert.True(app.Shows("image FloorPlanButton"));
    }
}

[Collection("engine")]
public class FloorPlanAfterUrlTests
{
    [Fact]
    public void TheFlatPlanShowsAfterAUrlMoveToAnotherTourOnTheSameFloor()
    {
        using var second = new TourServer(TourServer.BundledTour);
        using var first = new TourServer(TourServer.BundledTour);
        // The first tour starts at viewpoint 2, and the URL spot then loads the second server's
        // copy at viewpoint 1.
        using var app = new TestApp(Steps.Link(first, 2));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        app.Player.Press("ViewerManager.SwitchViewMode");
        app.Player.Press("Navigation.LoadFeatureSpot", "URL " + second.BaseUrl + "/index.html?startViewPoint=1");
        Steps.Arrive(app, 1);
        // The new tour's pedestal shows its caption on.
        Assert.Contains("#b4dcb4", Steps.Line(app, "Pedestal(Clone)"));
        // Both servers serve the bundled tour, so the new viewpoint is on the same floor and its
        // plan lists two markers.
        app.Player.Press("FloorPlanManager.OnFloorPlanButtonPressed");
        Assert.True(app.Shows("image FloorPlan 64x64"));
        Assert.Equal(2, app.Count("image FloorPlanMarker(Clone)"));
    }
}
