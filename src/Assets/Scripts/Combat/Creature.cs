/*
 * An AI enemy. Awake loads its model and position prefabs by the object's name and builds its
 * navigator and base weapon, and Generate sets its stats from a level. Each frame Tick runs
 * navigation and turning. Every 0.2 to 0.4 s it steps a state machine: a spawn state, then attack
 * when the target is in range, move toward the target, or retarget. Attacks are timed from the
 * attack clip length, and death updates stats and raises OnDeadEvent.
 */
using UnityEngine;

public class Creature : Mobile
{
	/// <summary>
	/// Base intervals; the tick, path recalculation and walk voice intervals each add a random
	/// amount of up to the same value again.
	/// </summary>
	private const float _TickTimeout = 0.2f;
	private const float _RecalcPFSTimeout = 2.0f;
	private const float _WalkVoiceTimeout = 4.0f;

	public bool Zomby;
	public bool Ork;
	public bool MiniBoss;
	public bool BigBoss;
	public WeaponType BaseWeapon;
	public bool UseVisibility;
	public int StartGroundEffect;
	public Object SpawnEffect;
	public bool DisableRotation;
	
	private Navigator _Navigator;
	
	private string _SpawnID = string.Empty;
	public string SpawnID { get { return _SpawnID; } }

	private float _PrevTick = 0.0f;
	private float _NextTick = 0.0f;
	private float _CurTime = 0.0f;
	
	private bool _ForceAttack = false;
	private float _TimeNextAttack = 0.0f;
	public float TimeoutAttack = 0.7f;
	private float _AttackStartTime = 0.0f;
	public float AttackStartTime { get { return _AttackStartTime; } }
	
	private float _NextCalcPFS;
	
	private Mobile _Target;

	private CellID _PrevCellTarget = CellID.Invalid;

	private float _NextWalkVoiceTime = 0;
	
	private Vector3 _TargetShootPos = Vector3.zero;

	public event System.EventHandler OnDeadEvent;

	protected override void Awake()
	{
		_Type = MobileType.Creature;
		EraseCloneInName();

		// The resource paths are built from the object's name, so EraseCloneInName must run before
		// them.
		GameObject prefabModel = (GameObject)Resources.Load("Creatures/Models/" + name);
		_Model = (GameObject)Object.Instantiate(prefabModel, transform.position, transform.rotation);
		GameObject prefabPosition = (GameObject)Resources.Load("Creatures/Models/" + name + "_Position");
		_TransformPosition = ((GameObject)Object.Instantiate(prefabPosition, transform.position, transform.rotation)).transform;

		_Navigator = new Navigator(this);
		_CurWeapon = new Weapon(this, null, null, BaseWeapon);
		
		// _Model, _TransformPosition and _CurWeapon are set before base.Awake runs.
		base.Awake();

		Utils.SetLayer(transform, LayerMask.NameToLayer("Creature"));
	}

	private void Start()
	{
		RefreshTarget();
		OnSpawn();
	}

	/// <summary>
	/// Big boss at level 10: 680*10*(1-0.068) = 6337 health. Mini boss at level 10: 1455. Others:
	/// 50*level, so 500. Experience uses integer math; for an ordinary level 4 creature with
	/// balance type 1, 200*10/100 = 20, divided by RoundToInt(sqrt 4) = 2, gives 10.
	/// </summary>
	public void Generate(string spawnID, int level, int team)
	{
		_SpawnID = spawnID;

		if (BigBoss)
			_MaxHealth = (int)(680.0f * level * (1.0f - 0.0068f * level));
		else if (MiniBoss)
			_MaxHealth = (int)(148.5f * level * (1.0f - 0.0020f * level));
		else
			_MaxHealth = 50 * level;
		_Health = _MaxHealth;

		// Both boss kinds deal 30 per level and other creatures 15. Defence per level is 4 for a
		// big boss, 2 for a mini boss and 1 otherwise.
		_Damage = (MiniBoss || BigBoss ? BigBoss ? 30 : 30 : 15) * level;
		_Defence = (MiniBoss || BigBoss ? BigBoss ? 4 : 2 : 1) * level;
		
		if (GameManager.Instance.BalanceType == 1)
			_Experience = _MaxHealth * 10 / 100 / Mathf.RoundToInt(Mathf.Sqrt(level));
		else
			_Experience = _MaxHealth * 20 / 100 / Mathf.RoundToInt(Mathf.Sqrt(level));

		_Coins = level * 2;
		_Team = team;
	}
	
	protected override void Tick()
	{
		base.Tick();

		_CurTime = Time.time;

		// Navigation runs every frame but holds still during an attack, during a hit, or while the
		// game GUI is hidden.
		if (!IsAttack() && _State != MobileState.Hit && !GUIGame.Instance.Hidden)
			_Navigator.Tick();

		UpdateLookAt();

		if (_CurTime >= _NextTick)
		{
			switch (_State)
			{
			case MobileState.None:
				{
					// Priority: attack when in range or forced, then move, then pick a new target
					// if the current one is gone or dead.
					if (IsPossibleAttack() || _ForceAttack)
						OnAttack();
					else if (IsNeedMove())
						OnMove();
					else if (_Target == null || _Target.GetState() == MobileState.Death)
						RefreshTarget();
				}
				break;
			case MobileState.Attack:
				{
					if (IsPossibleAttack() || IsAttack())
					{
						TickAttack();
					}
					else
					{
						BreakAttack();
						if (IsNeedMove())
							OnMove();
						else
						{
							OnNone();
							if (Speed <= 0.0f)
								Anim.PlayAnimState(AnimState.Idle);
						}
					}
				}
				break;
			case MobileState.Move:
				{
					TickMove();
				}
				break;
			case MobileState.Spawn:
				{
					// Spawn ends when the spawn clip stops or the model is not on screen, so an
					// off-screen creature is not held in spawn.
					if (!Anim.animation.IsPlaying(Anim.DefDescr.SpawnName) || !_Model.GetComponentInChildren<Renderer>().isVisible)
					{
						Anim.PlayAnimState(AnimState.Idle);
						OnNone();
					}
				}
				break;
			}

			_PrevTick = _CurTime;
			// The random jitter spreads creatures' ticks across frames, 0.2 to 0.4 s apart.
			_NextTick = _PrevTick + _TickTimeout + Random.Range(0.0f, _TickTimeout);
		}
	}
	
	protected override void OnDead()
	{
		base.OnDead();
		
		if (BigBoss)
		{
			CameraControl.Instance.AnimateCamera(CameraAnim.FinishHit);
			CameraControl.Instance.SlowMotion(0.1f, 1.0f);
		}
		
		BreakAttack();
		
		_Navigator.StopMove();

		GameStats.OnKill();
		if (Zomby)
			GameStats.OnZombyKill();
		else if (Ork)
			GameStats.OnOrkKill();
		
		if (OnDeadEvent != null)
			OnDeadEvent(this, null);
		
		GetComponent<DieManager>().Die();
	}
	
	public override float PlayHitAnim(Mobile hitOwner, AttackPower power)
	{
		float timeout = base.PlayHitAnim(hitOwner, power);
		// After a big boss is hit, its next None tick attacks even if the target is out of range.
		if (BigBoss)
			_ForceAttack = true;
		return timeout;
	}
	
	protected override bool IsPossibleAttack()
	{
		if (_Target == null || _Target.Health <= 0)
			return false;
		
		float distance = PositionCell.GetDistance(_Target.PositionCell);
		// A distance of 0 counts as no attack.
		if (distance <= 0 || distance > AttackDistance)
			return false;

		if (UseVisibility)
		{
			int layerMask = 1 << 8;
			Vector3 origin = new Vector3(Position.x, Position.y + 1.5f, Position.z);
			Vector3 dir = _Target.Position - Position;
			Ray ray = new Ray(origin, dir);
			
			// Anything on layer 8 between the creature and its target within the distance blocks
			// the attack.
			if (Physics.Raycast(ray, distance, layerMask))
				return false;
		}
		
		return true;
	}

	private void UpdateLookAt()
	{
		if (DisableRotation)
			return;

		if (_State != MobileState.Attack)
			return;

		if (IsAttack())
			return;
		
		if (_Target == null)
			return;
		
		Vector3 dir = _Target.Position - Model.transform.position;
		Quaternion rot = Model.transform.rotation;
		rot.SetLookRotation(dir);
		// Turning eases toward the target at a rate of deltaTime*10 per frame rather than
		// snapping.
		transform.rotation = Quaternion.Slerp(Model.transform.rotation, rot, Time.deltaTime * 10);
	}
	
	private bool IsNeedMove()
	{
		if (Speed <= 0)
			return false;
		
		if (_Target == null)
			return false;
		
		// Gating on _NextCalcPFS limits path requests to one every 2 to 4 s.
		if (_CurTime < _NextCalcPFS)
			return false;
		
		float distance = PositionCell.GetDistance(_Target.PositionCell);
		return distance > AttackDistance;
	}
	
	private void OnMove()
	{
		_NextCalcPFS = _CurTime + _RecalcPFSTimeout + Random.Range(0.0f, _RecalcPFSTimeout);
		if (_Navigator.StartMove(_Target.PositionCell))
		{
			SetState(MobileState.Move);
			Anim.PlayAnimState(AnimState.Walk);
		}
		else
		{
			Anim.PlayAnimState(AnimState.Idle);
		}
	}
	
	private void OnNone()
	{	
		SetState(MobileState.None);
	}

	private void OnSpawn()
	{
		if (Anim.PlayAnimState(AnimState.Spawn) == 0)
		{
			Anim.PlayAnimState(AnimState.Idle);
		}
		
		SetState(MobileState.Spawn);
		
		if (SpawnEffect != null)
			Utils.CreateEffect(transform, SpawnEffect);

		if (!BigBoss || Anim.DefDescr.SpawnName.Length == 0)
		{
			Sound.PlaySpawn();
		}
		else
		{
			AnimationState state = Anim.animation[Anim.DefDescr.SpawnName];
			CameraControl.Instance.AnimateMobile(this, state.length / state.speed);
		}
	}

	private void OnAttack()
	{
		_ForceAttack = false;
		_TimeNextAttack = 0.0f;
		SetState(MobileState.Attack);
		TickAttack();
	}

	private void TickAttack()
	{
		if (GUIGame.Instance.Hidden)
			return;
		
		if (_Target == null)
			return;
		
		UpdateLookAt();
		
		if (_TimeNextAttack <= _CurTime)
		{
			_IsAttack = true;
			
			_TargetShootPos = _Target.GenerateShootPosition();
			_ShootEvent = false;
			float pauseAfterAnim = Anim.PlayAnimState(AnimState.Attack);
			if (BaseWeapon == WeaponType.Staff)
			{
				CurWeapon.EnableParticleEmitters(true);
				CurWeapon.StartCastTargetEffect();
			}
			if (BigBoss && StartGroundEffect > 0)
				CurWeapon.StartGroundEffect(StartGroundEffect * Utils.AnimTimeFrame);
				
			// The next swing waits for the clip plus TimeoutAttack: a 1.2 s clip gives 1.9 s.
			_TimeNextAttack = _CurTime + TimeoutAttack + pauseAfterAnim;
			_AttackStartTime = _CurTime;
			// EndAttackAnim clears _IsAttack once the clip has played, which lets the Attack state
			// decide whether to keep fighting.
			Invoke("EndAttackAnim", pauseAfterAnim);
		}
	}

	public override void BreakAttack()
	{
		base.BreakAttack();
		
		// Cleanup runs only while a swing is in progress; otherwise there is nothing to cancel.
		if (!_IsAttack)
			return;

		CurWeapon.StopGroundEffect();
		CancelInvoke("EndAttackAnim");
		EndAttackAnim();
		Anim.StopAnimEvents();
	}

	private void EndAttackAnim()
	{
		_IsAttack = false;
	}
	
	private void TickMove()
	{
		if (GUIGame.Instance.Hidden)
			return;
		
		if (_Navigator.IsPathFinished() || IsPossibleAttack())
		{
			_Navigator.StopMove();
			OnNone();
		}
		else if (_PrevCellTarget != _Target.PositionCell && _CurTime >= _NextCalcPFS)
		{
			_PrevCellTarget = _Target.PositionCell;
			if (_PrevCellTarget != CellID.Invalid)
			{
				_Navigator.StopMove();
				OnNone();
				if (IsPossibleAttack())
					OnAttack();
				else
					OnMove();
			}
		}

		if (Time.time >= _NextWalkVoiceTime)
		{
			// The first pass only schedules; no voice plays on the first moving tick.
			if (_NextWalkVoiceTime != 0)
				Sound.PlayWalkVoice();

			_NextWalkVoiceTime = Time.time + _WalkVoiceTimeout + Random.Range(0.0f, _WalkVoiceTimeout);
		}
	}

	public override void SetState(MobileState newState)
	{
		// The life bar appears on leaving spawn.
		if (_State == MobileState.Spawn && newState != MobileState.Spawn)
			ShowLifeBar();

		base.SetState(newState);

		if (_State == MobileState.Hit)
			_Navigator.StopMove();
	}
	
	public override bool IsAttack()
	{
		return _IsAttack;
	}
	
	private void RefreshTarget()
	{
		// Only the owning instance chooses a target; other instances get it through the SetTarget
		// RPC.
		if (!IsMine)
			return;

		if (!Multiplayer.IsActive)
		{
			Mobile target = null;
			float minDist = 0.0f;
			foreach (Mobile enemy in Object.FindObjectsOfType(typeof(Mobile)))
			{
				if (enemy.Team == this.Team || enemy.GetState() == MobileState.Death)
					continue;
				
				float distance = Vector3.Distance(enemy.Position, this.Position);
				if (target == null || distance < minDist)
				{
					target = enemy;
					minDist = distance;
				}
			}
			_Target = target;
		}
		else
		{
			// In multiplayer the target is a random player, sent to every client by its view ID.
			Player[] players = Object.FindObjectsOfType(typeof(Player)) as Player[];
			_Target = players[Random.Range(0, players.Length)];
			
			networkView.RPC("SetTarget", RPCMode.All, _Target.networkView.viewID);
		}
	}

	[RPC]
	void SetTarget(NetworkViewID viewID)
    {
		_Target = NetworkView.Find(viewID).GetComponent<Player>();
    }

	/// <summary>
	/// targetable returns a fresh shoot position on the live target. Otherwise it returns the point
	/// picked when the current swing began.
	/// </summary>
	public override Vector3 GetShootTarget(bool targetable, out Mobile target)
	{
		if (targetable)
		{
			target = _Target;
			return _Target.GenerateShootPosition();
		}

		target = null;	
		return _TargetShootPos;
	}
}
