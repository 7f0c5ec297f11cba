/*
 * Holds animation data. AnimDescr groups the clip names a character uses for each state, and its
 * constructor fills one slot each for walk, attack and hit. AnimData holds per-clip settings and
 * timed hit and effect events, looked up by clip name in one static dictionary that all callers
 * share.
 */
using System.Collections.Generic;

[System.Serializable]
public class AnimDescr
{
    public string SpawnName;
    public string IdleName;
    /// <summary>
    /// The walk, attack and hit arrays start with one slot so the constructor can write index 0;
    /// adding more names means assigning a larger array.
    /// </summary>
    public string[] WalkNames = new string[1];
    public string[] AttackNames = new string[1];
    public string[] HitNames = new string[1];
    public string DeathName;

    public AnimDescr(string spawnName, string idleName, string walkName, string attackName, string hitName, string deathName)
    {
        SpawnName = spawnName;
        IdleName = idleName;
        WalkNames[0] = walkName;
        AttackNames[0] = attackName;
        HitNames[0] = hitName;
        DeathName = deathName;
    }
}

public class AnimData
{
    public string AnimEnd;
    public float Speed = 1f;
    public List<AnimHitEvent> HitEvents;
    public List<AnimEffectEvent> EffectEvents;
    public bool IsFoot;

    /// <summary>
    /// This is a single table for the whole process; Get reads from it, and any name not added here
    /// comes back as null.
    /// </summary>
    public static Dictionary<string, AnimData> AllAnimData = new Dictionary<string, AnimData>();

    public static AnimData Get(string animName)
    {
        AnimData animData;
        // TryGetValue returns null for unknown names instead of throwing KeyNotFoundException, but
        // a null animName still throws ArgumentNullException.
        return AllAnimData.TryGetValue(animName, out animData) ? animData : null;
    }
}

public class AnimHitEvent
{
    public float StartTime;
    public float EndTime;
    public AttackPower Power;
    public bool IsFoot;
    public string ShootData;

    public AnimHitEvent(float startTime, float endTime, AttackPower power, bool isFoot, string shootData)
    {
        StartTime = startTime;
        EndTime = endTime;
        Power = power;
        IsFoot = isFoot;
        ShootData = shootData;
    }
}

public class AnimEffectEvent
{
    public float StartTime;
    public float EndTime;
    public string EffectName;
    public string[] EffectNodes;
    public List<string> Weapons;

    public AnimEffectEvent(float startTime, float endTime, string effectName, string[] effectNodes, string[] weapons)
    {
        StartTime = startTime;
        EndTime = endTime;
        EffectName = effectName;
        EffectNodes = effectNodes;
        // Copies the array into a new list, so later changes to the caller's array do not show
        // here; a null array stays null.
        Weapons = weapons != null ? new List<string>(weapons) : null;
    }
}
