using UnityEngine;
using Xunit;

// The rules the level's end rests on, in-process in the host's level scene: the floor's rating, its progress string, the loot kept or lost.
[Collection("Engine")]
public class LevelEndRuleTests
{
    private static void EnterLevel(string name)
    {
        GameRuleTests.NewPlayer();
        Host.Prefabs.Register();
        Host.Level.Register();
        Utils.SetTimeScale(1f);
        Engine.LoadLevel(name);
        Run(1f);
    }

    private static void Run(float seconds)
    {
        for (int i = 0; i < seconds * 30f; i++)
        {
            Engine.Step();
        }
    }

    // The GUI's buttons, as the host's taps send them.
    private static void Tap(string handler)
    {
        GUIGame.Instance.SendMessage(handler);
        Run(2.5f);
    }

    // Completes the floor (the last activator's call) and returns its saved progress.
    private static string Complete()
    {
        GUIGame.Instance.CompleteLevel(true);
        Run(3f);
        return GameData.GetLocationProgress(RoundManager.Instance.GetLocationName());
    }

    [Fact]
    public void TheFloorsRatingIsThreeStarsTwoAfterAPotionAndOneAfterARevive()
    {
        EnterLevel("DungeonPart01");
        Assert.Equal("3", Complete());
        Assert.Equal("Floor complete! Rate: 3 stars.", GameObject.Find("Lose_Text2").GetComponent<UILabel>().text);

        EnterLevel("DungeonPart02");
        Tap("OnUseHealth"); // at full health nothing is drunk
        Player.Instance.Health = 10;
        Tap("OnUseHealth");
        Assert.Equal(2, Item.FindInventoryItem("Health Potion").Count);
        Assert.Equal(10 + Player.Instance.MaxHealth / 4 * 3, Player.Instance.Health);
        Assert.Equal("02", Complete());

        EnterLevel("DungeonPart03");
        Player.Instance.Health = 0;
        Run(1f);
        Tap("OnKilledRevive");
        Assert.Equal(Player.Instance.MaxHealth, Player.Instance.Health);
        Assert.Equal(0, GameData.Badges);
        Assert.Equal("001", Complete());
    }

    [Fact]
    public void ProgressKeepsOneDigitPerFloorAndAReplayRewritesItsRating()
    {
        GameRuleTests.NewPlayer();
        GameData.SetLocationProgress("Mountain", 3, 2);
        Assert.Equal("002", GameData.GetLocationProgress("Mountain"));
        GameData.SetLocationProgress("Mountain", 1, 3);
        GameData.SetLocationProgress("Mountain", 3, 1);
        Assert.Equal("301", GameData.GetLocationProgress("Mountain"));
        Assert.Equal(4, GameManager.GameLevel);
        GameData.Initialize();
        Assert.Equal("301", GameData.GetLocationProgress("Mountain"));
    }

    [Fact]
    public void CompletingKeepsTheLootAndMoneyWhileGivingUpLosesThem()
    {
        EnterLevel("DungeonPart01");
        Item.AddItem(RoundManager.Instance.CollectedLoot, "Iron Mace", 1);
        Item.AddItem(RoundManager.Instance.CollectedLoot, Item.NameCollectedCoins, 40);
        Complete();
        Assert.Equal("Dungeon[loot]", MainMenu.OpenLocationOnStart);
        Assert.Equal(140, GameData.Coins);
        Assert.NotNull(Item.FindInventoryItem("Iron Mace"));

        EnterLevel("DungeonPart01");
        Item.AddItem(RoundManager.Instance.CollectedLoot, "Iron Mace", 1);
        GUIGame.Instance.PlayerKilled();
        Tap("OnKilledGiveUp");
        Assert.Empty(RoundManager.Instance.CollectedLoot);
        Assert.Null(Item.FindInventoryItem("Iron Mace"));
        Assert.Equal(1f, Time.timeScale);
    }
}
