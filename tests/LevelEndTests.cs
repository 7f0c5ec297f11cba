using System.Text.RegularExpressions;
using Xunit;
using static HostRun;

// The level's GUI and its end, played through the host from a new start: menu -> Play -> Dungeon -> floor 1.
// Completing a level plays from a save made in-process, so: the "Engine" collection.
[Collection("Engine")]
public class LevelEndTests
{
    // Up to the first spawn activator, where the Womb comes and hits.
    private const string Fight = EnterFloor + "touch 300 300; wait 0.1; touch 300 400; wait 5.3; untouch; wait 1; ";
    // With seed 1 the barrel right of the start drops a Simple Sword: broken and picked up into the round's loot, then on to the waves.
    private const string Loot = EnterFloor + "touch 300 300; wait 0.1; touch 400 300; wait 2; untouch; press BaseAttack; wait 1.5; release BaseAttack; wait 2.5; "
        + "touch 300 300; wait 0.1; touch 400 300; wait 0.4; untouch; wait 0.2; touch 300 300; wait 0.1; touch 250 400; wait 6; untouch; wait 60; ";
    // Block drains a little rage, then the rage potion.
    private const string Rage = "press BlockAttack; wait 1; release BlockAttack; wait 0.3; click UseRage; ";

    private static string Repeat(string commands, int times)
    {
        return string.Concat(System.Linq.Enumerable.Repeat(commands, times));
    }

    // The finger put down and moved by (dx, dy) on the screen, kept down: the player runs that way, and a strike faces it.
    private static string Walk(int dx, int dy, string seconds)
    {
        return "touch 300 300; wait 0.1; touch " + (300 + dx) + " " + (300 + dy) + "; wait " + seconds + "; ";
    }

    private const string Strike = "press BaseAttack; wait 1; release BaseAttack; ";

    private static string Strikes(int times)
    {
        return Repeat("wait 0.5; " + Strike, times);
    }

    [Fact]
    public void PotionsAreDrunkThenPaidWithBadgesThenTheBuyPanelOpens()
    {
        string[] s = Screens(null, Fight + "press BaseAttack; wait 12; release BaseAttack; click UseRage; screen; click UseHealth; wait 0.5; screen; "
            + Rage + "screen; " + Repeat(Rage, 2) + "screen; " + Repeat(Rage, 6) + "screen; click Attack_Dash_Active; wait 1; click UseRage; screen");
        Assert.Contains("fill Stats_PoolHealth: 0.86", s[1]);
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
        string[] s = Screens(null, Fight + "wait 1; click Pause; screen; wait 3; click Music; click Sound; screen; click Resume; wait 1; screen; "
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
        string[] s = Screens(null, EnterFloor + "click Coins; screen; click Buy1; wait 1; screen; click Badges; click Buy2; wait 1; screen");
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
        string[] s = Screens(null, Loot + "screen; click Revive_Background; wait 3; screen; wait 60; click Revive_Background; screen; click BuyClose; click KilledGiveUp; wait 4; screen; click Store; screen");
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

    [Fact]
    public void TheLastActivatorCountsDownSavesTheFloorWithItsLootAndTheMenuOpensTheNextFloor()
    {
        // A level-30 player with the Dragon Sword (saved through GameData and Item) clears floor 1: the Womb at the first activator, the archer
        // and the mage walked to with the finger kept their way while striking, the mini boss, then past the exit door the last Womb and archer.
        string prefs = MenuTests.SavedGame(() =>
        {
            GameData.Level = 30;
            GameData.Experience = GameData.ExperienceForLevel(30);
            Item.FindEquippedItem("Hand").Equipped = false;
            Item.AddInventoryItem("Dragon Sword", 1).Equipped = true;
        });
        string waves = Walk(0, 100, "5.3") + "untouch; press BaseAttack; wait 3; release BaseAttack; wait 2; " + Walk(-35, 100, "3") + Strikes(5) + "untouch; "
            + Walk(100, 0, "2.5") + Strikes(4) + "untouch; wait 3; " + Repeat(Walk(-70, -70, "0.2") + Strike + "untouch; ", 4) + "wait 3; ";
        string last = Walk(0, 100, "3.5") + "untouch; wait 2; " + Repeat(Walk(-100, 73, "0.2") + Strike + "untouch; ", 2) + Walk(40, 100, "3") + Strikes(2) + "untouch; ";
        string[] s = Screens(prefs, "wait 5; click Menu_Play; wait 2; click Dungeon_Active; click 0/Floor_Unlocked; wait 4; " + waves + last
            + "wait 1; screen; wait 9; screen; click Revive_Background; wait 4; screen");
        Assert.Contains("label ExitMessage: You will leave this area in 9", s[1]);
        Assert.Contains("AppMetr: event soft_currency {item_id=Loot Dungeon 1, value=4}", s[1]);
        Assert.Contains("label Lose_Text2: Floor complete! Rate: 3 stars.", s[2]);
        Assert.Contains("label Lose_Text1: Collected loot:", s[2]);
        Assert.Contains("shown LootGrid/1: Coins Pack 1\nlabel Slot_Count: x4\nshown LootGrid/2: Badges Pack 1", s[2].Replace("\r", string.Empty));
        Assert.Contains("label Revive_Text: Done", s[2]);
        Assert.StartsWith("MainMenu", s[3]);
        foreach (string shown in new[] { "label Coins_Count: 104", "label Badges_Count: 16", "shown Floor_Rating/Rating_Star_3", "shown 1/Floor_New", "shown UIFloors/Store_NewItems" })
        {
            Assert.Contains(shown, s[3]);
        }
        Assert.DoesNotContain("1/Floor_Locked", s[3]);
    }
}
