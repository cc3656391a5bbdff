/*
 * Drives a tour once it is open: hotspots by tap and gaze, URL hotspots into another served tour,
 * late images, caption timing, switching between headset and flat view, and flat-view drag and
 * pinch. Steps holds the moves these jobs share: links to a TourServer, tour data with text
 * swapped, opening the bundled tour, and reading or hitting show lines by the numbers after " tap
 * " or " look ". Arrive ends a move: it needs the new viewpoint and its fade, then the fade gone.
 */
using System.Globalization;
using Xunit;

/// <summary>Steps the viewer jobs share: opening a tour and reading or hitting what `show` lists.</summary>
public static class Steps
{
    /// <summary>
    /// Same link form as the menu tests, with the referer fixed to Agent.
    /// </summary>
    public static string Link(TourServer server, int viewPoint) =>
        $"viewer://open?baseUrl={Uri.EscapeDataString(server.BaseUrl)},startViewPoint={viewPoint},referer=Agent";

    /// <summary>The bundled tour's data with its text replaced, for a served copy.</summary>
    public static string TourData(params string[] fromTo)
    {
        string json = File.ReadAllText(Path.Combine(TourServer.BundledTour, "tourData.json"));
        // Arguments come in from/to pairs applied in order, so a later pair sees the text the
        // earlier ones left.
        for (int i = 0; i < fromTo.Length; i += 2) json = json.Replace(fromTo[i], fromTo[i + 1]);
        return json;
    }

    public static TestApp OpenBundled()
    {
        var app = new TestApp();
        app.Onboard();
        app.Player.Press("ViewerMenu.Continue_Click");
        app.WaitFor(app.ViewpointShown);
        return app;
    }

    /// <summary>Waits for the move to a viewpoint: its fade, then the viewpoint on show with the fade done.</summary>
    public static void Arrive(TestApp app, int id)
    {
        // Requiring a fade as well as the new id stops the second wait from passing before the
        // fade has started.
        app.WaitFor(() => Navigation.Inst.currentViewPoint.fpv_id == id && app.Show().Any(l => l.Contains(" fade ")));
        app.WaitFor(() => app.ViewpointShown() && !app.Show().Any(l => l.Contains(" fade ")));
    }

    public static string Line(TestApp app, string prefix, int index = 0) => app.Show().Where(l => l.StartsWith(prefix)).ElementAtOrDefault(index);

    /// <summary>
    /// Skips to just past word and parses the next two space-separated numbers with the invariant
    /// culture, so a comma locale set by a test does not change them.
    /// </summary>
    static float[] After(string line, string word) =>
        line.Substring(line.IndexOf(word) + word.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2)
            .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();

    public static void TapOn(TestApp app, string prefix, int index = 0) { var p = After(Line(app, prefix, index), " tap "); app.Player.Tap(p[0], p[1]); }
    public static void LookAt(TestApp app, string prefix, int index = 0) { var p = After(Line(app, prefix, index), " look "); app.Player.Look(p[0], p[1]); }

    /// <summary>The flat view's yaw, pitch and field of view.</summary>
    public static float[] View(TestApp app)
    {
        // Yaw, pitch and field of view are the fourth, sixth and eighth words of the "view flat"
        // line.
        var w = Line(app, "view flat").Split(' ');
        return new[] { float.Parse(w[3], CultureInfo.InvariantCulture), float.Parse(w[5], CultureInfo.InvariantCulture), float.Parse(w[7], CultureInfo.InvariantCulture) };
    }
}

[Collection("engine")]
public class ViewerTests
{
    [Fact]
    public void ATapOnAHotspotInFlatViewMovesThroughHoverClickAndFades()
    {
        using var app = Steps.OpenBundled();
        app.Player.Press("ViewerManager.SwitchViewMode");
        // The view glides the hotspot under the resting finger: hover, then the tap clicks it.
        app.Player.Drag(1528, 373, 1448, 373);
        app.Player.Wait(3);
        Assert.Contains("#ffffff", Steps.Line(app, "Hotspot(Clone)"));
        Steps.TapOn(app, "Hotspot(Clone)");
        Assert.Contains("#c8c8c8", Steps.Line(app, "Hotspot(Clone)"));
        Steps.Arrive(app, 2);
        Assert.StartsWith("text Caption \"<size=3>Kitchen", Steps.Line(app, "text Caption"));
    }

    [Fact]
    public void GazingAtAHotspotFillsTheReticleAndMovesAfterASecondAndAHalf()
    {
        using var app = Steps.OpenBundled();
        Steps.LookAt(app, "Hotspot(Clone)");
        // At 0.75 s the reticle is fully visible and about half filled, and the viewpoint has not
        // changed yet.
        app.Player.Wait(0.75f);
        Assert.Matches(@"^reticle alpha 1 fill 0\.[45]", Steps.Line(app, "reticle"));
        Assert.Equal(1, Navigation.Inst.currentViewPoint.fpv_id);
        Steps.Arrive(app, 2);
    }

    [Fact]
    public void MoveAndYawFacesTheYawAndAUrlHotspotOpensAnotherTourAtItsStart()
    {
        using var second = new TourServer(TourServer.BundledTour);
        using var first = new TourServer(TourServer.BundledTour);
        // A URL hotspot is built for viewpoint 1 of the first tour, pointing at the second
        // server's viewpoint 3 with yaw 44.6.
        string url = $"{{\"vh_id\": \"8\", \"vh_viewpoint_id\": 1, \"vh_x\": 0.4, \"vh_y\": 0.55, \"vh_icon\": 2, \"vh_action\": \"URL\", " +
            $"\"vh_data\": \"{second.BaseUrl}/index.html?startViewPoint=3&startYaw=44.6\"}}";
        // The first tour is renamed urltour and gets the URL hotspot appended after the one whose
        // data is 2. The second tour loses the Bedroom text, which leaves its viewpoint 3 without
        // any.
        string json = Steps.TourData("\"sampletour\"", "\"urltour\"", "\"vh_data\": \"2\"}]", "\"vh_data\": \"2\"}, " + url + "]");
        first.Answer = p => p == "/tour/tourData.json" ? json : null;
        second.Answer = p => p == "/tour/tourData.json" ? Steps.TourData("<h1>Bedroom</h1>Double bed<br>Garden view", "") : null;
        using var app = new TestApp(Steps.Link(first, 4));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        // Viewpoint 4 has no text: no caption, and the pedestal shows its no-info image.
        Assert.False(app.Shows("text Caption"));
        Assert.Contains("#a0a0a0", Steps.Line(app, "Pedestal(Clone)"));

        app.Player.Press("ViewerManager.SwitchViewMode");
        // Hotspot index 1 on viewpoint 4 lands on viewpoint 1, with the flat view at yaw 90.
        Steps.TapOn(app, "Hotspot(Clone)", 1);
        Steps.Arrive(app, 1);
        Assert.Equal(90, Steps.View(app)[0]);

        app.Player.Press("ViewerManager.SwitchViewMode");
        // Back in the headset, the second hotspot on viewpoint 1 is the URL one added above.
        Steps.LookAt(app, "Hotspot(Clone)", 1);
        // On a phone set to a comma locale the link's yaw reads all the same.
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the decimal separator is a comma, so 44.6 in the link must still be read
        // with a decimal point.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try { Steps.Arrive(app, 3); } finally { CultureInfo.CurrentCulture = culture; }
        // The second tour's viewpoint 3 has no text: the first tour's caption for it does not
        // show, and the new tour's pedestal alone shows its no-info image.
        Assert.False(app.Shows("text Caption"));
        Assert.Contains("#a0a0a0", Steps.Line(app, "Pedestal(Clone)"));
        Assert.Equal(1, app.Count("spot InfoSpot"));
        app.Player.Press("ViewerManager.SwitchViewMode");
        // The link's yaw of 44.6 reads as 45 in flat view.
        Assert.Equal(45, Steps.View(app)[0]);
        // All twelve faces of viewpoint 3 come from the second server. They are cached under the
        // second tour's own name, sampletour, not urltour.
        Assert.Equal(12, second.Count("/tour/viewpoints/3/"));
        Assert.True(File.Exists(Path.Combine(app.Data, "Cache", "sampletour", "viewpoints", "3", "L1_0.jpg")));
    }

    [Fact]
    public void ATourWithoutAPedestalImageAndAHotspotToAViewpointNoPlanListsOpensAndAUrlHotspotLeavesIt()
    {
        using var second = new TourServer(TourServer.BundledTour);
        using var first = new TourServer(TourServer.BundledTour);
        // The served data drops the pedestal image and adds a hotspot on viewpoint 1 that moves to
        // viewpoint 9.
        string json = Steps.TourData("\"pedestalImage\": \"default\"", "\"pedestalImage\": \"\"", "\"vh_data\": \"2\"}]",
            "\"vh_data\": \"2\"}, {\"vh_id\": \"9\", \"vh_viewpoint_id\": 1, \"vh_x\": 0.1, \"vh_y\": 0.5, \"vh_icon\": 1, \"vh_action\": \"move\", \"vh_data\": \"9\"}]");
        first.Answer = p => p == "/tour/tourData.json" ? json : null;
        using var app = new TestApp(Steps.Link(first, 1));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        Assert.False(app.Shows("Pedestal(Clone)"));
        // The second tour keeps its pedestal image, so moving there brings a pedestal back.
        app.Player.Press("Navigation.LoadFeatureSpot", "URL " + second.BaseUrl + "/index.html?startViewPoint=2");
        Steps.Arrive(app, 2);
        Assert.True(app.Shows("Pedestal(Clone)"));
    }

    [Fact]
    public void AMoveToAViewpointWhoseImagesAreStillComingShowsItWhenTheyArrive()
    {
        using var server = new TourServer(TourServer.BundledTour);
        var gate = new ManualResetEventSlim();
        // Face requests for viewpoint 2 are held at the gate for a second after the move starts.
        server.Answer = path => { if (path.Contains("/viewpoints/2/")) gate.Wait(20000); return null; };
        using var app = new TestApp(Steps.Link(server, 1));
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        app.Player.Press("Navigation.LoadFeatureSpot", "move 2");
        app.Player.Wait(1);
        gate.Set();
        Steps.Arrive(app, 2);
    }

    [Fact]
    public void TheCaptionShowsFourSecondsFadesInOneAndTheInfoSpotTogglesIt()
    {
        using var app = Steps.OpenBundled();
        Assert.StartsWith("text Caption \"<size=4>Living room</size>Bright room\\nSouth facing\" look 0 0", Steps.Line(app, "text Caption"));
        Assert.Contains("#b4dcb4", Steps.Line(app, "Pedestal(Clone)"));
        // The timeline runs as follows. There is no alpha at 3.5 s, and alpha is between 0.3 and
        // 0.9 at 4.3 s while the caption fades. By 5.3 s it is gone and the pedestal's colour has
        // changed as well.
        app.Player.Wait(3.5f);
        Assert.DoesNotContain("alpha", Steps.Line(app, "text Caption"));
        app.Player.Wait(0.8f);
        Assert.Matches(@"alpha 0\.[3-9]", Steps.Line(app, "text Caption"));
        app.Player.Wait(1);
        Assert.False(app.Shows("text Caption"));
        Assert.Contains("#e6e6e6", Steps.Line(app, "Pedestal(Clone)"));

        // In the headset, 1.5 s of gaze on the info spot shows it again.
        Steps.LookAt(app, "spot InfoSpot");
        app.Player.Wait(1.6f);
        Assert.True(app.Shows("text Caption"));

        // In flat view, a tap on the info spot hides it.
        app.Player.Look(0, 0);
        app.Player.Press("ViewerManager.SwitchViewMode");
        // Two downward drags, each given 2 s to glide, turn the flat view until the info spot can
        // be tapped.
        for (int i = 0; i < 2; i++) { app.Player.Drag(960, 200, 960, 900); app.Player.Wait(2); }
        Steps.TapOn(app, "spot InfoSpot");
        Assert.False(app.Shows("text Caption"));
    }

    [Fact]
    public void BackAtAVisitedViewpointItsCaptionStaysHiddenWhenTheLastTimerEnds()
    {
        using var app = Steps.OpenBundled();
        Steps.LookAt(app, "Hotspot(Clone)");
        Steps.Arrive(app, 2);
        Steps.LookAt(app, "Hotspot(Clone)");
        Steps.Arrive(app, 1);
        // Five seconds cover the 4 s show and 1 s fade measured in the caption test, so any
        // caption timer from either visit has run out.
        app.Player.Wait(5);
        Assert.False(app.Shows("text Caption"));
    }

    [Fact]
    public void SwitchViewModeTogglesCamerasLabelsAndInput()
    {
        using var app = Steps.OpenBundled();
        Assert.True(app.Shows("view headset"));
        Assert.False(app.Shows("text HotspotLabel(Clone)"));
        app.Player.Press("ViewerManager.SwitchViewMode");
        Assert.True(app.Shows("view flat"));
        Assert.True(app.Shows("text HotspotLabel(Clone) \"Kitchen\" tap"));
        Assert.True(app.Shows("image FloorPlanButton"));
        // Gaze no longer moves in flat view.
        app.Player.Look(36, -9);
        // Two seconds is past the 1.5 s of gaze that moves in the headset.
        app.Player.Wait(2);
        Assert.Equal(1, Navigation.Inst.currentViewPoint.fpv_id);

        app.Player.Look(0, 0);
        app.Player.Press("ViewerManager.SwitchViewMode");
        Assert.True(app.Shows("view headset"));
        Assert.False(app.Shows("image FloorPlanButton"));
        Assert.False(app.Shows("text HotspotLabel(Clone)"));
        // Taps no longer move in the headset.
        app.Player.Tap(1640, 357);
        app.Player.Wait(1);
        Assert.Equal(1, Navigation.Inst.currentViewPoint.fpv_id);
    }

    [Fact]
    public void InFlatViewADragTurnsAndGlidesAndAPinchZoomsWithinItsLimits()
    {
        using var app = Steps.OpenBundled();
        app.Player.Press("ViewerManager.SwitchViewMode");
        // A 300 px drag to the left turns the yaw by 5 to 30 at once, and the glide adds more than
        // 5 over the next second.
        app.Player.Drag(1200, 540, 900, 540);
        float turned = Steps.View(app)[0];
        Assert.InRange(turned, 5, 30);
        app.Player.Wait(1);
        Assert.True(Steps.View(app)[0] > turned + 5);

        // This pinch pushes the field of view past its upper limit to 75, and a second later it
        // has settled back to 60.
        app.Player.Pinch(960, 540, 600, 200);
        Assert.Equal(75, Steps.View(app)[2]);
        app.Player.Wait(1);
        Assert.Equal(60, Steps.View(app)[2]);

        // Five opposite pinches take it below the lower limit to 5, and it settles at 6.
        for (int i = 0; i < 5; i++) app.Player.Pinch(960, 540, 200, 900);
        Assert.Equal(5, Steps.View(app)[2]);
        app.Player.Wait(1);
        Assert.Equal(6, Steps.View(app)[2]);
    }
}
