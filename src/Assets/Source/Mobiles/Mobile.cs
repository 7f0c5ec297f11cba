/*
 * Base behaviour for a game character that moves its CharacterController by the motion an
 * animation puts on a separate root transform. It also tracks health, stun and freeze, draws a
 * screen-space life bar with an edge indicator when off screen, and hands attacks to DamageSystem.
 * Awake uses _Model and _TransformPosition without assigning them, so a subclass must set both
 * before the base Awake runs. Each frame Update applies root motion and moves the hit rectangle,
 * then calls either OnDead or Tick, which advances the weapon, ends expired stuns and places the
 * life bar. Health changes go through the Health setter, which clamps the value and pushes the
 * fill percentage to the GUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subclasses extend it through the virtual hooks Tick, OnDead, IsAttack, IsPossibleAttack,
/// FullDamage and GetShootTarget.
/// </summary>
public class Mobile : MonoBehaviour
{
    public GameObject GroundEffectPrefab;
    public GameObject EffectStep;
    /// <summary>
    /// Spawned by OnFallEffect a short time after a heavy hit; leaving it null skips the effect.
    /// </summary>
    public GameObject EffectFall;

    /// <summary>
    /// GetSpeed returns this value unchanged.
    /// </summary>
    public float Speed = 3f;
    public float AttackDistance = 1.5f;

    // Статистика моба.
    protected int _MaxHealth = 100;
    protected int _Damage;
    protected int _Defence;
    protected int _Experience;
    protected int _Coins;

    // Характеристики моба.
    protected int _Team = 0; // Команда моба.

    protected Animator _Anim;				// Анимация героя.
    protected MobileState _State;			// Текущее состояние моба.
    /// <summary>
    /// Set to true by ActivateWeaponHit whenever the attack carries shoot data.
    /// </summary>
    protected bool _ShootEvent;
	protected CharacterController _Controller;
    private SoundSystem _Sound;
	protected MobileType _Type;// Тип моба.
    protected GameObject _Model;			// Модель моба.
	/// <summary>
	/// A square in the x/z plane centred on the mobile, with sides of four controller radii.
	/// </summary>
	protected Rect _RectHit = new Rect();	// Размер и положение моба для проверки на попадание.
	protected Transform _TransformPosition;
    protected Transform _TransformFootL;
    protected Transform _TransformFootR;
    protected Transform _CameraTransform;

    protected float _NextEffectStepR;
    protected float _NextEffectStepL;

    protected Weapon _CurWeapon;

    protected bool _IsAttack;

    /// <summary>
    /// The signed difference requested before clamping, so health 30 set to -20 records -50
    /// although health becomes 0. Setting the same value keeps the previous difference.
    /// </summary>
    private int _LastHealthChange;

    protected bool _IsFemale;

    public bool IsMine
    {
        // True in single player; in a network game, true only for the instance that owns the
        // network view.
        get { return !Multiplayer.IsActive || networkView.isMine; }
    }

    public int MaxHealth { get { return _MaxHealth; } }
	public int Damage { get { return _Damage; } set { _Damage = value; } }
    public int Defence { get { return _Defence; } }
    public int Experience { get { return _Experience; } }
    public int Coins { get { return _Coins; } }
    
    public int Team { get { return _Team; } }

    public Animator Anim { get { return _Anim; } }

    public CharacterController Controller { get { return _Controller; } }
    public SoundSystem Sound { get { return _Sound; } }

    public MobileType Type { get { return _Type; } }

    public GameObject Model { get { return _Model; } }
    public Rect RectHit { get { return _RectHit; } }
    public Transform TransformPosition { get { return _TransformPosition; } }
    public Transform CameraTransform { get { return _CameraTransform; } }
	
    public Weapon CurWeapon { get { return _CurWeapon; } }

    /// <summary>
    /// This property and the four below dereference _CurWeapon, so a weapon must be assigned before
    /// they are read.
    /// </summary>
    public WeaponType CurWeaponType { get { return _CurWeapon.Type; } }
    public string CurWeaponAnimPrefix { get { return _CurWeapon.DerivedItem != null ? _CurWeapon.DerivedItem.AnimPrefix : string.Empty; } }
    public string CurWeaponName { get { return _CurWeapon.DerivedItem != null ? _CurWeapon.DerivedItem.Name : null; } }
    public bool UsesIceWeapon { get { return _CurWeapon.DerivedItem != null ? _CurWeapon.DerivedItem.Ice : false; } }
    /// <summary>
    /// Each read rolls again: Range(0, 100) gives 0 to 99, so Critical 25 succeeds on 25 of the 100
    /// values.
    /// </summary>
    public bool CheckCriticalHit { get { return _CurWeapon.DerivedItem != null ? UnityEngine.Random.Range(0, 100) < _CurWeapon.DerivedItem.Critical : false; } }

    public int LastHealthChange { get { return _LastHealthChange; } }

    protected CellID _PositionCell = new CellID(0,0);		// Ячейка в сетке, в которой находится моб.

    /// <summary>
    /// The rest offset between the animated root and the body, set by FixTransformPosition. Update
    /// subtracts it so that only motion beyond this pose moves the controller.
    /// </summary>
    private Vector3 _TransformPositionOffset = Vector3.zero;

    protected int _Health = 100;		// Текущее здоровье моба.
    private UISprite _LifeBar;
    private Transform _LifeBarPosition;
    private UISprite _EnemyIndicator;

    /// <summary>
    /// A running sum, so overlapping flashes add together, and each one removes only its own 100
    /// when it ends.
    /// </summary>
    private float _WhitenessValue;

    /// <summary>
    /// Zero means not stunned. Stunned and Frozen test for it, and EndStun resets it to zero.
    /// </summary>
    private float _StunEndTime;
    private bool _StunFrozen;

    /// <summary>
    /// Effects created while stunned or frozen, all destroyed by EndStun.
    /// </summary>
    private List<GameObject> _StunEffects = new List<GameObject>();

    public Transform LifeBarPosition
    {
        get { return _LifeBarPosition; }
    }

    public bool Stunned
    {
        get { return _StunEndTime != 0f; }
    }

    public bool Frozen
    {
        get { return _StunEndTime != 0f && _StunFrozen; }
    }

    protected virtual void Awake()
    {
        _Model.transform.parent = transform;

        // An extra parent at the body's pose, so Update can shift it back after moving the
        // controller without touching the animated transform's own local pose.
        var transformPositionRoot = new GameObject("TransformPosition");
        transformPositionRoot.transform.position = transform.position;
        transformPositionRoot.transform.rotation = transform.rotation;
        transformPositionRoot.transform.parent = transform;
        _TransformPosition.parent = transformPositionRoot.transform;

        // The Animator on the prefab root only supplies DefDescr. Two new ones are built, on the
        // model and on _TransformPosition, and then the template is destroyed.
        var oldAnimator = GetComponent<Animator>();
        _Anim = _Model.AddComponent<Animator>();
        _Anim.NestedAnimator = _TransformPosition.gameObject.AddComponent<Animator>();
        _Anim.DefDescr = oldAnimator.DefDescr;
        _Anim.NestedAnimator.DefDescr = oldAnimator.DefDescr;
        _Anim.Init(this, _Model.animation);
        _Anim.NestedAnimator.Init(this, _TransformPosition.animation);
        Destroy(oldAnimator);

        _Sound = GetComponent<SoundSystem>();

        _Controller = gameObject.GetComponent<CharacterController>();
		// With radius 0.5 the rectangle is 2 by 2, from x-1 to x+1 and from z-1 to z+1. Update
		// moves it but never resizes it.
		_RectHit = new Rect(-_Controller.radius * 2, - _Controller.radius * 2, _Controller.radius * 4, _Controller.radius * 4);

        _TransformFootL = Model.transform.FindNode("Dummy Shadow L");
        _TransformFootR = Model.transform.FindNode("Dummy Shadow R");

        _CameraTransform = Model.transform.FindNode("CameraPoint");

        _LifeBarPosition = Model.transform.FindNode("LifeBar");
    }

    /// <summary>
    /// Cuts the name at "(Clone)" and drops everything from there on, so "Goblin(Clone)" becomes
    /// "Goblin".
    /// </summary>
    protected void EraseCloneInName()
    {
        var ind = name.IndexOf("(Clone)");
        if (ind != -1)
        {
            name = name.Substring(0, ind);
        }
    }

    protected virtual void Update()
    {
        // While the game is paused, neither movement nor the death check runs.
        if (Time.timeScale == 0f)
        {
            return;
        }

        if (_Controller.enabled)
        {
            // Example: the root moved 0.3 forward from the body with a zero offset, so the
            // controller moves 0.3 forward plus one frame of gravity. The root's parent is then
            // pulled back 0.3 so the same motion is not applied again next frame. Gravity is added
            // only on frames with root motion.
            var transformPosition = _TransformPosition.position - transform.position - _TransformPositionOffset;
            if (transformPosition != Vector3.zero)
            {
                _Controller.Move(transformPosition + Time.deltaTime * Physics.gravity);
                _TransformPosition.parent.position -= transformPosition;
            }

		    // The rectangle's y holds world z.
		    _RectHit.x = transform.position.x - _Controller.radius * 2;
            _RectHit.y = transform.position.z - _Controller.radius * 2;
        }

		// Если моб мертв, то остальное не проверяем.
		if (_State == MobileState.Death)
		{
			return;
		}

        // Falling below -200 counts as death. Once the state is Death, the early return above
        // keeps OnDead from running again.
        if (Health <= 0 || transform.position.y < -200)
        {
			OnDead();
        }
        else
        {
            Tick();
        }
    }

    protected virtual void Tick()
    {
        CurWeapon.Tick();

        // The stun ends on the first Tick at or after the end time. Tick does not run while paused
        // or dead.
        if (_StunEndTime != 0f && Time.time >= _StunEndTime)
        {
            EndStun();
        }

        if (_LifeBar != null)
        {
            UpdateLifeBar();
        }
    }

    protected void ShowLifeBar()
    {
        // Subclasses call this to opt in. From then on, Tick places the bar every frame and the
        // Health setter updates its fill.
        _LifeBar = GUIGame.Instance.CreateLifeBar();
        _LifeBar.fillAmount = (float)Health / (float)_MaxHealth;
        UpdateLifeBar();
    }

    protected void UpdateLifeBar()
    {
        var screenPosition = Camera.main.WorldToScreenPoint(_LifeBarPosition.position + Vector3.up * 0.4f);

        // A z below zero means the point is behind the camera, so the bar is parked far off
        // screen.
        if (screenPosition.z > 0f)
        {
            _LifeBar.transform.parent.localPosition = GUIGame.Instance.ScreenToGUIPoint(screenPosition);
        }
        else
        {
            _LifeBar.transform.parent.localPosition = new Vector3(-10000f, 0f, 1f);
        }

        // Margins are 50 px to each side, 10 px below and 40 px above. Beyond them, an indicator
        // is created or reused.
        if (screenPosition.x < -50 || screenPosition.x > Screen.width + 50 || screenPosition.y < -10f || screenPosition.y > Screen.height + 40)
        {
            if (_EnemyIndicator == null)
            {
                _EnemyIndicator = GUIGame.Instance.CreateEnemyIndicator();
            }

            // A point behind the camera projects mirrored, so it is flipped through the screen
            // centre to point toward the real side.
            if (screenPosition.z < 0f)
            {
                screenPosition.x = Screen.width - screenPosition.x;
                screenPosition.y = Screen.height - screenPosition.y;
            }

            screenPosition.x = Mathf.Clamp(screenPosition.x, 0, Screen.width);
            screenPosition.y = Mathf.Clamp(screenPosition.y, 0, Screen.height);

            // After clamping, the edge the point touches picks the arrow direction. The x edges
            // are checked first, so a corner faces left or right. If no edge matches, the previous
            // rotation stays.
            if (screenPosition.x == 0f)
            {
                _EnemyIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            }
            else if (screenPosition.x == Screen.width)
            {
                _EnemyIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
            else if (screenPosition.y == 0f)
            {
                _EnemyIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
            }
            else if (screenPosition.y == Screen.height)
            {
                _EnemyIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }

            _EnemyIndicator.transform.parent.localPosition = GUIGame.Instance.ScreenToGUIPoint(screenPosition);
        }
        else if (_EnemyIndicator != null)
        {
            Destroy(_EnemyIndicator.transform.parent.gameObject);
            _EnemyIndicator = null;
        }
    }

    public void FixTransformPosition()
    {
        StartCoroutine(FixTransformPositionProcess());
    }

    private IEnumerator FixTransformPositionProcess()
    {
        // Waiting for the end of the frame lets the animation set its pose first. The root is then
        // snapped to the body, and the remaining difference becomes the rest offset.
        yield return new WaitForEndOfFrame();

        _TransformPosition.parent.position = transform.position;
        _TransformPositionOffset = _TransformPosition.position - transform.position;
    }

	// Получаем скорость моба.
	public float GetSpeed()
	{
		return Speed;
	}

	// Установка состояния.
    public virtual void SetState(MobileState newState)
	{
		// Запрещаем установку других состояний при смерти моба.
		if (_State == MobileState.Death)
		{
			// Death is final: no later call can leave it, including the resets from
			// OnAttackAnimEnded and EndStun.
			return;
		}
		
	    _State = newState;		
	}
	
	// Получение состояния.
	public MobileState GetState()
	{
		return _State;
	}

	// Проверяем, возможно ли нанести удар. Для переопределения в наследниках.
	protected virtual bool IsPossibleAttack()
	{
		return false;
	}

    // Устанавливаем ячейку в сетке, в которой находится моб.
	public CellID PositionCell
	{
		set
		{
			_PositionCell.X = value.X;
			_PositionCell.Y = value.Y;
		}
		get { return _PositionCell; }
	}

    public Vector3 Position { get { return transform.position; } }

    public Vector3 GenerateShootPosition()
    {
        // Scaling a unit-sphere point by the extents gives a point in the ellipsoid inside the
        // collider bounds. With centre (0,1,0) and extents (0.5,1,0.5), y falls between 0 and 2.
        return collider.bounds.center + Vector3.Scale(collider.bounds.extents, UnityEngine.Random.insideUnitSphere);
    }

    public virtual bool IsAttack()
	{
        return false;
	}
	
    public void ActivateWeaponHit(float duration, AttackPower power, bool isFoot, string shootData)
	{
        // The generic swing sound always plays, the weapon's own sound plays only for non-foot
        // attacks, and a voice plays about one time in five.
        Sound.PlayWeapon(WeaponType.None);

        if (!isFoot)
        {
            Sound.PlayWeapon(CurWeapon.Type);
        }

        if (UnityEngine.Random.value < 0.2f)
        {
            Sound.PlayAttackVoice();
        }

        bool simpleAttack = false;

        // This parses as (creature and BigBoss) or player. The cast to Creature is evaluated only
        // when Type is Creature.
        if (Type == MobileType.Creature && (this as Creature).BigBoss || Type == MobileType.Player)
        {
            simpleAttack = true;
        }

        if (shootData != null)
        {
            _ShootEvent = true;
        }

        DamageSystem.Instance.CreateDamage(this, FullDamage, simpleAttack, duration, power, isFoot, shootData);
    }

	// Разрываем атаку.
    public virtual void BreakAttack()
	{
		// Останавливаем атаку и выключаем оружие.
        DamageSystem.Instance.DeactivateDamage(this);
		if (IsAttack())
		{
            Anim.StopAnimEvents();
            OnAttackAnimEnded();
        }
        CurWeapon.StopAttack();
	}

    public virtual float PlayHitAnim(Mobile hitOwner, AttackPower power)
    {
        // Stays 0 when the mobile is already in the Hit state, so callers get 0 for an ignored
        // hit.
        float hitTime = 0f;

        if (UnityEngine.Random.value < 0.5f)
        {
            Sound.PlayOnHitVoice();
        }

        // Не проигрываем анимацию удара, если мы в состоянии получения удара, т.к. это приводит к постоянному сбросу анимации.
        if (_State != MobileState.Hit)
        {
            // Поворачиваем мобов лицом друг к другу.
            if (Type != MobileType.Creature || !(this as Creature).DisableRotation)
            {
                transform.LookAt(hitOwner.transform.position);
            }

            hitTime = Anim.PlayHit(GetHitAnimNum(power));

            SetState(MobileState.Hit);
            // Scheduled by method name, so renaming OnAttackAnimEnded would silently stop the
            // return to Idle.
            Invoke("OnAttackAnimEnded", hitTime);

            if (EffectFall != null && power == AttackPower.Heavy)
            {
                // The fall effect appears 12 animation frames after a heavy hit, and only if
                // EffectFall is set.
                Invoke("OnFallEffect", 12 * Utils.AnimTimeFrame);
            }
        }

        return hitTime;
    }

    /// <summary>
    /// Simple, Medium and Heavy map to hit animations 0, 1 and 2. Any other value falls back to 0.
    /// </summary>
    protected int GetHitAnimNum(AttackPower power)
    {
        switch (power)
        {
            case AttackPower.Simple:
                return 0;
            case AttackPower.Medium:
                return 1;
            case AttackPower.Heavy:
                return 2;
            default:
                return 0;
        }
    }

    protected virtual void OnDead()
	{
        // The state is set before health, so the Health setter's GUI update runs while already
        // dead.
        SetState(MobileState.Death);
        Health = 0;

        if (_LifeBar != null)
        {
            Destroy(_LifeBar.transform.parent.gameObject);
            _LifeBar = null;
        }

        if (_EnemyIndicator != null)
        {
            Destroy(_EnemyIndicator.transform.parent.gameObject);
            _EnemyIndicator = null;
        }
    }

    public void OnFallEffect()
    {
        Instantiate(EffectFall, Position, transform.rotation);
    }

    protected void OnAttackAnimEnded()
    {
        // Выходим из состояния удара, только если моб не померает.
        // Last fix: блокировка смены состояния в состоянии стана.
        if (_State != MobileState.Death && Time.time >= _StunEndTime)
        {
            SetState(MobileState.None);
            Anim.PlayAnimState(AnimState.Idle);
        }
    }

    /// <summary>
    /// Returns the effect attached to the first listed node that exists. It returns null if no node
    /// is found or if the prefab fails to load for every found node, logging each failure.
    /// </summary>
    public GameObject AnimStartEffect(string effectName, string[] effectNodes)
    {
        foreach (var nodeName in effectNodes)
        {
            var node = Model.transform.FindNode(nodeName);
            if (node != null)
            {
                var go = Resources.Load(effectName, typeof(GameObject)) as GameObject;
                if (go == null)
                {
                    Debug.Log("Effect prefab " + effectName + " not found!");
                    continue;
                }

                var effect = Instantiate(go, node.position, node.rotation) as GameObject;

                if (_IsFemale)
                {
                    // For female mobiles, a child named Female replaces the whole effect. It is
                    // moved onto the node and its container is destroyed.
                    var femaleEffect = effect.transform.FindChild("Female");
                    
                    if (femaleEffect != null)
                    {
                        femaleEffect.parent = node;
                        Destroy(effect);
                        effect = femaleEffect.gameObject;
                    }
                }

                effect.transform.parent = node;
                return effect;
            }
        }

        return null;
    }

    public void AnimEndEffect(GameObject effect)
    {
        if (effect != null)
        {
            // A trail effect only stops emitting and is left in place; any other effect is
            // destroyed.
            if (effect.GetComponent<TrailArc>() != null)
            {
                effect.GetComponent<TrailArc>().emit = false;
            }
            else
            {
                Destroy(effect);
            }
        }
    }

    public int Health
    {
        get { return _Health; }
        set
        {
            if (value != _Health)
            {
                _LastHealthChange = value - _Health;
            }

            // Clamped to 0 through _MaxHealth. The percentage below is computed from the clamped
            // value, for example 150 of 100 gives 1.
            _Health = Mathf.Clamp(value, 0, _MaxHealth);

            var percent = (float)_Health / (float)_MaxHealth;

            // The main GUI life display follows only the locally controlled player.
            if (Type == MobileType.Player && IsMine)
            {
                GUIGame.Instance.SetLife(percent);
            }

            if (_LifeBar != null)
            {
                _LifeBar.fillAmount = percent;
            }
        }
    }

    /// <summary>
    /// Passed to DamageSystem by ActivateWeaponHit, so subclasses can add weapon or level bonuses
    /// here.
    /// </summary>
    public virtual int FullDamage { get { return Damage; } }

    protected virtual void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Only Decoration entities react, receiving the contact point.
        var entity = Entity.FindEntity(hit.gameObject);
        if (entity != null && entity is Decoration)
        {
            var d = entity as Decoration;
            d.Collide(hit.point);
        }
    }

    public void DoWhiteness()
    {
        StartCoroutine(HitWhitenessProcess(0.5f));
    }

    private IEnumerator HitWhitenessProcess(float duration)
    {
        // The sum is applied before and after the wait, so two overlapping half-second flashes
        // give 200 and then 100 before returning to the base value.
        _WhitenessValue += 100f;
        gameObject.AffectColor(_WhitenessValue, _WhitenessValue, _WhitenessValue);
        yield return new WaitForSeconds(duration);
        _WhitenessValue -= 100f;
        gameObject.AffectColor(_WhitenessValue, _WhitenessValue, _WhitenessValue);
    }

    /// <summary>
    /// If not stunned and freeze is set, the mobile freezes for 5 seconds. A hit on an already
    /// frozen mobile shatters it, or only shows a hit effect on bosses. A stun without freeze, or
    /// no freeze request, does nothing.
    /// </summary>
    public void IceHit(bool freeze)
    {
        if (Stunned)
        {
            if (Frozen)
            {
                if (Type == MobileType.Creature && ((this as Creature).BigBoss || (this as Creature).MiniBoss))
                {
                    _StunEffects.Add(transform.CreateEffect("Effects/FrozenHit"));
                }
                else
                {
                    _StunEffects.Add(transform.CreateEffect("Effects/FrozenDeath"));
                    // Health is set to 0 rather than calling OnDead; the next Update sees zero
                    // health and runs OnDead.
                    Health = 0;
                    CameraControl.Instance.AnimateCamera(CameraAnim.FinishHit);
                    CameraControl.Instance.SlowMotion(0.1f, 1f);
                }
            }
        }
        else if (freeze)
        {
            _StunEndTime = Time.time + 5f;
            _StunFrozen = true;
            _StunEffects.Add(transform.CreateEffect("Effects/Frozen"));

            // The ice material is loaded again for the body and for each weapon model. EndStun
            // later passes null to SetMaterial for the same objects.
            _Model.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.SetMaterial(Resources.Load("Effects/Ice", typeof(Material)) as Material);

            foreach (var model in _CurWeapon.Models)
            {
                model.SetMaterial(Resources.Load("Effects/Ice", typeof(Material)) as Material);
            }

            SetState(MobileState.Hit);
            Anim.StopAnim();
        }
    }

    private void EndStun()
    {
        // Clearing the end time first makes Stunned false before the state is reset below.
        _StunEndTime = 0f;

        foreach (var effect in _StunEffects)
        {
            if (effect != null)
            {
                Destroy(effect);
            }
        }

        _StunEffects.Clear();

        if (_StunFrozen)
        {
            _StunFrozen = false;

            _Model.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.SetMaterial(null);

            foreach (var model in _CurWeapon.Models)
            {
                model.SetMaterial(null);
            }
        }

        // This does not take effect if the mobile has died meanwhile, because SetState ignores
        // changes after Death.
        SetState(MobileState.None);
    }

    /// <summary>
    /// By default there is no target and the zero vector is returned. Subclasses that shoot
    /// override this.
    /// </summary>
    public virtual Vector3 GetShootTarget(bool targetable, out Mobile target)
    {
        target = null;
        return Vector3.zero;
    }

    protected virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        var pos = transform.position;
        var rot = transform.rotation;
        // The same calls write when sending and fill the locals when reading. Only on reading are
        // the values applied, with health going through the setter so it is clamped and the life
        // bar updates.
        stream.Serialize(ref pos);
        stream.Serialize(ref rot);
        var health = _Health;
        stream.Serialize(ref health);
        
        if (stream.isReading)
        {
            transform.position = pos;
            transform.rotation = rot;
            Health = health;
        }
    }
}
