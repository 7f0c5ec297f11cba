/// <summary>
/// Staff makes Weapon build the mage effects; Gun selects the shot sound.
/// </summary>
public enum WeaponType
{
    None,
    Sword,
    Hammer,
    Mace,
    Staff,
    Gun,
}
