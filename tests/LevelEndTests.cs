using System.Text.RegularExpressions;
using Xunit;

// The level's GUI and its end (jobs 20 to 24), played through the host from a new start: menu -> Play -> Dungeon -> floor 1.
public class LevelEndTests
{
    private const string Enter = "wait 5; click AskMenuNo; click Menu_Play; wait 2; click Dungeon_Active; click 0/Floor_Unlocked; wait 4; ";
    // Up to the first spawn activator, where the Womb comes and hits.
    private const string Fight = Enter + "touch 300 300; wait 0.1; touch 300 400; wait 5.3; untouch; wait 1; ";
    // With seed 1 the barrel right of the start drops a Simple Sword: broken and picked up into the round's loot, then on to the waves.
    private const string Loot = Enter + "touch 300 300; wait 0.1; touch 400 300; wait 2; untouch; press BaseAttack; wait 1.5; release BaseAttack; wait 2.5; "
        + "touch 300 300; wait 0.1; touch 400 300; wait 0.4; untouch; wait 0.2; touch 300 300; wait 0.1; touch 250 400; wait 6; untouch; wait 60; ";
    // Block drains a little rage, then the rage potion.
    private const string Rage = "press BlockAttack; wait 1; release BlockAttack; wait 0.3; click UseRage; ";

    private static string[] Screens(string commands)
    {
        string shown = HostRun.Play(HostRun.NewPrefs(), commands);
        Assert.DoesNotContain("Error", shown);
        return shown.Split("scene: ");
    }

    private static string Repeat(string commands, int times)
    {
        return string.Concat(System.Linq.Enumerable.Repeat(commands, times));
    }

    [Fact]
    public void PotionsAreDrunkThenPaidWithBadgesThenTheBuyPanelOpens()
    {
        string[] s = Screens(Fight + "press BaseAttack; wait 12; release BaseAttack; click UseRage; screen; click UseHealth; wait 2; screen; "
            + Rage + "screen; " + Repeat(Rage, 2) + "screen; " + Repeat(Rage, 5) + "screen; " + Rage + "screen");
        Assert.Contains("fill Stats_PoolHealth: 0.72", s[1]);
        Assert.Contains("label PotionRage_Count: 3", s[1]);
        Assert.DoesNotContain("Stats_PoolHealth", s[2]);
        Assert.Contains("label PotionHealth_Count: 2", s[2]);
        Assert.Contains("label PotionRage_Count: 2", s[3]);
        Assert.Contains("label PotionRage_Count: 0", s[4]);
        Assert.Contains("label Badges_Count: 15", s[4]);
        Assert.Contains("label Badges_Count: 0", s[5]);
        Assert.Contains("label Buy1_Description: 10 badges.", s[6]);
        Assert.Contains("label Buy2_Description: 60 badges.", s[6]);
    }

    [Fact]
    public void PauseStopsTimeTogglesSoundAndAsksBeforeLeaving()
    {
        string[] s = Screens(Fight + "wait 1; click Pause; screen; wait 3; click Music; click Sound; screen; click Resume; wait 1; screen; "
            + "click Pause; click MainMenu; screen; click Revive_Background; screen");
        string womb = Regex.Match(s[1], @"object Womb at \([^)]+\)").Value;
        Assert.DoesNotContain("Coins_Count", s[1]);
        Assert.Contains("shown Music/Music_TextOn", s[1]);
        Assert.Contains(womb, s[2]);
        Assert.Contains("shown Music/Music_TextOff", s[2]);
        Assert.Contains("shown Sound/Sound_TextOff", s[2]);
        Assert.DoesNotContain(womb, s[3]);
        Assert.Contains("label Coins_Count: 100", s[3]);
        Assert.Contains("label Lose_Text2: Exit to main menu?", s[4]);
        Assert.Contains("label Revive_Text: Back", s[4]);
        Assert.DoesNotContain("Lose_Text2", s[5]);
        Assert.Contains("label Coins_Count: 100", s[5]);
    }

    [Fact]
    public void BuyPanelShowsPacksAndTheStoreDoesNotPay()
    {
        string[] s = Screens(Enter + "click Coins; screen; click Buy1; wait 1; screen; click Badges; click Buy2; wait 1; screen");
        Assert.Contains("label Buy1_Description: 1000 coins.", s[1]);
        Assert.Contains("label Buy1_Price: BUY $0.99", s[1]);
        Assert.Contains("label Buy2_Price: BUY $4.99", s[1]);
        Assert.Contains("AppStore: purchase coins_pack_1 -> not paid", s[1]);
        Assert.DoesNotContain("Buy1", s[2]);
        Assert.Contains("label Coins_Count: 100", s[2]);
        Assert.Contains("AppStore: purchase badges_pack_2 -> not paid", s[2]);
        Assert.Contains("label Badges_Count: 15", s[3]);
    }

    [Fact]
    public void KilledPlayerRevivesForBadgesOrGivesUpTheLoot()
    {
        string[] s = Screens(Loot + "screen; click Revive_Background; wait 3; screen; wait 60; click Revive_Background; screen; click BuyClose; click KilledGiveUp; wait 4; screen; click Store; screen");
        Assert.Contains("label Lose_Text2: You were killed!", s[1]);
        Assert.Contains("label Lose_Text1: If you don't revive you will lose:", s[1]);
        Assert.Contains("shown LootGrid/1: Simple Sword", s[1]);
        Assert.Contains("label Badges_Count: 0", s[2]);
        Assert.Contains("fill Stats_PoolHealth: 0.81", s[2]); // the bar climbing to full health, less the Womb's next hit
        Assert.DoesNotContain("Lose_Text2", s[2]);
        Assert.Contains("label Buy1_Description: 10 badges.", s[3]);
        Assert.Contains("label Lose_Text2: You were killed!", s[3]);
        Assert.StartsWith("MainMenu", s[4]);
        Assert.DoesNotContain("Store_NewItems", s[4]);
        Assert.Single(Regex.Matches(s[5], "Item_Image: Simple Sword"));
    }
}
