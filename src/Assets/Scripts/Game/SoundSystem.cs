/*
 * Plays one-shot sound effects chosen at random from clip arrays assigned in the inspector,
 * grouped by weapon, hit, spawn, voice, bonus and barrel events. Awake makes sure the object has
 * an AudioSource, which every Play method uses through the component's audio property. Each call
 * picks one clip uniformly and plays nothing when its array is empty.
 */
using UnityEngine;


public class SoundSystem : MonoBehaviour
{
	public AudioClip[] WeaponNative;
	public AudioClip[] WeaponSword;
	public AudioClip[] WeaponHammer;
	
	public AudioClip[] WeaponNativeHit;
	public AudioClip[] WeaponSwordHit;
	public AudioClip[] WeaponHammerHit;
	
	public AudioClip[] Spawn;
	
	public AudioClip[] DeathVoice;
	public AudioClip[] OnHitVoice;
	public AudioClip[] HitOnGround;
	public AudioClip[] AttackVoice;
	public AudioClip[] WalkVoice;
	
	public AudioClip[] Bonus;

	public AudioClip[] BarrelHit;


	void Awake()
	{
		// Added here so the Play methods, which call audio.PlayOneShot, have a source to play
		// through.
		if( audio == null )
		{
			gameObject.AddComponent<AudioSource>();
		}
	}


	/// <summary>
	/// Maps the weapon to its swing clips. Weapon types other than None, Sword and Hammer leave
	/// clips null and play nothing.
	/// </summary>
	public void PlayWeapon( WeaponType weapon )
	{
		AudioClip[] clips = null;

		switch( weapon )
		{
			case WeaponType.None 	: clips = WeaponNative; break;
			case WeaponType.Sword 	: clips = WeaponSword; break;
			case WeaponType.Hammer 	: clips = WeaponHammer; break;
		}
		
		if( clips != null && clips.Length > 0 )
		{
			// Random.Range with integer bounds excludes the upper bound, so the index runs from 0
			// to Length - 1.
			audio.PlayOneShot( clips[Random.Range(0,clips.Length)] );
		}
	}
	
	
	public void PlayWeaponHit( WeaponType weapon )
	{
		AudioClip[] clips = null;
		
		switch( weapon )
		{
		case WeaponType.None 	: clips = WeaponNativeHit; break;
		case WeaponType.Sword 	: clips = WeaponSwordHit; break;
		case WeaponType.Hammer 	: clips = WeaponHammerHit; break;
		}
		
		if( clips != null && clips.Length > 0 )
		{
			audio.PlayOneShot( clips[Random.Range(0,clips.Length)] );
		}
	}


	public void PlaySpawn()
	{
		if( Spawn != null && Spawn.Length > 0 )
		{
			audio.PlayOneShot( Spawn[Random.Range(0,Spawn.Length)] );
		}
	}
	
	
	/// <summary>
	/// Unlike the weapon and spawn methods, this and the following methods test only Length, so
	/// their arrays must be assigned.
	/// </summary>
	public void PlayDeathVoice()
	{
		if (DeathVoice.Length > 0)
		{
			audio.PlayOneShot(DeathVoice[Random.Range(0, DeathVoice.Length)]);
		}
	}
	
	
	public void PlayOnHitVoice()
	{
		if( OnHitVoice.Length > 0 )
		{
			audio.PlayOneShot( OnHitVoice[Random.Range(0,OnHitVoice.Length)] );
		}
	}
	

	public void PlayHitOnGround()
	{
		if( HitOnGround.Length > 0 )
		{
			audio.PlayOneShot( HitOnGround[Random.Range(0,HitOnGround.Length)] );
		}
	}
	
	
	public void PlayAttackVoice()
	{
		if( AttackVoice.Length > 0 )
		{
			audio.PlayOneShot( AttackVoice[Random.Range(0,AttackVoice.Length)] );
		}
	}


	public void PlayWalkVoice()
	{
		if( WalkVoice.Length > 0 )
		{
			audio.PlayOneShot( WalkVoice[Random.Range(0,WalkVoice.Length)] );
		}
	}
	
	
	public void PlayBonus()
	{
		if( Bonus.Length > 0 )
		{
			audio.PlayOneShot( Bonus[Random.Range(0,Bonus.Length)] );
		}
	}
	

	public void PlayBarrelHit()
	{
		if( BarrelHit.Length > 0 )
		{
			audio.PlayOneShot( BarrelHit[Random.Range(0,BarrelHit.Length)] );
		}
	}
}
