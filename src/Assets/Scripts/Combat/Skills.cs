using UnityEngine;

// The skills' rules: tables by [AttackType, skill level 0-4].
public static class Skills
{
    public const float DefaultDamageRadius = 3f;

    // The player's level a skill level needs.
    public static readonly int[,] PlayerLevel =
    {
        { 1, 1, 1, 1, 1 },
        { 1, 1, 4, 8, 12 },
        { 1, 1, 1, 1, 1 },
        { 1, 1, 6, 10, 15 },
        { 1, 1, 3, 7, 11 },
    };

    // Damage in percent of the player's damage.
    public static readonly int[,] DamageValue =
    {
        { 100, 100, 100, 100, 100 },
        { 150, 175, 200, 225, 250 },
        { 100, 100, 100, 100, 100 },
        { 200, 250, 300, 350, 400 },
        { 100, 100, 100, 100, 100 },
    };

    // Rage points (of 100) a use costs.
    public static readonly int[,] RageValue =
    {
        { 0, 0, 0, 0, 0 },
        { 25, 23, 21, 19, 17 },
        { 10, 10, 10, 10, 10 },
        { 40, 37, 34, 31, 28 },
        { 20, 18, 16, 14, 12 },
    };

    // Seconds before the skill can be used again.
    private static readonly float[] _Cooldown = { 0f, 3f, 0f, 5f, 2f };

    public static AttackType ParseAttack(string name)
    {
        return (AttackType)System.Enum.Parse(typeof(AttackType), name);
    }

    public static int GetLevel(AttackType attack)
    {
        switch (attack)
        {
            case AttackType.Dash:
                return GameData.DashLevel;
            case AttackType.Charge:
                return GameData.ChargeLevel;
            case AttackType.Dodge:
                return GameData.DodgeLevel;
            default:
                return 0;
        }
    }

    public static float GetRage(AttackType attack)
    {
        return RageValue[(int)attack, GetLevel(attack)];
    }

    public static float GetCooldown(AttackType attack)
    {
        return _Cooldown[(int)attack];
    }

    // Damage percent of an attack that began the given seconds ago: a charge gains a quarter of its full
    // damage for each second held, up to four quarters (the steps of the camera's pull-back).
    public static int GetDamage(AttackType attack, float time)
    {
        int damage = DamageValue[(int)attack, GetLevel(attack)];
        if (attack == AttackType.Charge)
        {
            damage = damage * Mathf.Min(1 + (int)time, 4) / 4;
        }
        return damage;
    }

    // Coins and badges to reach a skill level: they grow with the player's level that it needs.
    public static int[] GetUpgradeCost(AttackType attack, int level)
    {
        int playerLevel = PlayerLevel[(int)attack, level];
        return new int[] { 250 * playerLevel, playerLevel + 2 };
    }
}
