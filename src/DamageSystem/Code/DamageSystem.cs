/*
 * Applies melee damage each frame. Callers register a timed Damage through CreateDamage. Update
 * first drops expired or inactive entries and entries whose owner has died, then tests each
 * remaining entry against all round creatures and the living player. CheckDamage filters each pair
 * by team, earlier hits, and either the weapon hit test or a radius test before DoDamage applies
 * defence, criticals, ice, attack breaks, hit animations and kill rewards. Player-owned entries
 * also break nearby barrels and roll their drops. Bullets are ticked at the start of the same
 * Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Extensions;

public class DamageSystem : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last DamageSystem to wake is the one other code reaches.
    /// </summary>
    public static DamageSystem Instance;

    //------------------------------------
    public class Damage
    {
        /// <summary>
        /// Comes from a static counter shared by all Damage objects, so each construction takes the
        /// next number whether or not the damage is ever registered.
        /// </summary>
        public int ID;
        public int DamageValue;
        public Mobile Owner;
        /// <summary>
        /// Absolute Time.time at which Update removes the entry; for example, created at time 10
        /// with a length of 0.4, it expires at 10.4.
        /// </summary>
        public float TimeEnd;
        public bool BreakAttack;
        public AttackPower Power;
        /// <summary>
        /// Mobiles this damage has already hit; CheckDamage skips them, so one Damage hits each
        /// target at most once.
        /// </summary>
        public List<Mobile> DamagedTargets;
        public bool IsFoot;

        //------------------------------------
        public bool Active = true;

        //------------------------------------
        public Damage(Mobile owner, int damage, float timeLength, bool breakAttack, AttackPower power, bool isFoot)
        {
            DamageValue = damage;
            Owner = owner;
            TimeEnd = Time.time + timeLength;
            BreakAttack = breakAttack;
            Power = power;
            IsFoot = isFoot;
            ID = _IDCounter++;

            DamagedTargets = new List<Mobile>();
        }

        //------------------------------------
        static int _IDCounter = 0;
    }

    //------------------------------------
    private List<Barrel> _Barrels;
    /// <summary>
    /// Damages tested every frame; CreateDamage adds to it only when the damage is neither shot nor
    /// cast.
    /// </summary>
    private List<Damage> _ListDamage = new List<Damage>();
    private BulletList _Bullets = new BulletList();

    //------------------------------------
    public BulletList Bullets { get { return _Bullets; } }

    //------------------------------------
    void Awake()
    {
        Instance = this;
        // Barrels are collected once here, so barrels created later are never tested, and broken
        // ones are removed from this list in Update.
        _Barrels = new List<Barrel>(FindObjectsOfType(typeof(Barrel)) as Barrel[]);
    }

    //------------------------------------
    void Update()
    {
        _Bullets.Tick();
        //확인
        for (int i = _ListDamage.Count - 1; i >= 0; --i)
        {
            var one = _ListDamage[i];
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet;
            // an entry switched off last frame, such as a heavy hit, is purged here.
            if (!one.Active || (Time.time >= one.TimeEnd) || (one.Owner.GetState() == MobileState.Death))
            {
                _ListDamage.RemoveAt(i);
            }
        }

        // Copied to an array before the loops, so this frame works on a fixed set of creatures.
        var arrayCreatures = RoundManager.Instance.GetCreatures().ToArray();

        foreach (var damage in _ListDamage)
        {
            if (!damage.Active)
            {
                continue;
            }
            foreach (var one in arrayCreatures)
            {
                CheckDamage(damage, one);
            }
            // The player is tested separately and only while alive; the owner and team tests in
            // CheckDamage keep a damage from hitting its own side.
            if (Player.Instance.GetState() != MobileState.Death)
                CheckDamage(damage, Player.Instance);

            if (damage.Owner.Type == MobileType.Player)
            {
                var point = damage.Owner.transform.position;
                for (int i = 0; i < _Barrels.Count; ++i)
                {
                    var barrel = _Barrels[i];
                    // A barrel breaks when it is closer than 5 units to the attacker and the
                    // weapon's own hit test accepts it.
                    if (Vector3.Distance(point, barrel.transform.position) < 5 &&
                        damage.Owner.CurWeapon.CheckWeaponHit(barrel, damage.IsFoot))
                    {
                        damage.Owner.Sound.PlayBarrelHit();
                        GUIGame.Instance.ComboHit();

                        var isBossFloor = RoundManager.Instance.IsBossFloor;
                        var curLocationDifficulty = RoundManager.Instance.CurLocation.Difficulty;
                        var floorNumber = RoundManager.Instance.GetFloorNumber();

                        bool isGivedGuaranteedDrop = false;
                        List<Item> itemsFromTutorial = null;
                        if (Tutorial.Active)
                        {
                            itemsFromTutorial = (List<Item>)Tutorial.SendMessage(TutorialMessage.BarrelDestroyed);
                        }
                        // The guaranteed drop happens once: outside the tutorial, on floor 2 of a
                        // difficulty-1 location, while the BarrelRare event is neither stored in
                        // GameData nor already completed this round.
                        if (!Tutorial.Active && curLocationDifficulty == 1 && floorNumber == 2 && !GameData.CheckEvent("BarrelRare")
                            && !RoundManager.Instance.CompleteEvents.Contains("BarrelRare"))
                        {
                            RoundManager.Instance.CompleteEvents.Add("BarrelRare");
                            isGivedGuaranteedDrop = true;
                        }

                        // Without a guarantee or tutorial items, half of all barrels drop nothing;
                        // the rest roll again below.
                        if (((UnityEngine.Random.value > 0.5f) || isGivedGuaranteedDrop) || (itemsFromTutorial != null))
                        {
                            var roll = UnityEngine.Random.value;
                            bool giveCoins = false;

                            // A second roll above 0.5 gives coins; at or below 0.5, the bands
                            // further down choose the reward.
                            if ((roll <= 0.5) || isGivedGuaranteedDrop || (itemsFromTutorial != null))
                            {
                                List<Item> drops = null;
                                if (itemsFromTutorial != null) {
                                    drops = itemsFromTutorial;
                                }
                                else if (isGivedGuaranteedDrop) {
									drops = Item.GetLootItems(true, false);
                                }
                                else
                                {
                                    // The bands are cumulative. A roll of 0.1 fails 0.005, 0.025
                                    // and 0.075 and lands on Rage. A roll of 0.02 at difficulty 2
                                    // outside a boss floor skips the first two bands and gives
                                    // Health. Rolls in (0.475, 0.5] leave drops null and giveCoins
                                    // false, so nothing is awarded.
                                    if (roll <= 0.005f && ((curLocationDifficulty < 2) || isBossFloor))
                                        drops = Item.GetLootItems(false, true);
                                    else if (roll <= 0.025f && ((curLocationDifficulty < 2) || isBossFloor))
                                        drops = Item.GetLootItems(true, false);
                                    else if (roll <= 0.075f)
                                        Bonus.AddBonus(Bonus.Reward.Health, barrel.transform.position, 1, "Barrel");
                                    else if (roll <= 0.125f)
                                        Bonus.AddBonus(Bonus.Reward.Rage, barrel.transform.position, 1, "Barrel");
                                    // equality is important
                                    else if (roll <= 0.145f)
                                        Bonus.AddBonus(Bonus.Reward.Ingot, barrel.transform.position, 1, "Barrel");
                                    else if (roll <= 0.475)
                                        drops = Item.GetLootItems(false, false);
                                }
                                // The bonus branches leave drops null, so no coins follow them; an
                                // empty item list turns into coins instead.
                                if (drops != null)
                                {
                                    if (drops.Count > 0)
                                    {
                                        // One item is picked uniformly; Random.Range with int
                                        // bounds excludes the upper bound.
                                        var name = drops[Random.Range(0, drops.Count)].Name;
                                        Bonus.AddBonus(Bonus.Reward.Item, barrel.transform.position, 1, "Barrel", name);
                                        var proto = Item.GetPrototype(name);
                                        // The drop statistic merges the round's location data with
                                        // the item's slot, rarity and name.
                                        AppMetr.TrackEvent("item_drop", RoundManager.Instance.LoactionDataForStatistics
                                            .Merge(new Dictionary<string, object> {
                                                {"type", proto.Slot},
                                                {"rarity", proto.Epic ? "epic" : (proto.Rare ? "rare" : "normal")},
                                                {"item_id", proto.Name}
                                        }));
                                    }
                                    else
                                        giveCoins = true;
                                }
                            }
                            else
                                giveCoins = true;
                            // The coin amount passed is the creatures' level.
                            if (giveCoins)
                                Bonus.AddBonus(Bonus.Reward.Coins, barrel.transform.position, RoundManager.Instance.GetCreaturesLevel(), "Barrel");
                        }
                        Object.Instantiate(Resources.Load("Effects/Barrel Destroy Effect"),
                            barrel.transform.position + Vector3.up * 0.3f, Quaternion.identity);
                        Object.Destroy(barrel.gameObject);
                        // Removing the barrel and stepping i back keeps the following barrel from
                        // being skipped.
                        _Barrels.RemoveAt(i);
                        --i;

                    }
                }

                var player = damage.Owner as Player;
                // During a Charge combo, every creature this damage has not hit still plays a
                // heavy hit animation, without losing health.
                if (player.ComboActive && (player.CurrentCombo.Attack == AttackType.Charge))
                {
                    foreach (var one in arrayCreatures)
                    {
                        if (!damage.DamagedTargets.Contains(one))
                        {
                            one.PlayHitAnim(player, AttackPower.Heavy);
                        }
                    }
                }
            }

            // Heavy damage is tested for one frame only: it is switched off here and removed on
            // the next Update.
            if (damage.Power == AttackPower.Heavy)
            {
                damage.Active = false;
            }
        }
    }

   

    //------------------------------------
    void CheckDamage(Damage damage, Mobile mob)
    {
        //스킵하는 조건
        if ((damage.Owner.Team == mob.Team) || (damage.Owner == mob) || damage.DamagedTargets.Contains(mob))
        {
            return;
        }

        // Light and Medium hits depend only on the weapon's hit test; Heavy hits skip it and use
        // distance below.
        if (damage.Power == AttackPower.Light || damage.Power == AttackPower.Medium)
        {
            //일단 통일시킴
            if (!damage.Owner.CurWeapon.CheckWeaponHit(mob, damage.IsFoot))
            {
                return;
            }
        }

        //헤비공격 체크
        float dangeRadius = Skills.DefaultDamageRadius;

        // Heavy hits are range checks from the owner's position. Player Dash and Charge combos
        // widen the range per skill level. Player combos of other types get no range check here,
        // and non-player owners, or players without a combo, use the plain default radius.
        if (damage.Power == AttackPower.Heavy)
        {
            float dist = Vector3.Distance(mob.Position, damage.Owner.Position);

            if ((damage.Owner.Type == MobileType.Player) && ((damage.Owner as Player).CurrentCombo != null))
            {
                var player = damage.Owner as Player;
                if (player.CurrentCombo.Attack == AttackType.Dash)
                {
                    dangeRadius += 1f * Skills.GetLevel(AttackType.Dash);

                    float dot = Vector3.Dot((mob.Position - damage.Owner.Position).normalized, damage.Owner.transform.forward);
                    float dotWidth = 2f / 3;

                    // Dash hits anything up to 3 units away in the front half, or up to radius
                    // plus 2 inside a cone of about 48 degrees either side of forward. For
                    // example, Dash level 2 adds 2, so the cone reaches the default radius plus 4.
                    if (!(((dist <= 3) && (dot >= 0))
                        || ((dist <= dangeRadius + 2) && (dot >= dotWidth))))
                    {
                        return;
                    }
                }
                else if (player.CurrentCombo.Attack == AttackType.Charge)
                {
                    // Charge widens a full circle around the player by one unit per skill level.
                    dangeRadius += 1f * Skills.GetLevel(AttackType.Charge);
                    if (dist > dangeRadius)
                    {
                        return;
                    }
                }
            }
            else
            {
                if (dist > dangeRadius)
                {
                    return;
                }
            }
        }

        DoDamage(damage, mob);
    }

    public void DoDamage(Damage damage, Mobile mob)
    {
        // The target is recorded first, so later checks of this damage skip it even when the
        // player's Attacked handler then stops the rest.
        damage.DamagedTargets.Add(mob);

        // Uses CalculateDamage, so defence never brings a hit below 1.
        int dmg = CalculateDamage(damage.DamageValue, mob.Defence);

        if (mob.Type == MobileType.Player)
        {
            (mob as Player).Attacked(damage);
            // If Attacked switched the damage off, the player takes no health loss or effects from
            // it.
            if (!damage.Active)
                return;
        }

        var hasIceDamage = damage.Owner.UsesIceWeapon;
        var isCritical = damage.Owner.CheckCriticalHit;

        // Criticals double the damage, so 8 becomes 16. A critical from an ice weapon subtracts no
        // health here and instead reaches IceHit with the critical flag.
        if (!isCritical || !hasIceDamage)
            mob.Health -= (dmg * (isCritical ? 2 : 1));

        if (mob.Type == MobileType.Creature)
        {
            GameStats.OnHit();
        }

        if (damage.Owner.Type == MobileType.Player)
        {
            if (damage.IsFoot)
                damage.Owner.Sound.PlayWeaponHit(WeaponType.None);
            else
                damage.Owner.Sound.PlayWeaponHit(damage.Owner.CurWeaponType);
        }

        //break enemy
        bool bBreakAttack = false;
        if (damage.BreakAttack)
        {
            // Against a big boss, a player's Charge or Dash combo always breaks its attack and
            // other combos break it 10% of the time; every other case always breaks.
            if ((mob.Type == MobileType.Creature) && ((mob as Creature).BigBoss) &&
                (damage.Owner.Type == MobileType.Player) && ((damage.Owner as Player).CurrentCombo != null))
            {
                AttackType attackType = (damage.Owner as Player).CurrentCombo.Attack;
                if (((attackType == AttackType.Charge) || (attackType == AttackType.Dash))
                    || (Random.value < 0.1f))
                    bBreakAttack = true;
            }
            else
                bBreakAttack = true;

            if (bBreakAttack)
            {
                bBreakAttack = true;
                mob.BreakAttack();
            }
        }

        if (hasIceDamage)
            mob.IceHit(isCritical && !damage.IsFoot);

        // The hit animation needs a target that is not stunned and not mid-attack, unless this hit
        // broke its attack.
        if (!mob.Stunned && ((!mob.IsAttack()) || bBreakAttack))
        {
            mob.PlayHitAnim(damage.Owner, damage.Power);
        }

        // Whenever health is at or below zero after this hit, a player owner gains the mob's
        // experience and 5 rage.
        if (mob.Health <= 0)
        {
            if (damage.Owner.Type == MobileType.Player)
            {
                var player = damage.Owner as Player;
                GUIGame.Instance.AddExperience(mob.Experience);
                player.Rage += 5;
            }
        }

        if (damage.Power == AttackPower.Light || damage.Power == AttackPower.Medium)
        {
            // Blood is skipped on frozen targets and for Heavy hits.
            if (!mob.Frozen)
                damage.Owner.CurWeapon.CreateBloodOnLastHit();
        }

        if (damage.Owner.Type == MobileType.Player)
        {
            GUIGame.Instance.ComboHit();
        }

        if (isCritical)
        {
            GUIGame.Instance.AddFlyMessage("[FF0000]Critical Hit!");
        }
    }

    /// <summary>
    /// Defence subtracts from damage but never below 1: 10 against 15 yields 1, and 20 against 5
    /// yields 15.
    /// </summary>
    public int CalculateDamage(int damageValue, int defenceValue)
    {
        return Mathf.Max(damageValue - defenceValue, 1);
    }

    //------------------------------------
    public void DeactivateDamage(Mobile mob)
    {
        // Switched-off entries stop being tested at once and stay in the list until the next
        // Update removes them.
        foreach (var one in _ListDamage)
        {
            if (one.Owner == mob)
            {
                one.Active = false;
            }
        }
    }

    //------------------------------------
    public void CreateDamage(Mobile owner, int damage, bool breakAttack, float duration, AttackPower power, bool isFoot, string shootData)
    {
        // Shots carry the Damage with them and staff casts discard it; only other weapons register
        // it for the per-frame checks.
        Damage newDamage = new Damage(owner, damage, duration,
            breakAttack, power, isFoot);

        if (shootData != null)
        {
            owner.CurWeapon.Shoot(shootData, newDamage);
        }
        else if (owner.CurWeaponType == WeaponType.Staff)
        {
            owner.CurWeapon.Cast();
        }
        else
        {
            _ListDamage.Add(newDamage);
        }
    }

    public void InstantDamage(Mobile target, int damage)
    {
        // Bypasses defence, the minimum of 1, criticals and hit tracking.
        target.Health -= damage;
    }
}
