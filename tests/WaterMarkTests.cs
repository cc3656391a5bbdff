using Xunit;

[Collection("engine")]
public class WaterMarkTests
{
    [Fact]
    public void TheTourWaterMarkShowsAtItsPositionScaledByGuiScale()
    {
        using var app = new TestApp();
        app.Onboard();
        app.Player.Press("ViewerMenu.Continue_Click");
        app.WaitFor(app.ViewpointShown);
        app.Player.Press("ViewerManager.SwitchViewMode");
        // TopRight of the 1920 x 1080 panel, 10 from the borders, the 64 x 64 image at guiScale 1.
        Assert.Contains("image WaterMark 64x64 at (918.0, 498.0, 0.0) scale 1", app.Show());
    }
}
