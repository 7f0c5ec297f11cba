/*
 * Checks menu rules in-process: the tests call Item, GameData, GameStats and PromoActions directly
 * and step the engine, and one test plays a saved game through the host. Being in the "Engine"
 * collection keeps xUnit from running these alongside the other tests of that collection, which
 * share the same engine and player state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules the main menu's jobs rest on: prices, the store's list, promo actions, quests.
[Collection("Engine")]
public class MenuRuleTests
{
    private static List<string> StoreNames()
    {
        return Item.GetStoreItems().ConvertAll(i => i.Name);
    }

    // A PromoActions as the menu has it (the one of an earlier test gone).
    private static PromoActions NewPromoActions()
    {
        // Each PromoActions left by an earlier test is destroyed, and the static start and finish
        // callbacks are set to no-ops, so only the new one reacts.
        foreach (PromoActions old in UnityEngine.Object.FindObjectsOfType<PromoActions>())
        {
            UnityEngine.Object.DestroyImmediate(old.gameObject);
        }
        PromoActions.OnPromoActionStarted = a => { };
        PromoActions.OnPromoActionFinished = a => { };
        PromoActions promo = new GameObject("PromoActions").AddComponent<PromoActions>();
        // Run(0f) is a single Engine.Step, which gives the new component one step before the test
        // reads it.
        Run(0f);
        return promo;
    }

    private static void Run(float seconds)
    {
        // The bound is inclusive, so this takes 30 steps per second plus one: Run(1f) takes 31
        // steps.
        for (int i = 0; i <= seconds * 30; i++)
        {
            Engine.Step();
        }
    }

    [Fact]
    public void UpgradesCostMoreCoinsAndIngotsAsTheyAddUpAndIngotsMerge()
    {
        // Each entry is an item name followed by "|"-separated fields: "eq", an "upg=" string or a
        // "cnt=" count.
        string prefs = MenuTests.SavedGame(() => Item.LoadInventory(new List<string>
        {
            "Simple Sword|eq|upg=DDDD|", "Flame Sword|upg=F|", "Thunder Axe|upg=TDDD|", "Ingot Level 1|cnt=30|", "Health Potion|cnt=3|",
        }));
        // Splitting on "scene: " leaves what came before the first screen in s[0]. s[1] to s[3]
        // are the upgrade screens of tiles 0 to 2, s[4] is tile 7's after two sells from tile 10,
        // s[5] comes after the coin upgrade and 7 s, and s[6] is back in the store.
        string[] s = HostRun.Play(prefs, "wait 5; click Store; click 0; click Upgrade_Background; screen; click UpgradeBack; click 1; click Upgrade_Background; screen; "
            + "click UpgradeBack; click 2; click Upgrade_Background; screen; click UpgradeBack; click 10; click Sell_Background; click AskMenuYes; "
            + "click Sell_Background; click AskMenuYes; click 7; click Upgrade_Background; screen; click UpgradeCoins_Pressed; wait 7; screen; click UpgradeBack; screen").Split("scene: ");
        string[] expected =
        {
            "Info_Crystal: Ingot Level 2", "x1", "3200",    // plain, 4 upgrades: the 5th needs ingots of level 2
            "Info_Crystal: Ingot Level 1", "x2", "400",     // rare, 1 upgrade
            "Info_Crystal: Ingot Level 2", "x2", "3200",    // epic, 4 upgrades
            "Info_Crystal: Ingot Level 1", "x25", "500",    // 25 ingots merge into one of the next level
        };
        // Screen i+1 is checked against triple i (the ingot shown, the ingot count and the coin
        // price), and the badge price is 25 in all four.
        for (int i = 0; i < 4; i++)
        {
            Assert.Contains("shown Info_Crystal/" + expected[i * 3], s[i + 1]);
            Assert.Contains("label Info_CrystalsCost: " + expected[i * 3 + 1], s[i + 1]);
            Assert.Contains("label UpgradeCoins_Count: " + expected[i * 3 + 2], s[i + 1]);
            Assert.Contains("label UpgradeBadges_Count: 25", s[i + 1]);
        }
        Assert.DoesNotContain("IngotBuy_Count", s[4]);
        Assert.Contains("label IngotBuy_Count: 5", s[3]);
        Assert.Contains("label Info_CrystalsCount: You own: 5", s[5]);
        // "\\n" is a literal backslash-n, because labels show their newlines escaped.
        Assert.Contains("5 make an Ingot Level 3.\\nCount 1", s[6]);
    }

    [Fact]
    public void StoreListsOwnedItemsAndWhatTheGameLevelAllowsButNothingWeakerThanOwned()
    {
        GameRuleTests.NewPlayer();
        NewPromoActions();
        // A new player's store, in this order. The host tests' tile clicks match it: 2 is the
        // helmet, 9 the Health Potion, 10 the Rage Potion and 11 the Warrior Pack.
        Assert.Equal(new List<string>
        {
            "Simple Sword", "Iron Mace", "Barbarian Helmet", "Barbarian Bracers", "Barbarian Pauldrons", "Barbarian Tassets",
            "Ingot Level 1", "Ingot Level 2", "Ingot Level 3", "Health Potion", "Rage Potion", "Warrior Pack",
            "Badges Pack 1", "Badges Pack 2", "Coins Pack 1", "Coins Pack 2", "Free Badges",
        }, StoreNames());
        // Progress 3 on the first three Dungeon floors lets the Flame Sword in but not the Thunder
        // Axe. Owning the Knight Sword then removes both weaker weapons.
        for (int floor = 1; floor <= 3; floor++)
        {
            GameData.SetLocationProgress("Dungeon", floor, 3);
        }
        Assert.Contains("Flame Sword", StoreNames());
        Assert.DoesNotContain("Thunder Axe", StoreNames());
        Item.AddInventoryItem("Knight Sword", 1);
        Assert.DoesNotContain("Iron Mace", StoreNames());
        Assert.DoesNotContain("Flame Sword", StoreNames());
    }

    [Fact]
    public void CloverOfferStartsAfterTheDropAndItsPurchaseEndsTheFirstPaymentOffersToo()
    {
        GameRuleTests.NewPlayer();
        PromoActions promo = NewPromoActions();
        Assert.Null(promo.CurPromoAction);
        Assert.DoesNotContain("Clover Badges Pack", StoreNames());
        GameData.ProcessEvent("DropClover");
        Run(1f);
        // One second of steps (31) after the event is enough for the Clover offer to start at
        // index 1.
        Assert.Equal(PromoActions.PromoActionType.Clover, promo.CurPromoAction.Type);
        Assert.Equal(1, GameData.PromoActionIndex);
        Assert.Contains("Clover Badges Pack", StoreNames());
        // Buying another pack leaves the offer running. Only the Clover pack ends it, and that
        // also marks the first-payment offer finished.
        promo.OnBuyItem(Item.GetPrototype("Coins Pack 1"));
        Assert.NotNull(promo.CurPromoAction);
        promo.OnBuyItem(Item.GetPrototype("Clover Badges Pack"));
        Assert.Null(promo.CurPromoAction);
        Assert.Equal(0, GameData.PromoActionIndex);
        Assert.True(GameData.CheckEvent("CloverFinished"));
        Assert.True(GameData.CheckEvent("FirstPayment1Finished"));
        Assert.DoesNotContain("Clover Badges Pack", StoreNames());
    }

    [Fact]
    public void QuestProgressComesFromTheStatisticsAndTheLocationsProgress()
    {
        GameRuleTests.NewPlayer();
        GameData.ZombyKills = 15;
        GameData.OrkKills = 4;
        GameData.Kills = 19;
        GameStats.OnArmorUpgrade();
        for (int floor = 1; floor <= 9; floor++)
        {
            GameData.SetLocationProgress("Dungeon", floor, 3);
        }
        string[] progress = new string[GameStats.Quest.Count];
        for (int i = 0; i < progress.Length; i++)
        {
            GameStats.Quest quest = GameStats.GetQuest(i);
            progress[i] = quest.ProgressCur + "/" + quest.ProgressMax;
        }
        // The first quest matches counting each kind up to 10: 10 of the 15 zombies plus the 4
        // orks gives 14 of 20. The next four read the 19 kills, and the rest follow from the armor
        // upgrade and the floors.
        Assert.Equal(new[] { "14/20", "19/100", "19/200", "19/300", "19/500", "1/4", "3/9", "1/1", "0/1", "0/1", "0/1" }, progress);
    }
}
