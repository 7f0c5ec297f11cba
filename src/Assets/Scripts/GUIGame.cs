/*
 * Drives the in-game heads-up display: it finds its widgets by node name once in Awake, then each
 * frame turns the left-half touch (or mouse in the editor and web player) into a camera-relative
 * move direction for the player. Each frame it also eases the health, rage and experience bars
 * toward their target values and runs skill cooldown timers. Gameplay code pushes state in through
 * SetLife, SetRage, StartCooldown, ComboHit and the fly-message methods. The pause, buy,
 * loot/killed and message panels freeze the game by setting the time scale to 0 after saving the
 * old value in _TimeScaleBeforePause, and the closing handler restores it. Hide and Show gate both
 * the game panels and the per-frame input handling through _Hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIGame : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other scripts can reach the single HUD without a scene lookup; a second
    /// instance would overwrite it.
    /// </summary>
    public static GUIGame Instance;
    /// <summary>
    /// When true, Update skips reading touches, so a held joystick is released on the next frame.
    /// </summary>
    internal bool DisableInput;
    /// <summary>
    /// Checked at the end of CompleteLevelProcess to decide whether the review prompt is shown
    /// after the loot window opens.
    /// </summary>
    internal bool RateAppOnEndLevel;

    /// <summary>
    /// True while the game panels are off; Update then neither advances the combo counter nor reads
    /// movement input.
    /// </summary>
    private bool _Hidden;
    /// <summary>
    /// Tracks whether the danger widgets are currently enabled, so ProcessDangerPanel toggles them
    /// only on a change instead of every frame.
    /// </summary>
    private bool _DangerPanelsActive;
    private List<GameObject> _GamePanels = new List<GameObject>();
    private List<GameObject> _DangerPanels = new List<GameObject>();
    private GameObject _PausePanel;
    private GameObject _BuyPanel;
    private GameObject _KilledPanel;
    private GUIStyle _GUIStyle;
    private GUIStyle _GUIStyle2;
    public Font Font1;
    public Font Font2;
    private UISprite _PoolHealth;
    /// <summary>
    /// Target fill for the health bar in the 0..1 range; Update moves the visible fill toward it,
    /// so setting it only animates the bar.
    /// </summary>
    private float _PoolHealthTargetValue = 1;
    private UISprite _PoolRage;
    private float _PoolRageTargetValue = 1;
    private UISprite _PoolExperience;
    private float _PoolExperienceTargetValue = 1;
    private UISprite _MusicOn, _MusicOff, _SoundOn, _SoundOff;
    private AttackType[] _AttackList;
    private GUIEvent[] _AttackButtons;
    private UISprite[] _AttackTimers;
    private Transform _Move;
    /// <summary>
    /// True while a finger (or mouse button) is steering; _MoveFingerID then names that finger and
    /// _MoveCenter holds the joystick origin in screen pixels.
    /// </summary>
    private bool _ModeMove = false;
    private Vector2 _FingerPosition;
    private Vector3 _MoveCenter = Vector3.zero;
    /// <summary>
    /// -1 means no finger is tracked; in the editor and web player the id is the mouse button
    /// index.
    /// </summary>
    private int _MoveFingerID = -1;
    private GameObject _LifeBar;
    private GameObject _EnemyIndicator;
    /// <summary>
    /// Time.time before which a new fly message must wait; FlyMessageProcess pushes it forward by
    /// 0.3 s per queued message so messages leave one after another.
    /// </summary>
    private float _NextFlyMessageTime = 0;
    private GameObject _FlyMessage;
    private GameObject _GetExperience;
    private GameObject _GetCoins;
    private GameObject _ComboCounter;
    private UILabel _ComboText;
    /// <summary>
    /// -1 means no combo is showing; ComboHit starts counting from 0 and ComboUpdate resets it
    /// after 3 s without a hit.
    /// </summary>
    private int _ComboHits = -1;
    private float _ComboLastHit;
    /// <summary>
    /// Shared by every freezing panel (pause, buy, loot, killed): each saves the current scale here
    /// before setting it to 0, and the closing path restores it.
    /// </summary>
    private float _TimeScaleBeforePause;
    private UILabel _CoinsCount;
    private UILabel _BadgesCount;
    private UILabel _LevelValue;
    /// <summary>
    /// Star rating for the floor, starting at 3; using a potion caps it at 2 and reviving caps it
    /// at 1, and it is stored with the location progress on completion.
    /// </summary>
    internal int _FloorRate = 3;
    private GameObject _PotionHealth;
    private GameObject _PotionRage;
    private UILabel _PotionHealthCount;
    private UILabel _PotionRageCount;
    private UIWidget _PotionHealthStar;
    private UIWidget _PotionRageStar;
    private UIWidget _PotionHealthActive;
    private UIWidget _PotionRageActive;
    private UILabel _ExitMessage;
    private UILabel _TipMessage;
    private GameObject _Message;
    /// <summary>
    /// Called once by OnMessageOk and then cleared.
    /// </summary>
    private System.Action _MessageOkCallback;
    /// <summary>
    /// The two packs shown in the buy panel, in the order of the Buy1 and Buy2 nodes; null while
    /// the panel is closed.
    /// </summary>
    private Item[] _BuyPacks;
    /// <summary>
    /// Remembers which potion was requested when the buy panel was opened for lack of badges, so a
    /// successful purchase drinks it straight away.
    /// </summary>
    private bool _BuyUseHealth;
    private bool _BuyUseRage;

    public bool Hidden { get { return _Hidden; } }

    void Awake()
    {
        // Sets the instance first, so code called later in Awake (and anything reached from it)
        // can use GUIGame.Instance.
        GUIGame.Instance = this;

        // Activates the whole hierarchy so the name lookups below can find every node before the
        // panels are switched off again.
        Utils.SetActiveRecursively(gameObject, true);
        _GamePanels.Add(Utils.FindNode(Utils.FindNode(transform, "AnchorCenter"), "GamePanel").gameObject);
        _GamePanels.Add(Utils.FindNode(Utils.FindNode(transform, "AnchorLeft"), "GamePanel").gameObject);
        _GamePanels.Add(Utils.FindNode(Utils.FindNode(transform, "AnchorRight"), "GamePanel").gameObject);
        _PausePanel = Utils.FindNode(transform, "PausePanel").gameObject;
        _PausePanel.SetActive(false);
        _DangerPanels.Add(Utils.FindNode(Utils.FindNode(transform, "AnchorLeft"), "DangerPanel").gameObject);
        _DangerPanels.Add(Utils.FindNode(Utils.FindNode(transform, "AnchorRight"), "DangerPanel").gameObject);
        // Marked active on purpose so the following call sees a change and disables every danger
        // widget, whatever state the scene was saved in.
        _DangerPanelsActive = true;
        ProcessDangerPanel(false);
        _BuyPanel = Utils.FindNode(transform, "BuyPanel").gameObject;
        _BuyPanel.SetActive(false);
        _KilledPanel = Utils.FindNode(transform, "KilledPanel").gameObject;
        _KilledPanel.SetActive(false);

        _GUIStyle = new GUIStyle();
        _GUIStyle.font = Font1;
        _GUIStyle.alignment = TextAnchor.UpperCenter;

        _PoolHealth = Utils.FindNode(transform, "Stats_PoolHealth").GetComponent<UISprite>();
        _PoolRage = Utils.FindNode(transform, "Stats_PoolRage").GetComponent<UISprite>();
        _PoolExperience = Utils.FindNode(transform, "Stats_PoolExperience").GetComponent<UISprite>();
        // With an amount of 0 this only computes the experience target; copying it into fillAmount
        // makes the bar start at the right value instead of animating from the scene's default.
        UpdateExperience(0);
        _PoolExperience.fillAmount = _PoolExperienceTargetValue;

        // The three arrays are parallel: index 0 is Dash, 1 Charge, 2 Dodge, and Update, SetRage
        // and StartCooldown pair them by index, so the order must match across all three.
        _AttackList = new AttackType[] { AttackType.Dash, AttackType.Charge, AttackType.Dodge };
        _AttackButtons = new GUIEvent[] { Utils.FindNode(transform, "Attack_Dash_Active").GetComponent<GUIEvent>(), Utils.FindNode(transform, "Attack_Charge_Active").GetComponent<GUIEvent>(), Utils.FindNode(transform, "Attack_Dodge_Active").GetComponent<GUIEvent>() };
        _AttackTimers = new UISprite[] { Utils.FindNode(transform, "Attack_Dash_Timer").GetComponent<UISprite>(), Utils.FindNode(transform, "Attack_Charge_Timer").GetComponent<UISprite>(), Utils.FindNode(transform, "Attack_Dodge_Timer").GetComponent<UISprite>() };
        foreach (UISprite sprite in _AttackTimers)
            sprite.enabled = false;

        _Move = Utils.FindNode(transform, "Move_Joystick");
        // The joystick is positioned in GUI units relative to screen center (see
        // ScreenToGUIPoint), which assumes its parent sits at the origin.
        _Move.parent.position = Vector3.zero;
        // Templates and hidden widgets are parked at x = -10000 to take them off screen while
        // keeping them active; the same offset is used throughout to hide things.
        _Move.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _MusicOn = Utils.FindNode(transform, "Music_TextOn").GetComponent<UISprite>();
        _MusicOff = Utils.FindNode(transform, "Music_TextOff").GetComponent<UISprite>();
        _SoundOn = Utils.FindNode(transform, "Sound_TextOn").GetComponent<UISprite>();
        _SoundOff = Utils.FindNode(transform, "Sound_TextOff").GetComponent<UISprite>();

        _LifeBar = Utils.FindNode(transform, "LifeBar").gameObject;
        _EnemyIndicator = Utils.FindNode(transform, "EnemyIndicator").gameObject;
        _ComboCounter = Utils.FindNode(transform, "PlayerGet_Hits").gameObject;
        // These are templates for clones made by CreateLifeBar, CreateEnemyIndicator and
        // FlyMessageProcess; the originals stay parked off screen.
        _LifeBar.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _EnemyIndicator.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _ComboCounter.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _NextFlyMessageTime = 0;
        _FlyMessage = Utils.FindNode(transform, "PlayerGet_FlyMessage").gameObject;
        _GetExperience = Utils.FindNode(transform, "PlayerGet_XP").gameObject;
        _GetCoins = Utils.FindNode(transform, "PlayerGet_Gold").gameObject;
        _FlyMessage.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _GetExperience.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _GetCoins.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
        _ComboText = _ComboCounter.GetComponentInChildren<UILabel>();
        _CoinsCount = Utils.FindNode(transform, "Coins_Count").GetComponent<UILabel>();
        _BadgesCount = Utils.FindNode(transform, "Badges_Count").GetComponent<UILabel>();
        _LevelValue = Utils.FindNode(transform, "Stats_Level").GetComponent<UILabel>();
        RefreshTopInfo();

        _PotionHealth = Utils.FindNode(transform, "PotionHealth").gameObject;
        _PotionRage = Utils.FindNode(transform, "PotionRage").gameObject;
        _PotionHealthCount = Utils.FindNode(transform, "PotionHealth_Count").GetComponent<UILabel>();
        _PotionRageCount = Utils.FindNode(transform, "PotionRage_Count").GetComponent<UILabel>();
        _PotionHealthStar = Utils.FindNode(transform, "PotionHealth_Star").GetComponent<UIWidget>();
        _PotionRageStar = Utils.FindNode(transform, "PotionRage_Star").GetComponent<UIWidget>();
        _PotionHealthActive = Utils.FindNode(transform, "PotionHealth_Active").GetComponent<UIWidget>();
        _PotionRageActive = Utils.FindNode(transform, "PotionRage_Active").GetComponent<UIWidget>();
        RefreshPotionsInfo();
        // Runs for the life of this component and pulses a potion button whenever its bar target
        // is under 30%.
        StartCoroutine(PulsePotionsProcess());

        _ExitMessage = Utils.FindNode(transform, "ExitMessage").GetComponent<UILabel>();
        _TipMessage = Utils.FindNode(transform, "TipMessage").GetComponent<UILabel>();
        _ExitMessage.enabled = false;
        _TipMessage.enabled = false;
        _Message = Utils.FindNode(transform, "MessagePanel").gameObject;
        _Message.SetActive(false);
    }

    void Start()
    {
        // Hides in Start rather than Awake so Player.Instance, used by Hide to release attacks,
        // has had its own Awake.
        Hide();
    }

    /// <summary>
    /// Opens the pause panel when the app is backgrounded, but only during a loaded level that is
    /// not already frozen (time scale above 0), so an open buy or loot panel is not replaced.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause && Time.timeScale > 0.0f && RoundManager.Instance.LevelLoaded)
            OnPause();
    }

    /// <summary>
    /// Call after any change to coins, badges or level; the labels are not refreshed on their own.
    /// </summary>
    public void RefreshTopInfo()
    {
        _CoinsCount.text = "[FFFFFF]" + GameData.Coins;
        _BadgesCount.text = "[FFFFFF]" + GameData.Badges;
        _LevelValue.text = "[FFFFFF]" + GameData.Level;
    }

    /// <summary>
    /// A missing inventory entry counts as zero; with no potions the star widget shows and the
    /// active frame is hidden, with at least one it is the other way round.
    /// </summary>
    public void RefreshPotionsInfo()
    {
        Item itemHealthPotion = Item.FindInventoryItem("Health Potion");
        Item itemRagePotion = Item.FindInventoryItem("Rage Potion");
        int countHealth = itemHealthPotion != null ? itemHealthPotion.Count : 0;
        int countRage = itemRagePotion != null ? itemRagePotion.Count : 0;
        _PotionHealthCount.text = "[FFFFFF]" + countHealth;
        _PotionRageCount.text = "[FFFFFF]" + countRage;
        if (countHealth > 0)
        {
            _PotionHealthStar.enabled = false;
            _PotionHealthActive.enabled = true;
        }
        else
        {
            _PotionHealthStar.enabled = true;
            _PotionHealthActive.enabled = false;
        }
        if (countRage > 0)
        {
            _PotionRageStar.enabled = false;
            _PotionRageActive.enabled = true;
        }
        else
        {
            _PotionRageStar.enabled = true;
            _PotionRageActive.enabled = false;
        }
    }

    /// <summary>
    /// Per frame: advance the combo counter, pick the steering finger, convert it to a move
    /// direction, ease the bars, update danger and cooldown visuals.
    /// </summary>
    void Update()
    {
        if (!_Hidden)
            ComboUpdate();

        bool down = false;
        Vector3 pos = Vector3.zero;
        int i, count;
        int id = -1;
        if (!_Hidden && !DisableInput && !Tutorial.HintMenuActive)
        {
            // In the editor and web player there are no touches, so the loop runs twice and treats
            // mouse buttons 0 and 1 as fingers 0 and 1, both at the mouse position.
            count = Input.touches.Length;
            if (Application.isEditor || Application.isWebPlayer)
                count = 2;
            for (i = 0; i < count; i++)
            {
                if (Application.isEditor || Application.isWebPlayer)
                    id = i;
                else
                    id = Input.touches[i].fingerId;
                // While steering, only the tracked finger is considered; otherwise any finger may
                // start steering.
                if (!_ModeMove || _MoveFingerID == id)
                {
                    if (Application.isEditor || Application.isWebPlayer)
                        pos = Input.mousePosition;
                    else
                        pos = Input.touches[i].position;
                    // A new steer must begin on the left half of the screen; once steering, the
                    // tracked finger may move anywhere, including the right half.
                    if (_ModeMove || pos.x < Screen.width / 2)
                    {
                        if (Application.isEditor || Application.isWebPlayer)
                            down = Input.GetMouseButton(i);
                        else
                        {
                            Touch t = Input.touches[i];
                            down = t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary;
                        }
                        // Not steering: stop at the first left-half finger, down or not. Steering:
                        // stop only if the tracked finger is still down, otherwise down stays
                        // false and steering ends below.
                        if (!_ModeMove || down)
                            break;
                    }
                }
            }
        }
        if (down)
        {
            // On first touch the joystick center is clamped so the pad stays on screen. Example
            // with pixelAdjust 1, a 200-unit joystick and a 1280x720 screen: x is clamped to
            // 100..640 and y to 100..520, so a touch at (50, 600) puts the center at (100, 520)
            // and the pad at local (-540, 160).
            if (!_ModeMove)
            {
                _ModeMove = true;
                _MoveFingerID = id;
                _MoveCenter = pos;
                // Converts pixel sizes to GUI units; the same factor is used by ScreenToGUIPoint.
                float pixelAdjust = 1 / UIRoot.GetPixelSizeAdjustment(_Move.gameObject);
                float ox = Mathf.Clamp(pos.x, _Move.localScale.x * pixelAdjust / 2, Screen.width / 2f);
                float oy = Mathf.Clamp(pos.y, _Move.localScale.y * pixelAdjust / 2, Screen.height - _Move.localScale.y * pixelAdjust / 2 - 100.0f);
                _MoveCenter = new Vector3(ox, oy, pos.z);
                _Move.localPosition = new Vector3((ox - Screen.width / 2) / pixelAdjust, (oy - Screen.height / 2) / pixelAdjust, 1.0f);
            }
            Vector3 dir = pos - _MoveCenter;
            if (dir != Vector3.zero)
            {
                // Flattens the camera's forward onto the ground plane so steering is relative to
                // the view.
                Vector3 vec = Camera.main.transform.forward;
                vec.y = 0.0f;
                vec.Normalize();
                // Vector3.Angle is unsigned (0..180), so the sign of the x offset picks the side:
                // dragging right gives 90, flipped to 270.
                float a = Vector3.Angle(Vector3.up, dir);
                if (Mathf.Sign(pos.x - _MoveCenter.x) > 0.0f)
                    a = 360.0f - a;
                float an = a * Mathf.Deg2Rad;
                // Rotates the flat forward by the angle about the vertical axis. With forward
                // (0,0,1): a drag straight up gives a = 0 and (0,0,1); a drag right gives a = 270,
                // cos 0, sin -1, so (1,0,0); a drag left gives a = 90, so (-1,0,0).
                float px = vec.x * Mathf.Cos(an) - vec.z * Mathf.Sin(an);
                float pz = vec.x * Mathf.Sin(an) + vec.z * Mathf.Cos(an);
                vec.x = px;
                vec.z = pz;
                vec.Normalize();
                Player.Instance.SetMove(vec);
            }
            else
                Player.Instance.SetMove(Vector3.zero);
            if (Tutorial.Active)
                Tutorial.SendMessage(TutorialMessage.TapMovePad, null);
        }
        else if (_ModeMove)
        {
            _ModeMove = false;
            _MoveFingerID = -1;
            _Move.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
            Player.Instance.SetMove(Vector3.zero);
        }

        // Bars move at 0.4 of full per second, so a drop from 1.0 to 0.5 takes 1.25 s to show.
        if (_PoolHealth.fillAmount != _PoolHealthTargetValue)
            _PoolHealth.fillAmount = Mathf.MoveTowards(_PoolHealth.fillAmount, _PoolHealthTargetValue, Time.deltaTime * 0.4f);
        if (_PoolRage.fillAmount != _PoolRageTargetValue)
            _PoolRage.fillAmount = Mathf.MoveTowards(_PoolRage.fillAmount, _PoolRageTargetValue, Time.deltaTime * 0.4f);
        if (_PoolExperience.fillAmount != _PoolExperienceTargetValue)
            _PoolExperience.fillAmount = Mathf.MoveTowards(_PoolExperience.fillAmount, _PoolExperienceTargetValue, Time.deltaTime * 0.4f);
        // Uses the target, not the animated fill, so the warning starts as soon as health falls
        // under 30%.
        ProcessDangerPanel(_PoolHealthTargetValue < 0.3f);

        for (i = 0; i < _AttackList.Length; i++)
        {
            UISprite sprite = _AttackTimers[i];
            // A timer sprite is enabled only between StartCooldown and the cooldown reaching 0.
            if (sprite.enabled)
            {
                AttackType attack = _AttackList[i];
                sprite.fillAmount = Player.Instance.GetCooldown(attack);
                // At exactly 0 the timer hides, and the button glows if the player can also afford
                // it in rage, matching the glow SetRage gives on the other path.
                if (sprite.fillAmount == 0)
                {
                    sprite.enabled = false;
                    if (!_AttackButtons[i].Inactive)
                        CreateSkillButtonEffect(sprite.transform.parent);
                }
            }
        }
    }

    /// <summary>
    /// Maps screen pixels to GUI units relative to screen center. Example with pixelAdjust 1 on
    /// 1280x720: (640, 360) maps to (0, 0, 1) and (0, 0) maps to (-640, -360, 1).
    /// </summary>
    public Vector3 ScreenToGUIPoint(Vector3 pos)
    {
        float pixelAdjust = 1 / UIRoot.GetPixelSizeAdjustment(_Move.gameObject);
        return new Vector3((pos.x - Screen.width / 2) / pixelAdjust, (pos.y - Screen.height / 2) / pixelAdjust, 1.0f);
    }

    /// <summary>
    /// Enables or disables every widget under both danger panels only when the state changes; while
    /// active it also fades them each frame.
    /// </summary>
    private void ProcessDangerPanel(bool active)
    {
        if (active)
        {
            if (!_DangerPanelsActive)
            {
                _DangerPanelsActive = true;
                foreach (GameObject go in _DangerPanels)
                {
                    foreach (Transform node in go.transform)
                        node.GetComponent<UIWidget>().enabled = true;
                }
            }
            foreach (GameObject go in _DangerPanels)
                foreach (Transform node in go.transform)
                    node.GetComponent<UIWidget>().alpha = Mathf.PingPong(Time.time, 1);
        }
        else
        {
            if (_DangerPanelsActive)
            {
                _DangerPanelsActive = false;
                foreach (GameObject go in _DangerPanels)
                {
                    foreach (Transform node in go.transform)
                        node.GetComponent<UIWidget>().enabled = false;
                }
            }
        }
    }

    public void Show()
    {
        _Hidden = false;
        foreach (GameObject go in _GamePanels)
            go.SetActive(true);
    }

    /// <summary>
    /// Releases every attack first, so a button held when the HUD disappears does not leave the
    /// player stuck in that attack.
    /// </summary>
    public void Hide()
    {
        Player.Instance.ReleaseAttack(AttackType.Base);
        Player.Instance.ReleaseAttack(AttackType.Dash);
        Player.Instance.ReleaseAttack(AttackType.Block);
        Player.Instance.ReleaseAttack(AttackType.Charge);
        Player.Instance.ReleaseAttack(AttackType.Dodge);
        _Hidden = true;
        foreach (GameObject go in _GamePanels)
            go.SetActive(false);
    }

    /// <summary>
    /// Expects a 0..1 fraction of maximum health.
    /// </summary>
    public void SetLife(float value)
    {
        _PoolHealthTargetValue = value;
    }

    /// <summary>
    /// Expects rage as a 0..1 fraction; it is scaled by 100 to compare with each skill's rage cost.
    /// Example: 0.4 gives 40, so a skill costing 50 is set inactive.
    /// </summary>
    public void SetRage(float value)
    {
        _PoolRageTargetValue = value;
        for (int i = 0; i < _AttackList.Length; i++)
        {
            GUIEvent ev = _AttackButtons[i];
            AttackType attack = _AttackList[i];
            bool inactive = ev.Inactive;
            ev.Inactive = value * 100.0f < Skills.GetRage(attack);
            // Glows only on the change from unaffordable to affordable, and only when the skill is
            // not cooling down, so the glow is not repeated every call.
            if (inactive && !ev.Inactive && !_AttackTimers[i].enabled)
                CreateSkillButtonEffect(ev.transform.parent);
        }
    }

    /// <summary>
    /// Only Dash, Charge and Dodge have timers; other attack types match nothing and are ignored.
    /// </summary>
    public void StartCooldown(AttackType cooldownAttack)
    {
        for (int i = 0; i < _AttackList.Length; i++)
        {
            AttackType attack = _AttackList[i];
            if (attack == cooldownAttack)
            {
                UISprite sprite = _AttackTimers[i];
                sprite.enabled = true;
                sprite.fillAmount = 1.0f;
                break;
            }
        }
    }

    /// <summary>
    /// Loads the glow prefab from Resources on each call and parents it to the button node,
    /// slightly in front of it.
    /// </summary>
    public void CreateSkillButtonEffect(Transform node)
    {
        GameObject prefab = (GameObject)Resources.Load("Effects/ButtonGlow");
        GameObject glow = (GameObject)Instantiate(prefab);
        glow.transform.parent = node;
        glow.transform.localPosition = new Vector3(0, 0, -1);
        glow.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Clones the parked template under the same parent and returns the fill sprite; the clone
    /// starts at the template's off-screen position, so the caller must move it.
    /// </summary>
    public UISprite CreateLifeBar()
    {
        GameObject lifeBar = (GameObject)Instantiate(_LifeBar);
        Utils.SetActiveRecursively(lifeBar, true);
        lifeBar.transform.parent = _LifeBar.transform.parent;
        lifeBar.transform.localPosition = _LifeBar.transform.localPosition;
        lifeBar.transform.localRotation = _LifeBar.transform.localRotation;
        lifeBar.transform.localScale = _LifeBar.transform.localScale;
        return Utils.FindNode(lifeBar.transform, "LifeBar_Bar").GetComponent<UISprite>();
    }

    public UISprite CreateEnemyIndicator()
    {
        GameObject indicator = (GameObject)Instantiate(_EnemyIndicator);
        Utils.SetActiveRecursively(indicator, true);
        indicator.transform.parent = _EnemyIndicator.transform.parent;
        indicator.transform.localPosition = _EnemyIndicator.transform.localPosition;
        indicator.transform.localRotation = _EnemyIndicator.transform.localRotation;
        indicator.transform.localScale = _EnemyIndicator.transform.localScale;
        return Utils.FindNode(indicator.transform, "EnemyIndicator_Background").GetComponent<UISprite>();
    }

    /// <summary>
    /// The first hit of a combo moves the counter on screen; every hit pops it to scale 2, which
    /// ComboUpdate then eases back to 1.
    /// </summary>
    public void ComboHit()
    {
        if (_ComboHits == -1)
        {
            _ComboHits = 0;
            _ComboCounter.transform.localPosition = new Vector3(-400.0f, 160.0f, 1.0f);
        }
        _ComboLastHit = Time.time;
        _ComboHits++;
        _ComboText.text = _ComboHits.ToString();
        _ComboCounter.transform.localScale = new Vector3(2, 2, 1);
    }

    private void ComboUpdate()
    {
        if (_ComboHits != -1)
        {
            // Each frame the scale covers a fraction 5 * deltaTime of the distance to 1; after 3 s
            // with no new hit the combo ends and the counter is parked.
            if (Time.time - _ComboLastHit < 3.0f)
            {
                float fScaleX = Mathf.Lerp(_ComboCounter.transform.localScale.x, 1.0f, Time.deltaTime * 5.0f);
                _ComboCounter.transform.localScale = new Vector3(fScaleX, fScaleX, 1);
            }
            else
            {
                _ComboHits = -1;
                _ComboCounter.transform.localPosition = new Vector3(-10000.0f, 0.0f, 1.0f);
            }
        }
    }

    public void AddFlyMessage(string text)
    {
        StartCoroutine(FlyMessageProcess(text, _FlyMessage));
    }

    public void AddFlyMessageCoins(int amount)
    {
        StartCoroutine(FlyMessageProcess("+" + amount, _GetCoins));
    }

    /// <summary>
    /// Spaces messages 0.3 s apart. Example: with the slot free at time 10 the first message shows
    /// at once and the next free time becomes 10.3; a second call at 10.1 waits 0.2 s (slot to
    /// 10.6); a third at 10.1 waits 0.5 s.
    /// </summary>
    private IEnumerator FlyMessageProcess(string text, GameObject messagePrototype)
    {
        float flyMessageTime = 0.3f;
        if (_NextFlyMessageTime > Time.time)
        {
            float waitTime = _NextFlyMessageTime - Time.time;
            _NextFlyMessageTime += flyMessageTime;
            yield return new WaitForSeconds(waitTime);
        }
        else
            _NextFlyMessageTime = Time.time + flyMessageTime;

        Vector3 worldPos = Player.Instance.LifeBarPosition.position;
        Vector3 pos = CameraControl.Instance.camera.WorldToScreenPoint(worldPos);
        // A negative z means the player is behind the camera, so the message is dropped.
        if (pos.z < 0.0f)
            yield break;
        GameObject messageInstance = (GameObject)Instantiate(messagePrototype);
        Utils.SetActiveRecursively(messageInstance, true);
        UILabel label = messageInstance.GetComponentInChildren<UILabel>();
        if (label != null)
            label.text = text;
        messageInstance.transform.parent = messagePrototype.transform.parent;
        messageInstance.transform.localRotation = messagePrototype.transform.localRotation;
        messageInstance.transform.localScale = messagePrototype.transform.localScale;
        messageInstance.transform.localPosition = ScreenToGUIPoint(pos);
        // Rises a fifth-and-a-half of the screen height at 1/7.5 of the height per second. On a
        // 720-pixel screen that is about 131 pixels in about 1.36 s, with a random sideways drift
        // of up to 20 pixels.
        float height = Screen.height / 5.5f;
        float speed = Screen.height / 7.5f;
        Vector3 targetPos = new Vector3(pos.x + UnityEngine.Random.Range(-20, 20), pos.y + height, pos.z);
        float wholeDistance = Vector3.Distance(pos, targetPos);
        UIWidget[] widgets = messageInstance.GetComponentsInChildren<UIWidget>(true);
        while (pos != targetPos)
        {
            yield return new WaitForEndOfFrame();
            pos = Vector3.MoveTowards(pos, targetPos, Time.deltaTime * speed);
            messageInstance.transform.localPosition = ScreenToGUIPoint(pos);
            float progress = 1.0f - Vector3.Distance(pos, targetPos) / wholeDistance;
            foreach (UIWidget widget in widgets)
                widget.alpha = progress < 0.5f ? 1.0f : (1.0f - progress) * 2.0f;
        }
        GameObject.Destroy(messageInstance);
    }

    /// <summary>
    /// Adds experience before the message appears, so any level-up happens at once.
    /// </summary>
    public void AddExperience(int amount)
    {
        UpdateExperience(amount);
        StartCoroutine(FlyMessageProcess("+" + amount, _GetExperience));
    }

    /// <summary>
    /// With a non-zero amount it adds the experience and levels up while the total reaches the next
    /// level's threshold; the loop condition rereads GameData.Level each pass. It then sets the bar
    /// target to the fraction within the current level. Example: thresholds 100 and 250 with 175
    /// experience give 0.5.
    /// </summary>
    private void UpdateExperience(int amount)
    {
        if (amount != 0)
        {
            GameData.Experience += amount;
            while (GameData.Experience >= GameData.ExperienceForLevel(GameData.Level + 1))
            {
                Player.Instance.LevelUp();
                RefreshTopInfo();
            }
        }

        int lower = GameData.ExperienceForLevel(GameData.Level);
        int upper = GameData.ExperienceForLevel(GameData.Level + 1);
        _PoolExperienceTargetValue = (float)(GameData.Experience - lower) / (float)(upper - lower);
    }

    public void PulseLevel()
    {
        // 13 iterations of 0.5 s: twelve alternating steps up to 1.5 and down to 0.75, then back
        // to 1, 6.5 s in all.
        Pulse(_LevelValue.gameObject, 0.75f, 1.5f, 13, 0.5f);
    }

    private IEnumerator PulsePotionsProcess()
    {
        while (true)
        {
            // Uses the target values, so the pulsing matches the danger panels: it starts as soon
            // as a bar's target falls under 30%.
            if (_PoolHealthTargetValue < 0.3f)
                Pulse(_PotionHealth, 0.8f, 1.2f, 3, 0.3f);
            if (_PoolRageTargetValue < 0.3f)
                Pulse(_PotionRage, 0.8f, 1.2f, 3, 0.3f);
            yield return new WaitForSeconds(0.9f);
        }
    }

    /// <summary>
    /// Stops any running tween and resets the scale to 1, then chains delayed scale tweens that
    /// alternate max and min and finish at 1. Example with 3 iterations: max at 0, min at
    /// iterationTime, back to 1 at 2 * iterationTime.
    /// </summary>
    private void Pulse(GameObject go, float minScale, float maxScale, int iterations, float iterationTime)
    {
        iTween.Stop(go);
        Vector3 transformScale = new Vector3(1.0f, 1.0f, 1.0f);
        go.transform.localScale = transformScale;
        float delay = 0;
        for (int i = 0; i < iterations - 1; i++)
        {
            Vector3 scale = transformScale * (i % 2 == 0 ? maxScale : minScale);
            iTween.ScaleTo(go, iTween.Hash("scale", scale, "time", iterationTime, "delay", delay, "easetype", iTween.EaseType.linear));
            delay += iterationTime;
        }
        iTween.ScaleTo(go, iTween.Hash("scale", transformScale, "time", iterationTime, "delay", delay));
    }

    private void OnBaseAttack(bool isDown)
    {
        if (isDown)
            Player.Instance.InitAttack(AttackType.Base);
        else
            Player.Instance.ReleaseAttack(AttackType.Base);
    }

    private void OnDashAttack(bool isDown)
    {
        if (isDown)
            Player.Instance.InitAttack(AttackType.Dash);
        else
            Player.Instance.ReleaseAttack(AttackType.Dash);
    }

    private void OnBlockAttack(bool isDown)
    {
        if (isDown)
            Player.Instance.InitAttack(AttackType.Block);
        else
            Player.Instance.ReleaseAttack(AttackType.Block);
    }

    private void OnChargeAttack(bool isDown)
    {
        if (isDown)
            Player.Instance.InitAttack(AttackType.Charge);
        else
            Player.Instance.ReleaseAttack(AttackType.Charge);
    }

    private void OnDodgeAttack(bool isDown)
    {
        if (isDown)
            Player.Instance.InitAttack(AttackType.Dodge);
        else
            Player.Instance.ReleaseAttack(AttackType.Dodge);
    }

    /// <summary>
    /// Does nothing at full health. It uses a potion from the inventory if there is one, otherwise
    /// it pays the potion's badge price, and if badges are short it opens the badge shop,
    /// remembering the request.
    /// </summary>
    private void OnUseHealth()
    {
        if (Player.Instance.Health >= Player.Instance.MaxHealth)
            return;

        Item itemHealth = Item.FindInventoryItem("Health Potion");
        int countHealth = itemHealth != null ? itemHealth.Count : 0;
        if (countHealth > 0)
        {
            // The stack is removed from the inventory when it reaches zero, so RefreshPotionsInfo
            // then sees no item and shows a count of 0.
            itemHealth.Count--;
            if (itemHealth.Count == 0)
                Item.RemoveInventoryItem(itemHealth);
            // Copies the round's location data so adding item_id does not change the shared
            // dictionary.
            var parameters = new Dictionary<string, object>(RoundManager.Instance.LoactionDataForStatistics);
            parameters.Add("item_id", itemHealth.Name);
            AppMetr.TrackEvent("item_use", parameters);
            RefreshPotionsInfo();
        }
        else
        {
            // Cost[1] is read as the badge price, and it is taken as the second argument of
            // ModifyMoney, the same slot that BuyPack uses for badge amounts.
            if (GameData.Badges >= Item.GetPrototype("Health Potion").Cost[1])
            {
                GameData.ModifyMoney(0, -Item.GetPrototype("Health Potion").Cost[1], "Health in game");
                RefreshTopInfo();
            }
            else
            {
                OpenBuy(false, true, false);
                return;
            }
        }

        // Restores three quarters of maximum health, for example 75 for a maximum of 100.
        Player.Instance.Health += Player.Instance.MaxHealth / 4 * 3;
        SoundManager.Instance.PlaySound("Sound/drink");
        // Any potion use caps the floor rating at 2 stars.
        _FloorRate = Mathf.Min(2, _FloorRate);
    }

    /// <summary>
    /// Same flow as OnUseHealth but for rage, treating 100 as full and adding a flat 75.
    /// </summary>
    private void OnUseRage()
    {
        if (Player.Instance.Rage >= 100.0f)
            return;

        Item itemRage = Item.FindInventoryItem("Rage Potion");
        int countRage = itemRage != null ? itemRage.Count : 0;
        if (countRage > 0)
        {
            itemRage.Count--;
            if (itemRage.Count == 0)
                Item.RemoveInventoryItem(itemRage);
            var parameters = new Dictionary<string, object>(RoundManager.Instance.LoactionDataForStatistics);
            parameters.Add("item_id", itemRage.Name);
            AppMetr.TrackEvent("item_use", parameters);
            RefreshPotionsInfo();
        }
        else
        {
            if (GameData.Badges >= Item.GetPrototype("Rage Potion").Cost[1])
            {
                GameData.ModifyMoney(0, -Item.GetPrototype("Rage Potion").Cost[1], "Rage in game");
                RefreshTopInfo();
            }
            else
            {
                OpenBuy(false, false, true);
                return;
            }
        }

        Player.Instance.Rage += 75.0f;
        SoundManager.Instance.PlaySound("Sound/drink");
        _FloorRate = Mathf.Min(2, _FloorRate);
    }

    private void OnPause()
    {
        // Hides first so attacks are released and input stops, then freezes time after saving the
        // current scale for OnResume.
        Hide();
        PauseRefreshSoundMusic();
        _PausePanel.SetActive(true);
        _TimeScaleBeforePause = Time.timeScale;
        Utils.SetTimeScale(0.0f);
    }

    private void OnResume()
    {
        Show();
        _PausePanel.SetActive(false);
        Utils.SetTimeScale(_TimeScaleBeforePause); ;
    }

    private void OnMusic()
    {
        SoundManager.Instance.MusicEnabled = !SoundManager.Instance.MusicEnabled;
        PauseRefreshSoundMusic();
    }

    private void OnSound()
    {
        SoundManager.Instance.SoundEnabled = !SoundManager.Instance.SoundEnabled;
        PauseRefreshSoundMusic();
    }

    private void OnMainMenu()
    {
        // Reuses the loot window in its "back" mode to confirm leaving, so the pause panel is
        // closed first.
        _PausePanel.SetActive(false);
        OpenLootWindow(false, true);
    }

    private void PauseRefreshSoundMusic()
    {
        _SoundOn.enabled = SoundManager.Instance.SoundEnabled;
        _SoundOff.enabled = !SoundManager.Instance.SoundEnabled;
        _MusicOn.enabled = SoundManager.Instance.MusicEnabled;
        _MusicOff.enabled = !SoundManager.Instance.MusicEnabled;
    }

    public void CompleteLevel(bool fast = false)
    {
        StartCoroutine(CompleteLevelProcess(fast));
    }

    /// <summary>
    /// Counts down 9..1, or 2..1 when fast, one second each; WaitForSeconds uses scaled time, so
    /// the countdown stalls while the game is frozen.
    /// </summary>
    private IEnumerator CompleteLevelProcess(bool fast)
    {
        for (int i = fast ? 2 : 9; i >= 1; i--)
        {
            _ExitMessage.enabled = true;
            _ExitMessage.text = "You will leave this area in " + i;
            yield return new WaitForSeconds(1.0f);
        }
        _ExitMessage.text = string.Empty;

        // Marks the location to open from the main menu, adding the tag when loot was collected.
        MainMenu.OpenLocationOnStart = string.Empty;
        string locationName = RoundManager.Instance.GetLocationName();
        MainMenu.OpenLocationOnStart = locationName;
        if (RoundManager.Instance.CollectedLoot.Count > 0)
            MainMenu.OpenLocationOnStart += "[loot]";
        // Stores the star rating, which potions and revives may have lowered.
        GameData.SetLocationProgress(locationName, RoundManager.Instance.GetFloorNumber(), _FloorRate);
        RoundManager.Instance.CompleteLevel();
        Hide();
        Utils.ClearMemory();
        // Waits one frame after the level is marked complete and cleaned up before freezing time
        // and opening the results.
        yield return 0;
        _TimeScaleBeforePause = Time.timeScale;
        Utils.SetTimeScale(0.0f);
        OpenLootWindow(false, false);
        if (RateAppOnEndLevel)
            EtceteraAndroid.askForReviewNow("Enjoying Exodus: Necklace of Heavens?", "If so, please rate this update with 5 stars on the Google Play so we can keep the free updates coming.", false);
    }

    private void OnCoins()
    {
        OpenBuy(true, false, false);
    }

    private void OnBadges()
    {
        OpenBuy(false, false, false);
    }

    /// <summary>
    /// Freezes the game only if the HUD is visible; when called from an already frozen screen (such
    /// as the killed panel) the saved time scale is kept.
    /// </summary>
    private void OpenBuy(bool coins, bool useHealth, bool useRage)
    {
        if (!_Hidden)
        {
            Hide();
            _TimeScaleBeforePause = Time.timeScale;
            Utils.SetTimeScale(0.0f);
        }
        _BuyPanel.SetActive(true);
        // The coins flag picks between two coin packs and two badge packs; the choice of pack is
        // fixed to two.
        _BuyPacks = new Item[] { coins ? Item.GetPrototype("Coins Pack 1") : Item.GetPrototype("Badges Pack 1"), coins ? Item.GetPrototype("Coins Pack 2") : Item.GetPrototype("Badges Pack 2") };
        FillBuyPack(_BuyPacks[0], Utils.FindNode(_BuyPanel.transform, "Buy1"));
        FillBuyPack(_BuyPacks[1], Utils.FindNode(_BuyPanel.transform, "Buy2"));
        _BuyUseHealth = useHealth;
        _BuyUseRage = useRage;
    }

    /// <summary>
    /// Adds the larger bonus label if any, coins taking priority over badges. The price shown is
    /// Cost[2] minus 0.01, so a cost of 1 displays as "BUY $0.99".
    /// </summary>
    private void FillBuyPack(Item packItem, Transform packNode)
    {
        string description = packItem.Description;
        if (packItem.PackEx[1] > 0)
            description += "+" + packItem.PackEx[1] + " Bonus Coins";
        else if (packItem.PackEx[3] > 0)
            description += "+" + packItem.PackEx[3] + " Bonus Badges";

        // Child nodes are found by the pack node's name plus a suffix, for example Buy1_Image
        // under Buy1.
        packItem.SetPicture(packNode.Find(packNode.name + "_Image").GetComponent<UISprite>());
        packNode.Find(packNode.name + "_Description").GetComponent<UILabel>().text = description;
        packNode.Find(packNode.name + "_Price").GetComponent<UILabel>().text = "BUY $" + (packItem.Cost[2] - 0.01f);
    }

    /// <summary>
    /// Resumes play only when the killed/loot panel is not showing, since that panel keeps time
    /// frozen while it stays open.
    /// </summary>
    private void CloseBuy()
    {
        _BuyPacks = null;
        _BuyPanel.SetActive(false);
        if (!_KilledPanel.activeInHierarchy)
        {
            Show();
            Utils.SetTimeScale(_TimeScaleBeforePause);
        }
    }

    /// <summary>
    /// The purchase completes in a callback; money is credited and the pending potion used only on
    /// success, and the panel closes either way.
    /// </summary>
    private void BuyPack(bool firstPack)
    {
        Item pack = firstPack ? _BuyPacks[0] : _BuyPacks[1];
        PaymentManager.MakePayment(pack.Purchase, delegate(bool success, string transactionID)
        {
            if (success)
            {
                GameData.ModifyMoney(pack.PackEx[0], pack.PackEx[2], "Ingame money pack " + pack.Name);
                GameData.ModifyMoney(pack.PackEx[1], pack.PackEx[3], "Ingame money pack bonus " + pack.Name);
                Item.TrackPayment(pack, transactionID);
                RefreshTopInfo();

                // Now that badges have been added, retrying the potion can pay from them; if still
                // short it reopens the buy panel.
                if (_BuyUseHealth)
                    OnUseHealth();
                if (_BuyUseRage)
                    OnUseRage();
            }
            CloseBuy();
        });
    }

    private void OnBuyClose()
    {
        CloseBuy();
    }

    private void OnBuy1()
    {
        BuyPack(true);
    }

    private void OnBuy2()
    {
        BuyPack(false);
    }

    /// <summary>
    /// Freezes the game and opens the loot window with the revive option.
    /// </summary>
    public void PlayerKilled()
    {
        Hide();
        _TimeScaleBeforePause = Time.timeScale;
        Utils.SetTimeScale(0.0f);
        OpenLootWindow(true, false);
    }

    /// <summary>
    /// One panel serves three modes: revive after death, back when leaving through the pause menu,
    /// and done after finishing a floor. Each mode rewrites the texts and the method name the
    /// button calls.
    /// </summary>
    private void OpenLootWindow(bool showRevive, bool showBack)
    {
        _KilledPanel.SetActive(true);
        _ExitMessage.enabled = false;

        bool hasLoot = RoundManager.Instance.CollectedLoot.Count > 0;
        Utils.FindNode(_KilledPanel.transform, "Loot").gameObject.SetActive(hasLoot);
        Utils.FindNode(_KilledPanel.transform, "Lose_Background").gameObject.SetActive(hasLoot);
        if (hasLoot)
        {
            Transform grid = Utils.FindNode(_KilledPanel.transform, "LootGrid");
            Transform transformPrototype = grid.FindChild("SlotPrototype");
            // Walks backward because children are removed during the loop; the prototype slot is
            // kept for cloning.
            for (int i = grid.childCount - 1; i >= 0; i--)
            {
                Transform trans = grid.GetChild(i);
                if (trans.gameObject != transformPrototype.gameObject)
                {
                    // Detaching before Destroy takes the old slot out of the grid at once, since
                    // Destroy only takes effect later, so Reposition and childCount ignore it.
                    trans.parent = null;
                    GameObject.Destroy(trans.gameObject);
                }
            }
            foreach (Item item in RoundManager.Instance.CollectedLoot)
            {
                GameObject slot = (GameObject)Instantiate(transformPrototype.gameObject);
                Utils.SetActiveRecursively(slot, true);
                slot.GetComponentInChildren<UILabel>().text = item.Count > 1 ? "x" + item.Count : string.Empty;
                item.SetPicture(slot.GetComponentInChildren<UISprite>());
                // Names each slot by its position among the grid's children before it is added.
                slot.name = string.Empty + grid.childCount;
                slot.transform.parent = grid;
                slot.transform.localPosition = grid.localPosition;
                slot.transform.localRotation = grid.localRotation;
                slot.transform.localScale = grid.localScale;
            }
            // The prototype is hidden after cloning so the grid does not lay it out; later calls
            // clone it while inactive and SetActiveRecursively turns each clone on.
            transformPrototype.gameObject.SetActive(false);
            grid.GetComponent<UIGrid>().Reposition();
            // The drag amount is set a frame later, after the grid layout has been applied.
            StartCoroutine(NextFrameSetDragAmountProcess());
        }

        Transform transformRevive = Utils.FindNode(_KilledPanel.transform, "Revive");
        if (showRevive)
        {
            transformRevive.transform.localPosition = new Vector3(110, transformRevive.localPosition.y, transformRevive.localPosition.z);
            Utils.FindNode(_KilledPanel.transform, "Lose_Text2").GetComponent<UILabel>().text = "You were killed!";
            Utils.FindNode(_KilledPanel.transform, "Lose_Text1").GetComponent<UILabel>().text = hasLoot ? "If you don't revive you will lose:" : string.Empty;
            // The button's handler is chosen by method name string, so OnKilledRevive, OnLootBack
            // and OnLootComplete must keep these exact names.
            Utils.FindNode(_KilledPanel.transform, "Revive_Background").GetComponent<GUIEvent>().Method = "OnKilledRevive";
            Utils.FindNode(_KilledPanel.transform, "Revive_Text").GetComponent<UILabel>().text = "Revive";
            Utils.FindNode(_KilledPanel.transform, "Revive_Badges").gameObject.SetActive(true);
            Utils.FindNode(_KilledPanel.transform, "Revive_BadgesCount").gameObject.SetActive(true);
        }
        else if (showBack)
        {
            transformRevive.transform.localPosition = new Vector3(110.0f, transformRevive.localPosition.y, transformRevive.localPosition.z);
            Utils.FindNode(_KilledPanel.transform, "Lose_Text2").GetComponent<UILabel>().text = "Exit to main menu?";
            Utils.FindNode(_KilledPanel.transform, "Lose_Text1").GetComponent<UILabel>().text = hasLoot ? "If you leave now floor you will lose:" : string.Empty;
            Utils.FindNode(_KilledPanel.transform, "Revive_Background").GetComponent<GUIEvent>().Method = "OnLootBack";
            Utils.FindNode(_KilledPanel.transform, "Revive_Text").GetComponent<UILabel>().text = "    Back";
            Utils.FindNode(_KilledPanel.transform, "Revive_Badges").gameObject.SetActive(false);
            Utils.FindNode(_KilledPanel.transform, "Revive_BadgesCount").gameObject.SetActive(false);
        }
        else
        {
            transformRevive.transform.localPosition = new Vector3(0, transformRevive.localPosition.y, transformRevive.localPosition.z);
            Utils.FindNode(_KilledPanel.transform, "Lose_Text2").GetComponent<UILabel>().text = "Floor complete! Rate: " + _FloorRate + " stars.";
            Utils.FindNode(_KilledPanel.transform, "Lose_Text1").GetComponent<UILabel>().text = hasLoot ? "Collected loot:" : string.Empty;
            Utils.FindNode(_KilledPanel.transform, "Revive_Background").GetComponent<GUIEvent>().Method = "OnLootComplete";
            Utils.FindNode(_KilledPanel.transform, "Revive_Text").GetComponent<UILabel>().text = "    Done";
            Utils.FindNode(_KilledPanel.transform, "Revive_Badges").gameObject.SetActive(false);
            Utils.FindNode(_KilledPanel.transform, "Revive_BadgesCount").gameObject.SetActive(false);
            Utils.FindNode(_KilledPanel.transform, "GiveUp").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Waits one frame, then centers the scrollable loot area on both axes.
    /// </summary>
    private IEnumerator NextFrameSetDragAmountProcess()
    {
        yield return 0;
        Transform lootGridNode = Utils.FindNode(_KilledPanel.transform, "LootGrid");
        lootGridNode.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0.5f, 0.5f, false);
    }

    private void OnKilledRevive()
    {
        StartCoroutine(KilledReviveProcess());
    }

    private IEnumerator KilledReviveProcess()
    {
        // Reviving costs 15 badges; without them the badge shop opens over the killed panel, which
        // stays open.
        if (GameData.Badges < 15)
        {
            OpenBuy(false, false, false);
            yield break;
        }
        _KilledPanel.SetActive(false);
        GameData.ModifyMoney(0, -15, "Revive");
        RefreshTopInfo();
        // Reviving caps the floor rating at 1 star.
        _FloorRate = Mathf.Min(1, _FloorRate);
        Player.Instance.Respawn();
        // The time scale is 0 here, so real time is used to ramp it back: each frame it moves by
        // half the real seconds elapsed, so going from 0 to 1 takes about 2 real seconds.
        float time = Time.realtimeSinceStartup;
        float timeScale = _TimeScaleBeforePause;
        while (Time.timeScale != timeScale)
        {
            // While the pause panel is open the ramp holds, but the time stamp still advances so
            // resuming does not jump.
            if (!_PausePanel.activeInHierarchy)
                Utils.SetTimeScale(Mathf.MoveTowards(Time.timeScale, timeScale, (Time.realtimeSinceStartup - time) * 0.5f));
            time = Time.realtimeSinceStartup;
            yield return new WaitForEndOfFrame();
        }
        Show();
    }

    /// <summary>
    /// Also reached by name from the killed panel. In the tutorial it clears opened-location state
    /// and ends the tutorial before failing the level and restoring time for the main menu.
    /// </summary>
    private void OnKilledGiveUp()
    {
        if (Tutorial.Active)
        {
            MainMenu.OpenedLocationsState.Clear();
            Tutorial.Finish();
        }
        RoundManager.Instance.FailLevel();
        Utils.SetTimeScale(_TimeScaleBeforePause);
        GameManager.Instance.StartMainMenu();
    }

    /// <summary>
    /// Returns from the "exit to main menu?" mode to play.
    /// </summary>
    private void OnLootBack()
    {
        _KilledPanel.SetActive(false);
        Utils.SetTimeScale(_TimeScaleBeforePause);
        Show();
    }

    private void OnLootComplete()
    {
        Utils.SetTimeScale(_TimeScaleBeforePause);
        GameManager.Instance.StartMainMenu();
    }

    /// <summary>
    /// An empty message hides the tip label; any other text shows it.
    /// </summary>
    public void SetTipMessage(string message)
    {
        if (message.Length > 0)
        {
            if (!_TipMessage.enabled)
                _TipMessage.enabled = true;
            _TipMessage.text = message;
        }
        else
        {
            if (_TipMessage.enabled)
                _TipMessage.enabled = false;
        }
    }

    /// <summary>
    /// Hides the HUD and pops the panel in over 0.5 s from a tiny scale; cancelling a pending
    /// disable stops an earlier close from hiding this new message.
    /// </summary>
    public void ShowMessage(string message, System.Action okCallback)
    {
        _MessageOkCallback = okCallback;
        Hide();
        CancelInvoke("DisableMessagePanel");
        _Message.SetActive(true);
        _Message.GetComponentInChildren<UILabel>().text = message;
        _Message.transform.localScale = new Vector3(0.01f, 0.01f, 1);
        TweenScale.Begin(_Message, 0.5f, Vector3.one);
    }

    /// <summary>
    /// Shrinks the panel over 0.5 s and deactivates it once the tween is done, showing the HUD
    /// again before running the stored callback.
    /// </summary>
    void OnMessageOk()
    {
        _Message.transform.localScale = Vector3.one;
        TweenScale.Begin(_Message, 0.5f, new Vector3(0.01f, 0.01f, 1));
        Invoke("DisableMessagePanel", 0.5f);
        Show();
        if (_MessageOkCallback != null)
            _MessageOkCallback();
        _MessageOkCallback = null;
    }

    void DisableMessagePanel()
    {
        _Message.SetActive(false);
    }
}
