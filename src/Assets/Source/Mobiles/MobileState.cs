/// <summary>
/// A mobile's states; MobileType below tells player from creature.
/// </summary>
public enum MobileState
{
    None,
    Spawn,
    Move,
    Attack,
    Hit,
    Death,
}

public enum MobileType
{
    Player,
    Creature,
}
