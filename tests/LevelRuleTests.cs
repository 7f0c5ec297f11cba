/*
 * Checks level mechanics in-process by loading a Dungeon level into the host's scene and stepping
 * the engine by hand. It covers combo timing, damage and experience, ice freezing, grid path
 * finding, activator waves, and boss and barrel drops. EnterLevel resets the player, lets a test
 * change the save before the level loads, registers the host's prefabs and level, and runs one
 * second of frames. Spawn and Kill add creatures through RoundManager and kill them by zeroing
 * their health. The wave, event and drop checks then read the results from RoundManager, GameData
 * and the scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the level's jobs rest on, in-process in the host's level scene: combos, damage, path finding, waves, drops.
[Collection("Engine")]
public class LevelRuleTests
{
    // A new player (changed by `before`) in the level, as the menu's floor choice starts it.
    private static Player EnterLevel(string name, Action before = null)
    {
        GameRuleTests.NewPlayer();
        // before runs after the reset but before the level loads, so a raised level or newly
        // equipped item is already in effect for the player, as the stats assert shows.
        before?.Invoke();
        Host.Prefabs.Register();
        Host.Level.Register();
        // One test slows time to 0.3 through the boss, and engine state is static, so the scale is
        // set back to 1 here.
        Utils.SetTimeScale(1f);
        Engine.LoadLevel(name);
        Run(1f);
        return Player.Instance;
    }

    private static void Run(float seconds)
    {
        // Thirty steps per simulated second. For example, 0.35 s gives 10.5 as the bound, so i
        // runs from 0 to 10: 11 steps.
        for (int i = 0; i < seconds * 30f; i++)
        {
            Engine.Step();
        }
    }

    private static Creature Spawn(string kind, float z)
    {
        // The prefab is loaded from Resources/Creatures by kind and placed on the z axis at the
        // given depth.
        var creature = (Creature)UnityEngine.Object.Instantiate(Resources.Load("Creatures/" + kind, typeof(Creature)), new Vector3(0f, 0f, z), Quaternion.identity);
        // The second argument is the round's creature level. The name kind_test is what boss
        // events later record, as BB_BigBoss_test shows.
        creature.Generate(kind + "_test", RoundManager.Instance.GetCreaturesLevel(), 1);
        RoundManager.Instance.AddCreature(creature);
        return creature;
    }

    private static void Kill(params Creature[] creatures)
    {
        // With no creatures given, all of RoundManager's creatures are killed. Zeroing health
        // alone settles nothing, so a second of frames follows to let deaths, drops and experience
        // play out.
        foreach (Creature creature in creatures.Length > 0 ? creatures : RoundManager.Instance.GetCreatures().ToArray())
        {
            creature.Health = 0;
        }
        Run(1f);
    }

    // The bonuses lying in the level: reward and count.
    private static List<string> Bonuses()
    {
        // Each bonus reads as "Reward Count", for example "Coins 6", the form the drop asserts
        // compare against.
        return UnityEngine.Object.FindObjectsOfType<Bonus>().Select(b => b.BonusReward + " " + b.Count).ToList();
    }

    private static bool Playing(Player player, string clip)
    {
        return player.Anim.animation.IsPlaying(clip);
    }

    [Fact]
    public void AHeldBaseAttackRunsTheComboByItsClipTimesAndAnEarlyReleaseEndsIt()
    {
        Player player = EnterLevel("DungeonPart01");
        UnitCombo combo = Player.ListCombo.Find(c => c.Attack == AttackType.Base);
        // Step 1's timeout is step 0's plus the length of clip attack0_1. GetIndex therefore picks
        // step 0 just before first, step 1 just after, and step 2 for any later time, such as 100
        // s.
        float first = combo.GetTimeout(0, player), second = combo.GetTimeout(1, player);
        Assert.Equal(first + player.Anim.animation["attack0_1"].length, second);
        Assert.Equal(0, combo.GetIndex(first - 0.1f, player));
        Assert.Equal(1, combo.GetIndex(first + 0.1f, player));
        Assert.Equal(2, combo.GetIndex(100f, player));

        // Holding the attack past each timeout moves the combo on clip by clip. Releasing during
        // step 1 still lets step 2 and its end time run before the combo turns off.
        player.InitAttack(AttackType.Base);
        Run(first + 0.1f);
        Assert.True(Playing(player, "attack0_1"));
        Run(second - first);
        Assert.True(Playing(player, "attack0_1_2"));
        player.ReleaseAttack(AttackType.Base);
        Run(combo.GetTimeout(2, player) - second + combo.GetTimeoutEnd(2, player) + 0.2f);
        Assert.False(player.ComboActive);

        // A release after 0.1 s, before the first timeout, goes to attack0_end. Two combos were
        // started, yet GameData.Combos ends at 1.
        player.InitAttack(AttackType.Base);
        Run(0.1f);
        player.ReleaseAttack(AttackType.Base);
        Run(first);
        Assert.True(Playing(player, "attack0_end"));
        Run(combo.GetTimeoutEnd(0, player));
        Assert.False(player.ComboActive);
        Assert.Equal(1, GameData.Combos);
    }

    [Fact]
    public void DamageIsLessDefenceAtLeastOneCriticalsDoubleItAndKillsGiveExperience()
    {
        Player player = EnterLevel("DungeonPart01", () =>
        {
            GameData.Level = 2;
            Item.AddInventoryItem("Barbarian Helmet", 1).Equipped = true;
        });
        Assert.Equal(new[] { 200, 10, 4 }, new[] { player.MaxHealth, player.Damage, player.Defence });
        Creature womb = Spawn("Womb", -10f);
        DamageSystem.Instance.DoDamage(new DamageSystem.Damage(womb, womb.Damage, 1f, true, AttackPower.Medium, false), player);
        // The Womb's hit of 15, less the defence of 4, takes 11, leaving 189.
        Assert.Equal(200 - (15 - 4), player.Health);
        // After 1.5 s of blocking, the same hit is parried: health stays at 189, and rage ends
        // between 85 and 90.
        player.InitAttack(AttackType.Block);
        Run(1.5f);
        DamageSystem.Instance.DoDamage(new DamageSystem.Damage(womb, womb.Damage, 1f, true, AttackPower.Medium, false), player);
        Run(0.1f);
        Assert.Equal(189, player.Health);
        Assert.True(Playing(player, "block_parry"));
        Assert.InRange(player.Rage, 90f - 5f, 90f);

        // Against a level-100 Womb the player's 10 damage loses 1, the minimum, or 2, a critical
        // doubling it. Three hundred hits see both values, and each one counts in GameData.Hits.
        womb.Generate("strong", 100, 1);
        var losses = new HashSet<int>();
        for (int i = 0; i < 300; i++)
        {
            int before = womb.Health;
            DamageSystem.Instance.DoDamage(new DamageSystem.Damage(player, player.Damage, 1f, false, AttackPower.Heavy, false), womb);
            losses.Add(before - womb.Health);
        }
        Assert.Equal(new HashSet<int> { 1, 2 }, losses);
        Assert.Equal(300, GameData.Hits);

        int experience = GameData.Experience;
        womb.Generate("weak", 1, 1);
        // A 1000-damage hit kills a level-1 Womb. Half a second later the kill has given 5
        // experience and counted once.
        DamageSystem.Instance.DoDamage(new DamageSystem.Damage(player, 1000, 1f, false, AttackPower.Heavy, false), womb);
        Run(0.5f);
        Assert.Equal(experience + 5, GameData.Experience);
        Assert.Equal(1, GameData.Kills);
        // Adding exactly the experience still needed for level 3 raises the level, and max health
        // goes from 200 to 300.
        GUIGame.Instance.AddExperience(GameData.ExperienceForLevel(3) - GameData.Experience);
        Assert.Equal(3, GameData.Level);
        Assert.Equal(300, player.MaxHealth);
    }

    [Fact]
    public void AnIceWeaponsCriticalHitFreezesWithoutDamageAndTheNextHitShattersTheFrozenCreature()
    {
        Player player = EnterLevel("DungeonPart01", () =>
        {
            Item.FindEquippedItem("Hand").Equipped = false;
            Item.AddInventoryItem("Frost Sword", 1).Equipped = true;
        });
        Assert.NotNull(GameObject.Find("FrostSword_Ice(Clone)"));
        Creature womb = Spawn("Womb", -10f);
        womb.Generate("strong", 100, 1);
        int before = 0;
        // Hits stop at the first freeze or after 200 tries. before keeps the health from just
        // before the last hit, which must equal the health after the freezing hit.
        for (int i = 0; i < 200 && !womb.Frozen; i++)
        {
            before = womb.Health;
            DamageSystem.Instance.DoDamage(new DamageSystem.Damage(player, player.Damage, 1f, false, AttackPower.Heavy, false), womb);
        }
        Assert.True(womb.Frozen);
        Assert.Equal(before, womb.Health);
        Assert.NotNull(GameObject.Find("Frozen(Clone)"));
        // The next hit takes all of the frozen level-100 Womb's health at once.
        DamageSystem.Instance.DoDamage(new DamageSystem.Damage(player, player.Damage, 1f, false, AttackPower.Heavy, false), womb);
        Assert.Equal(0, womb.Health);
        Assert.NotNull(GameObject.Find("FrozenDeath(Clone)"));
    }

    [Fact]
    public void RouterFindsAWayAroundThePillarOverFreeCellsOnly()
    {
        EnterLevel("DungeonPart01");
        PFSMap map = Router.Instance.PFSMap;
        // Cells are read by grid coordinates: (4,3) and (-11,0) are barred, and (6,3) is free.
        Assert.Equal(PFSType.BAR, map.GetValue(4, 3));
        Assert.Equal(PFSType.BAR, map.GetValue(-11, 0));
        Assert.Equal(PFSType.FREE, map.GetValue(6, 3));
        List<CellID> path = Router.Instance.GeneratePath(new CellID(5, 1), new CellID(5, 7));
        Assert.Equal(new CellID(5, 1), path[0]);
        Assert.Equal(new CellID(5, 7), path[path.Count - 1]);
        // Each step moves at most one cell in X and in Y. On a diagonal both side cells must be
        // free too, so a path never cuts a barred corner.
        for (int i = 1; i < path.Count; i++)
        {
            CellID a = path[i - 1], b = path[i];
            Assert.Equal(PFSType.FREE, map.GetValue(b));
            Assert.True(Math.Abs(a.X - b.X) <= 1 && Math.Abs(a.Y - b.Y) <= 1);
            Assert.Equal(PFSType.FREE, map.GetValue(a.X, b.Y));
            Assert.Equal(PFSType.FREE, map.GetValue(b.X, a.Y));
        }
        // A goal at (4,4) gives null instead of a path.
        Assert.Null(Router.Instance.GeneratePath(new CellID(5, 1), new CellID(4, 4)));
        // From barred cell (4,3), looking toward (4,0), the near cell returned is (4,2).
        Assert.Equal(new CellID(4, 2), Router.Instance.GetNearCellAtCell(new CellID(4, 3), new CellID(4, 0)));
    }

    [Fact]
    public void ActivatorsCloseTheirDoorsSpawnWavesInTurnOpenTheNextAndTheLastCompletesTheLevel()
    {
        Player player = EnterLevel("DungeonPart01");
        Door entrance = GameObject.Find("DoorEntrance").GetComponent<Door>(), exit = GameObject.Find("DoorExit").GetComponent<Door>();
        Assert.True(entrance.Opened);
        // Standing at the origin trips the first activator: within half a second the entrance
        // closes and plays its close clip.
        player.transform.position = Vector3.zero;
        Run(0.5f);
        Assert.False(entrance.Opened);
        Assert.True(entrance.GetComponentInChildren<Animation>().IsPlaying("close"));
        Run(0.5f);
        // Waves come in turn. Each is compared by sorted names, killed, and followed by 3.5 s
        // before the next appears, while the exit stays shut.
        foreach (string[] wave in new[] { new[] { "Womb" }, new[] { "Archer", "Mage" }, new[] { "MiniBoss" } })
        {
            Assert.Equal(wave, RoundManager.Instance.GetCreatures().Select(c => c.name).OrderBy(n => n));
            Kill();
            Assert.Empty(RoundManager.Instance.GetCreatures());
            Assert.False(exit.Opened);
            Run(3.5f);
        }
        // Once the last wave is gone the exit opens, and no SpawnActivator object is left in the
        // scene.
        Run(1f);
        Assert.True(exit.Opened);
        Assert.Null(GameObject.Find("SpawnActivator"));

        // At z = 20, past the exit, the last activator shuts the door and spawns two creatures.
        // Killing them starts the leave countdown and brings the kills to 6: 1 + 2 + 1 + 2.
        player.transform.position = new Vector3(0f, 0f, 20f);
        Run(1f);
        Assert.False(exit.Opened);
        Assert.Equal(2, RoundManager.Instance.GetCreaturesCount());
        Kill();
        Run(3.5f);
        Assert.StartsWith("You will leave this area in", GameObject.Find("ExitMessage").GetComponent<UILabel>().text);
        Assert.Equal(6, GameData.Kills);
    }

    [Fact]
    public void TheBigBossHitsWithItsGroundEffectAndBossesDropBadgesOncePerSpawnAndIngots()
    {
        // On a comma-decimal system too the data's numbers read as written: the boss's slow motion is 0.3.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so data numbers read with the current culture would
        // come out wrong. The culture is put back before any assert, so a failure can't leave it
        // changed.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Player player = EnterLevel("DungeonPart03");
        Creature boss = Spawn("BigBoss", -12f);
        // Polls in 0.1 s steps, for up to 10 s, until the boss's ground effect appears.
        for (int i = 0; i < 100 && GameObject.Find("BossGround(Clone)") == null; i++)
        {
            Run(0.1f);
        }
        CultureInfo.CurrentCulture = culture;
        Assert.NotNull(GameObject.Find("BossGround(Clone)"));
        Assert.Equal(0.3f, Time.timeScale, 3);
        Run(0.3f);
        Assert.True(player.Health < player.MaxHealth);
        Kill(boss);
        // The BigBoss drops badges, a clover and an ingot, and its kill records event
        // BB_BigBoss_test.
        Assert.Equal(new[] { "Badges 5", "Clover 1", "Ingot 1" }, Bonuses().OrderBy(b => b));
        Assert.Contains("BB_BigBoss_test", RoundManager.Instance.CompleteEvents);

        // With MB_MiniBoss_test already processed, the MiniBoss drops only 6 coins. The BigBoss
        // then adds badges and an ingot but no clover.
        EnterLevel("DungeonPart01", () => GameData.ProcessEvent("MB_MiniBoss_test"));
        Kill(Spawn("MiniBoss", 0f));
        Assert.Equal(new[] { "Coins 6" }, Bonuses());
        Kill(Spawn("BigBoss", 0f));
        Assert.Equal(new[] { "Badges 5", "Coins 6", "Ingot 1" }, Bonuses().OrderBy(b => b));
    }

    [Fact]
    public void TheFirstBarrelOnTheSecondDungeonFloorAlwaysDrops()
    {
        Player player = EnterLevel("DungeonPart02");
        // The player stands beside the first barrel, facing +x, so the strike created next reaches
        // it.
        player.transform.position = new Vector3(2.4f, 0f, -15.5f);
        player.transform.rotation = Quaternion.LookRotation(Vector3.right);
        DamageSystem.Instance.CreateDamage(player, player.Damage, true, 0.5f, AttackPower.Light, false, null);
        Run(0.2f);
        // One barrel remains after the strike, the BarrelRare event is recorded, and the drop is 2
        // coins.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Barrel>());
        Assert.Contains("BarrelRare", RoundManager.Instance.CompleteEvents);
        Assert.Equal(new[] { "Coins 2" }, Bonuses());
    }
}
