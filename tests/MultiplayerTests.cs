using Xunit;

// The menu's Multiplayer button starts a server here; the level's player and creatures then go through the network stand-in,
// which logs each Network.Instantiate/Destroy, RPC and a view's first OnSerializeNetworkView.
[Collection("Engine")]
public class MultiplayerTests
{
    // Into the level through the Multiplayer button, up to the first activator, and the base attack held until the Womb is dead.
    private const string Fight = "click Multiplayer; wait 4; touch 300 300; wait 0.1; touch 300 400; wait 5.3; untouch; wait 1; press BaseAttack; wait 11; release BaseAttack; ";

    /// <summary>
    /// Every run through this helper fails on any "Error" in the host's output, so the fact below
    /// checks for errors without saying so.
    /// </summary>
    private static string Play(string prefs, string commands)
    {
        string shown = HostRun.Play(prefs, commands);
        Assert.DoesNotContain("Error", shown);
        return shown;
    }

    [Fact]
    public void TheMultiplayerButtonPlaysTheLevelThroughTheNetwork()
    {
        // A new profile is first asked about the tutorial, so AskMenuNo must be clicked before the
        // fight can start.
        string shown = Play(HostRun.NewPrefs(), "wait 5; click AskMenuNo; " + Fight + "wait 6; screen");
        // What the level did (the menu's preview, a plain copy, is serialized before it).
        string level = shown.Substring(shown.IndexOf("Network: Instantiate Player"));
        foreach (string log in new[] { "OnSerializeNetworkView Player wrote 5 values", "RPC SetMoveInternal All on Player", "Instantiate Womb",
            "OnSerializeNetworkView Womb wrote 3 values", "RPC SetTarget All on Womb", "RPC InitAttackInternal All on Player", "RPC ReleaseAttackInternal All on Player", "Destroy Womb" })
        {
            Assert.Contains("Network: " + log, level);
        }
        // Only one "screen" runs here, so the piece after the first "scene: " is the final screen.
        string screen = shown.Split("scene: ")[1];
        Assert.Contains("object Player at (0.0, 0.0, 0.7)", screen);
        Assert.Contains("fill Stats_PoolExperience: 0.08", screen);
        Assert.DoesNotContain("object Womb", screen);
    }
}
