/*
 * Maps a GameObject to its Entity, either directly or through an EntityChild's Parent, and returns
 * null when neither is present.
 */
using UnityEngine;

public class Entity : MonoBehaviour
{
	public static Entity FindEntity(GameObject go)
	{
		Entity entity = go.GetComponent<Entity>();
		if (entity == null)
		{
			EntityChild child = go.GetComponent<EntityChild>();
			if (child != null)
				entity = child.Parent;
		}
		return entity;
	}
}
