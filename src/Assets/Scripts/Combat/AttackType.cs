/// <summary>
/// Attack kinds, their power and animation states; AttackType's order indexes the skill tables'
/// rows.
/// </summary>
public enum AttackType
{
    Base,
    Dash,
    Block,
    Charge,
    Dodge,
}

public enum AttackPower
{
    Simple,
    Light,
    Medium,
    Heavy,
}

public enum AnimState
{
    Idle,
    Walk,
    Attack,
    Hit,
    Spawn,
    Death,
}
