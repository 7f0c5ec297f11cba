/*
 * Plays the main menu through the host and checks the screen dumps and the logged events. The
 * tests cover the character preview, locations and floors, the store's buying, selling, upgrading
 * and disassembling, skills, quests, settings and promo offers. Start answers the first-start
 * tutorial question with No. SavedGame instead builds a player in-process through GameData and
 * returns its prefs folder, and those runs begin with a plain wait. Running the same prefs folder
 * twice checks what a restart keeps, and the seed passed to Screens pins any rolled outcome.
 */
using System;
using CodeStage.AntiCheat;
using UnityEngine;
using Xunit;
using static HostRun;

// The main menu's jobs, played through the host. Saved games are made in-process, so: the "Engine" collection.
[Collection("Engine")]
public class MenuTests
{
    /// <summary>
    /// Five seconds for the menu to load, then No to "Play Tutorial?".
    /// </summary>
    private const string Start = "wait 5; click AskMenuNo; ";
    private const string Sell = "click Sell_Background; click AskMenuYes; ";

    // A player who has started before, changed through the game's own GameData.
    internal static string SavedGame(Action change)
    {
        // NewPlayer resets the in-process player, and the FirstStart event marks the first start
        // as done, which is why runs on these folders don't click AskMenuNo.
        GameRuleTests.NewPlayer();
        GameData.ProcessEvent("FirstStart");
        change();
        return Engine.PrefsFolder;
    }

    [Fact]
    public void MaleAndFemaleRebuildThePreviewAndTheChoiceIsKept()
    {
        string prefs = HostRun.NewPrefs();
        // The first run picks Male. The second, on the same prefs, checks that the choice was kept
        // before switching to Female.
        string[] first = Screens(prefs, Start + "click Male; wait 1; screen");
        string[] second = Screens(prefs, "wait 5; screen; click Female; wait 1; screen");
        Assert.Contains("shown HumanMale(Clone)/Body", first[1]);
        Assert.DoesNotContain("HumanFemale", first[1]);
        Assert.Contains("shown HumanMale(Clone)/Body", second[1]);
        Assert.Contains("shown HumanFemale(Clone)/Body", second[2]);
        Assert.DoesNotContain("HumanMale", second[2]);
    }

    [Fact]
    public void LocationsOpenByProgressAndTheirFloorsShowLocksBossesAndModes()
    {
        // s[1] shows the locations, s[2] the Dungeon's floors, s[3] the floors after choosing the
        // Hell mode, and s[4] the locations again.
        string[] s = Screens(null, Start + "click Menu_Play; wait 2; screen; click Dungeon_Active; screen; click Hell_Background; screen; click Back; screen");
        Assert.Contains("shown Mountain/Mountain_Lock", s[1]);
        Assert.Contains("shown Forest/Forest_Lock", s[1]);
        Assert.DoesNotContain("Dungeon_Lock", s[1]);
        Assert.DoesNotContain("Tutorial_Lock", s[1]);
        Assert.Contains("shown 0/Floor_New", s[2]);
        Assert.DoesNotContain("0/Floor_Locked", s[2]);
        Assert.Contains("shown 8/Floor_Locked", s[2]);
        Assert.Contains("shown 2/Floor_Boss", s[2]);
        Assert.DoesNotContain("1/Floor_Boss", s[2]);
        Assert.Contains("label ModeInfo_Text: 100% Gold 100% Experience", s[2]);
        // The Hell mode gives four times the gold and experience of the normal 100%.
        Assert.Contains("label ModeInfo_Text: 400% Gold 400% Experience", s[3]);
        Assert.Contains("shown Mountain/Mountain_Lock", s[4]);
    }

    [Fact]
    public void StoreBuysSellsAndAsksForMoneyWhileRealMoneyPacksAreNotPaid()
    {
        // s[1] shows the helmet is too dear. After Yes, the store jumps to tile 14 (Coins Pack 1),
        // whose purchase is not paid, giving s[2]. s[3] comes after selling a Health Potion, s[4]
        // shows the helmet bought and worn, and s[5] comes after two more potion sells, three rage
        // sells and a try at the Warrior Pack.
        string[] s = Screens(null, Start + "click Store; click 2; click Buy_Background; screen; click AskMenuYes; click Buy_Background; screen; "
            + "click 9; " + Sell + "screen; click 2; click Buy_Background; click UIStore/Back; wait 1; screen; "
            + "click Store; click 9; " + Sell + Sell + "click 10; " + Sell + Sell + Sell + "click 11; click Buy_Background; screen");
        Assert.Contains("label Info_Text: Not enough coins.\\nBuy more", s[1]);
        Assert.Contains("label Cost_Value: 50?", s[1]);
        Assert.Contains("shown 14/Item_Image: Coins Pack 1", s[2]);
        Assert.Contains("shown 14/Item_Selected", s[2]);
        // Each piece of the split holds its screen plus every log line written until the next
        // screen, so the purchase made after the s[1] screen is found in s[1].
        Assert.Contains("AppStore: purchase coins_pack_1 -> not paid", s[1]);
        Assert.Contains("label Coins_Count: 100", s[2]);
        // 100 coins plus 300 for the sold Health Potion.
        Assert.Contains("label Coins_Count: 400", s[3]);
        Assert.Contains("label Item_Description: Restores health.\\nCount 2", s[3]);
        Assert.Contains("shown HumanFemale(Clone)/Armor_BarbarianHelmet", s[4]);
        Assert.Contains("label Coins_Count: 250", s[5]);
        Assert.Contains("label Badges_Count: 25", s[5]);
        Assert.Contains("label Item_Description: Restores rage.\\nCount 5", s[5]);
        Assert.Contains("label Item_Description: Used for upgrades.\\n25 make an Ingot Level 2.\\nCount 10", s[5]);
    }

    [Fact]
    public void ItemInfoComparesWithTheEquippedItemAndListsAPacksContents()
    {
        string[] s = Screens(null, Start + "click Store; click 1/Item_Info/Item_Info_Background; screen; click ItemInfoBack; "
            + "click 11/Item_Info/Item_Info_Background; click PackInfo_Pack2; screen");
        Assert.Contains("label Background_Title: COMPARE", s[1]);
        Assert.Contains("shown Equipped/Item_Image: Simple Sword", s[1]);
        Assert.Contains("shown Featured/Item_Image: Iron Mace", s[1]);
        Assert.Contains("label Item_DescriptionFull: Heavy and blunt.\\nDamage 18 (+8)\\n- Base damage 18\\n- Critical rate 3%", s[1]);
        Assert.Contains("label Background_Title: INFO", s[2]);
        Assert.Contains("label PackInfo_Pack0: - Health Potion (5)", s[2]);
        Assert.Contains("label PackInfo_Pack3: - Badges (10)", s[2]);
        Assert.Contains("shown Featured/Item_Image: Ingot Level 1", s[2]);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(4, false)]
    public void UpgradeTakesCoinsAndIngotsAndSucceedsByTheRoll(int seed, bool success)
    {
        // Seed 1 rolls a success and seed 4 a failure. s[1] shows there are no ingots. Yes and Buy
        // get an ingot, and a sold potion pays for it. The upgrade then gives s[2] after 4 s and
        // s[3] 3 s later.
        string[] s = Screens(null, Start + "click Store; click 0; click Upgrade_Background; click UpgradeCoins_Pressed; screen; "
            + "click AskMenuYes; click Buy_Background; click 9; " + Sell + "click 0; click Upgrade_Background; click UpgradeCoins_Pressed; wait 4; screen; wait 3; screen", seed);
        Assert.Contains("label Info_Text: Not enough ingots.\\nBuy more?", s[1]);
        Assert.Contains("label Coins_Count: 200", s[2]);
        Assert.Contains("label Badges_Count: 14", s[2]);
        Assert.Contains(success ? "label Info_ResultText: SUCCESS\\nDamage +2" : "label Info_ResultText: FAIL", s[2]);
        Assert.Contains("label Info_CrystalsCount: You own: 0", s[3]);
        // Only a success adds the damage upgrade icon and raises the value from 10 to 12, the "+2"
        // of the result text.
        Assert.Equal(success, s[3].Contains("shown Upgrade/Upgrade_Type0: Upgrade_Damage"));
        Assert.Contains(success ? "label Info_Value: 12" : "label Info_Value: 10", s[3]);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    public void DisassemblingAnUpgradedItemCostsCoinsAndGivesIngotsByTheRoll(int seed, bool ingots)
    {
        // Seed 1 yields an ingot and seed 2 destroys the item without one. The disassembly costs
        // 400 and leaves 0 coins.
        string prefs = SavedGame(() => Item.AddInventoryItem("Flame Sword", 1));
        string[] s = Screens(prefs, "wait 5; click Store; click 9; " + Sell + "click 1; click Disassemble_Background; screen; "
            + "click DisassembleCoins_Background; wait 3; screen; click DisassembleBack; screen", seed);
        Assert.Contains("label DisassembleCoins_Count: 400", s[1]);
        Assert.Contains("label Ingot1_Text2: 1-30%", s[1]);
        Assert.Contains("label Coins_Count: 0", s[2]);
        Assert.Contains(ingots ? "label Info_ResultText: SUCCESS\\nIngot Level 1 +1" : "label Info_ResultText: FAIL\\nItem destroyed!", s[2]);
        // Either way the sword is gone, and only the ingot count tells the two rolls apart.
        Assert.DoesNotContain("Flame Sword", s[3]);
        Assert.Contains("25 make an Ingot Level 2.\\nCount " + (ingots ? 1 : 0), s[3]);
    }

    [Fact]
    public void SkillLevelsAreBoughtOnlyWhenThePlayersLevelAllows()
    {
        string prefs = HostRun.NewPrefs();
        // Dash1 costs 250 coins, so the 400 after the potion sale leave 150. Dash2 is tried with
        // coins and with badges, yet it stays locked and the badges stay at 15.
        string[] s = Screens(prefs, Start + "click Store; click 9; " + Sell + "click UIStore/Back; click Skills; click Skills_Dash1/SkillsSelected; screen; "
            + "click UpgradeCoins_Background; click Skills_Dash2/SkillsSelected; click UpgradeCoins_Background; click UpgradeBadges_Background; screen");
        // Each level adds 25 points of damage and takes 2 off the rage: 150% to 175% to 200%, and
        // 25 to 23 to 21.
        Assert.Contains("label Description_Text: Damage 175% (now 150%) Rage 23 (now 25) points out of 100", s[1]);
        Assert.Contains("label UpgradeCoins_Count: 250", s[1]);
        Assert.Contains("shown Skills_Dash1/Skills_Dash1_Unlocked", s[1]);
        Assert.DoesNotContain("Skills_Dash1_Active", s[1]);
        Assert.Contains("shown Skills_Dash1/Skills_Dash1_Active", s[2]);
        Assert.Contains("label Description_Text: Damage 200% (now 175%) Rage 21 (now 23) points out of 100", s[2]);
        Assert.Contains("shown Skills_Level/Skills_Level_Dash2Value", s[2]);
        Assert.DoesNotContain("Skills_Dash2_Active", s[2]);
        Assert.Contains("label Coins_Count: 150", s[2]);
        Assert.Contains("label Badges_Count: 15", s[2]);
    }

    [Fact]
    public void QuestsShowProgressAndPayACompletedRewardOnce()
    {
        // Play returns the whole output, and splitting it on "scene: " gives the screens. Buying
        // the helmet completes quest 8, and clicking it twice and then quest 9 checks that the
        // reward is paid only once.
        string shown = HostRun.Play(HostRun.NewPrefs(), Start + "click Store; click 9; " + Sell + "click 2; click Buy_Background; click UIStore/Back; "
            + "click Quests; screen; click QuestsGrid/8; click QuestsGrid/8; click QuestsGrid/9; screen");
        string[] s = shown.Split("scene: ");
        // Split yields one more piece than there are occurrences, so this counts eleven quests.
        Assert.Equal(11, s[1].Split("Quest_ProgressText").Length - 1);
        Assert.Contains("label Quest_DescriptionText: Buy a armor\nlabel Quest_ProgressText: 1/1\nlabel Quest_RewardText: 5 Badges", s[1]);
        Assert.Contains("shown 8/Quest_RewardComplete", s[1]);
        Assert.Contains("label Quest_ProgressText: 0/20", s[1]);
        Assert.Contains("shown 8/Quest_Complete", s[2]);
        // 15 badges plus the 5-badge reward, paid once.
        Assert.Contains("label Badges_Count: 20", s[2]);
        // Two pieces means "quest_completed" was logged exactly once.
        Assert.Equal(2, shown.Split("quest_completed").Length);
    }

    [Fact]
    public void SettingsTogglesStayAfterARestartAndFeedbackOpensTheMail()
    {
        string prefs = HostRun.NewPrefs();
        string[] first = Screens(prefs, Start + "click Settings; screen; click SettingsMusic; click SettingsSound; click SettingsNotification; click SettingsFeedback");
        string[] second = Screens(prefs, "wait 5; click Settings; screen");
        // The trailing "\n" checks that the line ends at the name, with no ": ..._Off" suffix yet.
        Assert.Contains("shown SettingsMusic/Music_On\n", first[1]);
        Assert.Contains("shown SettingsNotification/Notification_On\n", first[1]);
        Assert.Contains("OpenURL: mailto:support@studio.example", first[1]);
        Assert.Contains("shown SettingsMusic/Music_On: Music_Off", second[1]);
        Assert.Contains("shown SettingsSound/Sound_On: Sound_Off", second[1]);
        Assert.Contains("shown SettingsNotification/Notification_On: Notification_Off", second[1]);
    }

    [Fact]
    public void PromoActionsStartOnTheirConditionShowTheirTimerAndEnd()
    {
        string clover = SavedGame(() => GameData.ProcessEvent("DropClover"));
        // A clover saved game opens with the offer shown. Its Use Now leads to the Clover pack,
        // whose purchase is not paid, so the badges stay at 15.
        string[] s = Screens(clover, "wait 5; screen; click PromoActionsUseNow; click Buy_Background; screen");
        Assert.Contains("label PromoAction_Text: You can buy Clover Badges Pack\\nLIMITED TIME", s[1]);
        Assert.Contains("label PromoAction_Timer: 7:59:", s[1]);
        Assert.Contains("shown UIPromoActions/PromoActions_Texture: Clover", s[1]);
        Assert.Contains("label Item_Name: Clover Badges Pack\\n7:59:", s[2]);
        Assert.Contains("AppStore: purchase clover_badges_pack -> not paid", s[1]);
        Assert.Contains("label Badges_Count: 15", s[2]);

        // Back from a floor the offer shows over the floors once; from its store the floors' Skills button is there again.
        s = Screens(clover, "wait 5; click PromoActionsClose; click Menu_Play; wait 2; click Dungeon_Active; click 0/Floor_Unlocked; wait 4; "
            + "click Pause; click MainMenu; click KilledGiveUp; wait 6; screen; click PromoActionsUseNow; click UIStore/Back; click UIFloors/Skills; screen");
        Assert.Contains("shown UIPromoActions/PromoActions_Texture: Clover", s[1]);
        Assert.Contains("shown Skills_Dash1/Skills_Dash1_Unlocked", s[2]);

        string expired = SavedGame(() =>
        {
            GameData.PromoActionIndex = 1;
            // Started 9 hours back, the Clover offer has already expired when the menu loads.
            GameData.PromoActionStartTime = Utils.DateTimeToString(DateTime.Now.AddHours(-9));
        });
        s = Screens(expired, "wait 5; screen");
        // This is logged before the first screen, so it appears in s[0].
        Assert.Contains("promo_finished {promo_name=Clover, reason=Expired}", s[0]);
        Assert.DoesNotContain("PromoAction_Text", s[1]);

        string installed = SavedGame(() =>
        {
            // Installed two days back with Clover over, the first-payment offer shows its 20%
            // bonus: Coins Pack 1's 1000 coins come with +200.
            PlayerPrefsObscured.SetString("InstallTime", Utils.DateTimeToString(DateTime.Now.AddDays(-2)));
            GameData.ProcessEvent("CloverFinished");
        });
        s = Screens(installed, "wait 5; screen; click PromoActionsUseNow; screen");
        Assert.Contains("label PromoAction_Text: 20% more FREE Badges and Gold!\\nLIMITED TIME", s[1]);
        Assert.Contains("label Item_Description: 1000 coins.\\n+200 Bonus Coins", s[2]);
    }
}
