/*
 * Tests the game's data-driven rules in-process, with no host process. Each test starts with
 * NewPlayer, which resets the static engine and GameData before the data is loaded. The other
 * in-process test classes also call NewPlayer, so state is reset at the start of every test rather
 * than cleaned up after it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// In-process tests of the game's own rules: the engine and the game keep static state, so they run one at a time.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}

[Collection("Engine")]
public class GameRuleTests
{
    // A new player: fresh prefs, the data read by the game's own DataParser (as GameManager does), a new save.
    internal static void NewPlayer()
    {
        // HostRun.Root is the repository root, so this is the game's own Resources folder.
        Engine.ResourcesFolder = Path.Combine(HostRun.Root, "src", "Assets", "Resources");
        // A new temporary folder on each call keeps one test's saves out of the next.
        Engine.PrefsFolder = HostRun.NewPrefs();
        // Clears whatever an earlier test left in the static GameData before the data is read
        // again.
        GameData.DeleteAll(true);
        GameManager.Instance.gameObject.AddComponent<DataParser>();
        GameData.Initialize();
    }

    [Fact]
    public void DataFileGivesTheItemsCombosAnimationsAndStartingInventory()
    {
        NewPlayer();
        foreach (string name in new[] { "Simple Sword", "Barbarian Helmet", "Health Potion", "Ingot Level 3", "Coins Pack 1", "Clover Badges Pack" })
        {
            Assert.NotNull(Item.GetPrototype(name));
        }
        // The order is checked as well, so reordering the combos in the data breaks this test.
        Assert.Equal(new[] { "Base", "Dash", "Block", "Charge", "Dodge" }, Player.ListCombo.ConvertAll(c => c.Attack.ToString()));
        Assert.NotEmpty(AnimData.Get("attack0").HitEvents);
        Assert.Equal("attack0_end", AnimData.Get("attack0").AnimEnd);
        // Save strings are "name|flags|" pieces: eq marks an equipped item and cnt= a stack count,
        // as the next two asserts read back.
        Assert.Equal(new List<string> { "Simple Sword|eq|", "Health Potion|cnt=3|", "Rage Potion|cnt=3|" }, GameData.Inventory);
        Assert.True(Item.FindEquippedItem("Hand").Name == "Simple Sword");
        Assert.Equal(3, Item.FindInventoryItem("Rage Potion").Count);
    }

    [Fact]
    public void InventoryKeepsCountsEquipmentAndUpgradesThroughItsSaveStrings()
    {
        NewPlayer();
        Item.LoadInventory(new List<string> { "Flame Sword|eq|upg=FA|", "Health Potion|cnt=7|" });
        Assert.Equal("FA", Item.FindEquippedItem("Hand").Upgrades);
        Item.AddInventoryItem("Health Potion", 2);
        // Reloading from GameData.Inventory round-trips the save: the 7 loaded plus 2 added must
        // come back as 9, so AddInventoryItem must have written the count into the save strings.
        Item.LoadInventory(new List<string>(GameData.Inventory));
        Assert.Equal(9, Item.FindInventoryItem("Health Potion").Count);
        Assert.Contains("Flame Sword|eq|upg=FA|", GameData.Inventory);
    }

    [Fact]
    public void ALocationOpensWhenThePreviousOneIsCompleted()
    {
        NewPlayer();
        Dictionary<string, GameManager.LocationInfo> locations = GameManager.Instance.Locations;
        Assert.True(locations["Dungeon"].Opened);
        Assert.False(locations["Mountain"].Opened);
        // Three stars on each of floors 1 to 8 still leaves Mountain shut. Progress on floor 9
        // opens it, while Forest stays shut.
        for (int floor = 1; floor <= 8; floor++)
        {
            GameData.SetLocationProgress("Dungeon", floor, 3);
        }
        Assert.False(locations["Mountain"].Opened);
        GameData.SetLocationProgress("Dungeon", 9, 1);
        Assert.True(locations["Mountain"].Opened);
        Assert.False(locations["Forest"].Opened);
        Assert.Equal(10, GameManager.GameLevel);
    }
}
