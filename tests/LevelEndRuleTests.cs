using UnityEngine;
using Xunit;

// The rules the level's end rests on, in-process in the host's level scene: the floor's rating and its progress string.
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
        Run(2f); // the death clip (1.5 s), then the killed panel
        Tap("OnKilledRevive");
        Assert.Equal(Player.Instance.MaxHealth, Player.Instance.Health);
        Assert.Equal(0, GameData.Badges);
        Assert.Equal("001", Complete());
    }
}
