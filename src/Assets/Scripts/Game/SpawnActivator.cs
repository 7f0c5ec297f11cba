/*
 * Trigger volume that runs numbered waves of creatures from its child SpawnPoint objects. When the
 * local player enters, it closes CloseDoor and starts wave 1 or hands control to the tutorial.
 * Each child spawn point reports back when its creature dies, and once a wave's count drops to
 * zero the next wave starts three seconds later. Wave numbers with no spawn points are skipped.
 * Reaching wave 100 opens OpenDoor, completes the level if this is the last activator, and
 * destroys the activator.
 */
using UnityEngine;


public class SpawnActivator : MonoBehaviour
{
	public Door OpenDoor;
	public Door CloseDoor;
	
	
	private int _CurrentWave;
	private int _ActiveSpawns;
	

	void Awake() 
	{
		if( collider == null )
		{
			Destroy( gameObject );
			return;
		}
		
		collider.isTrigger = true;
	}
	
	
	void OnTriggerEnter( Collider other )
	{
		Player player = other.gameObject.GetComponent<Player>();
		if( player == null )
		{
			return;
		}

		// In the tutorial only one activator may start. One whose collider is already gone has
		// been triggered, so later entries are ignored.
		if( Tutorial.Active )
		{
			var activators = FindObjectsOfType<SpawnActivator>();
			foreach( var it in activators )
			{
				if( it.collider == null )
				{
					return; // ignore if it's already started
				}
			}
		}

		if( player.IsMine )
		{
			if( CloseDoor != null )
			{
				CloseDoor.Close();
			}

			if( Tutorial.Active )
			{
				Tutorial.SendMessage( TutorialMessage.SpawnActivated, this );
			}
			else
			{
				SpawnNextWave();
			}

			// Disable spawn to avoid multi activations
			Destroy( collider );
		}
		else
		{
			// Entry by a player that is not the local one removes the activator entirely.
			Destroy( gameObject );
		}
	}
	
	
	public void OnSpawnPointDestroyed( SpawnPoint spawnPoint )
	{
		_ActiveSpawns--;
		
		if( _ActiveSpawns == 0 && !Tutorial.Active )
		{
			// Called by name after 3 seconds; while the tutorial is active, no further wave is
			// started here.
			Invoke( "SpawnNextWave", 3 );
		}
	}
	
	
	private void SpawnNextWave()
	{
		_CurrentWave++;
		
		// Wave 100 acts as the end marker.
		if( _CurrentWave >= 100 )
		{
			if( OpenDoor != null )
			{
				OpenDoor.Open();
			}

			var spawnActivators = FindObjectsOfType( typeof(SpawnActivator) );
			// Activators destroy themselves when finished, so a count of one means this is the
			// last.
			if( spawnActivators.Length == 1 )
			{
				GUIGame.Instance.CompleteLevel( false );
			}

			Destroy( gameObject );

			return;
		}
		
		_ActiveSpawns = 0;
		float delay = 0.1f;
		foreach( Transform t in transform )
		{
			if( !t.gameObject.activeInHierarchy )
				continue;

			SpawnPoint spawnPoint = t.GetComponent<SpawnPoint>();
			if( spawnPoint != null && spawnPoint.Wave == _CurrentWave )
			{
				// For example, the second spawn of wave 2 on floor 3 gets the location name
				// followed by "3_2_1".
				string spawnID = RoundManager.Instance.GetLocationName()+RoundManager.Instance.GetFloorNumber()+"_"+_CurrentWave+"_"+_ActiveSpawns;
				spawnPoint.SpawnCreature( delay, RoundManager.Instance.GetCreaturesLevel(), spawnID );

				// Spawns are staggered: the first comes after 0.1 s and each next one 0.3 to 0.5 s
				// later.
				delay += Random.Range( 0.3f, 0.5f );
				_ActiveSpawns++;
			}
		}

		// No spawn point has this wave number, so move straight on to the next one.
		if( _ActiveSpawns == 0 )
		{
			SpawnNextWave();
		}
	}
	
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;

		if( collider as SphereCollider )
		{
			Gizmos.DrawWireSphere( transform.position, (collider as SphereCollider).radius );
		}
		else if( collider != null ) // assume BoxCollider
		{
			Gizmos.DrawWireCube( transform.position, collider.bounds.size );
		}
	}
}
