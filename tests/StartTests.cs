/*
 * Checks that Continue after onboarding shows the loading screen with a percentage, then the
 * bundled tour at viewpoint 1 with one pedestal and one hotspot.
 */
using Xunit;

[Collection("engine")]
public class StartTests
{
    [Fact]
    public void ContinueOpensTheBundledTourBehindTheLoadingScreen()
    {
        using var app = new TestApp();
        app.Onboard();
        app.Player.Press("ViewerMenu.Continue_Click");
        app.WaitFor(() => app.Show().Any(l => l.StartsWith("text LoadingText \"") && l.Contains('%')));
        Assert.True(app.Shows("image BrandImage 64x64"));
        app.WaitFor(app.ViewpointShown);
        Assert.Equal(1, app.Count("Pedestal(Clone)"));
        Assert.Equal(1, app.Count("Hotspot(Clone)"));
        Assert.Equal(1, Navigation.Inst.currentViewPoint.fpv_id);
    }
}
