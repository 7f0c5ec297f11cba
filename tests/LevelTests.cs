/*
 * Drives the game through HostRun with text command scripts (wait, press, release, click, Move)
 * and checks the text dumps that each "screen" command writes. Screens returns these dumps in
 * order from index 1. Fight and Barrel are shared script prefixes that later tests extend, so the
 * indexes in those tests also count the prefix's own screen. At and Fill read numbers from a
 * dump's "object" and "fill" lines, parsed with the invariant culture so that a dot decimal reads
 * the same on every machine.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using static HostRun;

// The level's jobs, played through the host from a new start: menu -> Play -> Dungeon -> floor 1.
public class LevelTests
{
    // Up to the first spawn activator, then the base attack held.
    private static readonly string Fight = EnterFloor + Move(0, 100, 5.3f) + "wait 1; screen; press BaseAttack; ";
    // To the barrel on the right of the start, and two hits.
    private static readonly string Barrel = EnterFloor + Move(100, 0, 2f) + "press BaseAttack; wait 1.5; release BaseAttack; wait 1; screen; ";


    // Where the screen shows the object: its x, y, z.
    private static float[] At(string screen, string name)
    {
        // Regex.Escape lets a name such as "Arrow(Clone)" match literally. The first two
        // coordinates stop at whitespace and the third stops at the closing parenthesis, so
        // "object Player at (0.0, 0.0, -15.0)" gives 0, 0 and -15. Only the first matching line is
        // read.
        Match m = Regex.Match(screen, "object " + Regex.Escape(name) + @" at \((\S+), (\S+), ([^)]+)\)");
        Assert.True(m.Success, name + " not shown");
        return new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) };
    }

    /// <summary>
    /// Unlike At, the name goes into the pattern unescaped and a missing line is not asserted: the
    /// empty group makes float.Parse throw, so the test still fails here. For example, "fill
    /// Stats_PoolRage: 0.6" gives 0.6.
    /// </summary>
    private static float Fill(string screen, string name)
    {
        return float.Parse(Regex.Match(screen, "fill " + name + @": (\S+)").Groups[1].Value, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void LevelStartShowsTheGuiAndThePlayer()
    {
        string[] s = Screens(null, EnterFloor + "screen");
        Assert.StartsWith("DungeonPart01", s[1]);
        // The starting values: three of each potion, 100 coins, 15 badges, level 1, no experience,
        // the player at z = -15 and the sword shown.
        foreach (string shown in new[] { "fill Stats_PoolExperience: 0", "label PotionHealth_Count: 3", "label PotionRage_Count: 3", "label Coins_Count: 100", "label Badges_Count: 15", "label Stats_Level: 1", "object Player at (0.0, 0.0, -15.0)", "shown WeaponRight/SimpleSword(Clone)" })
        {
            Assert.Contains(shown, s[1]);
        }
    }

    [Fact]
    public void TheJoystickMovesThePlayerAndACameraZoneMovesTheCameraBack()
    {
        // Three screens: after 2 s to the left, after 2.5 s forward plus 2 s to settle, and after
        // 5 s more to the left.
        string[] s = Screens(null, EnterFloor + Move(-100, 0, 2f) + "wait 0.5; screen; " + Move(0, 100, 2.5f) + "wait 2; screen; " + Move(-100, 0, 5f) + "screen");
        Assert.True(At(s[1], "Player")[0] < -4f);
        Assert.NotEqual(-3.5f, At(s[1], "Decoration")[0]);
        Assert.DoesNotContain("Billboard", s[1]);
        // He started at z = -15, so a z above -10 means he moved more than 5 units forward.
        Assert.True(At(s[2], "Player")[2] > -10f);
        // In the zone the camera stands further back, and the billboard it now reaches turns to it.
        Assert.Contains("object Billboard at (4.0, 1.0, 5.0) turned", s[2]);
        // The wall along the floor's left edge stops him.
        Assert.InRange(At(s[3], "Player")[0], -9.6f, -9f);
        Assert.Equal(0f, At(s[3], "Player")[1]);
    }

    [Fact]
    public void AttacksCountHitsSpendRageStartCooldownsAndGoInactive()
    {
        string skills = "press Attack_Charge_Active; wait 2; release Attack_Charge_Active; wait 1.5; screen; click Attack_Dash_Active; wait 1; click Attack_Dodge_Active; wait 1; screen; ";
        // s[1] comes after the 2 s charge, s[2] after the dash and the dodge, s[3] after a 3 s
        // block, and s[4] after 6 s of base attacks at the first activator.
        string[] s = Screens(null, EnterFloor + skills + "press BlockAttack; wait 3; release BlockAttack; wait 0.5; screen; " + Move(0, 100, 5.3f) + "press BaseAttack; wait 6; screen");
        Assert.Contains("fill Attack_Charge_Timer", s[1]);
        Assert.Contains("fill Stats_PoolRage: 0.6", s[1]);
        Assert.DoesNotContain("Inactive", s[1]);
        Assert.Contains("fill Attack_Dash_Timer", s[2]);
        Assert.Contains("fill Attack_Dodge_Timer", s[2]);
        // The pattern pins rage to between 0.10 and 0.19 after the dash and the dodge, down from
        // the 0.6 left after the charge.
        Assert.Matches(@"fill Stats_PoolRage: 0\.1\d", s[2]);
        foreach (string skill in new[] { "Dash", "Dodge", "Charge" })
        {
            Assert.Contains("shown Attack_" + skill + "/Attack_" + skill + "_Inactive", s[2]);
        }
        // A held block drains rage.
        Assert.True(Fill(s[3], "Stats_PoolRage") < Fill(s[2], "Stats_PoolRage") - 0.05f);
        Assert.Matches("label Hits_Count: [1-9]", s[4]);
    }

    [Fact]
    public void TheActivatorSpawnsWavesThatComeAndAttack()
    {
        // s[1] is Fight's screen, 1 s after arriving. s[2] comes 3 s later, s[3] 4.5 s after the
        // attack is released (which follows 6.5 s more of attacking), and s[4] 2.5 s after that.
        string[] s = Screens(null, Fight + "wait 3; screen; wait 6.5; release BaseAttack; wait 4.5; screen; wait 2.5; screen");
        Assert.True(At(s[1], "Womb")[2] > 7f);
        Assert.True(At(s[2], "Womb")[2] < 3f);
        Assert.Contains("fill Stats_PoolHealth: 0.72", s[3]);
        Assert.Contains("object Archer", s[3]);
        Assert.Contains("object Mage", s[3]);
        Assert.Contains("object Arrow(Clone)", s[4]);
    }

    [Fact]
    public void KilledCreatureGivesExperienceDiesAndDrops()
    {
        // The trailing 5 is the random seed, as the Theory tests name it. The fight gives s[1] to
        // s[4]. Pause, give up, and the way back through the floors and locations to the Quests
        // screen then give s[5].
        string[] s = Screens(null, Fight + "wait 2.5; screen; wait 3.5; screen; wait 5; screen; release BaseAttack; click Pause; click MainMenu; click KilledGiveUp; wait 4; "
            + "click UIFloors/Back; wait 1; click LocationsBack; wait 2; click Quests; screen", 5);
        Assert.Contains("fill LifeBar_Bar: 0.82", s[2]);
        Assert.Contains("fill Stats_PoolHealth: 0.86", s[3]);
        Assert.Contains("label XP_Text: +5", s[3]);
        Assert.Contains("fill Stats_PoolExperience: 0.08", s[3]);
        Assert.Contains("shown Womb/Womb(Ragdoll)", s[3]);
        Assert.Contains("object Coins(Clone)", s[4]);
        Assert.Contains("object Destroy(Clone)", s[4]);
        Assert.DoesNotContain("object Womb", s[4]);
        // The Womb is a zombie: the zombie and ork quest counts it.
        Assert.Contains("label Quest_DescriptionText: Kill 10 zombies and 10 orks\nlabel Quest_ProgressText: 1/20", s[5].Replace("\r", string.Empty));
    }

    [Fact]
    public void AHitBarrelBreaksAndDropsByTheRolls()
    {
        // The seed fixes the drop rolls. s[1] shows the floor untouched, and s[2] shows it after
        // the barrel takes two hits.
        string[] s = Screens(null, EnterFloor + "screen; " + Barrel, 5559138);
        Assert.Contains("object Barrel at (3.5, 0.5, -15.5)", s[1]);
        Assert.DoesNotContain("object Barrel at (3.5, 0.5, -15.5)", s[2]);
        Assert.Contains("object Barrel Destroy Effect(Clone) at (3.5, 0.8, -15.5)", s[2]);
        Assert.Contains("object Health(Clone)", s[2]);
    }

    [Fact]
    public void WalkingOntoABonusCollectsIt()
    {
        // Barrel's screen is s[1]. A 0.4 s step to the right onto the dropped health bonus, with
        // the same seed and so the same drop, gives s[2].
        string[] s = Screens(null, Barrel + "wait 1.5; " + Move(100, 0, 0.4f) + "wait 0.2; screen", 5559138);
        // The 3 potions from the start plus the one collected.
        Assert.Contains("label PotionHealth_Count: 4", s[2]);
        Assert.Contains("label FlyMessage_Text: +1 Health Potion", s[2]);
        Assert.DoesNotContain("Health(Clone)", s[2]);
    }
}
