/*
 * UnitAttack holds an attack clip name and the optional end clip that AnimData lists for it. It
 * prefixes both with the player's weapon prefix and reads their durations from the player's
 * animation states. UnitCombo chains attacks in order and turns elapsed combo time into the
 * current attack index.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitAttack
{
	private string _AnimName;
	private string _AnimNameEnd;
	private bool _IsInfinity;
	
	public UnitAttack(string animName) : this(animName, false)
	{
	}
    public UnitAttack(string animName, bool isInfinity)
    {
		_AnimName = animName;
		_AnimNameEnd = null;
		_IsInfinity = isInfinity;
		AnimData data = AnimData.Get(_AnimName);
		if (data != null)
			_AnimNameEnd = data.AnimEnd;
    }
	public string GetAnimName(Player player)
	{
		return player.CurWeaponAnimPrefix + _AnimName;
	}
	public string GetAnimNameEnd(Player player)
	{
		if (_AnimNameEnd == null)
			return null;
		return player.CurWeaponAnimPrefix + _AnimNameEnd;
	}
	public float GetTimeout(Player player)
	{
		// An infinite attack reports a huge timeout, so GetIndex never moves past it by time
		// alone.
		if (_IsInfinity)
			return 1000000;
		
		AnimationState state = player.Anim.animation[player.CurWeaponAnimPrefix + _AnimName];
		return state.length / state.speed;
	}
	public float GetTimeoutEnd(Player player)
	{
		if (_AnimNameEnd == null)
			return 0;

		AnimationState state = player.Anim.animation[player.CurWeaponAnimPrefix + _AnimNameEnd];
		return state.length / state.speed;
	}
}
	
public class UnitCombo
{
	private List<UnitAttack> _ListAttack = new List<UnitAttack>();
	
	private AttackType _AttackType;
	public AttackType Attack { get { return _AttackType; } }
	
	public bool AutoContinue = true;

	public UnitCombo (AttackType type)
	{
		_AttackType = type;
	}
	
	public UnitAttack GetAttack(int indexHit)
	{
		return _ListAttack[indexHit];
	}
	
	public string GetAnimName(int indexHit, Player player)
	{
		return _ListAttack[indexHit].GetAnimName(player);
	}
	
	public string GetAnimNameEnd(int indexHit, Player player)
	{
		return _ListAttack[indexHit].GetAnimNameEnd(player);
	}

	public int GetAttackCount()
	{
		return _ListAttack.Count;
	}

	public void AddAttack(UnitAttack attack)
	{
		_ListAttack.Add(attack);
	}
	
	/// <summary>
	/// Cumulative: durations 0.5, 0.7 and 0.4 give 1.2 for index 1.
	/// </summary>
	public float GetTimeout(int index, Player player)
	{
		float timeout = 0;
		for (int i = 0; i <= index; ++i)
			timeout += _ListAttack[i].GetTimeout(player);
		return timeout;
	}
	
	public float GetTimeoutEnd(int index, Player player)
	{
		return _ListAttack[index].GetTimeoutEnd(player);
	}

	/// <summary>
	/// With durations 0.5, 0.7 and 0.4, time 1.0 gives index 1, because 0.5 is not above 1.0 but
	/// 1.2 is. Times past the total stay on the last attack, and an empty combo returns -1.
	/// </summary>
	public int GetIndex(float time, Player player)
	{
		int index = 0;
		float timeout = 0;
		foreach (UnitAttack attack in _ListAttack)
		{
			timeout += attack.GetTimeout(player);
			if (timeout > time)
				return index;
			++index;
		}
		return _ListAttack.Count - 1;
	}
}
