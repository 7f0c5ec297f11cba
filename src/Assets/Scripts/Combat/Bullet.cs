/*
 * A projectile that moves one step each time Tick is called. With a target it homes on a fixed
 * offset from that target; without one it flies straight and raycasts against the "Player" layer.
 * On a hit it spawns hit effects and damages the Mobile that was hit. When a damage radius is set,
 * it also damages live same-team creatures within that radius. While its target count lasts, it
 * can jump to the nearest creature it has not hit yet. Tick returns true once the bullet is
 * finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bullet
{
	private GameObject _Model;
	private Mobile _Owner;
	private Mobile _Target;
	/// <summary>
	/// Offset from the target's position to the aim point, so homing follows a moving target at the
	/// same spot.
	/// </summary>
	private Vector3 _TargetOffset;
	private Vector3 _SpeedVector;
	private float _Speed;
	private string[] _EffectsFly;
	private string[] _EffectsStart;
	private string[] _EffectsHit;
	private int _TargetsCount;
	private float _DamageRadius;

	/// <summary>
	/// Creatures already struck; chaining skips them, so a chain never goes back to an earlier
	/// target.
	/// </summary>
	private List<Mobile> _PrevTargets = new List<Mobile>();

	private float _StartTime;
	private bool _Static;
	private DamageSystem.Damage _Damage;
	
	public Bullet(Mobile owner, Vector3 startPos, Vector3 targetPos, Mobile target, int targetsCount, float damageRadius,
		float speed, string[] effects, DamageSystem.Damage damage)
	{
		_Owner = owner;
		_Target = target;
		_TargetOffset = _Target != null ? targetPos - target.Position : Vector3.zero;
		_SpeedVector = (targetPos - startPos).normalized;
		_Speed = speed;
		// effects needs at least three entries: fly, start and hit. Each is a comma-separated list
		// of resource names, and empty entries are dropped, so "a,,b" gives {a, b}.
		_EffectsFly = effects[0].Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
		_EffectsStart = effects[1].Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
		_EffectsHit = effects[2].Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
		_TargetsCount = targetsCount;
		if (_Target != null)
			_PrevTargets.Add(_Target);
		_DamageRadius = damageRadius;
		_StartTime = Time.time;
		_Static = false;
		_Damage = damage;

		if (_EffectsFly.Length > 0)
		{
			// The first fly effect is the visible bullet; with none, an empty GameObject carries
			// the position.
			_Model = CreateEffect(_EffectsFly[0], startPos);
			_Static = false;
		}
		else
		{
			_Model = new GameObject("DummyBullet");
			_Model.transform.position = startPos;
		}

		foreach (string effectStart in _EffectsStart)
			CreateEffect(effectStart, _Model.transform.position);
	}

	public bool Tick()
	{
		// While the game is paused the bullet stays alive and does not move.
		if (Time.timeScale == 0)
			return false;

		if (_Model == null)
			return true;

		GameObject hit = null;

		if (!_Static)
		{
			if (_Target != null)
				_SpeedVector = ((_Target.Position + _TargetOffset) - _Model.transform.position).normalized;
			
			Vector3 prevPos = _Model.transform.position;
			float step = _Speed * Time.deltaTime;
			_Model.transform.position += _SpeedVector * step;
			
			if (_Target == null)
			{
				// The ray covers only this tick's travel, so a fast bullet cannot pass through a
				// collider between frames. For example, speed 30 with deltaTime 0.02 casts 0.6
				// units.
				if (step > 0)
				{
					int layerMask = (1 << LayerMask.NameToLayer("Player"));
					RaycastHit outHit;
					if (Physics.Raycast(prevPos, _SpeedVector, out outHit, step, layerMask))
						hit = outHit.transform.gameObject;
				}
			}
			else
			{
				// A homing bullet hits when its position falls inside the target's collider
				// bounds.
				Bounds bounds = _Target.collider.bounds;
				if (bounds.Contains(_Model.transform.position))
					hit = _Target.gameObject;
			}
		}
		else
		{
			if (Time.time - _StartTime >= 0.5f)
				hit = _Target.gameObject;
		}

		// Touching its own owner does not count as a hit, so the bullet keeps flying.
		if (hit != null && hit != _Owner.gameObject)
		{
			Vector3 posHit = !_Static ? _Model.transform.position : _Target.Position + _TargetOffset;
			foreach (string effectHit in _EffectsHit)
				CreateEffect(effectHit, posHit);

			Mobile mobile = hit.GetComponent<Mobile>();
			if (mobile != null)
			{
				DamageSystem.Instance.DoDamage(_Damage, mobile);
				if (!mobile.IsAttack())
					mobile.PlayHitAnim(_Owner, AttackPower.Medium);

				// Splash damage reaches live creatures on the struck mobile's team within the
				// radius of the hit point; the mobile struck directly is left out because it was
				// already damaged.
				if (_DamageRadius > 0)
				{
					foreach (Creature creature in Object.FindObjectsOfType(typeof(Creature)))
					{
						if (Vector3.Distance(creature.Position, posHit) <= _DamageRadius 
							&& creature != mobile && creature.Team == mobile.Team && creature.GetState() != MobileState.Death)
						{
							DamageSystem.Instance.DoDamage(_Damage, creature);
							if (!creature.IsAttack())
								creature.PlayHitAnim(mobile, AttackPower.Medium);
						}
					}
				}
			}
			
			Object.Destroy(_Model);
			
			// Decrements the remaining count, so targetsCount 3 allows two more jumps. Only homing
			// bullets chain.
			if (--_TargetsCount > 0 && _Target != null)
			{
				Creature nearestCreature = null;
				float min = 0.0f;
				foreach (Creature creature in Object.FindObjectsOfType(typeof(Creature)))
				{
					if (creature.Team != _Target.Team || creature.GetState() == MobileState.Death || _PrevTargets.Contains(creature))
						continue;

					float distance = Vector3.Distance(creature.Position, posHit);
					if (nearestCreature == null || distance < min)
					{
						nearestCreature = creature;
						min = distance;
					}
				}

				// The chain continues only if the nearest candidate is under 5 units from the hit
				// point; otherwise the bullet finishes.
				if (nearestCreature != null && min < 5.0f)
				{
					_Target = nearestCreature;
					_PrevTargets.Add(_Target);
					Vector3 shootPos = _Target.GenerateShootPosition();
					_TargetOffset = _Target != null ? shootPos - _Target.Position : Vector3.zero;
					_SpeedVector = (shootPos - posHit).normalized;
					_StartTime = Time.time;
					if (_EffectsFly.Length > 0)
					{
						// Chained legs use the second fly effect when one is listed.
						_Model = CreateEffect(_EffectsFly.Length > 1 ? _EffectsFly[1] : _EffectsFly[0], posHit);
						_Static = false;
					}
					else
					{
						_Model = new GameObject("DummyBullet");
						_Model.transform.position = posHit;
					}

					return false;
				}
			}
			
			return true;
		}
		
		return false;
	}

	private GameObject CreateEffect(string effectName, Vector3 pos)
	{
		// effectName is a Resources path; the prefab's own rotation is kept.
		GameObject prefab = (GameObject)Resources.Load(effectName);
		GameObject effect = (GameObject)Object.Instantiate(prefab, pos, prefab.transform.rotation);
		return effect;
	}
}
