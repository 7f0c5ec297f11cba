/*
 * Marks an object as part of the Entity held in Parent, which FindEntity follows.
 */
using UnityEngine;

public class EntityChild : MonoBehaviour
{
	public Entity Parent;
}
