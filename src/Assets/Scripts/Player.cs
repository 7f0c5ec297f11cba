/*
 * Drives the player hero. Awake loads the chosen character model from Resources, adds up base and
 * equipped-item stats, and sets up animation names and sounds. RefreshSkin rebuilds the weapon and
 * attached models from the equipped inventory. Each Tick turns toward _TargetRot, pushes aside
 * creatures in front (and damages them during a dash), moves by _MoveDir, advances the combo and
 * changes rage. Attacks go InitAttack → InitAttackInternal → ComboTick → ComboFinish or
 * ComboClear, where _IndexHitCur, _IndexHitEnd and _BeginTime pick the hit that plays. In
 * multiplayer, movement, attacks, releases and level-up effects are RPCs to all peers, and
 * rotation and rage are serialized.
 */
using UnityEngine;
using System.Collections.Generic;
using static DamageSystem;
using Extensions;

public class Player : Mobile
{
	//===========================================================================
	// PROPERTIES
	//===========================================================================
	public static Player Instance;
	/// <summary>
	/// Start appends each non-preview player by growing the array by one.
	/// </summary>
	public static Player[] Instances = new Player[0];
	/// <summary>
	/// InitAttackInternal takes the first combo matching the attack and moves it to the end, so
	/// several combos of one type take turns.
	/// </summary>
	public static List<UnitCombo> ListCombo = new List<UnitCombo>();
	/// <summary>
	/// Must be set before Start. Preview players stay out of Instances, skip the idle setup, and do
	/// nothing in Tick after base.Tick.
	/// </summary>
	public bool PreviewMode
	{
		set
		{
			_PreviewMode = value;
		}
	}
	public UnitCombo CurrentCombo
	{
		get
		{
			return _CurrentCombo;
		}
	}
	public bool ComboActive
	{
		get 
		{
			return _CurrentCombo != null;
		}
	}
	
	//===========================================================================
	// UNITY
	//===========================================================================
	protected override void Awake()
	{
		_Type = MobileType.Player;
		EraseCloneInName();

		// The "_Position" prefab gives _TransformPosition, the height reference that Tick uses for
		// footstep effects.
		GameObject goModel = (GameObject)Resources.Load("Characters/Models/" + GameData.PlayerCharacter);
		_Model = (GameObject)Instantiate(goModel, transform.position, transform.rotation);
		GameObject goPos = (GameObject)Resources.Load("Characters/Models/" + GameData.PlayerCharacter + "_Position");
		_TransformPosition = ((GameObject)Instantiate(goPos, transform.position, transform.rotation)).transform;
		
		// The same "Female" substring test chooses the sound slices below.
		_IsFemale = GameData.PlayerCharacter.Contains("Female");

		_Anim = gameObject.AddComponent<Animator>();
    	_Anim.DefDescr.WalkNames = new string[] { "run" };
    	_Anim.DefDescr.AttackNames = new string[] { 
    			"attack0",
    			"attack0_end",
    			"attack0_1",
    			"attack0_1_end",
    			"attack0_1_2",
    			"attack0_1_2_end",
    			"attack3",
    			"attack3_end",
    			"attack3_4",
    			"attack3_4_end",
    			"attack3_4_5",
    			"attack3_4_5_end",
    			"attack6",
    			"attack6_end",
    			"attack6_7",
    			"attack6_7_end",
    			"attack6_7_8",
    			"attack6_7_8_end",
    			"attack_fury",
    			"charge_attack",
    			"block_parry" };
    	_Anim.DefDescr.IdleName = "idle";
    	_Anim.DefDescr.HitNames = new string[] { "on_hit", "on_hit2", "on_hit3" };

    	// Needs _Model, which was created just above.
    	RefreshSkin();
    	_MaxHealth = GameData.PlayerHealth;
    	_Damage = GameData.PlayerDamage;
    	_Defence = GameData.PlayerDefence;
    	// Base stats come from GameData plus each equipped item; damage counts only when
    	// Damagable, defence only when Defencable, and health always. For example, base health 100
    	// with items of +20 and +30 health gives 150, and _Health starts full.
    	foreach(Item i in Item.Inventory)
    	{
    		if(i.Equipped)
    		{
    			if(i.Damagable)
    				_Damage += i.Damage;
    			if(i.Defencable)
    				_Defence += i.Defence;
    			_MaxHealth += i.Health;
    		}
    	}
    	_Health = _MaxHealth;

		base.Awake();

		//[HACK]
		if(GameData.PlayerCharacter.Contains("Female"))
		{
			// Female and male characters take different slices of the shared Sound clip arrays.
			Sound.WeaponNative = Utils.SubArray<AudioClip>(Sound.WeaponNative, 0, 4);
			Sound.OnHitVoice = Utils.SubArray<AudioClip>(Sound.OnHitVoice, 0, 3);
		}
		else
		{
			Sound.WeaponNative = Utils.SubArray<AudioClip>(Sound.WeaponNative, 4, 5);
			Sound.OnHitVoice = Utils.SubArray<AudioClip>(Sound.OnHitVoice, 3, 5);
			Sound.DeathVoice = Utils.SubArray<AudioClip>(Sound.DeathVoice, 0, 0);
		}

		GameObject shadowPrefab = (GameObject)Resources.Load("Effects/ShadowProjector");
		// Placed 3 units below the player and parented to the "Shadow" node so it follows.
		GameObject shadow = (GameObject)Instantiate(shadowPrefab, transform.position + Vector3.down * 3f, shadowPrefab.transform.rotation);
		shadow.transform.parent = Utils.FindNode(transform, "Shadow");

		// Layer "Player" is the one whose collisions with "Creature" the Dodge attack switches
		// off.
		Utils.SetLayer(transform, LayerMask.NameToLayer("Player"));
	}
	
	private void Start()
	{
		// Only the local player's rage and health go to the GUI.
		if(IsMine && GUIGame.Instance != null)
		{
			GUIGame.Instance.SetRage(Rage / 100f);
			GUIGame.Instance.SetLife((float)_Health / (float)_MaxHealth);
		}
		
		// Without this, _TargetRot keeps its identity default and Tick would turn the player
		// toward it on the first frame.
		_TargetRot = transform.rotation;

		if(!_PreviewMode)
		{
			SetState(MobileState.None);
			_Anim.PlayAnimState(AnimState.Idle);
		}

		if(!_PreviewMode)
		{
			System.Array.Resize<Player>(ref Instances, Instances.Length + 1);
			Instances[Instances.Length - 1] = this;
		}
	}
	
	/// <summary>
	/// Can run again after equipment changes. It first destroys the old weapon model and linked
	/// models and removes mesh components from both weapon nodes, then rebuilds everything.
	/// </summary>
	public void RefreshSkin()
	{
		if(_CurWeapon != null)
		{
			if(_CurWeapon.MainModel != null)
				Destroy(_CurWeapon.MainModel);
			_CurWeapon = null;
		}

		foreach(GameObject go in _LinkedModels)
			Destroy(go);
		_LinkedModels.Clear();

		Transform tr = Utils.FindNode(_Model.transform, "WeaponRight");
		if(tr.GetComponent<MeshRenderer>() != null)
			Destroy(tr.GetComponent<MeshRenderer>());
		if(tr.GetComponent<MeshFilter>() != null)
			Destroy(tr.GetComponent<MeshFilter>());
		Transform tr2 = Utils.FindNode(_Model.transform, "WeaponLeft");
		if(tr2.GetComponent<MeshRenderer>() != null)
			Destroy(tr2.GetComponent<MeshRenderer>());
		if(tr2.GetComponent<MeshFilter>() != null)
			Destroy(tr2.GetComponent<MeshFilter>());

		List<string> showNodes = new List<string>();
		foreach(Item i in Item.Inventory)
		{
			if(!i.Equipped)
				continue;
			if(i.Type == "Weapon")
			{
				// A model name containing "Sword" gives Sword, anything else gives Mace. If
				// several weapons are equipped, the last one in the inventory wins.
				WeaponType wtype = i.Model.Contains("Sword") ? WeaponType.Sword : WeaponType.Mace;
				_CurWeapon = new Weapon(this, i, tr, wtype);
			}
			else if(i.ShowNodes.Length > 0)
				showNodes.AddRange(i.ShowNodes);

			// LinkModels and LinkNodes are parallel arrays. The prefab's position is an offset
			// from the node, and its rotation becomes the local rotation. A pair whose prefab or
			// node is missing is skipped.
			for(int n = 0; n < i.LinkModels.Length; n++)
			{
				string mod = i.LinkModels[n];
				string node = i.LinkNodes[n];

				GameObject goM = (GameObject)Resources.Load(mod, typeof(GameObject));
				Transform trM = Utils.FindNode(_Model.transform, node);
				if(goM != null && trM != null)
				{
					GameObject m = (GameObject)Instantiate(goM,
						trM.position + goM.transform.position,
						Quaternion.identity);
					m.transform.parent = trM;
					m.transform.localRotation = goM.transform.rotation;

					_LinkedModels.Add(m);
				}
			}
		}
		// Only direct children named Armor_ or Body_ are toggled. Each stays active only if some
		// equipped non-weapon item listed it, so with nothing equipped they are all hidden.
		foreach(Transform t in _Model.transform)
		{
			if(t.name.StartsWith("Armor_") || t.name.StartsWith("Body_"))
				t.gameObject.SetActive(showNodes.Contains(t.name));
		}

		// Falls back to the default sword when no weapon is equipped.
		if(_CurWeapon == null)
		{
			_CurWeapon = new Weapon(this, Item.GetDefaultWeapon(), tr, WeaponType.Sword);
		}
		
		Utils.SetLayer(transform, LayerMask.NameToLayer("Player"));
	}

	protected override void Tick()
	{
		base.Tick();

		if(_PreviewMode)
			return;

		//смена трансформа
		if(transform.rotation != _TargetRot)
		{
			// Turns at up to 1440 degrees per second; at 60 fps that is 24 degrees a frame, so a
			// 180-degree turn takes about 7.5 frames. A rotation with NaN parts is never written.
			Quaternion r = Quaternion.RotateTowards(transform.rotation, _TargetRot, 1440f * Time.deltaTime);
			if(!float.IsNaN(r.x) && !float.IsNaN(r.y) && !float.IsNaN(r.z) && !float.IsNaN(r.w))
				transform.rotation = r;
		}

		//шаг
		if(EffectStep && _State == MobileState.Move)
		{
			// While moving, each foot spawns at most one step effect every 0.3 s, and only when it
			// is near the height of _TransformPosition.
			if(_NextEffectStepR < Time.time && Mathf.Abs(_TransformFootR.position.y - _TransformPosition.position.y) < 0.05f)
			{
				Instantiate(EffectStep, _TransformFootR.position, _TransformFootR.rotation);
				_NextEffectStepR = Time.time + 0.3f;
			}
			if(_NextEffectStepL < Time.time && _TransformFootL.position.y - _TransformPosition.position.y < 0.11f)
			{
				Instantiate(EffectStep, _TransformFootL.position, _TransformFootL.rotation);
				_NextEffectStepL = Time.time + 0.3f;
			}
		}

		// Casts the controller's capsule 0.2 units forward against the Creature layer only; during
		// a dash (_RamDamage set) the radius widens to 1.5.
		Vector3 p1 = transform.position + _Controller.center + Vector3.up * -_Controller.height * 0.5f;
		Vector3 p2 = p1 + Vector3.up * _Controller.height;
		float radius = _RamDamage == null ? _Controller.radius : 1.5f;
		RaycastHit[] hits = Physics.CapsuleCastAll(p1, p2, radius, transform.forward, 0.2f, 1 << LayerMask.NameToLayer("Creature"));

		foreach(RaycastHit hit in hits)
		{
			Creature cr = hit.transform.GetComponent<Creature>();
			if(cr != null && cr.GetState() != MobileState.Death)
			{
				// Creatures already in DamagedTargets are skipped.
				if(_RamDamage != null && !_RamDamage.DamagedTargets.Contains(cr))
					DamageSystem.Instance.DoDamage(_RamDamage, cr);

				// The push is horizontal and away from the player: 0.5 units per Tick in a dash,
				// 0.025 otherwise, not scaled by deltaTime.
				Vector3 repVec = cr.transform.position - transform.position;
				repVec.Normalize();
				repVec.y = 0;
				repVec /= _RamDamage != null ? 2f : 40f;
				cr.Controller.Move(repVec);
			}
		}

		PositionCell = Router.Instance.GetCellAtCoords(Position);
		ComboTick();

		// Walking stops while attacking or in Hit. _MoveSpeed closes _SpeedSmooth * deltaTime of
		// the gap each frame (about a sixth at 60 fps), and gravity is added to every move.
		if(_MoveDir != Vector3.zero && !IsAttack() && _State != MobileState.Hit)
		{
			if(_State != MobileState.Move)
			{
				SetState(MobileState.Move);
				_Anim.PlayAnimState(AnimState.Walk);
			}
			Vector3 speed = _MoveDir * GetSpeed();
			_MoveSpeed = Vector3.Lerp(_MoveSpeed, speed, _SpeedSmooth * Time.deltaTime);
			_Controller.Move((_MoveSpeed + Physics.gravity) * Time.deltaTime);

			Quaternion rot = transform.rotation;
			rot.SetLookRotation(_MoveSpeed);
			transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * 10f);
			// Keeps _TargetRot in step so the rotate-toward step above does not turn back against
			// the movement.
			_TargetRot = transform.rotation;
		}
		else if(_State == MobileState.Move)
		{
			SetState(MobileState.None);
			_Anim.PlayAnimState(AnimState.Idle);
			// Zeroed so the next move starts its smoothing from rest.
			_MoveSpeed = Vector3.zero;
		}

		//автополучение ярости
		_RageAutoChange += Time.deltaTime * (_CurrentCombo == null || _CurrentCombo.Attack != AttackType.Block ?
			GameData.RageAutoRegenerationPerSecond() : -3f);
		if(_RageAutoChange >= 1f)
		{
			_RageAutoChange -= 1f;
			if(Rage < 100)
				Rage += 1;
		}
		else if(_RageAutoChange <= -1f)
		{
			_RageAutoChange += 1f;
			if(Rage > 0)
				Rage -= 1;
		}
	}

	/// <summary>
	/// Flattens the target to the player's height so only yaw changes. Without instantly, Tick
	/// turns toward it gradually.
	/// </summary>
	public void LookAtTarget(Vector3 target, bool instantly = false)
	{
		target.y = transform.position.y;
		_TargetRot = Quaternion.LookRotation(target - transform.position);
		if(instantly)
			transform.rotation = _TargetRot;
	}

	/// <summary>
	/// Picks the living creature with the smallest angle from forward, not the nearest one, among
	/// those within dist (measured between models) and maxAngle. Returns null if none qualify.
	/// </summary>
	public Mobile FindNearEnemyForDirection(float maxAngle, float dist)
	{
		Vector3 look = transform.forward;

		float nearestAngle = Mathf.Infinity;
		Mobile nearestEnemy = null;
		List<Creature> crs = RoundManager.Instance.GetCreatures();
		foreach(Creature cr in crs)
		{
			if(cr.GetState() == MobileState.Death)
				continue;
			if(Vector3.Distance(Model.transform.position, cr.Model.transform.position) > dist)
				continue;

			Vector3 dir = (cr.Position - Position).normalized;
			float angle = Mathf.Abs(Vector3.Angle(look, dir));
			if(angle <= maxAngle && angle < nearestAngle)
			{
				nearestAngle = angle;
				nearestEnemy = cr;
			}
		}
		return nearestEnemy;
	}

	public override bool IsAttack()
	{
		return ComboActive;
	}
	
	//===========================================================================
	// GET/SET
	//===========================================================================
	public float Rage
	{
		get
		{
			return _Rage;
		}
		// Clamped to 0..100, so DecreaseRage never goes below zero; only the local player updates
		// the GUI.
		set
		{
			_Rage = Mathf.Clamp(value, 0, 100);
			if(IsMine)
				GUIGame.Instance.SetRage(_Rage / 100f);
		}
	}

	public override int FullDamage
	{
		get
		{
			// During a combo, damage is scaled by a percentage from Skills for the attack type and
			// the time since the combo began, with integer division. For example, 37 * 150 / 100 =
			// 55.
			int d = Damage;
			if(ComboActive)
				d = d * Skills.GetDamage(CurrentCombo.Attack, Time.time - _ComboBeginTime) / 100;
			return d;
		}
	}
	
	//===========================================================================
	// IMPLEMENTS
	//===========================================================================
	protected override void OnDead()
	{
		base.OnDead();
		
		// Drops any OnAttackAnimEnded that PlayHitAnim scheduled. The death animation's length
		// delays PlayerDeathAnimEnd.
		CancelInvoke("OnAttackAnimEnded");
		_Anim.animation.Stop();
		Invoke("PlayerDeathAnimEnd", _Anim.PlayAnimState(AnimState.Death)); 

		GameStats.OnPlayerDeath();
		Sound.PlayDeathVoice();

		GUIGame.Instance.Hide();
	}
	
	private void PlayerDeathAnimEnd()
	{
		GUIGame.Instance.PlayerKilled();
	}
	
	/// <summary>
	/// Does nothing when dead. The voice plays on every hit, but turning, the hit animation and the
	/// Hit state happen only when not already in Hit. Heavy hits snap to face the attacker. Returns
	/// the animation length, or 0.
	/// </summary>
	public override float PlayHitAnim(Mobile hitOwner, AttackPower power)
	{
		if(_State == MobileState.Death)
			return 0f;
		
		float anim = 0f;

		Sound.PlayOnHitVoice();

		if(_State != MobileState.Hit)
		{
			if(IsAttack())
				BreakAttack();
			LookAtTarget(hitOwner.transform.position, power == AttackPower.Heavy);
			anim = _Anim.PlayHit(GetHitAnimNum(power));
			SetState(MobileState.Hit);
			Invoke("OnAttackAnimEnded", anim);
		}
		return anim;
	}
	
	public override void BreakAttack()
	{
		base.BreakAttack();

		// Also resets camera distance, ram damage and the Dodge collision toggle through
		// ComboClear.
		ComboClear();
	}
	
	//[HACK]
	public void SetMove(Vector3 moveDir)
	{
		// An unchanged direction sends no RPC. RPCMode.All includes the sender, so every peer sets
		// _MoveDir the same way.
		if(_MoveDir == moveDir)
			return;
		if(!Multiplayer.IsActive)
			SetMoveInternal(moveDir);
		else
			networkView.RPC("SetMoveInternal", RPCMode.All, moveDir);
	}
	[RPC]
	void SetMoveInternal(Vector3 moveDir)
	{
		_MoveDir = moveDir;
	}
	
	public void InitAttack(AttackType attack)
	{
		// Outside a combo, an attack lacking rage or still on cooldown is dropped before any RPC;
		// inside a combo, presses always pass through so base hits can extend the chain.
		if(!ComboActive)//[HACK]
		{
			if(!CheckRage(attack) || GetCooldown(attack) > 0f)
				return;
		}

		if(!Multiplayer.IsActive)
			InitAttackInternal((int)attack);
		else
			networkView.RPC("InitAttackInternal", RPCMode.All, (int)attack);
	}
	
	[RPC]
	void InitAttackInternal(int attackI)
	{
		AttackType attack = (AttackType)attackI;

		// A skill interrupts an active Base chain; any other active combo ignores new presses (see
		// the else branch).
		if(attack != AttackType.Base && ComboActive && CurrentCombo.Attack == AttackType.Base)
			ComboClear();

		if(!ComboActive)
		{
			if(!CheckRage(attack) || GetCooldown(attack) > 0f)
				return;

			// Charge starts its cooldown and pays rage on release, Dash and Dodge pay rage at the
			// press, and Block pays when it stops a hit.
			if(attack != AttackType.Charge)
				StartCooldown(attack);

			if(attack == AttackType.Dash)
			{
				DecreaseRage(attack);
				AppMetr.TrackEvent("skill_use", RoundManager.Instance.LoactionDataForStatistics.Merge(new Dictionary<string, object> { { "skill", "Dash" } }));
			}
			if(attack == AttackType.Dodge)
				DecreaseRage(attack);

			UnitCombo com = null;
			for(int i = 0; i < ListCombo.Count; i++)
			{
				UnitCombo c = ListCombo[i];
				if(c.Attack == attack)
				{
					com = c;
					ListCombo.RemoveAt(i);
					ListCombo.Add(c);
					break;
				}
			}

			// Block and Charge start with end index 1, so the chain can reach hit 1 before a
			// release or a blocked hit moves it further.
			_FinishCombo = false;
			_IndexHitCur = 0;
			_IndexHitEnd = 0;
			_IndexHitPrev = 0;
			_CurrentCombo = com;
			_BeginTime = Time.time;
			_ComboBeginTime = _BeginTime;
			if(attack == AttackType.Block || attack == AttackType.Charge)
				_IndexHitEnd = 1;
			// Marks the button as held; ReleaseAttackInternal clears it.
			_CurrentCombo.AutoContinue = true;

			//расчёт угла, на который нужно развернуться
			if(_MoveDir != Vector3.zero)
				LookAtTarget(Position + _MoveDir);

			SetState(MobileState.Attack);
			_Anim.PlayAnim(_CurrentCombo.GetAnimName(0, this), true);
			if(attack != AttackType.Block && attack != AttackType.Charge)
				CheckEnemySlowMotion();

			// Tick uses _RamDamage to widen the cast and damage creatures it touches; ComboClear
			// removes it.
			if(attack == AttackType.Dash)
				_RamDamage = new Damage(this, FullDamage, 0, true, AttackPower.Heavy, true);

			// Turns off collisions between the whole Player and Creature layers until ComboClear
			// turns them back on.
			if(attack == AttackType.Dodge)
				Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Creature"), true);
		}
		else
		{
			// Each press in a running Base chain adds one hit, up to the last, until the finish
			// starts. For example, with 3 hits the end index goes 0 → 1 → 2, and later presses are
			// ignored.
			if(attack == AttackType.Base && _CurrentCombo.Attack == attack
			  	 && _IndexHitEnd < _CurrentCombo.GetAttackCount() - 1
				 && !_FinishCombo)
			{
				_IndexHitEnd ++;//можно прокачаться до последнего удара ("проигрывая" анимацию)
				_CurrentCombo.AutoContinue = true;
			}
		}
	}
	
	public void ReleaseAttack(AttackType attack)
	{
		if(!Multiplayer.IsActive)
			ReleaseAttackInternal((int)attack);
		else
			networkView.RPC("ReleaseAttackInternal", RPCMode.All, (int)attack);
	}
	
	[RPC]
	void ReleaseAttackInternal(int attackI)
	{
		AttackType attack = (AttackType)attackI;

		if(ComboActive && _CurrentCombo.Attack == attack)
		{
			if(_CurrentCombo.AutoContinue)
			{
				_CurrentCombo.AutoContinue = false;
			}
			// Releasing during the wind-up (index 1 or less) jumps to hit 2.
			if(attack == AttackType.Charge && _IndexHitCur <= 1)
			{
				_IndexHitEnd = _IndexHitCur = 2;
				// Moving _BeginTime back makes Time.time - _BeginTime equal GetTimeout(1), so
				// ComboTick times the combo from hit 2. _ComboBeginTime stays at the press, so
				// FullDamage still sees the whole held time.
				_BeginTime = Time.time - _CurrentCombo.GetTimeout(_IndexHitCur - 1, this);
				_Anim.StopAnimEvents();
				CheckEnemySlowMotion();
				StartCooldown(attack);
				DecreaseRage(attack);
				AppMetr.TrackEvent("skill_use", RoundManager.Instance.LoactionDataForStatistics.Merge(new Dictionary<string, object> { { "skill", "Charge" } }));
			}
		}
	}
	
	public void Attacked(Damage damage)
	{
		// Block stops a hit only at index 1 or less. A heavy hit or too little rage goes to hit 5
		// (damage is cancelled only if the rage is there; otherwise slow motion plays). A light
		// creature hit is parried at hit 3, facing the attacker. Any other owner goes to hit 4.
		// All three cost rage. Dodge cancels all damage.
		if(ComboActive)
		{
			if(_CurrentCombo.Attack == AttackType.Block)
			{
				if(_IndexHitCur <= 1)//блок работает только на первых двух ударах (подготовкой к удару)
				{
					if(!CheckRage(AttackType.Block) || damage.Power == AttackPower.Heavy)
					{
						//не хватает ярости, поэтому нельзя сделать Parry
						if(CheckRage(AttackType.Block))
							damage.Active = false;
						else
							CameraControl.Instance.SlowMotion(0.03f, 0.5f);

						_IndexHitCur = _IndexHitEnd = 5;
						// Same _BeginTime shift as on charge release, so timing continues from the
						// chosen hit.
						_BeginTime = Time.time - _CurrentCombo.GetTimeout(_IndexHitCur - 1, this);

						DecreaseRage(AttackType.Block);
					}
					else if(damage.Owner.Type == MobileType.Creature)
					{
						_IndexHitCur = _IndexHitEnd = 3;
						_BeginTime = Time.time - _CurrentCombo.GetTimeout(_IndexHitCur - 1, this);

						damage.Active = false;
						LookAtTarget(damage.Owner.Position);
						CameraControl.Instance.SlowMotion(0.03f, 0.5f);

						DecreaseRage(AttackType.Block);
					}
					else
					{
						_IndexHitCur = _IndexHitEnd = 4;
						_BeginTime = Time.time - _CurrentCombo.GetTimeout(_IndexHitCur - 1, this);

						damage.Active = false;

						DecreaseRage(AttackType.Block);
					}
				}
			}
			else if(_CurrentCombo.Attack == AttackType.Dodge)
			{
				damage.Active = false;
			}
		}
	}
	
	void ComboTick()
	{
		if(!ComboActive)
			return;

		if(_CurrentCombo.Attack == AttackType.Charge)
		{
			if(_IndexHitCur == 1)
			{
				float charge = Time.time - _ComboBeginTime;
				// The camera pulls back with the time held: under 1 s → 2, under 2 s → 4, under 3
				// s → 6, otherwise 8. For example, 2.5 s gives 6.
				CameraControl.Instance.AdditionalDistance = charge < 1f ? 2 : charge < 2f ? 4 : charge < 3f ? 6 : 8;
			}
			else
				CameraControl.Instance.AdditionalDistance = 0f;
		}

		// While blocking or charging, the player can still turn with movement input.
		if(_CurrentCombo.Attack == AttackType.Block || _CurrentCombo.Attack == AttackType.Charge)
		{
			if(_MoveDir != Vector3.zero)
				LookAtTarget(Position + _MoveDir);
		}

		// Holding the base attack adds the next hit once the current one has timed out at the
		// chain's end.
		if(_CurrentCombo.Attack == AttackType.Base && _CurrentCombo.AutoContinue
			&& _IndexHitEnd < _CurrentCombo.GetAttackCount() - 1
			&& _IndexHitCur >= _IndexHitEnd && Time.time >= _BeginTime + _CurrentCombo.GetTimeout(_IndexHitCur, this))
		{
			_IndexHitEnd ++;
		}

		// After a blocked non-creature hit (index 4) times out, returns to the guard at hit 1 and
		// puts the model back on the root.
		if(_CurrentCombo.Attack == AttackType.Block && _IndexHitCur == 4 && Time.time >= _BeginTime + _CurrentCombo.GetTimeout(_IndexHitCur, this))
		{
			_BeginTime = Time.time - _CurrentCombo.GetTimeout(0, this);
			_IndexHitCur = 1;
			_IndexHitEnd = 1;

			Model.transform.position = transform.position;
		}

		// After a released block, waits 0.3 s past hit 0's timeout before going to hit 2.
		if(_CurrentCombo.Attack == AttackType.Block && !_CurrentCombo.AutoContinue && _IndexHitCur == 1 
			&& Time.time >= (_BeginTime + _CurrentCombo.GetTimeout(0, this) + 0.3f))
		{
			_BeginTime = Time.time - _CurrentCombo.GetTimeout(1, this);
			_IndexHitCur = 2;
			_IndexHitEnd = 2;
		}

		//проигрались до конца текущей цепочки ударов
		if(!_FinishCombo)
		{
			// When the last queued hit times out, the end animation plays if the combo has one;
			// otherwise the combo finishes at once.
			if(_IndexHitCur >= _IndexHitEnd
			   && Time.time >= _BeginTime + _CurrentCombo.GetTimeout(_IndexHitCur, this))
			{
				_FinishCombo = true;
				string aname = _CurrentCombo.GetAnimNameEnd(_IndexHitCur, this);
				if(aname != null)
					_Anim.PlayAnim(aname, true);
				else
					ComboFinish();
			}
			else
			{
				// The index comes from elapsed time, capped at the end index; for example, if
				// GetIndex returns 2 while the end is 1, it stays 1.
				_IndexHitCur = _CurrentCombo.GetIndex(Time.time - _BeginTime, this);
				if(_IndexHitCur > _IndexHitEnd)
					_IndexHitCur = _IndexHitEnd;//если устанавливается curIndex больше (к примеру при ударе), то ограничим его
				if(_IndexHitCur != _IndexHitPrev)
				{
					if(_MoveDir != Vector3.zero)
						LookAtTarget(Position + _MoveDir, true);

					_Anim.PlayAnim(_CurrentCombo.GetAnimName(_IndexHitCur, this), true);
					if(_CurrentCombo.Attack != AttackType.Block && _CurrentCombo.Attack != AttackType.Charge)
						CheckEnemySlowMotion();
					
					_IndexHitPrev = _IndexHitCur;
				}
			}
		}
		else
		{
			// After the end animation starts, waits for the hit timeout plus the end timeout.
			if(Time.time >= _BeginTime + _CurrentCombo.GetTimeout(_IndexHitCur, this) + _CurrentCombo.GetTimeoutEnd(_IndexHitCur, this))
				ComboFinish();
		}
	}
	/// <summary>
	/// Counts a combo in GameStats only if the chain reached its last hit. A held Base attack
	/// restarts: _CurrentCombo is cleared first so InitAttack takes the new-combo path, with its
	/// rage and cooldown checks.
	/// </summary>
	void ComboFinish()
	{
		if(_IndexHitEnd == _CurrentCombo.GetAttackCount() - 1)
			GameStats.OnCombo();

		if(_CurrentCombo.AutoContinue && _CurrentCombo.Attack == AttackType.Base)
		{
			_CurrentCombo = null;
			InitAttack(AttackType.Base);
		}
		else
			ComboClear();
	}
	/// <summary>
	/// Does nothing without a combo, so repeated calls are harmless.
	/// </summary>
	public void ComboClear()
	{
		if(_CurrentCombo != null)
		{
			OnAttackAnimEnded();
			_CurrentCombo = null;
			CameraControl.Instance.AdditionalDistance = 0f;
			_RamDamage = null;
			Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Creature"), false);
		}
	}
	
	void CheckEnemySlowMotion()
	{
		// With a 40% chance, looks for an enemy within 20 degrees and 3 units that FullDamage
		// after its defence would kill, and if found plays the finishing camera and slow motion.
		if(Random.value < 0.4f)
		{
			Mobile target = FindNearEnemyForDirection(20f, 3f);
			if(target != null && target.Health <= DamageSystem.Instance.CalculateDamage(FullDamage, target.Defence))
			{
				CameraControl.Instance.AnimateCamera(CameraAnim.FinishHit);
				CameraControl.Instance.SlowMotion(0.1f, 1f);
			}
		}
	}
	
	public float GetCooldown(AttackType attack)
	{
		float cd = Skills.GetCooldown(attack);
		// Returns the fraction of cooldown left, from 0 to 1. For example, a 10 s cooldown ending
		// at t=25 gives 0.5 at t=20. Skills with no cooldown return 0.
		return cd > 0f ? Mathf.Clamp01((_SkillColldowns[(int)attack] - Time.time) / cd) : 0f;
	}
	
	void StartCooldown(AttackType attack)
	{
		float cd = Skills.GetCooldown(attack);
		if(cd > 0f)
		{
			_SkillColldowns[(int)attack] = Time.time + cd;
			GUIGame.Instance.StartCooldown(attack);
		}
	}
	/// <summary>
	/// A skill costing 0 always passes; otherwise Rage must be at least the cost.
	/// </summary>
	bool CheckRage(AttackType attack)
	{
		float rage = Skills.GetRage(attack);
		if(rage > 0f && Rage < rage)
			return false;
		return true;
	}
	void DecreaseRage(AttackType attack)
	{
		Rage -= Skills.GetRage(attack);
	}
	
	/// <summary>
	/// Removes the old level's base stats, raises the level, and adds the new base stats, so item
	/// bonuses carry over. For example, 100 base + 30 items becomes 120 + 30 = 150. Health and rage
	/// are then refilled.
	/// </summary>
	public void LevelUp()
	{
		_MaxHealth -= GameData.PlayerHealth;
		_Damage -= GameData.PlayerDamage;
		_Defence -= GameData.PlayerDefence;
		GameData.Level++;
		_MaxHealth += GameData.PlayerHealth;
		_Damage += GameData.PlayerDamage;
		_Defence += GameData.PlayerDefence;
		Health = _MaxHealth;
		Rage = 100f;

		if(Multiplayer.IsActive)
			networkView.RPC("LevelUpEffect", RPCMode.All);
		else
			LevelUpEffect();

		GUIGame.Instance.PulseLevel();
		GUIGame.Instance.AddFlyMessage("[FFF023]Level Up");
		AppMetr.TrackLevel(GameData.Level);
	}
	
	//метод для RPC
	[RPC]
	void LevelUpEffect()
	{
		Utils.CreateEffect(transform, "Effects/LevelUpEffect");
	}
	
	public void Respawn()
	{
		// Works only from Death; the effect plays locally, not by RPC.
		if(_State != MobileState.Death)
			return;
		
		_State = MobileState.None;
		Health = _MaxHealth;
		_Anim.PlayAnimState(AnimState.Idle);
		DamageSystem.Instance.CreateDamage(this, 2000, true, 1f, AttackPower.Heavy, false, null);//очистка разрушимых объектов
		LevelUpEffect();
	}
	
	protected override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		// Serialize reads or writes in this order on every peer, so both sides must keep the same
		// field order after the base data.
		base.OnSerializeNetworkView(stream, info);
		
		//сетит игрокам информацию о направлении шага, пока оноставит шаги дурацкими
		//асинхронно, поэтому пока не используем и через RPC шлём
		//[HACK] пока для синхронизации используем _TargetRot
		stream.Serialize(ref _TargetRot);
		//[HACK] синхронизация _RageAutoChange от текучести может пойти => такие игроки будут не равны
		//поэтому ярость тоже синхронизируем
		stream.Serialize(ref _Rage);
	}
	
	/// <summary>
	/// Only equipped helmet, pauldrons, bracers, tassets and the weapon are reported;
	/// Dictionary.Add throws if two items map to the same key.
	/// </summary>
	public Dictionary<string, object> GetEquipmentForStatistics()
	{
		Dictionary<string, object> stat = new Dictionary<string, object>();
		foreach(Item i in Item.Inventory)
		{
			if(!i.Equipped)
				continue;
			if(i.Type == "Armor" && i.Slot == "Helmet")
				stat.Add("helmet", i.Name);
			else if(i.Type == "Armor" && i.Slot == "Pauldrons")
				stat.Add("pauldrons", i.Name);
			else if(i.Type == "Armor" && i.Slot == "Bracers")
				stat.Add("bracers", i.Name);
			else if(i.Type == "Armor" && i.Slot == "Tassets")
				stat.Add("tassets", i.Name);
			else if(i.Type == "Weapon")
				stat.Add("weapon", i.Name);
		}
		return stat;
	}
	
	//===========================================================================
	// FIELDS
	//===========================================================================
	float _SpeedSmooth = 10f;
	bool _PreviewMode;
	float _Rage = 100f;
	float _RageAutoChange;

	Vector3 _MoveDir = Vector3.zero;
	Vector3 _MoveSpeed = Vector3.zero;
	Quaternion _TargetRot = Quaternion.identity;
	List<GameObject> _LinkedModels = new List<GameObject>();
	float _ComboBeginTime;
	UnitCombo _CurrentCombo;
	float _BeginTime = -1f;
	/// <summary>
	/// -1 until the first attack sets these.
	/// </summary>
	int _IndexHitEnd = -1;
	int _IndexHitCur = -1;
	int _IndexHitPrev;
	bool _FinishCombo;
	/// <summary>
	/// Indexed by the AttackType integer value and sized by the enum's name count.
	/// </summary>
	float[] _SkillColldowns = new float[System.Enum.GetNames(typeof(AttackType)).Length];

	Damage _RamDamage;
}
