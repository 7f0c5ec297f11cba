/*
 * Pushes an optional rigidbody away from a collision point with a small explosion force.
 */
using UnityEngine;

public class Decoration : Entity
{
	public Rigidbody CollideRigidbody;
	
	public void Collide(Vector3 point)
	{
		if (CollideRigidbody != null)
			CollideRigidbody.AddExplosionForce(1f, point, 1f);
	}
}
