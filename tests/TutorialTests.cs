using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static HostRun;

// The tutorial from the first-start ask to its end, played through the host: the menu hints, the Tutorial level's
// steps, the store hints and back to the locations.
public class TutorialTests
{
    /// <summary>
    /// Each strike is held 1.5 s with a 0.3 s gap, so Hit(4) lasts 7.2 s of game time.
    /// </summary>
    private static string Hit(int times)
    {
        return string.Concat(Enumerable.Repeat("press BaseAttack; wait 1.5; release BaseAttack; wait 0.3; ", times));
    }

    private const string Menu = "wait 5; click AskMenuYes; wait 3; click Menu_Play; wait 5; click Tutorial_Active; wait 5; click 0/Floor_Unlocked; wait 6; screen; ";
    private const string Charge = "press Attack_Charge_Active; wait 2; release Attack_Charge_Active; wait 2; ";
    private const string Store = "click Store; wait 6; click Menu/2; wait 4; click Equip_Background; wait 6; click Menu/9; wait 4; click Buy_Background; wait 4; click Back; wait 4; click Back; wait 8; screen; click Dungeon_Active; wait 2; screen";

    [Fact]
    public void TheTutorialRunsFromTheAskToItsEnd()
    {
        string pad = "touch 300 300; wait 0.1; touch 300 400; wait 2; untouch; touch 300 400; wait 2; untouch; wait 1; click MessageOk; wait 3; ";
        string mob = string.Concat(Enumerable.Repeat(Hit(1) + Move(30, 100, 0.2f), 3)) + Hit(4) + "wait 4; click MessageOk; wait 1; " + Move(0, 100, 3f) + "wait 3; ";
        string mobs = Charge + "wait 7.6; click MessageOk; wait 5; click UseRage; wait 1; " + Move(0, 100, 5f) + "wait 1; " + Move(-100, 87, 2.3f) + Hit(2);
        // The mini boss: a full charge first (it stuns it), then strikes, all released before the health hint takes the buttons away.
        string boss = "press Attack_Charge_Active; wait 3; release Attack_Charge_Active; wait 1.5; " + Hit(14) + "wait 10; click UseHealth; wait 1; " + Move(83, 100, 2.8f) + "wait 3; " + Charge + "wait 1.5; " + Hit(2) + "click UseHealth; " + Hit(9);
        // Every click gets a screen dump in front of it, so the hint showing just before each
        // click is logged.
        string shown = HostRun.Play(HostRun.NewPrefs(), (Menu + pad + mob + mobs + boss + "wait 6; click MessageOk; wait 11; screen; click Revive_Background; wait 8; " + Store).Replace("click", "screen; click"));
        // The last piece is the screen after Dungeon_Active. The one before it is the menu after
        // both Back clicks.
        string[] s = shown.Split("scene: ");
        Assert.DoesNotContain("Error", shown);
        string[] steps = { "Start", "1 MainMenu", "2 Locations", "3 Floors", "4 CheckPad", "5 UsePad", "6 KillMob", "7 KillMobs", "8 UseRage", "9 DestroyBarrel", "10 MiniBoss", "11 UseHealth", "12 BigBattle", "13 InStore", "14 EquipHelmet", "15 BuyHealth", "16 BackToLocations", "Finish" };
        // The steps must appear in exactly this order, with none repeated and none missing.
        Assert.Equal(steps, Regex.Matches(shown, @"tutorial \{step=([^}]+)\}").Select(m => m.Groups[1].Value));
        // "\\n" is a backslash followed by n, which is how a line break appears in a logged label.
        string[] hints = { "Press to play.", "To choose a location, tap on \"Tutorial\".", "Choose floor.", "Superstrikes consume your rage. Use a rage vial to restore it.", "Enemies reduce your health – use the health vial to restore health.", "To view new items, tap on \"Store\".", "To wear an item,\\ntap on it.", "After that tap on \"Equip\" button.", "To buy an item,\\ntap on it.", "And then tap on \"Buy\".", "Use \"Back\" to return to the previous menu.", "Back to locations.", "Tutorial complete!\\nChoose next location to play." };
        // The dumps repeat each hint many times. Distinct keeps the order of first appearance, so
        // each hint is checked once and in order.
        Assert.Equal(hints, Regex.Matches(shown, "label Text: (.+)").Select(m => m.Groups[1].Value).Distinct());
        foreach (string tip in new[] { "TipMessage: Press on the left part", "Message_Text: You’ve done well. Your rewards is 10 exp, 10 coins and 1 badge.", "Message_Text: Excellent job!", "Message_Text: Congratulations", "TipMessage: Kill the miniboss.", "TipMessage: Destroy all enemies.", "Message_Text: Excellent victory. You are awarded 5 badges." })
        {
            Assert.Contains("label " + tip, shown);
        }
        // The rage and health potions were used from the hints, the barrel dropped the helmet, the rewards are in the loot.
        Assert.Contains("item_id=Rage Potion", shown);
        Assert.Contains("item_id=Health Potion", shown);
        Assert.Contains("item_drop {location=Tutorial, floor=1, mode=Normal, type=Helmet, rarity=normal, item_id=Barbarian Helmet}", shown);
        Assert.Contains("shown LootGrid/3: Barbarian Helmet", shown);
        // The slot count printed before the badges pack must be 10 to 19, and the one after it 6
        // to 9. \r?\n accepts either line ending.
        Assert.Matches(@"label Slot_Count: x(1[0-9])\r?\n.*LootGrid/2: Badges Pack 1\r?\nlabel Slot_Count: x([6-9])", shown);
        // Back in the menu: the helmet worn, a health potion bought for 3 badges, and the Dungeon's floors open with no hint after the end.
        Assert.Contains("hard_currency {item_id=Buy item Health Potion, value=-3}", shown);
        Assert.Contains("shown HumanFemale(Clone)/Armor_BarbarianHelmet", s[s.Length - 2]);
        Assert.DoesNotContain("label Text:", s[s.Length - 1]);
        Assert.Contains("label Floor_Number: 1", s[s.Length - 1]);
    }
}
