/*
 * Plays two starts on one fresh prefs folder. The first shows the tutorial question and the
 * starting money. The second asks nothing and still shows what the first run bought.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void NewPlayerGetsTheStartingMoneyAndIsAskedForTheTutorial()
    {
        string shown = HostRun.Play(HostRun.NewPrefs(), "wait 5; screen; click AskMenuNo; click Settings; screen");
        Assert.Contains("label Info_Text: Play Tutorial?", shown);
        Assert.Contains("label Coins_Count: 100", shown);
        Assert.Contains("label Badges_Count: 15", shown);
        Assert.Contains("label Level_Value: Level 1", shown);
        Assert.DoesNotContain("Error", shown);
    }

    [Fact]
    public void SecondStartShowsWhatTheFirstBought()
    {
        string prefs = HostRun.NewPrefs();
        // Tile 9 is the Health Potion, bought for 3 badges, so the 15 badges at the start become
        // 12 on the second start.
        HostRun.Play(prefs, "wait 5; click AskMenuNo; click Store; click 9; click Buy_Background");
        string shown = HostRun.Play(prefs, "wait 5; screen; click Settings; screen");
        Assert.DoesNotContain("Play Tutorial?", shown);
        Assert.Contains("label Badges_Count: 12", shown);
    }
}
