/*
 * Runs a mobile's death. Die reports creatures to the RoundManager, picks one of three visuals,
 * disables the CharacterController and spawns rewards. Update later plays the destroy effects and
 * removes the object. A frozen mobile loses its skinned mesh and weapon models and is removed
 * after 2 seconds. Otherwise a ragdoll prefab named after the object replaces the body if one
 * exists; if not, the death animation plays with a delayed death voice.
 */
using System.Collections.Generic;
using UnityEngine;

public class DieManager : MonoBehaviour
{
    /// <summary>
    /// Seconds from Die until removal; frozen deaths shorten this to 2.
    /// </summary>
    public const float DestroyTime = 5.0f;

    /// <summary>
    /// Update does nothing until Die sets this.
    /// </summary>
    bool _Active;
    float _TimeDestroy;

    /// <summary>
    /// Ensures the destroy effects spawn only once.
    /// </summary>
    bool _Effect;

    Mobile _Owner;

    /// <summary>
    /// Weapon models taken over from the weapon in Die; this component destroys them at the end.
    /// </summary>
    List<GameObject> _WeaponModels;
    GameObject _Ragdoll;

    //---------------------
    void Awake()
    {
        _Owner = gameObject.GetComponent<Mobile>();
    }

    //---------------------
    void PlayDeadSound()
    {
        _Owner.GetComponent<SoundSystem>().PlayDeathVoice();
    }

    //---------------------
    public void Die()
    {
        if (_Owner is Creature)
        {
            RoundManager.Instance.DeathCreature(_Owner as Creature);
        }

        _Active = true;

        _TimeDestroy = Time.time + DestroyTime;


        // The ragdoll prefab is looked up by the game object's name; if none is found, the
        // animation branch runs.
        GameObject ragdollResource = (GameObject)Resources.Load("Creatures/Ragdolls/" + name);

        _WeaponModels = new List<GameObject>(_Owner.CurWeapon.Models);
        // Clearing the weapon's list hands ownership of the models to this component.
        _Owner.CurWeapon.Models.Clear();


        if (_Owner.Frozen)
        {
            Destroy(_Owner.Model.GetComponentInChildren<SkinnedMeshRenderer>().gameObject);
            foreach (var one in _WeaponModels)
            {
                Destroy(one.gameObject);
            }
            _WeaponModels.Clear();

            _TimeDestroy = Time.time + 2.0f;
        }
        else if (ragdollResource != null)
        {
            // Half the time, the weapon models get physics and a wider, taller collider, move
            // under Decorations, and are pushed away from the player with a hundredth of the fall
            // force.
            bool dropWeapons = (Random.value < 0.5f);
            if (dropWeapons)
            {
                foreach (var one in _WeaponModels)
                {
                    one.AddComponent<Rigidbody>();
                    one.layer = LayerMask.NameToLayer("Ragdoll");
                    one.transform.parent = RoundManager.Instance.Decorations.transform;
                    var bc = one.AddComponent<BoxCollider>();
                    Vector3 vSize = bc.size;
                    vSize.y += 0.04f;
                    vSize.x *= 2;
                    bc.size = vSize;
                    Vector3 force = one.transform.position - Player.Instance.Position;
                    force.y += 1;
                    force.Normalize();
                    force = force * GetFallForce() / 100;
                    one.rigidbody.AddForce(force, ForceMode.Impulse);
                }
            }
            _Ragdoll = (GameObject)Instantiate(ragdollResource, transform.position, transform.rotation);
            _Ragdoll.name = name + "(Ragdoll)";
            Weapon.DestroyAttackPoints(_Ragdoll.transform, dropWeapons);

            Vector3 velocity = Vector3.zero;
            // Takes the rigidbody's velocity if there is one, otherwise the CharacterController's,
            // so the ragdoll continues the body's motion.
            if (rigidbody != null)
            {
                velocity = rigidbody.velocity;
            }
            else
            {
                velocity = GetComponent<CharacterController>().velocity;
            }
            Utils.CopyTransformsRecurse(transform, _Ragdoll.transform, velocity);

            // The original's renderers and colliders are turned off so only the ragdoll shows and
            // collides.
            Utils.EnableRenderes(transform, false);
            Utils.EnableColliders(transform, false);

            // The push points away from the player, tilted upward by adding 1 to y before
            // normalising.
            Vector3 force2 = _Ragdoll.transform.position - Player.Instance.Position;
            force2.y += 1;
            force2.Normalize();
            force2 *= GetFallForce();
            _Ragdoll.rigidbody.AddForce(force2, ForceMode.Impulse);
            // Parented to this object, so the ragdoll is destroyed along with it.
            _Ragdoll.transform.parent = transform;
        }
        else
        {
            _Owner.BreakAttack();
            _Owner.Anim.PlayAnimState(AnimState.Death);
            Invoke("PlayDeadSound", 2.0f);
        }

        GetComponent<CharacterController>().enabled = false;

        GenerateBonus();
    }

    //---------------------
    void Update()
    {
        if (!_Active)
        {
            return;
        }

        // Effects spawn 0.3 seconds before removal, 0.2 units above the ragdoll if there is one,
        // otherwise above the owner's TransformPosition.
        if (!_Effect && Time.time >= _TimeDestroy - 0.3f)
        {
            _Effect = true;

            Transform trans = _Ragdoll != null ? _Ragdoll.transform : _Owner.TransformPosition;

            GameObject destroyEffect = (GameObject)Instantiate(
                Resources.Load("Effects/Destroy", typeof(GameObject)));
            destroyEffect.transform.position = new Vector3(trans.position.x, trans.position.y + 0.2f, trans.position.z);

            GameObject soulEffect = (GameObject)Instantiate(
                Resources.Load("Effects/Destroy Soul", typeof(GameObject)));
            soulEffect.transform.position = new Vector3(destroyEffect.transform.position.x,
                destroyEffect.transform.position.y, destroyEffect.transform.position.z);

        }

        if (Time.time >= _TimeDestroy)
        {
            //ждем фейд
            foreach (var one in _WeaponModels)
            {
                Destroy(one);
            }
            _WeaponModels.Clear();

            // In multiplayer, only the instance whose networkView is owned locally calls
            // Network.Destroy.
            if (Multiplayer.IsActive)
            {
                if (networkView.isMine)
                {
                    Network.Destroy(gameObject);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    //---------------------
    float GetFallForce()
    {
        const float calcDefault = 200;

        float calc = calcDefault;

        // The base force of 200 grows with the last health loss beyond 25: a change of -50 adds 10
        // for a total of 210, and losses of 500 or more reach the 300 cap.
        if (_Owner.LastHealthChange < -25f)
        {
            calc += (-(float)_Owner.LastHealthChange / 25f) * 5.0f;
        }
        return Mathf.Clamp(calc, 0f, 300);
    }

    void GenerateBonus()
    {
        // Rewards spawn at the ragdoll when there is one, and only creatures get any.
        var point = _Ragdoll != null ? _Ragdoll.transform.position : _Owner.TransformPosition.position;
        if (_Owner.Type == MobileType.Creature)
	        {
            Creature cr = (Creature)_Owner;

            // Big bosses always drop an ingot. The 5 badges come only while the BB_ event for this
            // SpawnID is not stored, and that event is then marked complete for the round.
            if (cr.BigBoss)
            {
                Bonus.AddBonus(Bonus.Reward.Ingot, point, 1, "Big boss " + _Owner.name);
                if (!GameData.CheckEvent("BB_" + cr.SpawnID))
                {
                    RoundManager.Instance.CompleteEvents.Add("BB_" + cr.SpawnID);
                    Bonus.AddBonus(Bonus.Reward.Badges, point, 5, "Big boss " + _Owner.name);
                }

                // The clover needs the Dungeon location, floor 3 and PromoActionIndex 0;
                // ProcessEvent is reached only when those hold, and it must also return true.
                if (RoundManager.Instance.GetLocationName() == "Dungeon" && RoundManager.Instance.GetFloorNumber() == 3 &&
                    GameData.PromoActionIndex == 0 &&
                    GameData.ProcessEvent("DropClover"))
                {
                    Bonus.AddBonus(Bonus.Reward.Clover, point, 1, "Big boss " + _Owner.name);
                }

                if(GameData.ProcessEvent("RateApp_"+cr.SpawnID))
					GUIGame.Instance.RateAppOnEndLevel = true;
            }
            else if (cr.MiniBoss)
            {
                // A mini boss gives 1 badge while its MB_ event is not stored, and three times its
                // coins after that.
                if (!GameData.CheckEvent("MB_" + cr.SpawnID))
                {
                    RoundManager.Instance.CompleteEvents.Add("MB_" + cr.SpawnID);
                    Bonus.AddBonus(Bonus.Reward.Badges, point, 1, "Mini boss " + _Owner.name);
                }
                else
				{
					Bonus.AddBonus(Bonus.Reward.Coins, point, _Owner.Coins * 3, "Mini boss " + _Owner.name);
				}
            }
            else
            {
                // Ordinary creatures drop their coins 40% of the time.
                if (Random.value < 0.4f)
                    Bonus.AddBonus(Bonus.Reward.Coins, point,
                        _Owner.Coins, "Creature " + _Owner.name);
            }
        }
    }
}
