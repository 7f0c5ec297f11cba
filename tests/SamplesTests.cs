/*
 * Plays the iTweenSamples scene through the host. The move sample goes from x = -2 to 0 within 1.5
 * s, the rotate sample turns 90 degrees, and clicking the GUI link opens it.
 */
using Xunit;

public class SamplesTests
{
    [Fact]
    public void TheSamplesMoveRotateAndShowTheirTexts()
    {
        string shown = HostRun.Play(HostRun.NewPrefs(), "screen; wait 1.5; screen; click http://itween.pixelplacement.com", scene: "iTweenSamples");
        Assert.Contains("object MoveSample at (-2.0, 0.0, 0.0)", shown);
        Assert.Contains("object MoveSample at (-0.0, 0.0, 0.0)", shown);
        Assert.Contains("object RotateSample at (2.0, 0.0, 0.0) turned (90.0, 0.0, 0.0)", shown);
        Assert.Contains("gui: http://itween.pixelplacement.com", shown);
        Assert.Contains("OpenURL: http://itween.pixelplacement.com", shown);
    }
}
