/*
 * Keeps at most five ground-effect objects in the level and fades out the older ones.
 * AddGroundEffect spawns each new one at a mobile's position and moves the oldest into a fading
 * list once five exist. Update then lowers the alpha of every fading object's material each frame
 * and destroys the object when it reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelEffects : MonoBehaviour
{
	private List<GameObject> _ListGoundEffect = new List<GameObject>();
	private List<GameObject> _ListGoundEffectDestroy = new List<GameObject>();
	private int _IncDeltaY;
	public static LevelEffects Instance;

	// Use this for initialization
	void Awake() 
	{
		Instance = this;	
	}
	
	public void AddGroundEffect(Mobile owner)
	{
		// Each new object past the fifth pushes the oldest into the fading list, so the live list
		// never holds more than five.
		if(_ListGoundEffect.Count == 5)
		{
			_ListGoundEffectDestroy.Add(_ListGoundEffect[0]);
			_ListGoundEffect.RemoveAt(0);
		}

		// The offset cycles through 0, 1, 2, 3, raising spawns by 0 to 0.003 units so overlapping
		// effects do not sit at the same height.
		if(_IncDeltaY == 4)
			_IncDeltaY = 0;

		Vector3 pos = owner.TransformPosition.position;
		pos.y += _IncDeltaY * 0.001f;

		_IncDeltaY++;

		GameObject go = (GameObject)Instantiate(owner.GroundEffectPrefab, 
		                                        pos, 
		                                        owner.TransformPosition.rotation);
		
		_ListGoundEffect.Add(go);
	}

	void Update()
	{		
		if(_ListGoundEffectDestroy.Count > 0)
		{
			// Walks backwards so RemoveAt does not shift entries not yet visited. Starting from an
			// alpha of 1, a fade takes about 100 frames.
			for(int i = _ListGoundEffectDestroy.Count-1; i >=0 ; i--)
			{
				GameObject go = _ListGoundEffectDestroy[i];
				Color color = go.GetComponent<MeshRenderer>().material.color;
				color.a -= 0.01f;

				if(color.a <= 0.0f)
				{
					_ListGoundEffectDestroy.RemoveAt(i);
					Destroy(go);
				}
				else
				{
					go.GetComponent<MeshRenderer>().material.color = color;
				}
			}
		}
	}
}
