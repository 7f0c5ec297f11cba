/*
 * Keeps bullets alive and ticks them, dropping each one whose Tick reports it finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletList
{
	private List<Bullet> _BulletList = new List<Bullet>();

	public void AddBullet(Mobile owner, Vector3 startPos, Vector3 targetPos, Mobile target, int targetsCount, float damageRadius,
		float speed, string[] effects, DamageSystem.Damage damage)
	{
		_BulletList.Add(new Bullet(owner, startPos, targetPos, target, targetsCount, damageRadius, speed, effects, damage));
	}
	
	public void Tick()
	{
		// Walking backwards keeps RemoveAt from skipping the element after a removed one.
		for (int i = _BulletList.Count - 1; i >= 0; --i)
		{
			Bullet bullet = _BulletList[i];
			if(bullet.Tick())
				_BulletList.RemoveAt(i);
		}
	}
}
