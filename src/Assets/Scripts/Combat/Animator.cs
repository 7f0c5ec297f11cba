/*
 * Plays a character's animations by state, with a matching nested model kept in step, and times
 * the hit and effect events attached to each clip. PlayAnimState maps a state to a clip name,
 * taking a random variant where there are several, and PlayAnim applies the clip's speed from
 * AnimData to both models. PlayAnim returns the real playback time so callers can time later
 * steps. It also starts one coroutine per hit or effect event, scaling each event's times by the
 * same speed. Init must run before anything is played, and StopAnimEvents cancels pending events
 * and ends effects still on screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class Animator : MonoBehaviour 
{
	private Mobile _Owner;
	private Animation _Animation;
	
	private Animator _NestedAnimator;
	public Animator NestedAnimator { get { return _NestedAnimator; } set { _NestedAnimator = value; } }

	public AnimDescr DefDescr = new AnimDescr("spawn", "idle", "walk", "attack", "on_hit", "death");

	/// <summary>
	/// Effect objects started by ProcessEffectEvent whose end time has not come yet; StopAnimEvents
	/// ends whatever is still listed here.
	/// </summary>
	private List<GameObject> _ActiveEffects = new List<GameObject>();

	/// <summary>
	/// Must be called before any play or stop method, since _Owner and _Animation are used without
	/// null checks.
	/// </summary>
	public void Init(Mobile owner, Animation animation)
	{
		_Owner = owner;
		_Animation = animation;
	}
	
	/// <summary>
	/// Returns the playback time in seconds, or 0 when the state has no clip name. Idle and walk
	/// names get the owner's weapon prefix; death, hit, spawn and attack names are used as they
	/// are.
	/// </summary>
	public float PlayAnimState(AnimState state)
	{
		string animName = string.Empty;
		bool useCrossFade = true;
		switch (state)
		{
			case AnimState.Idle:
			{
				if (DefDescr.IdleName != string.Empty)
					animName = _Owner.CurWeaponAnimPrefix + DefDescr.IdleName;
			}
			break;
			case AnimState.Walk:
			{
				if (DefDescr.WalkNames.Length > 0)
					animName = _Owner.CurWeaponAnimPrefix + DefDescr.WalkNames[UnityEngine.Random.Range(0, DefDescr.WalkNames.Length)];
			}
			break;
			case AnimState.Death:
			{
				if (DefDescr.DeathName != string.Empty)
					animName = DefDescr.DeathName;
			}
			break;
			case AnimState.Hit:
			{
				if (DefDescr.HitNames.Length > 0)
					animName = DefDescr.HitNames[UnityEngine.Random.Range(0, DefDescr.HitNames.Length)];
			}
			break;
			case AnimState.Spawn:
			{
				if (DefDescr.SpawnName != string.Empty)
					animName = DefDescr.SpawnName;
				// Spawn starts at once, with no blend from whatever was playing before.
				useCrossFade = false;
			}
			break;
			case AnimState.Attack:
			{
				if (DefDescr.AttackNames.Length > 0)
					animName = DefDescr.AttackNames[UnityEngine.Random.Range(0, DefDescr.AttackNames.Length)];
			}
			break;
		}
		
		if (animName != string.Empty)
			return PlayAnim(animName, useCrossFade);
		
		return 0;
	}

	/// <summary>
	/// Clamps the hit index to the last hit name: with 3 names, num 5 plays index 2. With no hit
	/// names the index becomes -1, and a negative num also returns 0.
	/// </summary>
	public float PlayHit(int num)
	{
		int index = num;
		if (index >= DefDescr.HitNames.Length)
			index = DefDescr.HitNames.Length - 1;

		if (index >= 0 && _Animation[DefDescr.HitNames[index]] != null)
			return PlayAnim(DefDescr.HitNames[index], true);

		return 0;
	}

	public float PlayAnim(string animName, bool useCrossFade)
	{	
		// Events are scheduled before the clip lookup, so they start even when this model has no
		// state for the clip.
		ActivateAnimEvents(animName);
		
		AnimationState state = _Animation[animName];
		if (state == null)
			return 0;

		AnimData data = AnimData.Get(animName);
		if (data != null)
		{
			// The nested model gets the same speed, and the event coroutines divide by this speed,
			// so the models and events stay in sync.
			state.speed = data.Speed;
			if (_NestedAnimator != null)
				_NestedAnimator._Animation[animName].speed = data.Speed;
		}

		if (useCrossFade)
			AllModelCrossFade(animName, 0.2f);
		else
			AllModelPlay(animName);

		// For example, a 2 s clip at speed 1.25 returns 1.6 s.
		return state.length / state.speed;
	}

	public void StopAnim()
	{
		_Animation.Stop();
		if (_NestedAnimator != null)
		{
			_NestedAnimator._Animation.Stop();
			_Owner.FixTransformPosition();
		}
	}

	private void AllModelCrossFade(string name, float delta)
	{
		_Animation.CrossFade(name, delta);
		if (_NestedAnimator != null)
		{
			// The nested model switches at once with StopAll instead of blending.
			_NestedAnimator._Animation.Play(name, PlayMode.StopAll);
			_Owner.FixTransformPosition();
		}
	}

	private void AllModelPlay(string name)
	{
		_Animation.Play(name);
		if (_NestedAnimator != null)
		{
			_NestedAnimator._Animation.Play(name, PlayMode.StopAll);
			_Owner.FixTransformPosition();
		}
	}

	private void ActivateAnimEvents(string animName)
	{
		AnimData animData = AnimData.Get(animName);
		if (animData != null)
		{
			if (animData.HitEvents != null)
			{
				foreach (AnimHitEvent hitEvent in animData.HitEvents)
					StartCoroutine(ProcessHitEvent(hitEvent, animData));
			}
			if (animData.EffectEvents != null)
			{
				foreach (AnimEffectEvent effectEvent in animData.EffectEvents)
				{
					// An effect plays when it has no weapon filter, when the owner has no weapon
					// name, or when the filter lists the current weapon.
					if (effectEvent.Weapons == null || _Owner.CurWeaponName == null || effectEvent.Weapons.Contains(_Owner.CurWeaponName))
						StartCoroutine(ProcessEffectEvent(effectEvent, animData));
				}
			}
		}
	}

	/// <summary>
	/// Effects are ended here first, because StopAllCoroutines below kills the coroutines that
	/// would otherwise end them.
	/// </summary>
	public void StopAnimEvents()
	{
		foreach (GameObject effect in _ActiveEffects)
			_Owner.AnimEndEffect(effect);
		_ActiveEffects.Clear();

		StopAllCoroutines();
	}

	private IEnumerator ProcessHitEvent(AnimHitEvent e, AnimData animData)
	{
		// Times are in clip time: StartTime 0.6 at speed 2 waits 0.3 s.
		yield return new WaitForSeconds(e.StartTime / animData.Speed);
		_Owner.ActivateWeaponHit((e.EndTime - e.StartTime) / animData.Speed, e.Power, e.IsFoot, e.ShootData);
	}

	private IEnumerator ProcessEffectEvent(AnimEffectEvent e, AnimData animData)
	{
		yield return new WaitForSeconds(e.StartTime / animData.Speed);

		// Quake and SlowMo go to the camera and leave no object behind, so they end here without
		// using _ActiveEffects. Quake power comes from the first node and defaults to 1.
		if (e.EffectName == "Quake")
		{
			float power = 1.0f;
			if (e.EffectNodes.Length > 0)
				power = float.Parse(e.EffectNodes[0], System.Globalization.CultureInfo.InvariantCulture);
			CameraControl.Instance.BeginQuakeEffect((e.EndTime - e.StartTime) / animData.Speed, power);
			yield break;
		}

		if (e.EffectName == "SlowMo")
		{
			CameraControl.Instance.SlowMotion(float.Parse(e.EffectNodes[0], System.Globalization.CultureInfo.InvariantCulture), (e.EndTime - e.StartTime) / animData.Speed);
			yield break;
		}

		GameObject effect = _Owner.AnimStartEffect(e.EffectName, e.EffectNodes);
		if (effect == null)
			yield break;
		// Tracked so StopAnimEvents can end the effect if this coroutine is stopped before its end
		// time.
		_ActiveEffects.Add(effect);

		yield return new WaitForSeconds((e.EndTime - e.StartTime) / animData.Speed);
		_ActiveEffects.Remove(effect);
		_Owner.AnimEndEffect(effect);
	}
}
