/*
 * Builds and drives one mobile's weapon. The constructor spawns the item model under a link node.
 * For a staff it also wires up the cast mesh, the staff particles and a lightning effect that is
 * kept on the player. It then scans the owner's model for AttackPoint nodes, which become trigger
 * colliders, and ParticlePoint nodes, which get flame emitters. Start methods only set flags and
 * timestamps, so the owner must call Tick every frame for the effects to advance against
 * Time.time. Effect prefabs and the rotating hit-effect index are static and shared by every
 * weapon.
 */
using UnityEngine;
using System.Collections.Generic;

public class Weapon
{
	public Item DerivedItem
	{
		get { return _DerivedItem; }
	}
	public WeaponType Type
	{
		get { return _Type; }
	}

	public List<GameObject> Models
	{
		get { return _Models; }
	}

	public GameObject MainModel
	{
		get { return _MainModel; }
	}

	private Mobile _Owner;
	protected Item _DerivedItem;
	private WeaponType _Type;

	private GameObject _MainModel;
	private List<GameObject> _Models = new List<GameObject>(); // combo weapons, etc.	

	private bool _ParticleEmittersEnabled;
	private bool _EnableHitEffect;
	
	//magus staff
	private bool _CastLighting;
	private Material _MageCastMaterial;
	private float _StartTimeMageCastEffect;
	private float _StartLightingEffect;
	private float _NextTimeMageCastEffect;	
	private int _MageCastTextureOffset;
	private MeshRenderer _MeshRenderMageCast;
	private GameObject _MageEffectTarget;
	private bool _EnableCastTargetEffect;	
	private float _EndTimeCastTarget;	
	/// <summary>
	/// Equals 1/32, so 32 steps move the cast texture offset from 1 down to 0.
	/// </summary>
	const float MAGE_CAST_TEXTURE_OFFSET_DELTA = 0.03125f;
	/// <summary>
	/// Set once in the static constructor to one animation frame divided by 0.4; it is the interval
	/// between texture steps in TickTrailEffect.
	/// </summary>
	static float MAGE_CAST_TIME_DELTA;	
	private bool _EnableGoundEffect;
	private bool _ShowGroundEffect;
	private bool _FireEffect;
	private float _EndFireEffect;
	private float _StartGoundEffect;
	private float _StartFadeGroundEffect;

	private static GameObject _OnHitEffect;
	private static GameObject _OnHit2Effect;
	private static GameObject _OnHit3Effect;
	private static GameObject _MageStaffEff;
	private static GameObject _MageCastEff;
	private static GameObject _MageCastTargetEff;
	private static GameObject _WeaponFireEff;
	private static GameObject _MageCastEffectOnTarget;

	private List<Transform> _AttackPoints = new List<Transform>();

	private List<GameObject> _FirePointsObjects = new List<GameObject>();	
	private List<Transform> _ListMageCastEffect = new List<Transform>();
	private List<Transform> _ListMageTargetCastEffect = new List<Transform>();
	private List<GameObject> _ListPartEmitCast = new List<GameObject>();
	private List<GameObject> _ListPartEmitCastTarget = new List<GameObject>();
	private static List<GameObject> _HitEffect;
	/// <summary>
	/// Shared by all weapons, so consecutive blood effects rotate across every weapon in the level,
	/// not per weapon.
	/// </summary>
	private static int _HitEffectIndex;

	/// <summary>
	/// Written only by CheckWeaponHit(Mobile) and read by CreateBloodOnLastHit, so blood appears
	/// where the latest mobile hit was found.
	/// </summary>
	Vector3 _lastHitPoint = Vector3.zero;
	static Weapon()
	{
		MAGE_CAST_TIME_DELTA = Utils.AnimTimeFrame / 0.4f;

		_OnHitEffect = (GameObject)Resources.Load("Effects/On hit", typeof(GameObject));
		_OnHit2Effect = (GameObject)Resources.Load("Effects/On hit2", typeof(GameObject));
		_OnHit3Effect = (GameObject)Resources.Load("Effects/On hit3", typeof(GameObject));
		_MageStaffEff = (GameObject)Resources.Load("Effects/Magus Staff Efect", typeof(GameObject));
		_MageCastEff = (GameObject)Resources.Load("Effects/Magus Cast Effect", typeof(GameObject));
		_MageCastTargetEff = (GameObject)Resources.Load("Effects/Lightning Cast Effect", typeof(GameObject));
		_WeaponFireEff = (GameObject)Resources.Load("Effects/Super Hit Flame", typeof(GameObject));
		_MageCastEffectOnTarget = (GameObject)Resources.Load("Effects/MageCastEffectOnTarget", typeof(GameObject));
		_HitEffect = new List<GameObject>();
		_HitEffectIndex = 0;
		_HitEffect.Add(_OnHitEffect);
		_HitEffect.Add(_OnHit2Effect);
		_HitEffect.Add(_OnHit3Effect);
	}
	
	/// <summary>
	/// The linkNode is used only when item is not null; without an item no main model is made. For
	/// a staff, the owner's model must contain a "Magus Cast" node, because its result is used
	/// directly, and Player.Instance must already exist.
	/// </summary>
	public Weapon(Mobile owner, Item item, Transform linkNode, WeaponType type)
    {
		_Owner = owner;
		_DerivedItem = item;
		_Type = type;

		if (_DerivedItem != null)
		{
			GameObject go = (GameObject)GameObject.Instantiate(Resources.Load(_DerivedItem.ModelName), linkNode.transform.position, linkNode.transform.rotation);
	        go.transform.parent = linkNode;
	        _Models.Add(go);
	        _MainModel = go;			
		}

		GameObject effect;
		Transform staffEffectNode;
		Vector3 effRotationEuler;
		Quaternion effRotation;

		switch (_Type)
		{
			case WeaponType.Staff:
				effect = Utils.FindNode(_Owner.Model.transform, "Magus Cast").gameObject;
				_MeshRenderMageCast = effect.GetComponent<MeshRenderer>();
				_MeshRenderMageCast.enabled = false;
				_MageCastMaterial = _MeshRenderMageCast.material;
				
				staffEffectNode = Utils.FindNode(_Owner.Model.transform,"Magus Staff Effect01");
				if(staffEffectNode != null)
				{
					effect = (GameObject)GameObject.Instantiate(_MageStaffEff, staffEffectNode.position, staffEffectNode.rotation);
					effect.transform.parent = staffEffectNode;
				}
				InitMageCastEffect(owner.Model.transform);
				CreateMageCastEffect();

				// Adds 45 degrees of yaw to the prefab's own rotation. TickTargetEffect later
				// moves this object to the player's position each frame while it runs.
				_MageEffectTarget = (GameObject)GameObject.Instantiate(_MageCastEffectOnTarget, Player.Instance.transform.position, Quaternion.identity);
				effRotationEuler = _MageEffectTarget.transform.rotation.eulerAngles;
				effRotationEuler.y += 45.0f;								
				effRotation = _MageEffectTarget.transform.rotation;
				effRotation.eulerAngles = effRotationEuler;
				_MageEffectTarget.transform.rotation = effRotation;
				_MageEffectTarget.transform.parent = owner.transform;				
				InitMageTargetCastEffect(_MageEffectTarget.transform);
				CreateMageCastTargetEffect();
				
				// Stays hidden until StartCastTargetEffect activates it.
				_MageEffectTarget.SetActive(false);				
				break;
			default:
				break;
		}
				
		// Runs after the main model is added, so the Contains check in InitAttackPoints does not
		// add that model a second time.
		InitAttackPoints(_Owner.Model.transform);
		InitWeaponEffect();
		InitFireEffectPoints(_Owner.Model.transform);

	}

	private void InitWeaponEffect()
	{		
		// This point gets a flame that keeps its default emission. InitFireEffectPoints skips it
		// and creates the other points with emission off.
		Transform tr = Utils.FindNode(_Owner.Model.transform,"ParticlePoint001");
		if(tr != null)
		{
			GameObject go = (GameObject)GameObject.Instantiate(_WeaponFireEff, tr.position, tr.rotation);
			go.transform.parent = tr;
		}		
	}

	private void InitFireEffectPoints(Transform tr)
	{		
		foreach (Transform t in tr)
		{
			// Inactive points are skipped, but the recursion below still visits their children.
			if (t.name.StartsWith("ParticlePoint") && t.gameObject.activeInHierarchy)
			{
				if(t.name != "ParticlePoint001")
				{
					GameObject go = (GameObject)GameObject.Instantiate(_WeaponFireEff, t.position, t.rotation);
					go.particleEmitter.emit = false;
					go.transform.parent = t;
					_FirePointsObjects.Add(go);
				}
			}		
			InitFireEffectPoints(t);
		}
	}


	private void InitAttackPoints(Transform tr)
    {		
        // A collider is added here, so a later scan of the same hierarchy skips points that were
        // already converted. The renderer and mesh filter are removed so the point is invisible
        // while still giving collider bounds.
        if (tr.name.StartsWith("AttackPoint") && tr.gameObject.activeInHierarchy && tr.gameObject.collider == null) // для активных!
        {
			tr.gameObject.AddComponent<BoxCollider>();
			tr.collider.isTrigger = true;				
			GameObject.Destroy(tr.GetComponent<MeshRenderer>());
            GameObject.Destroy(tr.GetComponent<MeshFilter>());           
            _AttackPoints.Add(tr);            
        }
		else if (tr.name.StartsWith("Weapon") && tr.renderer != null && !_Models.Contains(tr.gameObject))
			_Models.Add(tr.gameObject);

        foreach (Transform t in tr)
            InitAttackPoints(t);
    }	
	private void InitMageCastEffect(Transform tr)
	{		
		// Depth-first search of the owner's model; the matching nodes become spawn points for the
		// cast particles.
		foreach (Transform t in tr)
		{
			if (t.name.StartsWith("Magus Cast Effect"))
			{
				_ListMageCastEffect.Add(t);
			}		
			InitMageCastEffect(t);
		}
	}

	private void InitMageTargetCastEffect(Transform tr)
	{		
		// Same search as InitMageCastEffect but over the instantiated target effect, feeding the
		// lightning emitters.
		foreach (Transform t in tr)
		{
			if (t.name.StartsWith("Magus Cast Effect"))
			{
				_ListMageTargetCastEffect.Add(t);
			}		
			InitMageTargetCastEffect(t);
		}
	}

	private void CreateMageCastEffect()
	{
		foreach (Transform t in _ListMageCastEffect)
		{
			GameObject go = (GameObject)GameObject.Instantiate(_MageCastEff, t.position, t.rotation);
			go.particleEmitter.emit = false;
			go.transform.parent = t;
			_ListPartEmitCast.Add(go);
		}
	}
	 
	private void CreateMageCastTargetEffect()
	{
		foreach (Transform t in _ListMageTargetCastEffect)
		{
			GameObject go = (GameObject)GameObject.Instantiate(_MageCastTargetEff, t.position, t.rotation);
			go.particleEmitter.emit = false;
			go.transform.parent = t;
			_ListPartEmitCastTarget.Add(go);
		}
	}

	private void StartMageCastTargetEffect(bool enable)
	{
		if(_ListPartEmitCastTarget!=null && _ListPartEmitCastTarget.Count > 0)
		{
			foreach (GameObject go in _ListPartEmitCastTarget)
			{
				go.particleEmitter.emit = enable;
			}
		}		
	}

	/// <summary>
	/// Records the state so DestroyTrailWeaponEffect switches emitters off only when they were
	/// switched on.
	/// </summary>
	public void EnableParticleEmitters(bool enable)
	{
		_ParticleEmittersEnabled = enable;
		foreach (GameObject go in _ListPartEmitCast)
		{			
			go.particleEmitter.emit = enable;
		}
	}

	public void Tick()
	{
		if (_EnableHitEffect)
			TickTrailEffect();
		// Keeps ticking while the object is still active even after the flag is cleared, so the
		// strike animation can finish and trigger the stop.
		if(_EnableCastTargetEffect || (_MageEffectTarget != null && _MageEffectTarget.activeInHierarchy == true))
			TickTargetEffect();
		if(_EnableGoundEffect)
			TickGoundEffect();
		if(_FireEffect)
			TickFireEffect();
	}

	private void TickGoundEffect()
	{		
		// _ShowGroundEffect latches, so each StartGroundEffect gives at most one spawn, sound and
		// flame burst.
		if(!_ShowGroundEffect && Time.time >= _StartGoundEffect)
		{
			_ShowGroundEffect = true;
			if(_Owner.GroundEffectPrefab != null)
			{
				LevelEffects.Instance.AddGroundEffect(_Owner);
			}
			_Owner.Sound.PlayHitOnGround();

			if(_FirePointsObjects.Count > 0)
			{
				foreach (GameObject go in _FirePointsObjects)
				{
					go.particleEmitter.emit = true;
					// The flames burn for 14 animation frames and are then switched off by
					// TickFireEffect.
					_EndFireEffect = 14 * Utils.AnimTimeFrame + Time.time;
					_FireEffect = true;
				}
			}					
		}			
	}

	private void TickFireEffect()
	{
		if(_EndFireEffect <= Time.time)
		{
			foreach (GameObject go in _FirePointsObjects)
			{
				go.particleEmitter.emit = false;
			}
			_FireEffect = false;
		}
	}

	private void TickTargetEffect()
	{
		// Fires once per cast, 106 frames after StartCastTargetEffect. It switches off the
		// lightning emitters, plays the strike animation and damages the player with the owner's
		// full damage. It then resets the cast texture to offset 1 and hides it.
		if(!_CastLighting && Time.time >= _StartLightingEffect)
		{
			StartMageCastTargetEffect(false);
			_CastLighting = true;
			_MageEffectTarget.animation.Play("mage_attack_strike");
			_EndTimeCastTarget = Time.time + _MageEffectTarget.animation.clip.length;

			Player.Instance.PlayHitAnim(_Owner, AttackPower.Heavy);
			DamageSystem.Instance.InstantDamage(Player.Instance,_Owner.FullDamage);

			_MageCastMaterial.mainTextureOffset = new Vector2(0.0f, 1);
			_MeshRenderMageCast.enabled = false;
		}	

		// The effect is stopped when the strike clip's length has passed.
		if(_CastLighting && _EndTimeCastTarget <= Time.time)
		{
			StopCastTargetEffect();
		}		

		_MageEffectTarget.transform.position = Player.Instance.transform.position;
	}

	private void TickTrailEffect()
	{
		if(_Type == WeaponType.Staff && Time.time >= _NextTimeMageCastEffect)
		{
			// Adds to the schedule instead of resetting it from Time.time. After a slow frame,
			// later ticks still step once each until they catch up.
			_NextTimeMageCastEffect += MAGE_CAST_TIME_DELTA;			
			// Worked trace: the first step gives 31/32 = 0.96875. The step from 32 to 33 gives
			// -0.03125, and after that the counter stops changing.
			if(_MageCastTextureOffset<=32)
			{		
				_MageCastTextureOffset++;				
				_MageCastMaterial.mainTextureOffset = new Vector2(0.0f, (32 - _MageCastTextureOffset) * MAGE_CAST_TEXTURE_OFFSET_DELTA);
			}			
		}		
	}
	
	public void CreateTrailWeaponEffect()
    {
        if (_Type == WeaponType.Staff)
        {
			_MeshRenderMageCast.enabled = true;
			_StartTimeMageCastEffect = Time.time;
			_NextTimeMageCastEffect = _StartTimeMageCastEffect + MAGE_CAST_TIME_DELTA;		
			_MageCastTextureOffset = 0;
		
		
			_EnableHitEffect = true;
        }
		else
			_EnableHitEffect = true;
    }

    public void DestroyTrailWeaponEffect()
    {
		_EnableHitEffect = false;
		if (_ParticleEmittersEnabled)
			EnableParticleEmitters(false);			
    }

	
	public bool CheckWeaponHit(Mobile mob, bool isFoot)
	{
		// Mobiles with no controller or in the Death state never count as hit.
		if ((mob.Controller == null) || (mob.GetState() == MobileState.Death))			
			return false;

		foreach (Transform t in _AttackPoints)
        {		
			// With isFoot set, only attack points whose name contains "Feet" are tested.
			if(isFoot && !(t.name.Contains("Feet")))
			{
				continue;
			}
			
			if(mob.Controller.bounds.Intersects(t.collider.bounds))
			{
				// The hit point uses the target's x and z and the attack point's height, so blood
				// appears on the target at weapon height.
				_lastHitPoint = new Vector3(mob.transform.position.x, t.transform.position.y, mob.transform.position.z);
				return true;
			}
        }

		return false;
	}   
	
	public bool CheckWeaponHit(Entity entity, bool isFoot)
	{
		foreach (Transform t in _AttackPoints)
        {		
			if(isFoot && !(t.name.Contains("Feet")))
			{
				continue;
			}
			
			Bounds boundsEtity = entity.collider.bounds;
			// Bounds.Expand grows the total size, so the box widens by 0.25 on each side in x and
			// z and by 5 up and down.
			boundsEtity.Expand(new Vector3(0.5f,10,0.5f));
			if(boundsEtity.Intersects(t.collider.bounds))
			{
				return true;
			}
        }

		return false;
	}
	
	public void CreateBloodOnLastHit()
	{
		// Cycles through the three hit prefabs in the order 0, 1, 2, 0.
		Object.Instantiate( _HitEffect[ _HitEffectIndex ], 
		                   _lastHitPoint, 
		                   Quaternion.identity );
		if( ++_HitEffectIndex >= _HitEffect.Count )
			_HitEffectIndex = 0;	
	}

	public void Shoot(string shootData, DamageSystem.Damage damage)
    {
		// The string needs exactly five ';'-separated fields: a shoot node name, flag words, and
		// three effect names. For example, ";Multitarget AreaDamage;;;" shoots from the first
		// attack point at up to 6 targets with a splash radius of 5.
		string[] data = shootData.Split(';');
        if (data.Length != 5)
        {
            Debug.Log("Wrong shoot data for " + _Owner.name + ": " + shootData);
            return;
        }
        // When there are no attack points and field 0 is empty, shootPoint stays null.
        Transform shootPoint = _AttackPoints.Count > 0 ? _AttackPoints[0] : null;
        if (data[0].Length > 0)
            shootPoint = Utils.FindNode(_Owner.transform, data[0]);

		_Owner.Sound.PlayWeapon(WeaponType.Gun);        
		Mobile target;
		Vector3 shootTarget = _Owner.GetShootTarget(data[1].Contains("Precision"), out target);
        // A zero vector means no target was found, so no bullet is made, although the gun sound
        // has already played.
        if (shootTarget != Vector3.zero)
        {
			string[] effects = new string[] { data[2], data[3], data[4] };
            int maxTargets = data[1].Contains("Multitarget") ? 6 : 1;
            float splashRadius = data[1].Contains("AreaDamage") ? 5 : 0;
            DamageSystem.Instance.Bullets.AddBullet(_Owner, shootPoint.position, shootTarget, target, maxTargets, splashRadius, 10, effects, damage);			
       	}
	}

	public void Cast()
	{

	}

	/// <summary>
	/// Restarts the prepare animation from the beginning and schedules the strike that
	/// TickTargetEffect performs.
	/// </summary>
	public void StartCastTargetEffect()
	{		
		_EnableCastTargetEffect = true;
		_MageEffectTarget.SetActive(true);
		
		StartMageCastTargetEffect(true);

		_MageEffectTarget.animation.Stop();
		_MageEffectTarget.animation.Play("mage_attack_prepare");
		_StartLightingEffect = Time.time + 106*Utils.AnimTimeFrame;
		_CastLighting = false;
	}

	public void StopCastTargetEffect()
	{		
		if(_MageEffectTarget != null)
		{
			_MageEffectTarget.animation.Stop();
			_EnableCastTargetEffect = false;
			_MageEffectTarget.SetActive(false);
		}
	}

	public void StartGroundEffect(float startTime)
	{		
		_EnableGoundEffect = true;
		_ShowGroundEffect = false;
		// startTime is a delay in seconds from now, before TickGoundEffect spawns the effect.
		_StartGoundEffect = Time.time + startTime;
	}

	public void StopGroundEffect()
	{
		_EnableGoundEffect = false;
	}

	/// <summary>
	/// The null checks let weapons that are not staves call this too; it clears the trail, the
	/// lightning and the cast texture state.
	/// </summary>
	public void StopAttack()
	{		
		StartMageCastTargetEffect(false);
		StopCastTargetEffect();
		DestroyTrailWeaponEffect();

		if(_MageCastMaterial != null)
			_MageCastMaterial.mainTextureOffset = new Vector2(0.0f, 1);

		if(_MeshRenderMageCast != null)				
				_MeshRenderMageCast.enabled = false;
	}

	/// <summary>
	/// Stops descending at a matching node, since destroying it also removes its children.
	/// </summary>
	public static void DestroyAttackPoints(Transform tr, bool destroyWeapons)
    {
        if (tr.name.StartsWith("AttackPoint") || (destroyWeapons && tr.name.StartsWith("Weapon")))
            GameObject.Destroy(tr.gameObject);
        else
        {
            foreach (Transform t in tr)
                DestroyAttackPoints(t, destroyWeapons);
        }
    }
}
