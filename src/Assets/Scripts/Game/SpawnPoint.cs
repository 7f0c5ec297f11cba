/*
 * Spawns one creature for its parent SpawnActivator's wave. SpawnCreature starts a coroutine that
 * waits the given delay, picks a floor-dependent variant of the prefab and instantiates it over
 * the network or locally. The coroutine then registers the creature with RoundManager, turns it
 * toward the player and subscribes to its death. When that creature dies, the point notifies the
 * activator, which counts down the wave, and destroys itself, so each point spawns once.
 */
using UnityEngine;
using System.Collections;


public class SpawnPoint : MonoBehaviour
{
	public Creature CreatureToSpawn;
	public int Wave = 1;
	public int Team = 1;
	
	
	void Awake()
	{
		// A spawn point only works as a direct child of an activator, which finds it by iterating
		// its children.
		if( transform.parent == null || transform.parent.GetComponent<SpawnActivator>() == null )
		{
			Destroy( gameObject );
			return;
		}
	}
	
	
	public void SpawnCreature( float delay, int level, string spawnID )
	{
		StartCoroutine( this.SpawnCreatureInternal( delay, level, spawnID ) );
	}
	
	
	private IEnumerator SpawnCreatureInternal( float delay, int level, string spawnID )
	{
		if( delay > 0 )
		{
			yield return new WaitForSeconds( delay );
		}
		
		if( CreatureToSpawn == null )
		{
			// Without an assigned prefab, the Creatures/Womb resource is used, matching
			// GetCreatureName.
			CreatureToSpawn = (Creature)Resources.Load( "Creatures/Womb", typeof(Creature) );
		}

		// The chosen variant replaces CreatureToSpawn, so GetCreatureName afterwards returns the
		// variant's name.
		CreatureToSpawn = ColorizeCreature( CreatureToSpawn );

		Creature spawnedCreature;

		if( Multiplayer.IsActive )
		{
			// Placed slightly above the point's position.
			spawnedCreature = Network.Instantiate( CreatureToSpawn, transform.position + Vector3.up*0.01f, Quaternion.identity, 0 ) as Creature;
		}
		else
		{
			spawnedCreature = Instantiate( CreatureToSpawn, transform.position + Vector3.up*0.01f, Quaternion.identity ) as Creature;
		}

		spawnedCreature.Generate( spawnID, level, Team );
		RoundManager.Instance.AddCreature( spawnedCreature );

		spawnedCreature.OnDeadEvent += OnCreatureDead;

		// Only the horizontal direction is used: the look target takes the creature's own height,
		// so the creature turns without tilting.
		if( Player.Instance != null && !spawnedCreature.DisableRotation )
		{
			Vector3 lookPos = Player.Instance.transform.position;
			lookPos.y = spawnedCreature.transform.position.y;
			spawnedCreature.transform.LookAt( lookPos );
		}

		CameraControl.Instance.BeginQuakeEffect( 0.5f, 1f );
	}


	/// <summary>
	/// Looks up a recoloured prefab named after the creature plus a suffix: "_3" from floor 7,
	/// falling back to "_2" from floor 4, then to the creature itself. For "Womb" on floor 8 with
	/// no Womb_3 resource, Creatures/Womb_2 is tried next.
	/// </summary>
	private Creature ColorizeCreature( Creature creature )
	{
		Creature spawnCreature = null;
		int floor = RoundManager.Instance.GetFloorNumber();

		if( floor >= 7 )
		{
			spawnCreature = (Creature)Resources.Load( "Creatures/"+creature.name+"_3", typeof(Creature) );
		}

		if( spawnCreature == null && floor >= 4 )
		{
			spawnCreature = (Creature)Resources.Load( "Creatures/"+creature.name+"_2", typeof(Creature) );
		}

		if( spawnCreature == null )
		{
			spawnCreature = creature;
		}

		return spawnCreature;
	}
	
	
	private void OnCreatureDead( object sender, System.EventArgs args )
	{
		Creature creature = sender as Creature;
		// Unsubscribes so the handler runs once per creature before this object is destroyed.
		creature.OnDeadEvent -= OnCreatureDead;
		transform.parent.GetComponent<SpawnActivator>().OnSpawnPointDestroyed( this );
		
		Destroy( gameObject );
	}

	
	private void OnDrawGizmos()
	{
		if( transform.parent != null && transform.parent.GetComponent<SpawnActivator>() != null )
		{
			// Colours repeat every ten waves, so waves 1 and 11 are both green. A Wave of 0 or
			// below gives a negative remainder, matches no case and keeps the previous colour.
			switch( (Wave-1) % 10 )
			{
				case 0 : Gizmos.color = Color.green; break;
				case 1 : Gizmos.color = Color.blue; break;
				case 2 : Gizmos.color = Color.red; break;
				case 3 : Gizmos.color = Color.magenta; break;
				case 4 : Gizmos.color = Color.gray; break;
				case 5 : Gizmos.color = Color.white; break;
				case 6 : Gizmos.color = Color.black; break;
				case 7 : Gizmos.color = Color.cyan; break;
				case 8 : Gizmos.color = Color.yellow; break;
				case 9 : Gizmos.color = new Color(0.1f,0.5f,0.9f); break;
			}
			
			Gizmos.DrawSphere( transform.position, 0.5f );
		}
		else // error spawn
		{
			Gizmos.color = Color.gray;
			Gizmos.DrawLine( transform.position, transform.position + Vector3.up * 10 ); 
		}
	}
	
	
	public string GetCreatureName()
	{
		if( CreatureToSpawn == null )
		{
			return "Womb";
		}

		return CreatureToSpawn.name;
	}
}
