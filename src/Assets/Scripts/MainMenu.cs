/*
 * Runs the main-menu scene: a 3D backdrop with a preview character, plus NGUI panels for the menu,
 * location map, floor picker, store, upgrade, disassemble, skills, quests, settings, info bar,
 * item info, confirmation dialog and promo popup. Navigation works by switching panel objects on
 * and off. Enable3DMenu and OpenInfo/CloseInfo are called in matching pairs so the backdrop and
 * the coin/badge bar follow the visible panel. The store keeps _StoreItems, and each slot in
 * _ItemsGrid is named by its list index, so _SelectedItem addresses both. Purchases, item
 * upgrades, disassembly, skill upgrades and quest rewards change money and inventory through
 * GameData and Item, then redraw labels. The two static fields keep their values between menu
 * loads, so the next load can animate a newly unlocked location or reopen the floors of the
 * location just played.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Spawn point and rotation for the preview character that RefreshCharacter instantiates.
    /// </summary>
    public Transform CharacterPosition;

    /// <summary>
    /// Panel roots. Awake leaves only UIMenu on, and OnFloorsChooseProcess destroys most of them
    /// before a level loads, which is why the promo callbacks and UpdatePromoActions null-check
    /// UIStore and UIMenu.
    /// </summary>
    public GameObject UIMenu;
    public GameObject UILocations;
    public GameObject UIFloors;
    public GameObject UIStore;
    public GameObject UIUpgrade;
    public GameObject UISkills;
    public GameObject UIQuests;
    public GameObject UISettings;
    public GameObject UIInfo;
    public GameObject UIItemInfo;
    public GameObject UIAskMenu;
    public GameObject UIPromoActions;
    public GameObject UIDisassemble;

    /// <summary>
    /// Location key mapped to the opened flag as last shown on the map. Start compares it with
    /// GameManager's live state to find a newly unlocked location, and OnPlayInstantly rewrites
    /// every entry. Being static, it keeps its values between menu loads.
    /// </summary>
    public static Dictionary<string, bool> OpenedLocationsState = new Dictionary<string, bool>();
    /// <summary>
    /// Location whose floors are reopened when the menu loads. It is set just before a level
    /// starts, and Start passes it to OpenFloors, which also accepts a "[loot]" marker in the name.
    /// </summary>
    public static string OpenLocationOnStart = string.Empty;

    private Player _Character;
    /// <summary>
    /// Parent of the store slots. Each slot is named by its index in _StoreItems, and every
    /// Find(i.ToString()) lookup in this class depends on that naming.
    /// </summary>
    private Transform _ItemsGrid;
    private Transform _QuestsGrid;
    private UILabel _CoinsCount;
    private UILabel _BadgesCount;
    /// <summary>
    /// Store list fetched from Item.GetStoreItems by OpenStore and fetched again after some
    /// purchases; slot order follows it.
    /// </summary>
    private List<Item> _StoreItems;
    /// <summary>
    /// Index into _StoreItems and name of the highlighted slot. A value of -1 means nothing is
    /// selected, which leaves all store action buttons inactive.
    /// </summary>
    private int _SelectedItem = -1;
    private string _LocationName = string.Empty;
    /// <summary>
    /// Skill row ("Dash", "Dodge" or "Charge") and tier 1–4 picked on the skills panel. The name is
    /// cleared each time the panel opens.
    /// </summary>
    private string _SelectedSkillName;
    private int _SelectedSkillIndex;
    /// <summary>
    /// Recommended weapon on the floors panel, held as an index into _FloorRecommendedItems or -1.
    /// OnFloorBuyItem buys through this index.
    /// </summary>
    private List<Item> _FloorRecommendedItems;
    private int _FloorRecommendedItemIndex;
    /// <summary>
    /// Set by OpenStore. When true, leaving the store returns to the floors of _LocationName
    /// instead of the main menu.
    /// </summary>
    private bool _StoreBackToFloors;
    private GameObject _PromoAction;
    /// <summary>
    /// Action run when the player answers Yes in the dialog. Opening a new dialog replaces it.
    /// </summary>
    private System.Action _AskMenuCallback;
    /// <summary>
    /// Item shown in the item-info popup, and which of a pack's included entries is highlighted
    /// there.
    /// </summary>
    private Item _ItemInfoItem;
    private int _ItemInfoPackIndex;
    /// <summary>
    /// Ingot counts, read as three rows of 11 at index Upgrades.Length + tier*11. The tier is 1 for
    /// Rare and 2 for Epic (Rare wins if both), otherwise 0. For example, an Epic item with 4
    /// upgrades reads index 26, which holds 2, and a plain item with no upgrades reads index 0,
    /// which holds 1.
    /// </summary>
    private int[] _UpgradeCostIngots = new int[] { 1, 2, 3, 4, 1, 2, 4, 8, 1, 3, 0, 1, 2, 3, 4, 1, 2, 4, 8, 1, 3, 0, 1, 2, 3, 4, 2, 4, 8, 16, 1, 3, 0 };

    /// <summary>
    /// Puts the shared managers and camera in their base pose, caches the grids and the promo node,
    /// and builds the quest rows once. It then sets every panel to its starting state, creates the
    /// preview character and registers for promo events.
    /// </summary>
    private void Awake()
    {
        Loading.LevelLoaded();
        GameManager.Instance.transform.position = Vector3.zero;
        SoundManager.Instance.transform.position = Vector3.zero;

        Camera.main.backgroundColor = Color.black;
        Camera.main.transform.position = Utils.FindNode(transform, "CameraBase").position;
        Camera.main.transform.rotation = Utils.FindNode(transform, "CameraBase").rotation;

        // These lookups run once; later code reuses the cached transforms instead of searching
        // again.
        _ItemsGrid = Utils.FindNode(UIStore.transform, "ItemsGrid");
        _QuestsGrid = Utils.FindNode(UIQuests.transform, "QuestsGrid");
        _PromoAction = Utils.FindNode(UIMenu.transform, "PromoAction").gameObject;

        // Quest rows are cloned only here; RefreshQuests later fills the existing rows by index.
        BuildQuests();

        // Switches the whole UI tree on, then each panel below is set explicitly, so the starting
        // state does not depend on how the scene was saved.
        Utils.SetActiveRecursively(UIStore.transform.parent, true);
        UIStore.SetActive(false);
        UILocations.SetActive(false);
        UIFloors.SetActive(false);
        UIMenu.SetActive(true);
        UIUpgrade.SetActive(false);
        UISkills.SetActive(false);
        UIQuests.SetActive(false);
        UISettings.SetActive(false);
        UIInfo.SetActive(false);
        UIItemInfo.SetActive(false);
        UIAskMenu.SetActive(false);
        UIPromoActions.SetActive(false);
        UIDisassemble.SetActive(false);
        // The main menu is shown over the 3D backdrop, so renderers stay on and the UI camera
        // clears depth only.
        Enable3DMenu(true);
        // These nodes are destroyed for the rest of the scene; no code below looks them up again.
        Destroy(Utils.FindNode(UIMenu.transform, "Cloud").gameObject);
        Destroy(Utils.FindNode(UIMenu.transform, "Menu_Skills_Notification").gameObject);
        Destroy(Utils.FindNode(UIMenu.transform, "Menu_Quests_Notification").gameObject);
        Destroy(Utils.FindNode(UIStore.transform, "Category").gameObject);

        // Creates the preview character on the first call. RefreshInfo fills the bar labels even
        // though the bar itself is still hidden.
        RefreshCharacter();
        RefreshInfo();

        // The handlers are assigned, not added, so each menu load replaces the handlers of the
        // previous one.
        PromoActions.OnPromoActionStarted = OnPromoActionStarted;
        PromoActions.OnPromoActionFinished = OnPromoActionFinished;

        //Destroy Debug Node for FINAL PRODUCT
        Destroy(Utils.FindNode(UISettings.transform, "Debug").gameObject);
    }

    /// <summary>
    /// Runs once after Awake and picks one start-up flow. The tutorial goes straight to floors.
    /// Otherwise, an unlock since the last visit is animated on the map; failing that, a first-run
    /// tutorial prompt appears, or the last played location's floors reopen. The promo popup is
    /// shown last.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        // During the tutorial, the map and floors are opened directly, skipping every animation
        // and prompt below.
        if (Tutorial.Active)
        {
            OnPlayInstantly(false);
            OpenFloors(OpenLocationOnStart);

            yield break;
        }

        foreach (KeyValuePair<string, GameManager.LocationInfo> location in GameManager.Instance.Locations)
        {
            // Only locations already recorded count. On the first run the dictionary is empty, so
            // nothing animates. A key recorded as false that GameManager now reports as opened
            // triggers the unlock sequence.
            if (OpenedLocationsState.ContainsKey(location.Key) && OpenedLocationsState[location.Key] != location.Value.Opened)
            {
                // Showing the recorded state first means the player sees the location still
                // locked.
                OnPlayInstantly(true);

                yield return new WaitForSeconds(1);

                // The player may have left the map during the wait; if so the animation is
                // abandoned.
                if (!UILocations.activeInHierarchy)
                {
                    break;
                }

                // Redraws from the live state and records it, so the same unlock is not animated
                // again on the next load.
                OnPlayInstantly(false);

                // Two glow effects, one second apart, are parented to the unlocked location's
                // button at a fixed local offset.
                for (int i = 0; i < 2; i++)
                {
                    GameObject effectPrefab = (GameObject)Resources.Load("Effects/ButtonGlow");
                    GameObject effect = (GameObject)Instantiate(effectPrefab);
                    effect.transform.parent = Utils.FindNode(UILocations.transform, location.Key);
                    effect.transform.localPosition = new Vector3(68, 8, -1);
                    effect.transform.localRotation = Quaternion.identity;

                    yield return new WaitForSeconds(1);

                    if (!UILocations.activeInHierarchy)
                    {
                        break;
                    }
                }

                // Ends after the first changed location. Any other changes were already recorded
                // by OnPlayInstantly(false), which writes every entry.
                yield break;
            }
        }

        // Waits one frame before the first-start check.
        yield return 0;

        // ProcessEvent runs every time this line is reached because it is the left operand. The
        // prompt needs it to return true and no progress recorded for "Dungeon".
        if (GameData.ProcessEvent("FirstStart") && GameData.GetLocationProgress("Dungeon").Length == 0)
        {
            // Yes starts the tutorial; No only closes the dialog. Either way the coroutine ends,
            // so no promo appears on this load.
            OpenAskMenu("Play Tutorial?", null, () =>
            {
                Tutorial.Begin();
            });
            yield break;
        }

        // Returning from a level: jump past the map straight to the floors of that location.
        if (OpenLocationOnStart != string.Empty)
        {
            OnPlayInstantly(false);
            OpenFloors(OpenLocationOnStart);
        }

        yield return 0;

        // A full popup is allowed only when no location is being reopened. Otherwise
        // OpenCurPromoAction limits itself to the Clover case.
        OpenCurPromoAction(OpenLocationOnStart == string.Empty);
    }

    /// <summary>
    /// Runs every frame so the promo timer label and the Clover pack label stay current.
    /// </summary>
    private void LateUpdate()
    {
        UpdatePromoActions();
    }

    /// <summary>
    /// Switches the renderers under this object, including the preview character parented here.
    /// With Depth the UI camera draws over the 3D scene; with SolidColor it covers it for
    /// full-screen panels.
    /// </summary>
    private void Enable3DMenu(bool enabled)
    {
        Utils.EnableRenderes(transform, enabled);
        UICamera ui = FindObjectOfType(typeof(UICamera)) as UICamera;
        ui.camera.clearFlags = enabled ? CameraClearFlags.Depth : CameraClearFlags.SolidColor;
    }

    /// <summary>
    /// The first call loads the player prefab from Resources at CharacterPosition and plays its
    /// armory pose. Later calls only refresh the skin after equipment changes. Parenting it here
    /// lets Enable3DMenu hide it with the backdrop.
    /// </summary>
    private void RefreshCharacter()
    {
        if (_Character == null)
        {
            GameObject characterPrefab = (GameObject)Resources.Load("Characters/Player");
            GameObject character = (GameObject)Instantiate(characterPrefab, CharacterPosition.position, CharacterPosition.rotation);
            character.transform.parent = transform;
            _Character = character.GetComponent<Player>();
            _Character.PreviewMode = true;
            _Character.Anim.PlayAnim("armory", false);
        }
        else
        {
            _Character.RefreshSkin();
        }

        // A character built or reskinned while another panel is open would otherwise show behind
        // that panel.
        if (!UIMenu.activeInHierarchy)
        {
            Utils.EnableRenderes(_Character.transform, false);
        }
    }

    /// <summary>
    /// Does nothing when already selected. Otherwise it stores the choice and rebuilds the
    /// character, because a skin refresh alone would keep the old model.
    /// </summary>
    private void OnMale()
    {
        if (GameData.PlayerCharacter == "HumanMale")
        {
            return;
        }

        GameData.PlayerCharacter = "HumanMale";

        // Destroy takes effect at the end of the frame; clearing the reference now makes
        // RefreshCharacter instantiate a new character.
        Destroy(_Character.gameObject);
        _Character = null;

        RefreshCharacter();
    }

    /// <summary>
    /// Same flow as OnMale for the female model.
    /// </summary>
    private void OnFemale()
    {
        if (GameData.PlayerCharacter == "HumanFemale")
        {
            return;
        }

        GameData.PlayerCharacter = "HumanFemale";

        Destroy(_Character.gameObject);
        _Character = null;

        RefreshCharacter();
    }

    /// <summary>
    /// Opens the store at the current promo's item. UpdatePromoActions shows the promo node only
    /// while an action exists.
    /// </summary>
    private void OnAction()
    {
        GoToStore(PromoActions.Instance.CurPromoAction.StoreScroll);
    }

    /// <summary>
    /// Shows the coin/badge bar. SendWithFade on its buttons is set to whether the store is closed,
    /// since from inside the store GoToStore only scrolls.
    /// </summary>
    private void OpenInfo()
    {
        UIInfo.SetActive(true);
        Utils.FindNode(UIInfo.transform, "Coins_Background").GetComponent<GUIEvent>().SendWithFade = !UIStore.activeInHierarchy;
        Utils.FindNode(UIInfo.transform, "Badges_Background").GetComponent<GUIEvent>().SendWithFade = !UIStore.activeInHierarchy;
        RefreshInfo();
    }

    private void CloseInfo()
    {
        UIInfo.SetActive(false);
    }

    /// <summary>
    /// The "[FFFFFF]" prefix is an NGUI colour tag that forces white text.
    /// </summary>
    private void RefreshInfo()
    {
        Utils.FindNode(UIInfo.transform, "Coins_Count").GetComponent<UILabel>().text = "[FFFFFF]" + GameData.Coins;
        Utils.FindNode(UIInfo.transform, "Badges_Count").GetComponent<UILabel>().text = "[FFFFFF]" + GameData.Badges;
        Utils.FindNode(UIInfo.transform, "Level_Value").GetComponent<UILabel>().text = "Level " + GameData.Level;
    }

    /// <summary>
    /// Hides the menu and tweens the camera to the map pose over 1.5 s. iTween then calls
    /// OnPlayInstantly(false) by name, which snaps to the exact pose and shows the map.
    /// </summary>
    private void OnPlay()
    {
        UIMenu.SetActive(false);

        iTween.MoveTo(Camera.main.gameObject, iTween.Hash(
            "position", Utils.FindNode(transform, "CameraLocations"),
            "time", 1.5f,
            "easetype", iTween.EaseType.linear,
            "oncompletetarget", gameObject,
            "oncomplete", "OnPlayInstantly",
            "oncompleteparams", false
            ));

        iTween.RotateTo(Camera.main.gameObject, iTween.Hash(
            "rotation", Utils.FindNode(transform, "CameraLocations"),
            "time", 1.5f,
            "easetype", iTween.EaseType.linear
            ));
    }

    /// <summary>
    /// Puts the camera at the map pose and draws every location button. With useCurState true, the
    /// recorded flags win over GameManager's live ones, and in both cases the shown flag is written
    /// back to OpenedLocationsState.
    /// </summary>
    private void OnPlayInstantly(bool useCurState)
    {
        Camera.main.transform.position = Utils.FindNode(transform, "CameraLocations").position;
        Camera.main.transform.rotation = Utils.FindNode(transform, "CameraLocations").rotation;

        UIMenu.SetActive(false);
        UILocations.SetActive(true);

        foreach (KeyValuePair<string, GameManager.LocationInfo> pair in GameManager.Instance.Locations)
        {
            Transform locationButton = Utils.FindNode(UILocations.transform, pair.Key);
            bool opened = pair.Value.Opened;
            if (useCurState && OpenedLocationsState.ContainsKey(pair.Key))
            {
                opened = OpenedLocationsState[pair.Key];
            }

            OpenedLocationsState[pair.Key] = opened;

            locationButton.Find(pair.Key + "_Lock").gameObject.SetActive(!opened);
            // Locked locations keep their button but mark it inactive rather than removing it.
            locationButton.Find(pair.Key + "_Active").GetComponent<GUIEvent>().Inactive = !opened;
            locationButton.Find(pair.Key + "_Bonus").gameObject.SetActive(false);
            locationButton.Find(pair.Key + "_BonusText").gameObject.SetActive(false);

            // The progress string holds one rating digit per cleared floor. A location counts as
            // complete when its length reaches FloorsCount.
            string locationProgress = GameData.GetLocationProgress(pair.Key);
            bool locationCompletedAll = locationProgress.Length >= pair.Value.FloorsCount;

            // Computes the lowest rating over the cleared floors. Starting at 9 keeps it high for
            // an empty string; for example, "323" yields 2, which lights two stars once all floors
            // are cleared.
            int locationDifficulty = 9;
            for (int i = 0; i < locationProgress.Length; i++)
            {
                locationDifficulty = Mathf.Min(int.Parse(locationProgress.Substring(i, 1)), locationDifficulty);
            }

            // Filled stars appear only on fully cleared open locations, outline stars only on open
            // incomplete ones, and neither on locked ones.
            locationButton.Find(pair.Key + "_Star_1").gameObject.SetActive(opened && locationCompletedAll && locationDifficulty >= 1);
            locationButton.Find(pair.Key + "_Star_2").gameObject.SetActive(opened && locationCompletedAll && locationDifficulty >= 2);
            locationButton.Find(pair.Key + "_Star_3").gameObject.SetActive(opened && locationCompletedAll && locationDifficulty >= 3);

            locationButton.Find(pair.Key + "_Star_1_Disabled").gameObject.SetActive(opened && !locationCompletedAll);
            locationButton.Find(pair.Key + "_Star_2_Disabled").gameObject.SetActive(opened && !locationCompletedAll);
            locationButton.Find(pair.Key + "_Star_3_Disabled").gameObject.SetActive(opened && !locationCompletedAll);
        }
    }

    /// <summary>
    /// Reverse of OnPlay: hides the map, tweens back to CameraBase, and lets iTween call
    /// OnLocationsBackInstantly when done.
    /// </summary>
    private void OnLocationsBack()
    {
        UILocations.SetActive(false);

        iTween.MoveTo(Camera.main.gameObject, iTween.Hash(
            "position", Utils.FindNode(transform, "CameraBase"),
            "time", 1.5f,
            "easetype", iTween.EaseType.linear,
            "oncompletetarget", gameObject,
            "oncomplete", "OnLocationsBackInstantly"
            ));

        iTween.RotateTo(Camera.main.gameObject, iTween.Hash(
            "rotation", Utils.FindNode(transform, "CameraBase"),
            "time", 1.5f,
            "easetype", iTween.EaseType.linear
            ));
    }

    /// <summary>
    /// Final step of leaving the map. It is also called directly to snap back without animation.
    /// </summary>
    private void OnLocationsBackInstantly()
    {
        Camera.main.transform.position = Utils.FindNode(transform, "CameraBase").position;
        Camera.main.transform.rotation = Utils.FindNode(transform, "CameraBase").rotation;

        UIMenu.SetActive(true);
        UILocations.SetActive(false);
    }

    /// <summary>
    /// Opens the first location, in dictionary order, whose key appears in the clicked button's
    /// name.
    /// </summary>
    private void OnLocationsChoose(GameObject sender)
    {
        foreach (KeyValuePair<string, GameManager.LocationInfo> pair in GameManager.Instance.Locations)
        {
            if (sender.name.Contains(pair.Key))
            {
                OpenFloors(pair.Key);
                break;
            }
        }
    }

    /// <summary>
    /// Builds the floors panel for one location: difficulty buttons, one button per floor with
    /// lock/new/boss/rating marks, and a recommended weapon with an optional Buy button.
    /// </summary>
    private void OpenFloors(string locationName)
    {
        bool newItemsAvailable = false;
        // A "[loot]" marker is stripped from the name and only turns on the store's new-items
        // badge.
        if (locationName.Contains("[loot]"))
        {
            newItemsAvailable = true;
            locationName = locationName.Replace("[loot]", string.Empty);
        }

        UIFloors.SetActive(true);
        UILocations.SetActive(false);
        
        Enable3DMenu(false);
        OpenInfo();
        RefreshFloorMode();

        _LocationName = locationName;
        // The dictionary indexer throws for a name that is not a location key.
        GameManager.LocationInfo info = GameManager.Instance.Locations[locationName];

        int floorsCount = info.FloorsCount;
        string locationProgress = GameData.GetLocationProgress(locationName);

        Transform floorButton = Utils.FindNode(UIFloors.transform, "Floor");

        // Removes previous clones and keeps the template. Unparenting first matters because
        // Destroy is deferred, and the grid would otherwise still count the dying children.
        for (int i = floorButton.parent.childCount - 1; i >= 0; i--)
        {
            Transform child = floorButton.parent.GetChild(i);
            if (child != floorButton)
            {
                child.parent = null;
                Destroy(child.gameObject);
            }
        }

        for (int i = 0; i < floorsCount; i++)
        {
            Transform floor = (Transform)Instantiate(floorButton);
            Utils.SetActiveRecursively(floor, true);
            // The clone is named by its zero-based floor index, which OnFloorsChooseProcess parses
            // back from the clicked button's parent.
            floor.name = i.ToString();
            floor.parent = floorButton.parent;
            floor.localPosition = new Vector3(0, 0, 0);
            floor.localRotation = Quaternion.identity;
            floor.localScale = floorButton.localScale;

            // With progress "32", floors 0 and 1 are cleared, floor 2 is playable and marked new,
            // and floors 3 and up are locked.
            bool locked = i > locationProgress.Length;

            floor.Find("Floor_Locked").GetComponent<UIWidget>().enabled = locked;
            floor.Find("Floor_Unlocked").GetComponent<UIWidget>().enabled = true;
            floor.Find("Floor_Unlocked").GetComponent<GUIEvent>().Inactive = locked;
            floor.Find("Floor_Number").GetComponent<UIWidget>().enabled = !locked;
            floor.Find("Floor_Number").GetComponent<UILabel>().text = string.Empty + (i + 1);
            // During the tutorial every floor shows the new mark.
            floor.Find("Floor_New").GetComponent<UIWidget>().enabled = i == locationProgress.Length || Tutorial.Active;
            floor.Find("Floor_Boss").GetComponent<UIWidget>().enabled = info.BossFloors.Contains(i);

            Transform rating = floor.Find("Floor_Rating");
            // The rating reads this floor's digit and is shown only for cleared floors.
            rating.gameObject.SetActive(i < locationProgress.Length);
            if (rating.gameObject.activeInHierarchy)
            {
                int floorRating = int.Parse(locationProgress.Substring(i, 1));
                rating.Find("Rating_Star_1").gameObject.SetActive(floorRating >= 1);
                rating.Find("Rating_Star_2").gameObject.SetActive(floorRating >= 2);
                rating.Find("Rating_Star_3").gameObject.SetActive(floorRating >= 3);
            }
        }

        // The template is hidden after cloning so it is not laid out as a floor.
        floorButton.gameObject.SetActive(false);

        floorButton.parent.GetComponent<UIGrid>().repositionNow = true;

        // For multi-floor locations the level is (Difficulty-1)*FloorsPerLocation plus the next
        // floor number, capped at FloorsPerLocation. With Difficulty 2 and 3 floors cleared this
        // is FloorsPerLocation + 4, if within the cap. Single-floor locations use 28, and the
        // tutorial location uses 1.
        int itemLevel = info.FloorsCount > 1 ? (info.Difficulty - 1) * GameManager.FloorsPerLocation + Mathf.Min(locationProgress.Length + 1, GameManager.FloorsPerLocation) : 28;
        if (info.TutorialLocation)
        {
            itemLevel = 1;
        }

        // Takes the first weapon in GetAllWeapons order whose level reaches itemLevel. If the
        // store lists it, that store index is kept; otherwise its description is still shown, but
        // the index stays -1.
        List<Item> weapons = Item.GetAllWeapons();
        _FloorRecommendedItems = Item.GetStoreItems();
        _FloorRecommendedItemIndex = -1;
        for (int i = 0; i < weapons.Count; i++)
        {
            if (weapons[i].Level >= itemLevel)
            {
                for (int j = 0; j < _FloorRecommendedItems.Count; j++)
                {
                    if (_FloorRecommendedItems[j].Name == weapons[i].Name)
                    {
                        _FloorRecommendedItemIndex = j;
                        SetItemDescription(_FloorRecommendedItems[j], Utils.FindNode(UIFloors.transform, "Recommended_Item"));
                        break;
                    }
                }

                if (_FloorRecommendedItemIndex == -1)
                {
                    SetItemDescription(weapons[i], Utils.FindNode(UIFloors.transform, "Recommended_Item"));
                }

                break;
            }
        }

        Item handItem = Item.FindEquippedItem("Hand");
        // Without a better store weapon than the equipped hand item, the recommendation falls back
        // to the equipped one. FindIndex gives -1 if it is not in the store list, and Buy is
        // hidden.
        if (_FloorRecommendedItemIndex == -1 || _FloorRecommendedItems[_FloorRecommendedItemIndex].Damage <= handItem.Damage)
        {
            _FloorRecommendedItemIndex = _FloorRecommendedItems.FindIndex(i => i.Name == handItem.Name && i.Equipped);
            Utils.FindNode(UIFloors.transform, "Recommended_Buy").gameObject.SetActive(false);
        }
        else if (_FloorRecommendedItems[_FloorRecommendedItemIndex].InInventory)
        {
            Utils.FindNode(UIFloors.transform, "Recommended_Buy").gameObject.SetActive(false);
        }
        else
        {
            Utils.FindNode(UIFloors.transform, "Recommended_Buy").gameObject.SetActive(true);
        }

        // The store's new-items badge reflects only the "[loot]" marker passed in.
        Utils.FindNode(UIFloors.transform, "Store_NewItems").gameObject.SetActive(newItemsAvailable);
    }

    /// <summary>
    /// Returns from floors to the map, restoring the 3D view and hiding the info bar.
    /// </summary>
    private void OnFloorsBack()
    {
        UIFloors.SetActive(false);
        Enable3DMenu(true);
        CloseInfo();

        OnPlayInstantly(false);
    }

    private void OnFloorsChoose(GameObject sender)
    {
        StartCoroutine(OnFloorsChooseProcess(sender));
    }

    /// <summary>
    /// Builds the level name from the location plus "Part0" and the 1-based floor number; for
    /// example, node "2" gives "...Part03". It destroys most panels and frees memory with a frame
    /// between steps, records the location for the return trip, then starts the level.
    /// </summary>
    private System.Collections.IEnumerator OnFloorsChooseProcess(GameObject sender)
    {
        string levelName = _LocationName;
        if (GameManager.Instance.Locations[_LocationName].FloorsCount > 1)
        {
            int floorIndex = int.Parse(sender.transform.parent.name) + 1;
            levelName += "Part0" + floorIndex;
        }

        // UIFloors, UIInfo, UISettings and UIPromoActions are not destroyed here; other code
        // checks UIStore and UIMenu for null afterwards.
        Destroy(UIMenu);
        Destroy(UIStore);
        Destroy(UIUpgrade);
        Destroy(UISkills);
        Destroy(UIQuests);
        Destroy(UILocations);
        Destroy(UIItemInfo);
        Destroy(UIAskMenu);
        Destroy(UIDisassemble);

        // Waits a frame so the deferred Destroy calls complete before memory is cleared.
        yield return 0;

        Utils.ClearMemory();

        yield return 0;

        // Makes the next menu load reopen this location's floors.
        OpenLocationOnStart = _LocationName;
        GameManager.Instance.StartNewGame(levelName);
    }

    /// <summary>
    /// Buys the recommended weapon and rebuilds the floors panel so the recommendation and Buy
    /// button update. If it cannot be bought, it opens the store at the coin packs when the price
    /// is in coins (Cost[0] &gt; 0), else at the badge packs.
    /// </summary>
    private void OnFloorBuyItem()
    {
        Item recomendedItem = _FloorRecommendedItems[_FloorRecommendedItemIndex];
        if (recomendedItem.CanBuy)
        {
            BuyItem(recomendedItem);
            OpenFloors(_LocationName);
        }
        else
        {
            GoToStore(recomendedItem.Cost[0] > 0 ? "Coins" : "Badges");
        }
    }

    /// <summary>
    /// Opens the store with back returning to floors. The 3D view and info bar stay as OpenFloors
    /// left them.
    /// </summary>
    private void OnFloorsStore()
    {
        UIFloors.SetActive(false);
        OpenStore(true);
    }

    /// <summary>
    /// OnFloorsBack ends on the map, so OnLocationsBackInstantly then snaps the camera home and
    /// shows the menu before skills open.
    /// </summary>
    private void OnFloorsSkills()
    {
        OnFloorsBack();
        OnLocationsBackInstantly();
        OnSkills();
    }

    private void OnFloorsNormal()
    {
        GameData.Difficulty = DifficultyMode.Normal;
        RefreshFloorMode();
    }

    private void OnFloorsHard()
    {
        GameData.Difficulty = DifficultyMode.Hard;
        RefreshFloorMode();
    }

    private void OnFloorsHell()
    {
        GameData.Difficulty = DifficultyMode.Hell;
        RefreshFloorMode();
    }

    /// <summary>
    /// The chosen difficulty's button is set inactive so it cannot be pressed again. The label
    /// shows that mode's gold and experience multipliers.
    /// </summary>
    private void RefreshFloorMode()
    {
        Utils.FindNode(UIFloors.transform, "Normal_Background").GetComponent<GUIEvent>().Inactive = GameData.Difficulty == DifficultyMode.Normal;
        Utils.FindNode(UIFloors.transform, "Hard_Background").GetComponent<GUIEvent>().Inactive = GameData.Difficulty == DifficultyMode.Hard;
        Utils.FindNode(UIFloors.transform, "Hell_Background").GetComponent<GUIEvent>().Inactive = GameData.Difficulty == DifficultyMode.Hell;

        string modeInfo = "100% Gold 100% Experience";

        if (GameData.Difficulty == DifficultyMode.Hard)
        {
            modeInfo = "200% Gold 200% Experience";
        }
        else if (GameData.Difficulty == DifficultyMode.Hell)
        {
            modeInfo = "400% Gold 400% Experience";
        }

        Utils.FindNode(UIFloors.transform, "ModeInfo_Text").GetComponent<UILabel>().text = modeInfo;
    }

    private void OnMultiplayer()
    {
        Multiplayer.Initialize();
    }

    /// <summary>
    /// Settings replaces the menu over a hidden 3D view. OnSettingsBack undoes each step.
    /// </summary>
    private void OnSettings()
    {
        UISettings.SetActive(true);
        UIMenu.SetActive(false);

        Enable3DMenu(false);
        RefreshSettings();
        OpenInfo();
    }

    private void OnSettingsBack()
    {
        UISettings.SetActive(false);
        UIMenu.SetActive(true);

        Enable3DMenu(true);
        CloseInfo();
    }

    /// <summary>
    /// Each On/Off pair swaps sprite names, so when music is off the "Music_On" node shows the
    /// "Music_Off" sprite and vice versa.
    /// </summary>
    private void RefreshSettings()
    {
        Utils.FindNode(UISettings.transform, "Music_On").GetComponent<UISprite>().spriteName = SoundManager.Instance.MusicEnabled ? "Music_On" : "Music_Off";
        Utils.FindNode(UISettings.transform, "Music_Off").GetComponent<UISprite>().spriteName = SoundManager.Instance.MusicEnabled ? "Music_Off" : "Music_On";

        Utils.FindNode(UISettings.transform, "Sound_On").GetComponent<UISprite>().spriteName = SoundManager.Instance.SoundEnabled ? "Sound_On" : "Sound_Off";
        Utils.FindNode(UISettings.transform, "Sound_Off").GetComponent<UISprite>().spriteName = SoundManager.Instance.SoundEnabled ? "Sound_Off" : "Sound_On";

        Utils.FindNode(UISettings.transform, "Notification_On").GetComponent<UISprite>().spriteName = GameData.Notification ? "Notification_On" : "Notification_Off";
        Utils.FindNode(UISettings.transform, "Notification_Off").GetComponent<UISprite>().spriteName = GameData.Notification ? "Notification_Off" : "Notification_On";
    }

    /// <summary>
    /// Each toggle flips the stored setting, then redraws both sprites of the pair.
    /// </summary>
    private void OnSettingsMusic()
    {
        SoundManager.Instance.MusicEnabled = !SoundManager.Instance.MusicEnabled;
        RefreshSettings();
    }

    private void OnSettingsSound()
    {
        SoundManager.Instance.SoundEnabled = !SoundManager.Instance.SoundEnabled;
        RefreshSettings();
    }

    private void OnSettingsNotification()
    {
        GameData.Notification = !GameData.Notification;
        RefreshSettings();
    }

    /// <summary>
    /// Opens a mailto link whose body carries the URL-escaped AppMetr instance identifier.
    /// </summary>
    private void OnSettingsFeedback()
    {
        Application.OpenURL("mailto:support@studio.example?subject=Exodus&body=" + WWW.EscapeURL(AppMetr.GetInstanceIdentifier()));
    }

    private void OnCloud()
    {
    }

    private void OnCoins()
    {
        GoToStore("Coins");
    }

    private void OnBadges()
    {
        GoToStore("Badges");
    }

    /// <summary>
    /// Gets to the store from any panel, then selects the first store item whose name contains
    /// itemNamePart; for example, "Coins" picks the first coin pack. If the store is already open,
    /// only the selection changes.
    /// </summary>
    private void GoToStore(string itemNamePart)
    {
        if (!UIStore.activeInHierarchy)
        {
            // Back leads to floors when floors are showing or the store was last opened from them,
            // but never when coming from settings, skills or quests.
            bool backToFloors = UIFloors.activeInHierarchy || _StoreBackToFloors;
            if (UISettings.activeInHierarchy || UISkills.activeInHierarchy || UIQuests.activeInHierarchy)
            {
                backToFloors = false;
            }

            // Each open panel is closed through its own back handler so the info bar and 3D state
            // are restored consistently.
            if (UISettings.activeInHierarchy)
            {
                OnSettingsBack();
            }
            if (UISkills.activeInHierarchy)
            {
                OnSkillsBack();
            }
            if (UIQuests.activeInHierarchy)
            {
                OnQuestsBack();
            }
            if (UIUpgrade.activeInHierarchy)
            {
                OnUpgradeBack();
            }
            if (UIFloors.activeInHierarchy)
            {
                UIFloors.SetActive(false);
            }
            if (UIMenu.activeInHierarchy)
            {
                UIMenu.SetActive(false);
            }
            if (UIDisassemble.activeInHierarchy)
            {
                UIDisassemble.SetActive(false);
            }

            // The back handlers above turn the menu and 3D view back on, so both are switched off
            // again here.
            UIMenu.SetActive(false);
            Enable3DMenu(false);
            OpenStore(backToFloors);
        }
        
        int index = _StoreItems.FindIndex(item => item.Name.Contains(itemNamePart));
        if (index != -1)
        {
            SelectStoreItem(index, true, false);
        }
    }

    /// <summary>
    /// Rebuilds the store from scratch: clears old slots, fills one slot per item from the
    /// prototype, resets the scroll, clears the selection and shows the info bar.
    /// </summary>
    private void OpenStore(bool backToFloors)
    {
        _SelectedItem = -1;
        _StoreBackToFloors = backToFloors;

        UIStore.SetActive(true);

        GameObject slotPrototype = _ItemsGrid.Find("SlotPrototype").gameObject;

        for (int i = _ItemsGrid.childCount - 1; i >= 0; i--)
        {
            Transform child = _ItemsGrid.GetChild(i);
            // The prototype is kept because every rebuild clones it.
            if(child.gameObject != slotPrototype.gameObject)
            {
                child.parent = null;
                Destroy(child.gameObject);
            }
        }

        _StoreItems = Item.GetStoreItems();
        for (int i = 0; i < _StoreItems.Count; i++)
        {
            Item item = _StoreItems[i];

            GameObject slot = (GameObject)Instantiate(slotPrototype);
            Utils.SetActiveRecursively(slot, true);
            slot.name = i.ToString();
            slot.transform.parent = _ItemsGrid.transform;
            // Slots are 300 units apart; SelectStoreItem scrolls to the negated local position of
            // a slot.
            slot.transform.localPosition = new Vector3(i * 300, 0, 0);
            slot.transform.localRotation = Quaternion.identity;
            slot.transform.localScale = slotPrototype.transform.localScale;

            SetItemDescription(item, slot.transform);

            slot.transform.Find("Item_Selected").GetComponent<UIWidget>().enabled = false;
        }

        // The prototype was active while being cloned and is hidden only afterwards, so the clones
        // start active.
        slotPrototype.SetActive(false);

        Utils.FindNode(UIStore.transform, "PanelDraggable").GetComponent<UIDraggablePanel>().ResetPosition();

        RefreshInfo();
        RefreshStoreButtons();
        
        OpenInfo();
    }

    /// <summary>
    /// Fills an upgrade strip. The empty bar is filled to UpgradeSlots / MaxUpgradeSlots for
    /// weapons and armour (zero otherwise). Icon j shows the upgrade code at position j of the
    /// Upgrades string, or is hidden past its end.
    /// </summary>
    private void SetUpgradeSlots(Item item, Transform upgradeNode)
    {
        bool upgradableItem = item.Type == "Weapon" || item.Type == "Armor";
        upgradeNode.Find("Upgrade_Empty").GetComponent<UISprite>().fillAmount = (upgradableItem ? item.UpgradeSlots : 0) / (float)Item.MaxUpgradeSlots;

        for (int j = 0; j < Item.MaxUpgradeSlots; j++)
        {
            int upgradeType = upgradableItem && j < item.Upgrades.Length ? item.Upgrades[j] : 0;
            // Each character of Upgrades is an UpgradeType code, the same cast that
            // UpgradeSelectedItemProcess uses when it appends one.
            Item.UpgradeType type = (Item.UpgradeType)upgradeType;
            UISprite s = upgradeNode.Find("Upgrade_Type" + j).GetComponent<UISprite>();
            if (type != Item.UpgradeType.None)
            {
                s.spriteName = "Upgrade_" + type;
                s.enabled = true;
            }
            else
            {
                s.enabled = false;
            }
        }
    }

    /// <summary>
    /// Fills whichever known child nodes exist under itemNode and skips the missing ones. This is
    /// how one method serves store slots, the floors recommendation and both item-info panes.
    /// customName and customCount override the name and count for pack contents, and disableCost
    /// hides the price.
    /// </summary>
    private void SetItemDescription(Item item, Transform itemNode, string customName = null, int customCount = 0, bool disableCost = false)
    {
        Transform nameNode = itemNode.Find("Item_Name");
        if (nameNode != null)
        {
            nameNode.GetComponent<UILabel>().text = customName == null ? item.NiceName : customName;
        }

        Transform imageNode = itemNode.Find("Item_Image");
        if (imageNode != null)
        {
            // The image node is either the sprite itself or a wrapper holding a nested Item_Image
            // sprite.
            if (imageNode.childCount == 0)
            {
                item.SetPicture(imageNode.GetComponent<UISprite>());
            }
            else
            {
                item.SetPicture(imageNode.Find("Item_Image").GetComponent<UISprite>());
            }
        }

        Transform upgradeNode = itemNode.Find("Item_Upgrade");
        if (upgradeNode != null)
        {
            SetUpgradeSlots(item, upgradeNode);
        }

        Transform infoNode = itemNode.Find("Item_Info");
        if (infoNode != null)
        {
            // The info button is live only for weapons, armour and item packs, matching the cases
            // RefreshItemInfo handles.
            bool hasItemInfo = item.Type == "Weapon" || item.Type == "Armor" || item.Type == "ItemPack";
            foreach (Transform node in infoNode)
            {
                node.GetComponent<UIWidget>().enabled = hasItemInfo;
                if (node.GetComponent<GUIEvent>() != null)
                {
                    node.GetComponent<GUIEvent>().Inactive = !hasItemInfo;
                }
            }
        }

        Transform costNode = itemNode.Find("Item_Cost");
        if (costNode != null)
        {
            if (!disableCost)
            {
                int[] cost = item.Cost;
                costNode.gameObject.SetActive(true);
                // Shows one price, checked in order coins (Cost[0]), badges (Cost[1]), then a
                // money price from Cost[2] with one cent taken off; for example, 5 is shown as
                // "$4.99". All three zero hides the price.
                if (cost[0] != 0 || cost[1] != 0 || cost[2] != 0)
                {
                    string costValue = cost[0] != 0 ? string.Empty + cost[0] : cost[1] != 0 ? string.Empty + cost[1] : "$" + (cost[2] - 0.01f);
                    costNode.Find("Item_Cost_Value").GetComponent<UILabel>().text = costValue;
                    costNode.Find("Item_Cost_Value").GetComponent<UIWidget>().enabled = true;
                    costNode.Find("Item_Cost_Coins").GetComponent<UIWidget>().enabled = cost[0] != 0;
                    costNode.Find("Item_Cost_Badges").GetComponent<UIWidget>().enabled = cost[1] != 0;
                }
                else
                {
                    costNode.Find("Item_Cost_Value").GetComponent<UIWidget>().enabled = false;
                    costNode.Find("Item_Cost_Coins").GetComponent<UIWidget>().enabled = false;
                    costNode.Find("Item_Cost_Badges").GetComponent<UIWidget>().enabled = false;
                }
            }
            else
            {
                costNode.gameObject.SetActive(false);
            }
        }
        
        Transform ownedNode = itemNode.Find("Item_Owned");
        if (ownedNode != null)
        {
            // "Owned" and "Equipped" marks are exclusive: an equipped item shows only the latter.
            ownedNode.GetComponent<UIWidget>().enabled = item.InInventory && !item.Equipped;
        }

        Transform equippedNode = itemNode.Find("Item_Equipped");
        if (equippedNode != null)
        {
            equippedNode.GetComponent<UIWidget>().enabled = item.Equipped;
        }

        Transform limitedNode = itemNode.Find("Item_Limited");
        if (limitedNode != null)
        {
            limitedNode.GetComponent<UIWidget>().enabled = item.Name == "Clover Badges Pack";
        }
        
        bool showItemProgress = false;
        Transform lockedNode = itemNode.Find("Item_Locked");
        if (lockedNode != null)
        {
            // The lock overlay appears only for items that are not owned and cannot be bought.
            bool locked = !item.CanBuy;
            if (item.InInventory || !locked)
            {
                lockedNode.gameObject.SetActive(false);
            }
            else
            {
                lockedNode.gameObject.SetActive(true);
                Transform lockedLock = Utils.FindNode(lockedNode, "Item_Locked_Lock");
                Transform lockedLine = Utils.FindNode(lockedNode, "Item_Locked_Line");
                Transform lockedText = Utils.FindNode(lockedNode, "Item_Locked_Text");

                if (!item.HaveProgressForBuy)
                {
                    // Missing progress also greys the description text below.
                    showItemProgress = true;
                    lockedLock.gameObject.SetActive(true);
                    lockedLine.gameObject.SetActive(true);
                    // Maps the item level to the floor that unlocks it: level 2 gives the first
                    // location key with "-1", and level FloorsPerLocation+2 gives the second key
                    // with "-1".
                    lockedText.GetComponent<UILabel>().text = "Complete\n\n" + GameManager.Instance.LocationKeys[(item.Level - 2) / GameManager.FloorsPerLocation] + "-" + (((item.Level - 2) % GameManager.FloorsPerLocation) + 1) + "\nto unlock";
                }
                else
                {
                    lockedLock.gameObject.SetActive(false);
                    lockedLine.gameObject.SetActive(false);
                    if (!item.HaveCoinsForBuy)
                    {
                        lockedText.GetComponent<UILabel>().text = "[FF0000]Not enough coins\n";
                    }
                    else if (!item.HaveBadgesForBuy)
                    {
                        lockedText.GetComponent<UILabel>().text = "[FF0000]Not enough badges\n";
                    }
                    else
                    {
                        lockedText.GetComponent<UILabel>().text = string.Empty;
                    }
                }
            }
        }

        Transform descriptionNode = itemNode.Find("Item_Description");
        Transform descriptionFullNode = itemNode.Find("Item_DescriptionFull");
        if (descriptionNode != null || descriptionFullNode != null)
        {
            // Text goes to the full description label when present, otherwise to the short one.
            UILabel description = (descriptionFullNode != null ? descriptionFullNode : descriptionNode).GetComponent<UILabel>();
            if (descriptionNode != null)
            {
                if (item.Type == "Weapon" || item.Type == "Armor")
                {
                    descriptionNode.GetComponent<UILabel>().height = 35;
                }
                else
                {
                    descriptionNode.GetComponent<UILabel>().height = 70;
                }
            }

            int count = 0;
            // Stacked items show the owned count unless customCount supplies one; an unowned stack
            // shows 0.
            if (item.Stacked)
            {
                if (customCount == 0)
                {
                    Item inventoryItem = Item.FindInventoryItem(item.Name);
                    if (inventoryItem != null)
                    {
                        count = inventoryItem.Count;
                    }
                }
                else
                {
                    count = customCount;
                }
            }

            string descriptionText = item.Description;
            // Non-money items get one stat line, taken from the first of Damagable, Defencable,
            // Stacked that holds.
            if (item.Type != "MoneyPack")
            {
                if (item.Damagable)
                {
                    descriptionText += "\nDamage " + item.Damage;
                }
                else if (item.Defencable)
                {
                    descriptionText += "\nDefence " + item.Defence;
                }
                else if (item.Stacked)
                {
                    descriptionText += "\nCount " + count;
                }
            }
            else
            {
                // For money packs, a given count replaces the text. Otherwise the first applicable
                // extra is appended: bonus coins, bonus badges, the Clover note, or a computed
                // saving.
                if (customCount > 0)
                {
                    descriptionText = "Count " + customCount;
                }
                else if (item.PackEx[1] > 0)
                {
                    descriptionText += "[0000FF]\n+" + item.PackEx[1] + " Bonus Coins";
                }
                else if (item.PackEx[3] > 0)
                {
                    descriptionText += "[0000FF]\n+" + item.PackEx[3] + " Bonus Badges";
                }
                else if (item.Name == "Clover Badges Pack")
                {
                    descriptionText += "[0000FF]\n  Save 3$";
                }
                else if (item.PackEx[0] > 0 || item.PackEx[2] > 0)
                {
                    Item defaultPack = Item.GetPrototype(item.Pack[0] > 0 ? "Coins Pack 1" : "Badges Pack 1");
                    int i = item.Pack[0] > 0 ? 0 : 2;
                    // Compares amount per price with the base pack of the same currency. A pack
                    // giving 1200 for price 10 against a base giving 100 for 1 works out to (12/10
                    // - 1)*100 = 20, shown as "Save 20%". The result is truncated toward zero.
                    int save = (int)(((((float)item.Pack[i] / (float)defaultPack.Pack[i]) / ((float)item.Cost[2] / (float)defaultPack.Cost[2])) - 1) * 100.0f);
                    if (save != 0)
                    {
                        descriptionText += "[0000FF]\n  Save " + save + "%";
                    }
                }
            }

            // Trim drops the leading newline when Description is empty. The colour tag greys the
            // text while the item waits on progress.
            description.text = (!showItemProgress ? "[FFFFFF]" : "[A7A7A7]") + descriptionText.Trim();

            // For unequipped weapons and armour, appends the difference to the item equipped in
            // the same slot: a green plus or a red minus, then the absolute value. Damage is
            // compared before defence.
            if (!item.Equipped)
            {
                if (item.Type == "Weapon" || item.Type == "Armor")
                {
                    Item equippedItem = Item.FindEquippedItem(item.Slot);
                    if (equippedItem != null)
                    {
                        int diffDamage = item.Damage - equippedItem.Damage;
                        int diffDefence = item.Defence - equippedItem.Defence;

                        if (item.Damagable && diffDamage != 0)
                        {
                            description.text += " (" + (diffDamage > 0 ? "[33FF33]+" : "[FF3333]-") + Mathf.Abs(diffDamage) + "[FFFFFF])";
                        }
                        else if (item.Defencable && diffDefence != 0)
                        {
                            description.text += " (" + (diffDefence > 0 ? "[33FF33]+" : "[FF3333]-") + Mathf.Abs(diffDefence) + "[FFFFFF])";
                        }
                    }
                }
            }

            // Only the item-info pane has the full node; there a weapon gets a breakdown of base
            // and elemental damage and its critical rate.
            if (descriptionFullNode != null)
            {
                if (item.Type == "Weapon")
                {
                    description.text += "\n";
                    description.text += "- Base damage " + item.RawDamage + "\n";
                    if (item.Fire)
                    {
                        description.text += "- Fire damage " + item.FireDamage + "\n";
                    }
                    if (item.Ice)
                    {
                        description.text += "- Ice damage " + item.IceDamage + "\n";
                    }
                    if (item.Thunder)
                    {
                        description.text += "- Thunder damage " + item.ThunderDamage + "\n";
                    }
                    if (item.Type == "Weapon")
                    {
                        description.text += "- Critical rate " + item.Critical + "%\n";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opening from the main menu, so back returns to the menu.
    /// </summary>
    private void OnStore()
    {
        OpenStore(false);
        UIMenu.SetActive(false);
        Enable3DMenu(false);
    }

    /// <summary>
    /// Optionally scrolls the draggable panel to the slot, fast with strength 40 or gently with 4,
    /// then moves the highlight unless noSelect is set. The old highlight is found by its slot
    /// name, so slot names must still match indices.
    /// </summary>
    private void SelectStoreItem(int itemIndex, bool scroll, bool scrollInstantly, bool noSelect = false)
    {
        if (scroll)
        {
            Vector3 scrollPos = -_ItemsGrid.Find(itemIndex.ToString()).transform.localPosition;
            if (scrollInstantly)
            {
                SpringPanel.Begin(Utils.FindNode(UIStore.transform, "PanelDraggable").gameObject, scrollPos, 40);
            }
            else
            {
                SpringPanel.Begin(Utils.FindNode(UIStore.transform, "PanelDraggable").gameObject, scrollPos, 4);
            }
        }

        if (!noSelect)
        {
            if (_SelectedItem != -1)
            {
                _ItemsGrid.Find(_SelectedItem.ToString()).Find("Item_Selected").GetComponent<UIWidget>().enabled = false;
            }
            _SelectedItem = itemIndex;
            _ItemsGrid.Find(_SelectedItem.ToString()).Find("Item_Selected").GetComponent<UIWidget>().enabled = true;

            RefreshStoreButtons();
        }
    }

    /// <summary>
    /// Scrolls to the named item without changing the selection.
    /// </summary>
    private void ScrollTo(string itemName)
    {
        int index = _StoreItems.FindIndex(item => item.Name == itemName);
        if (index != -1)
        {
            SelectStoreItem(index, true, false, true);
        }
    }

    /// <summary>
    /// Closes the store toward wherever _StoreBackToFloors says. Returning to floors redraws the
    /// map first, then the floors of the last location.
    /// </summary>
    private void OnStoreBack()
    {
        UIStore.SetActive(false);

        if (!_StoreBackToFloors)
        {
            UIMenu.SetActive(true);
            Enable3DMenu(true);
            CloseInfo();
        }
        else
        {
            OnPlayInstantly(false);
            OpenFloors(_LocationName);
        }
    }

    /// <summary>
    /// The slot's name is its index. Clicking the selected slot again does nothing.
    /// </summary>
    private void OnStoreItemSelect(GameObject sender)
    {
        int selected = int.Parse(sender.name);
        if (selected != _SelectedItem)
        {
            SelectStoreItem(selected, false, false);
        }
    }

    /// <summary>
    /// Resets every action button to inactive, then enables them from the selected item. For owned
    /// items: equip needs an equipable, unequipped item; sell is blocked for an equipped weapon or
    /// an item with no coin or badge price; upgrade needs a free slot; buy again only for stacks;
    /// disassemble only for unequipped, unstacked, upgradable items with at least one upgrade. For
    /// unowned items only buy is enabled, gated by progress; money is checked when pressed.
    /// </summary>
    private void RefreshStoreButtons()
    {
        Utils.FindNode(UIStore.transform, "Equip_Background").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UIStore.transform, "Sell_Background").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UIStore.transform, "Upgrade_Background").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UIStore.transform, "Buy_Background").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UIStore.transform, "Disassemble_Background").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UIStore.transform, "Buy_Label").GetComponent<UISprite>().spriteName = "Buy_Label";

        if (_SelectedItem != -1)
        {
            Item item = _StoreItems[_SelectedItem];

            if (item.InInventory)
            {
                bool equipInactive = !item.Equipable || item.Equipped;
                bool sellInactive = (item.Equipped && item.Type == "Weapon") || (item.Cost[0] == 0 && item.Cost[1] == 0);
                bool upgradeInactive = !item.Upgradable || item.Upgrades.Length >= item.UpgradeSlots;
                bool buyInactive = !item.Stacked || !item.HaveProgressForBuy;
                bool disassembleInactive = item.Equipped || item.Stacked || !item.Upgradable || item.Upgrades.Length == 0;

                Utils.FindNode(UIStore.transform, "Equip_Background").GetComponent<GUIEvent>().Inactive = equipInactive;
                Utils.FindNode(UIStore.transform, "Sell_Background").GetComponent<GUIEvent>().Inactive = sellInactive;
                Utils.FindNode(UIStore.transform, "Upgrade_Background").GetComponent<GUIEvent>().Inactive = upgradeInactive;
                Utils.FindNode(UIStore.transform, "Buy_Background").GetComponent<GUIEvent>().Inactive = buyInactive;
                Utils.FindNode(UIStore.transform, "Disassemble_Background").GetComponent<GUIEvent>().Inactive = disassembleInactive;
            }
            else
            {
                bool buyInactive = !item.HaveProgressForBuy;
                Utils.FindNode(UIStore.transform, "Buy_Background").GetComponent<GUIEvent>().Inactive = buyInactive;
            }

            // "Free Badges" shows a different label on the Buy button.
            if (item.Name == "Free Badges")
            {
                Utils.FindNode(UIStore.transform, "Buy_Label").GetComponent<UISprite>().spriteName = "Buy_LabelFree";
            }
        }
    }

    private void OnStoreCategory()
    {
    }

    private void OnStoreCategorySelect(GameObject sender)
    {
        string filter = sender.name.Substring(9);
        Debug.Log(filter);
    }

    /// <summary>
    /// Unequips any other store item in the same slot and clears its mark, equips the selection,
    /// then redraws the character and every slot, since the comparison numbers depend on what is
    /// equipped.
    /// </summary>
    private void OnStoreEquip()
    {
        Item item = _StoreItems[_SelectedItem];
        if (!item.Equipable || item.Equipped)
        {
            return;
        }

        for (int i = 0; i < _StoreItems.Count; i++)
        {
            if (i == _SelectedItem)
            {
                continue;
            }

            Item itemEx = _StoreItems[i];
            if (itemEx.Slot == item.Slot)
            {
                if (itemEx.Equipped)
                {
                    itemEx.Equipped = false;
                    _ItemsGrid.Find(i.ToString()).Find("Item_Equipped").GetComponent<UIWidget>().enabled = false;
                }
            }
        }

        item.Equipped = true;

        RefreshCharacter();
        for (int i = 0; i < _StoreItems.Count; i++)
        {
            SetItemDescription(_StoreItems[i], _ItemsGrid.Find(i.ToString()));
        }

        RefreshStoreButtons();
    }

    /// <summary>
    /// Buys when possible. Otherwise it works out the shortfall per currency and offers the
    /// matching money pack; for example, a 500-coin price with 320 coins gives a shortfall of 180.
    /// The badge shortfall is checked first.
    /// </summary>
    private void OnStoreBuy()
    {
        Item item = _StoreItems[_SelectedItem];
        if (item.CanBuy)
        {
            BuyItem(item);
        }
        else
        {
            int[] checkCost = new[] { item.Cost[0] - GameData.Coins, item.Cost[1] - GameData.Badges };
            bool needBadges = checkCost[1] > 0;
            OpenAskMenu("Not enough " + (needBadges ? "badges" : "coins") + ".\nBuy more", checkCost, () =>
            {
                int storeIndex = _StoreItems.FindIndex(i => i.Type == "MoneyPack" && i.Name.Contains(needBadges ? "Badges" : "Coins"));
                if (storeIndex != -1)
                {
                    SelectStoreItem(storeIndex, true, false);
                }
            });
        }
    }

    /// <summary>
    /// Does nothing if the item cannot be bought, or if a money price and a purchase id do not come
    /// together. Store-payment items are added only in the payment callback on success, which can
    /// come later. Other items are paid from coins and badges at once.
    /// </summary>
    private void BuyItem(Item storeItem)
    {
        if (!storeItem.CanBuy)
        {
            return;
        }

        bool costFromMarket = storeItem.Cost[2] > 0;
        bool hasPurchaseID = storeItem.Purchase.Length > 0;
        if (costFromMarket != hasPurchaseID)
        {
            return;
        }

        if (storeItem.Purchase.Length > 0)
        {
            PaymentManager.MakePayment(storeItem.Purchase, delegate(bool success, string transactionID)
            {
                if (success)
                {
                    AddItem(storeItem, 1);
                    Item.TrackPayment(storeItem, transactionID);
                }
            });
        }
        else
        {
            GameData.ModifyMoney(-storeItem.Cost[0], -storeItem.Cost[1], "Buy item " + storeItem.Name);
            RefreshInfo();

            AddItem(storeItem, 1);
        }
    }

    /// <summary>
    /// Delivers a purchase. Ordinary items go into inventory, and weapons or armour are
    /// auto-equipped. Money packs credit their amount and bonus. Item packs deliver each entry by
    /// calling this method again. Open panels are then redrawn and the promo system is told about
    /// the purchase.
    /// </summary>
    private void AddItem(Item addItem, int count)
    {
        if (addItem.Type != "MoneyPack" && addItem.Type != "ItemPack")
        {
            Item item = Item.AddInventoryItem(addItem.Name, count);

            if (item.Type == "Weapon")
            {
                GameStats.OnWeaponPurchase();
            }
            else if (item.Type == "Armor")
            {
                GameStats.OnArmorPurchase();
            }

            // A bought weapon or armour replaces whatever was equipped in its slot.
            if (item.Type == "Weapon" || item.Type == "Armor")
            {
                Item equipped = Item.FindEquippedItem(item.Slot);
                if (equipped != null)
                {
                    equipped.Equipped = false;
                }
                item.Equipped = true;

                RefreshCharacter();
            }

            if (UIStore.activeInHierarchy)
            {
                // If the bought object is one of the store entries, the list is fetched again and
                // the view scrolls instantly to its new index. Otherwise the whole store is
                // rebuilt.
                if (_StoreItems.Contains(addItem))
                {
                    _StoreItems = Item.GetStoreItems();
                    int index = _StoreItems.FindIndex(i => i.Name == addItem.Name);
                    if (index != _SelectedItem)
                    {
                        SelectStoreItem(index, true, true);
                    }
                }
                else
                {
                    OpenStore(_StoreBackToFloors);
                }
            }

            GameData.Save();
        }
        else if (addItem.Type == "MoneyPack")
        {
            if (addItem.Name != "Free Badges")
            {
                // Two ModifyMoney calls: the pack's base amount, then its bonus, each under its
                // own reason string.
                GameData.ModifyMoney(addItem.PackEx[0], addItem.PackEx[2], "Money pack " + addItem.Name);
                GameData.ModifyMoney(addItem.PackEx[1], addItem.PackEx[3], "Money pack bonus " + addItem.Name);
            }
            else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                TapjoyPlugin.ShowOffers();
            }
        }
        else if (addItem.Type == "ItemPack")
        {
            // The store is hidden while pack entries are delivered, so the nested AddItem calls
            // skip their per-item store refresh. It is rebuilt once at the end.
            bool storeOpenedNow = UIStore.activeInHierarchy;
            if(storeOpenedNow)
            {
                UIStore.SetActive(false);
            }

            for (int i = 0; i < addItem.IncludeNames.Length; i++)
            {
                // A "Badges" entry credits badges directly instead of an item.
                if (addItem.IncludeNames[i] != "Badges")
                {
                    Item item = Item.GetPrototype(addItem.IncludeNames[i]);
                    if (item == null)
                    {
                        Debug.LogError("Item in pack not found: " + addItem.IncludeNames[i]);
                    }
                    AddItem(Item.GetPrototype(addItem.IncludeNames[i]), addItem.IncludeCounts[i]);
                }
                else
                {
                    GameData.ModifyMoney(0, addItem.IncludeCounts[i], "Item pack " + addItem.Name);
                }
            }

            if(storeOpenedNow)
            {
                OpenStore(_StoreBackToFloors);
            }
        }

        if (UIInfo.activeInHierarchy)
        {
            RefreshInfo();
        }

        // An open upgrade panel is rebuilt so a just-bought ingot counts at once.
        if (UIUpgrade.activeInHierarchy)
        {
            OpenUpgrade();
        }

        if (UIStore.activeInHierarchy)
        {
            RefreshStoreButtons();
            for (int i = 0; i < _StoreItems.Count; i++)
            {
                SetItemDescription(_StoreItems[i], _ItemsGrid.Find(i.ToString()));
            }
        }

        PromoActions.Instance.OnBuyItem(addItem);
    }

    /// <summary>
    /// Asks for confirmation with the sell price. On Yes it credits the money and removes one unit
    /// of the selected item. The item and price are captured now, when the dialog opens.
    /// </summary>
    private void OnStoreSell()
    {
        Item item = _StoreItems[_SelectedItem];
        if (!item.InInventory || ((item.Equipped && item.Type == "Weapon")))
        {
            return;
        }

        int[] sellCost = item.SellCost;

        OpenAskMenu("Sell " + item.NiceName + " [FFFFFF]for:", sellCost, () =>
        {
            GameData.ModifyMoney(sellCost[0], sellCost[1], "Sell item " + item.Name);
            RefreshInfo();

            RemoveCurStoreItem();
        });
    }

    /// <summary>
    /// Both hand the selected item to a sub-panel. The store is hidden, not rebuilt, so
    /// _SelectedItem stays valid.
    /// </summary>
    private void OnStoreUpgrade()
    {
        UIStore.SetActive(false);
        OpenUpgrade();
    }

    private void OnStoreDisassemble()
    {
        UIStore.SetActive(false);
        OpenDisassemble();
    }

    /// <summary>
    /// Removes one unit of the selected item: a stack loses one, anything else leaves inventory,
    /// and it is unequipped. If it is no longer owned and the store has no unowned entry of that
    /// name, its slot is deleted. The later slots are then renamed down; for example, removing slot
    /// 3 of 6 renames "4" and "5" to "3" and "4".
    /// </summary>
    private void RemoveCurStoreItem()
    {
        Item item = _StoreItems[_SelectedItem];
        if (item.InInventory)
        {
            if (item.Stacked && item.Count > 1)
            {
                item.Count--;
            }
            else
            {
                Item.RemoveInventoryItem(item);
            }
        }

        if (item.Equipped)
        {
            item.Equipped = false;
        }

        if (!item.InInventory)
        {
            bool hasItems = false;
            List<Item> storeItems = Item.GetStoreItems();
            foreach (Item storeItem in storeItems)
            {
                if (storeItem.Name == item.Name && !storeItem.InInventory)
                {
                    hasItems = true;
                    break;
                }
            }

            if (!hasItems)
            {
                Transform node = _ItemsGrid.Find(string.Empty + _SelectedItem);
                // Unparenting before the deferred Destroy keeps Find from still seeing the old
                // slot under a name the renaming reuses.
                node.transform.parent = null;
                Destroy(node.gameObject);

                for (int i = _SelectedItem + 1; i < _StoreItems.Count; i++)
                {
                    _ItemsGrid.Find(i.ToString()).name = (i - 1).ToString();
                }

                _ItemsGrid.GetComponent<UIGrid>().repositionNow = true;
                _StoreItems.Remove(item);
                // The selection is cleared because its slot no longer exists.
                _SelectedItem = -1;
            }
        }

        // Selling armour changes the preview character's look, so it is rebuilt.
        if (item.Type == "Armor")
        {
            RefreshCharacter();
        }

        for (int i = 0; i < _StoreItems.Count; i++)
        {
            SetItemDescription(_StoreItems[i], _ItemsGrid.Find(i.ToString()));
        }

        RefreshStoreButtons();
    }

    /// <summary>
    /// Opens the info popup for the slot that owns the clicked button (its grandparent, named by
    /// index). Colliders in the store and info bar are switched off so only the popup takes clicks.
    /// </summary>
    private void OnItemInfo(GameObject sender)
    {
        Utils.EnableColliders(UIStore.transform, false);
        Utils.EnableColliders(UIInfo.transform, false);
        UIItemInfo.SetActive(true);

        _ItemInfoItem = _StoreItems[int.Parse(sender.transform.parent.parent.name)];
        _ItemInfoPackIndex = 0;
        RefreshItemInfo();
    }

    /// <summary>
    /// Weapons and armour get a side-by-side comparison with the equipped item in their slot. Packs
    /// get a list of up to 10 entries with the highlighted one shown in detail. Other types leave
    /// the popup unchanged.
    /// </summary>
    private void RefreshItemInfo()
    {
        Item item = _ItemInfoItem;
        if (item.Type == "Weapon" || item.Type == "Armor")
        {
            Utils.FindNode(UIItemInfo.transform, "Background_Title").GetComponent<UILabel>().text = "COMPARE";
            Item equipped = Item.FindEquippedItem(item.Slot);
            Utils.FindNode(UIItemInfo.transform, "Equipped").gameObject.SetActive(equipped != null);
            if (equipped != null)
            {
                SetItemDescription(equipped, Utils.FindNode(UIItemInfo.transform, "Equipped"));
            }
            Utils.FindNode(UIItemInfo.transform, "PackInfo").gameObject.SetActive(false);
            SetItemDescription(item, Utils.FindNode(UIItemInfo.transform, "Featured"));
        }
        else if (item.Type == "ItemPack")
        {
            Utils.FindNode(UIItemInfo.transform, "Background_Title").GetComponent<UILabel>().text = "INFO";
            Utils.FindNode(UIItemInfo.transform, "Equipped").gameObject.SetActive(false);
            Utils.FindNode(UIItemInfo.transform, "PackInfo").gameObject.SetActive(true);
            Utils.FindNode(UIItemInfo.transform, "PackInfo_Title").GetComponent<UILabel>().text = "Pack contains:";

            for (int i = 0; i < item.IncludeNames.Length; i++)
            {
                Utils.FindNode(UIItemInfo.transform, "PackInfo_Pack" + i).gameObject.SetActive(true);

                string color = i == _ItemInfoPackIndex ? "[FF0000]" : "[FFFFFF]";
                string caption = color + "- " + item.IncludeNames[i] + (item.IncludeCounts[i] > 1 ? " (" + item.IncludeCounts[i] + ")" : string.Empty);
                Utils.FindNode(UIItemInfo.transform, "PackInfo_Pack" + i).GetComponent<UILabel>().text = caption;

                if (i == _ItemInfoPackIndex)
                {
                    // "Badges" entries borrow the "Badges Pack 1" prototype for their picture. The
                    // name and count come from the pack, and the price is hidden.
                    Item proto = Item.CloneItem(Item.GetPrototype(item.IncludeNames[i] != "Badges" ? item.IncludeNames[i] : "Badges Pack 1"));
                    SetItemDescription(proto, Utils.FindNode(UIItemInfo.transform, "Featured"), item.IncludeNames[i], item.IncludeCounts[i], true);
                }
            }
            // Rows beyond the pack's entries are hidden; the layout has rows 0–9.
            for (int i = item.IncludeNames.Length; i < 10; i++)
            {
                Utils.FindNode(UIItemInfo.transform, "PackInfo_Pack" + i).gameObject.SetActive(false);
            }
        }
    }

    private void OnItemInfoBack()
    {
        Utils.EnableColliders(UIStore.transform, true);
        Utils.EnableColliders(UIInfo.transform, true);
        UIItemInfo.SetActive(false);
    }

    private void OnItemInfoPackInfo(GameObject sender)
    {
        // The row index is the last character of the clicked row's name, so only single-digit rows
        // 0–9 work.
        _ItemInfoPackIndex = int.Parse(sender.name.Substring(sender.name.Length - 1));
        RefreshItemInfo();
    }

    /// <summary>
    /// Draws the upgrade panel for the selected item, and is redrawn after each attempt or ingot
    /// purchase. Weapons and armour need ingots by upgrade count: 0–3 upgrades use level 1, 4–7
    /// level 2, and more level 3, with the count taken from _UpgradeCostIngots. An ingot item
    /// itself needs 25 of its level if it is level 1, else 5.
    /// </summary>
    private void OpenUpgrade()
    {
        UIMenu.SetActive(false);
        Enable3DMenu(false);
        OpenInfo();
        UIUpgrade.SetActive(true);

        Enable3DMenu(false);

        Transform infoNode = Utils.FindNode(UIUpgrade.transform, "Info");

        // These widgets may have been hidden by the fully-upgraded branch on an earlier call, so
        // they are re-enabled first.
        infoNode.Find("Info_UpgradeValue").GetComponent<UIWidget>().enabled = true;
        foreach (UIWidget w in infoNode.Find("Info_Crystal").GetComponents<UIWidget>())
        {
            w.enabled = true;
        }
        infoNode.Find("Info_CrystalsCost").GetComponent<UIWidget>().enabled = true;
        infoNode.Find("Info_CrystalsCount").GetComponent<UIWidget>().enabled = true;

        Item item = _StoreItems[_SelectedItem];
        int[] upgradeCost = item.UpgradeCost;
        int ingotLevel;
        int needIngots;
        if (item.Type != "Ingot")
        {
            ingotLevel = item.Upgrades.Length <= 3 ? 1 : item.Upgrades.Length <= 7 ? 2 : 3;
            needIngots = _UpgradeCostIngots[item.Upgrades.Length + (item.Rare ? 1 : (item.Epic ? 2 : 0)) * 11];
        }
        else
        {
            ingotLevel = int.Parse(item.Name.Substring(item.Name.Length - 1));
            needIngots = ingotLevel == 1 ? 25 : 5;
        }

        Item ingotItem = Item.FindInventoryItem("Ingot Level " + ingotLevel);
        Item ingotItemPrototype = Item.GetPrototype("Ingot Level " + ingotLevel);
        int ingots = ingotItem != null ? ingotItem.Count : 0;

        int successRate = 80;

        item.SetPicture(infoNode.Find("Info_Item").Find("Info_Item").GetComponent<UISprite>());
        ingotItemPrototype.SetPicture(infoNode.Find("Info_Crystal").Find("Info_Crystal").GetComponent<UISprite>());
        infoNode.Find("Info_CrystalsCost").GetComponent<UILabel>().text = "[FFC482]x" + needIngots;
        infoNode.Find("Info_CrystalsCount").GetComponent<UILabel>().text = (ingots >= needIngots ? "[FFC482]" : "[FF0000]") + "You own: " + ingots;
        infoNode.Find("Info_Value").GetComponent<UILabel>().text = "[FFC482]" + (item.Damagable ? item.Damage : (item.Defencable ? item.Defence : item.Count));

        infoNode.Find("Info_ResultText").GetComponent<UILabel>().enabled = false;

        Utils.FindNode(UIUpgrade.transform, "Smith_1").GetComponent<UISprite>().enabled = false;
        Utils.FindNode(UIUpgrade.transform, "Smith_3").GetComponent<UISprite>().enabled = false;
        SetUpgradeSlots(item, Utils.FindNode(UIUpgrade.transform, "Upgrade"));

        Utils.FindNode(UIUpgrade.transform, "UpgradeCoins_Pressed").GetComponent<GUIEvent>().Inactive = false;
        Utils.FindNode(UIUpgrade.transform, "UpgradeBadges_Pressed").GetComponent<GUIEvent>().Inactive = false;

        Item.UpgradeType upgradeType = Item.UpgradeType.None;
        if (item.Type == "Weapon")
        {
            // Every third weapon upgrade adds critical chance: with 2 upgrades made, (2+1)%3 == 0
            // makes the next Critical, while 0 or 1 upgrades give Damage.
            upgradeType = (item.Upgrades.Length + 1) % 3 == 0 ? Item.UpgradeType.Critical : Item.UpgradeType.Damage;
        }
        else if (item.Type == "Armor")
        {
            upgradeType = Item.UpgradeType.Defence;
        }

        if (item.Type == "Weapon")
        {
            if (upgradeType == Item.UpgradeType.Damage)
            {
                infoNode.Find("Info_UpgradeValue").GetComponent<UILabel>().text = "[FFC482]Damage +" + item.UpgradeValue;
            }
            else
            {
                infoNode.Find("Info_UpgradeValue").GetComponent<UILabel>().text = "[FFC482]Critical Chance +" + item.UpgradeValueEx;
            }
        }
        else if (item.Type == "Armor")
        {
            infoNode.Find("Info_UpgradeValue").GetComponent<UILabel>().text = "[FFC482]Armor +" + item.UpgradeValue;
        }
        else
        {
            infoNode.Find("Info_UpgradeValue").GetComponent<UILabel>().text = "[FFC482]+1";
        }

        // The owned-ingots label pulses while ingots are short. Its scale is reset to the tween's
        // start first so it never stays enlarged.
        infoNode.Find("Info_CrystalsCount").localScale = infoNode.Find("Info_CrystalsCount").GetComponent<TweenScale>().from;
        infoNode.Find("Info_CrystalsCount").GetComponent<TweenScale>().enabled = ingots < needIngots;

        bool needQuickUpgrade = ingots < needIngots;
        
        Utils.FindNode(UIUpgrade.transform, "IngotBuy").gameObject.SetActive(needQuickUpgrade);
        if (needQuickUpgrade)
        {
            // The quick-buy button shows the ingot's badge price.
            Utils.FindNode(UIUpgrade.transform, "IngotBuy_Count").GetComponent<UILabel>().text = string.Empty + ingotItemPrototype.Cost[1];
        }

        Utils.FindNode(UIUpgrade.transform, "UpgradeCoins_SuccessRate").GetComponent<UILabel>().text = successRate + "% Success Rate";
        Utils.FindNode(UIUpgrade.transform, "UpgradeBadges_SuccessRate").GetComponent<UILabel>().text = "100% Success Rate";
        Utils.FindNode(UIUpgrade.transform, "UpgradeCoins_Count").GetComponent<UILabel>().text = string.Empty + upgradeCost[0];
        Utils.FindNode(UIUpgrade.transform, "UpgradeBadges_Count").GetComponent<UILabel>().text = string.Empty + upgradeCost[1];

        Utils.FindNode(UIUpgrade.transform, "Info_Damage").GetComponent<UIWidget>().enabled = item.Type == "Weapon";
        Utils.FindNode(UIUpgrade.transform, "Info_Defence").GetComponent<UIWidget>().enabled = item.Type == "Armor";

        // A fully upgraded item swaps the cost widgets for a completion message and hides both
        // upgrade buttons.
        bool fullUpgrade = item.Upgrades.Length >= item.UpgradeSlots;
        if (fullUpgrade)
        {
            infoNode.Find("Info_ResultText").GetComponent<UILabel>().enabled = true;
            infoNode.Find("Info_ResultText").GetComponent<UILabel>().text = "[00FF00]All upgrades are made!";
            infoNode.Find("Info_UpgradeValue").GetComponent<UIWidget>().enabled = false;
            foreach (UIWidget w in infoNode.Find("Info_Crystal").GetComponents<UIWidget>())
            {
                w.enabled = false;
            }
            infoNode.Find("Info_CrystalsCost").GetComponent<UIWidget>().enabled = false;
            infoNode.Find("Info_CrystalsCount").GetComponent<UIWidget>().enabled = false;
        }

        Utils.FindNode(UIUpgrade.transform, "UpgradeCoins").gameObject.SetActive(!fullUpgrade);
        Utils.FindNode(UIUpgrade.transform, "UpgradeBadges").gameObject.SetActive(!fullUpgrade);
        // Set again now that fullUpgrade is known, overriding the earlier value.
        Utils.FindNode(UIUpgrade.transform, "IngotBuy").gameObject.SetActive(!fullUpgrade && needQuickUpgrade);
    }

    /// <summary>
    /// Stops the pulse, then rebuilds the store, because upgrades change slot text, and reselects
    /// the same index instantly. The index is saved first because OpenStore resets _SelectedItem.
    /// </summary>
    private void OnUpgradeBack()
    {
        Transform ingotCountNode = Utils.FindNode(UIUpgrade.transform, "Info_CrystalsCount");
        ingotCountNode.localScale = ingotCountNode.GetComponent<TweenScale>().from;
        ingotCountNode.GetComponent<TweenScale>().enabled = false;

        UIUpgrade.SetActive(false);
        int olditem = _SelectedItem;
        OpenStore(_StoreBackToFloors);
        SelectStoreItem(olditem, true, true);
    }

    private void OnUpgradeCoins()
    {
        StartCoroutine(UpgradeSelectedItemProcess(true));
    }

    private void OnUpgradeBadges()
    {
        StartCoroutine(UpgradeSelectedItemProcess(false));
    }

    /// <summary>
    /// Runs one upgrade attempt. Costs are computed exactly as in OpenUpgrade, so the two must
    /// change together. It checks ingots, then money, and each shortfall offers the store. Input is
    /// locked while it charges both, plays the smith animation, rolls the result and applies it. It
    /// then reports the result, restores the layout and redraws the panel.
    /// </summary>
    private System.Collections.IEnumerator UpgradeSelectedItemProcess(bool forCoins)
    {
        Item item = _StoreItems[_SelectedItem];
        if (item.Upgrades.Length >= item.UpgradeSlots)
        {
            yield break;
        }

        int[] upgradeCost = item.UpgradeCost;
        int ingotLevel;
        int needIngots;
        if (item.Type != "Ingot")
        {
            ingotLevel = item.Upgrades.Length <= 3 ? 1 : item.Upgrades.Length <= 7 ? 2 : 3;
            needIngots = _UpgradeCostIngots[item.Upgrades.Length + (item.Rare ? 1 : (item.Epic ? 2 : 0)) * 11];
        }
        else
        {
            ingotLevel = int.Parse(item.Name.Substring(item.Name.Length - 1));
            needIngots = ingotLevel == 1 ? 25 : 5;
        }

        Item ingotItem = Item.FindInventoryItem("Ingot Level " + ingotLevel);
        int ingots = ingotItem != null ? ingotItem.Count : 0;

        // Random.value lies in [0,1] and success needs value <= rate, so the badge path at 1.0
        // always succeeds.
        float successRate = forCoins ? 0.8f : 1.0f;

        // A zero ingot requirement is treated like a shortfall and sends the player to the prompt.
        if (ingots < needIngots || needIngots == 0)
        {
            OpenAskMenu("Not enough ingots.\nBuy more?", null, () =>
            {
                GoToStore("Ingot Level " + ingotLevel);
            });
            yield break;
        }

        int[] checkCost = new[] { forCoins ? upgradeCost[0] - GameData.Coins : 0, !forCoins ? upgradeCost[1] - GameData.Badges : 0 };
        if (checkCost[0] > 0 || checkCost[1] > 0)
        {
            OpenAskMenu("Not enough " + (forCoins ? "coins" : "badges") + ".\nBuy more?", checkCost, () =>
            {
                GoToStore(forCoins ? "Coins" : "Badges");
            });
            yield break;
        }

        GUIEvent.DisableInput = true;

        Utils.FindNode(UIUpgrade.transform, "UpgradeCoins_Pressed").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UIUpgrade.transform, "UpgradeBadges_Pressed").GetComponent<GUIEvent>().Inactive = true;
        // Money and ingots are taken before the roll, so a failed attempt still consumes them.
        GameData.ModifyMoney(forCoins ? -upgradeCost[0] : 0, forCoins ? 0 : -upgradeCost[1], "Upgrade item " + item.Name);
        RefreshInfo();

        ingotItem.Count -= needIngots;
        if (ingotItem.Count <= 0)
        {
            Item.RemoveInventoryItem(ingotItem);
        }

        Transform ingotNode = Utils.FindNode(UIUpgrade.transform, "Info_Crystal");
        Transform itemNode = Utils.FindNode(UIUpgrade.transform, "Info_Item");
        Vector3 ingotNodePos = ingotNode.localPosition;
        Vector3 itemNodePos = itemNode.localPosition;

        UISprite[] smithSprites = new UISprite[] { Utils.FindNode(UIUpgrade.transform, "Smith_1").GetComponent<UISprite>(), Utils.FindNode(UIUpgrade.transform, "Smith_2").GetComponent<UISprite>(), Utils.FindNode(UIUpgrade.transform, "Smith_3").GetComponent<UISprite>() };
        float centerX = smithSprites[0].transform.localPosition.x;

        // The item and ingot icons swap heights and meet at the smith's x position over one
        // second.
        TweenPosition.Begin(itemNode.gameObject, 1, new Vector3(centerX, ingotNodePos.y, ingotNodePos.z));
        TweenPosition.Begin(ingotNode.gameObject, 1, new Vector3(centerX, itemNodePos.y, itemNodePos.z));

        yield return new WaitForSeconds(1);

        float endTime = Time.time + 2;
        int curPic = 0;
        while (Time.time < endTime)
        {
            curPic++;
            // Frames cycle 1, 2, 1, 0 at 0.1 s steps for about two seconds.
            int activePic = curPic % 4 == 0 ? 0 : curPic % 4 == 1 ? 1 : curPic % 4 == 2 ? 2 : 1;
            for (int i = 0; i < smithSprites.Length; i++)
            {
                smithSprites[i].enabled = i == activePic;
            }
            smithSprites[activePic].MakePixelPerfect();

            yield return new WaitForSeconds(0.1f);
        }

        smithSprites[0].enabled = false;
        smithSprites[1].enabled = true;
        smithSprites[2].enabled = false;

        bool upgradeSuccess = Random.value <= successRate;
        string resultText = string.Empty;
        if (upgradeSuccess)
        {
            Item.UpgradeType upgradeType = Item.UpgradeType.None;
            if (item.Type == "Weapon")
            {
                upgradeType = (item.Upgrades.Length + 1) % 3 == 0 ? Item.UpgradeType.Critical : Item.UpgradeType.Damage;
            }
            else if (item.Type == "Armor")
            {
                upgradeType = Item.UpgradeType.Defence;
            }

            switch (upgradeType)
            {
                case Item.UpgradeType.Damage:
                    {
                        int damage = item.UpgradeValue;

                        // A damage upgrade becomes elemental if the weapon already holds a Fire,
                        // Ice or Thunder code, checked in that order. That element's code is
                        // appended instead of Damage.
                        if (item.Upgrades.Contains(((char)Item.UpgradeType.Fire).ToString()))
                        {
                            upgradeType = Item.UpgradeType.Fire;
                            resultText += "Fire Damage +" + damage;
                        }
                        else if (item.Upgrades.Contains(((char)Item.UpgradeType.Ice).ToString()))
                        {
                            upgradeType = Item.UpgradeType.Ice;
                            resultText += "Ice Damage +" + damage;
                        }
                        else if (item.Upgrades.Contains(((char)Item.UpgradeType.Thunder).ToString()))
                        {
                            upgradeType = Item.UpgradeType.Thunder;
                            resultText += "Thunder Damage +" + damage;
                        }
                        else
                        {
                            resultText += "Damage +" + damage;
                        }
                        break;
                    }

                case Item.UpgradeType.Defence:
                    {
                        resultText += "Defence +" + item.UpgradeValue;
                        break;
                    }

                case Item.UpgradeType.Critical:
                    {
                        resultText += "Critical Chance +" + item.UpgradeValueEx;
                        break;
                    }

                case Item.UpgradeType.Health:
                    {
                        resultText += "Health +" + (Item.HealthUpgradeValue * item.Level);
                        break;
                    }

                // Items with no upgrade type land here. Upgrading a level 1 or level 2 ingot
                // yields one ingot of the next level, and nothing is appended to Upgrades.
                default:
                    {
                        if (item.Name == "Ingot Level " + 1 || item.Name == "Ingot Level " + 2)
                        {
                            Item.AddInventoryItem("Ingot Level " + (ingotLevel + 1), 1);
                            resultText += "+" + "1" + " Ingot Level " + (ingotLevel + 1);
                        }

                        break;
                    }
            }

            if (upgradeType != Item.UpgradeType.None)
            {
                item.Upgrades += (char)upgradeType;
            }

            bool fullUpgrade = item.Upgrades.Length >= item.UpgradeSlots;
            if (item.Type == "Weapon")
            {
                GameStats.OnWeaponUpgrade();
                if (fullUpgrade)
                {
                    GameStats.OnWeaponFullUpgrade();
                }
            }
            else if (item.Type == "Armor")
            {
                GameStats.OnArmorUpgrade();
                if (fullUpgrade)
                {
                    GameStats.OnArmorFullUpgrade();
                }
            }
        }

        // Reports the attempt with its price and ingot type whether it succeeded or failed.
        AppMetr.TrackEvent("equip_upgrade", new Dictionary<string, object>() {
            {"item_id", item.Name},
            {"soft_price", forCoins ? upgradeCost[0] : 0},
            {"hard_price", forCoins ? 0 : upgradeCost[1]},
            {"ingot", ingotItem.Name},
            {"status", upgradeSuccess ? "success" : "failed"}
        });

        UILabel resultLabel = Utils.FindNode(UIUpgrade.transform, "Info_ResultText").GetComponent<UILabel>();
        Vector3 resultLabelPos = resultLabel.transform.localPosition;
        resultLabel.enabled = true;
        resultLabel.text = (upgradeSuccess ? "[00FF00]SUCCESS" : "[FF0000]FAIL") + "\n" + resultText;
        // The result label rises 100 units over two seconds and is put back before input unlocks.
        TweenPosition.Begin(resultLabel.gameObject, 2, new Vector3(resultLabelPos.x, resultLabelPos.y + 100, resultLabelPos.z));

        if (upgradeSuccess) { SoundManager.Instance.PlaySound("Sound/upgrade_ok"); }
        else { SoundManager.Instance.PlaySound("Sound/upgrade_failed"); }

        yield return new WaitForSeconds(2);

        TweenPosition.Begin(ingotNode.gameObject, 1, ingotNodePos);
        TweenPosition.Begin(itemNode.gameObject, 1, itemNodePos);

        yield return new WaitForSeconds(1.2f);

        resultLabel.enabled = false;
        resultLabel.transform.localPosition = resultLabelPos;
        GUIEvent.DisableInput = false;

        OpenUpgrade();
    }

    /// <summary>
    /// Buys the ingot level the selected item needs next, using the same level rule as OpenUpgrade.
    /// If it can be bought, AddItem redraws the open upgrade panel. Otherwise, the first call sets
    /// SendWithFade on the button and sends it OnClick again; a call that finds the flag already
    /// set clears it and opens the store at that ingot.
    /// </summary>
    private void OnUpgradeIngotBuy()
    {
        Item item = _StoreItems[_SelectedItem];
        int ingotLevel;
        if (item.Type != "Ingot")
        {
            ingotLevel = item.Upgrades.Length <= 3 ? 1 : item.Upgrades.Length <= 7 ? 2 : 3;
        }
        else
        {
            ingotLevel = int.Parse(item.Name.Substring(item.Name.Length - 1));
        }

        Item ingotItemPrototype = Item.GetPrototype("Ingot Level " + ingotLevel);
        if (ingotItemPrototype.CanBuy)
        {
            BuyItem(ingotItemPrototype);
        }
        else
        {
            GUIEvent ev = Utils.FindNode(UIUpgrade.transform, "IngotBuy_Background").GetComponent<GUIEvent>();
            if (!ev.SendWithFade)
            {
                ev.SendWithFade = true;
                ev.SendMessage("OnClick");
            }
            else
            {
                ev.SendWithFade = false;

                UIUpgrade.SetActive(false);
                OpenStore(_StoreBackToFloors);

                int index = _StoreItems.FindIndex(i => i.Name == ingotItemPrototype.Name);
                if (index != -1)
                {
                    SelectStoreItem(index, true, false);
                }
            }
        }
    }

    /// <summary>
    /// Opens skills with nothing selected, so both upgrade buttons start inactive.
    /// </summary>
    private void OnSkills()
    {
        UISkills.SetActive(true);
        UIMenu.SetActive(false);

        Enable3DMenu(false);

        _SelectedSkillName = null;

        RebuildSkills();

        OpenInfo();
    }

    private void OnSkillsBack()
    {
        UISkills.SetActive(false);
        UIMenu.SetActive(true);

        Enable3DMenu(true);
        CloseInfo();
    }

    /// <summary>
    /// Clears the description and disables both buttons; BuildSkill enables them again only for a
    /// selected tier.
    /// </summary>
    private void RebuildSkills()
    {
        Utils.FindNode(UISkills.transform, "Description_Text").GetComponent<UILabel>().text = string.Empty;
        Utils.FindNode(UISkills.transform, "UpgradeCoins_Background").GetComponent<GUIEvent>().Inactive = true;
        Utils.FindNode(UISkills.transform, "UpgradeBadges_Background").GetComponent<GUIEvent>().Inactive = true;

        BuildSkill("Dash", GameData.DashLevel);
        BuildSkill("Dodge", GameData.DodgeLevel);
        BuildSkill("Charge", GameData.ChargeLevel);
    }

    /// <summary>
    /// Draws the four tier icons of one skill. A tier is unlocked when it is at or below the
    /// current skill level, and locked when the player's level is below its requirement. For the
    /// selected tier it writes damage (except for Dodge) and rage against the current values.
    /// Buttons are enabled only for the next tier and only for a currency with a price above zero.
    /// For example, with Dash at level 1, tier 2 can be bought once the player's level allows it,
    /// but tier 3 cannot.
    /// </summary>
    private void BuildSkill(string skillName, int skillLevel)
    {
        Transform skillsNode = Utils.FindNode(UISkills.transform, "Skills");
        for (int i = 1; i <= 4; i++)
        {
            int skillType = (int)Skills.ParseAttack(skillName);
            int reqLevel = Skills.PlayerLevel[skillType, i];
            bool unlocked = i <= skillLevel;
            bool locked = (GameData.Level < reqLevel);
            bool selected = _SelectedSkillName == skillName && _SelectedSkillIndex == i;

            string prefix = "Skills_" + skillName + i;
            Transform iconNode = skillsNode.Find(prefix);

            iconNode.Find(prefix + "_Selected").GetComponent<UIWidget>().enabled = selected;
            iconNode.Find(prefix + "_Active").GetComponent<UIWidget>().enabled = unlocked;
            iconNode.Find(prefix + "_Locked").GetComponent<UIWidget>().enabled = true;
            iconNode.Find(prefix + "_Unlocked").GetComponent<UIWidget>().enabled = !unlocked && !locked;
            if (i >= 2)
            {
                // Tier 1 has no level label; tiers 2–4 show their required player level while
                // unowned and out of reach.
                skillsNode.Find("Skills_Level").Find("Skills_Level_" + skillName + i + "Value").GetComponent<UIWidget>().enabled = !unlocked && locked;
            }

            if (selected)
            {
                int prevLevel = 0;
                if (skillType == (int)AttackType.Dash) { prevLevel = GameData.DashLevel; }
                else if (skillType == (int)AttackType.Dodge) { prevLevel = GameData.DodgeLevel; }
                else if (skillType == (int)AttackType.Charge) { prevLevel = GameData.ChargeLevel; }

                UILabel uDesc = Utils.FindNode(UISkills.transform, "Description_Text").GetComponent<UILabel>();
                if (skillType != (int)AttackType.Dodge)
                {
                    uDesc.text += "[FF0000]Damage " + Skills.DamageValue[skillType, i] + "% (now " + Skills.DamageValue[skillType, prevLevel] + "%) ";
                }
                uDesc.text += "[0000FF]Rage " + Skills.RageValue[skillType, i] + " (now " + Skills.RageValue[skillType, prevLevel] + ") points out of 100";

                bool upgradeable = !locked &&
                    !(skillName == "Dash" && GameData.DashLevel != _SelectedSkillIndex - 1 ||
                    skillName == "Dodge" && GameData.DodgeLevel != _SelectedSkillIndex - 1 ||
                    skillName == "Charge" && GameData.ChargeLevel != _SelectedSkillIndex - 1);

                int[] upgradeCost = Skills.GetUpgradeCost((AttackType)skillType, _SelectedSkillIndex);

                bool canUpgradeCoins = upgradeable && upgradeCost[0] > 0;
                bool canUpgradeBadges = upgradeable && upgradeCost[1] > 0;

                Utils.FindNode(UISkills.transform, "UpgradeCoins_Count").GetComponent<UILabel>().text = string.Empty + upgradeCost[0];
                Utils.FindNode(UISkills.transform, "UpgradeBadges_Count").GetComponent<UILabel>().text = string.Empty + upgradeCost[1];
                Utils.FindNode(UISkills.transform, "UpgradeCoins_Background").GetComponent<GUIEvent>().Inactive = !canUpgradeCoins;
                Utils.FindNode(UISkills.transform, "UpgradeBadges_Background").GetComponent<GUIEvent>().Inactive = !canUpgradeBadges;
            }
        }
    }

    /// <summary>
    /// The parent is named like "Skills_Dash3": the skill is found by substring and the tier is its
    /// last digit.
    /// </summary>
    private void OnSkillsSelected(GameObject sender)
    {
        string name = sender.transform.parent.name;
        if (name.Contains("Dash")) { _SelectedSkillName = "Dash"; }
        else if (name.Contains("Dodge")) { _SelectedSkillName = "Dodge"; }
        else if (name.Contains("Charge")) { _SelectedSkillName = "Charge"; }
        _SelectedSkillIndex = int.Parse(name.Substring(name.Length - 1));

        RebuildSkills();
    }

    private void OnSkillsCoins()
    {
        UpgradeSkill(true);
    }

    private void OnSkillsBadges()
    {
        UpgradeSkill(false);
    }

    /// <summary>
    /// Repeats BuildSkill's checks (next tier only, player level met), charges the chosen currency,
    /// raises that skill's level by one, redraws and reports the event. A shortfall offers the
    /// store and changes nothing.
    /// </summary>
    private void UpgradeSkill(bool forCoins)
    {
        if (_SelectedSkillName == "Dash" && GameData.DashLevel != _SelectedSkillIndex - 1 ||
            _SelectedSkillName == "Dodge" && GameData.DodgeLevel != _SelectedSkillIndex - 1 ||
            _SelectedSkillName == "Charge" && GameData.ChargeLevel != _SelectedSkillIndex - 1)
        {
            return;
        }

        int skillType = (int)Skills.ParseAttack(_SelectedSkillName);
        int reqLevel = Skills.PlayerLevel[skillType, _SelectedSkillIndex];
        if (GameData.Level < reqLevel)
        {
            return;
        }

        int[] upgradeCost = Skills.GetUpgradeCost((AttackType)skillType, _SelectedSkillIndex);

        // Only the currency being spent is checked; the other entry stays 0.
        int[] checkCost = new[] { forCoins ? upgradeCost[0] - GameData.Coins : 0, !forCoins ? upgradeCost[1] - GameData.Badges : 0 };
        if (checkCost[0] > 0 || checkCost[1] > 0)
        {
            OpenAskMenu("Not enough " + (forCoins ? "coins" : "badges") + ".\nBuy more?", checkCost, () =>
            {
                GoToStore(forCoins ? "Coins" : "Badges");
            });
            return;
        }

        GameData.ModifyMoney(forCoins ? -upgradeCost[0] : 0, forCoins ? 0 : -upgradeCost[1], "Upgrade skill " + _SelectedSkillName);
        RefreshInfo();

        if (_SelectedSkillName == "Dash")
        {
            GameData.DashLevel++;
        }
        else if (_SelectedSkillName == "Dodge")
        {
            GameData.DodgeLevel++;
        }
        else if (_SelectedSkillName == "Charge")
        {
            GameData.ChargeLevel++;
        }

        RebuildSkills();

        AppMetr.TrackEvent("skill_upgrade", new Dictionary<string, object>() {
            {"skill", _SelectedSkillName},
            {"soft_price", forCoins ? upgradeCost[0] : 0},
            {"hard_price", forCoins ? 0 : upgradeCost[1]}
        });
    }

    /// <summary>
    /// Clones the grid's first child once per quest, 85 units apart downward and named by index,
    /// then destroys the template.
    /// </summary>
    private void BuildQuests()
    {
        GameObject questPrototype = _QuestsGrid.GetChild(0).gameObject;
        for (int i = 0; i < GameStats.Quest.Count; i++)
        {
            GameObject quest = (GameObject)Instantiate(questPrototype);
            Utils.SetActiveRecursively(quest, true);
            quest.name = i.ToString();
            quest.transform.parent = _QuestsGrid;
            quest.transform.localPosition = new Vector3(0, i * -85, 0);
            quest.transform.localRotation = Quaternion.identity;
            quest.transform.localScale = questPrototype.transform.localScale;
        }

        Destroy(questPrototype);
    }

    /// <summary>
    /// Fills each quest row. A row shows progress as text and as a bar, for example 3/5 fills 0.6.
    /// A row shows its reward until taken, with a ready mark while complete and untaken.
    /// </summary>
    private void RefreshQuests()
    {
        for (int i = 0; i < GameStats.Quest.Count; i++)
        {
            Transform questNode = _QuestsGrid.Find(i.ToString());
            GameStats.Quest quest = GameStats.GetQuest(i);

            bool completedNow = quest.ProgressCur >= quest.ProgressMax;
            bool completedBefore = GameData.RewardTaken[i];

            questNode.Find("Quest_DescriptionText").GetComponent<UILabel>().text = quest.Description;
            questNode.Find("Quest_ProgressText").GetComponent<UILabel>().text = quest.ProgressCur + "/" + quest.ProgressMax;
            questNode.Find("Quest_DescriptionComplete").GetComponent<UISprite>().fillAmount = Mathf.Clamp01((float)quest.ProgressCur / (float)quest.ProgressMax);
            questNode.Find("Quest_Complete").GetComponent<UIWidget>().enabled = completedBefore;
            questNode.Find("Quest_Reward").GetComponent<UIWidget>().enabled = !completedBefore;
            questNode.Find("Quest_RewardComplete").GetComponent<UIWidget>().enabled = !completedBefore && completedNow;

            if (!completedBefore)
            {
                string reward = string.Empty;
                if (quest.RewardCoins != 0)
                {
                    reward += quest.RewardCoins + " Coins";
                }
                if (quest.RewardBadges != 0)
                {
                    // Coins and badges are joined with a space only when both are present.
                    reward += (reward.Length > 0 ? " " : string.Empty) + quest.RewardBadges + " Badges";
                }
                questNode.Find("Quest_RewardText").GetComponent<UILabel>().text = reward;
            }
            else
            {
                questNode.Find("Quest_RewardText").GetComponent<UILabel>().text = string.Empty;
            }
        }
    }

    private void OnQuests()
    {
        UIQuests.SetActive(true);
        UIMenu.SetActive(false);
        Enable3DMenu(false);

        RefreshQuests();

        OpenInfo();
    }

    private void OnQuestsBack()
    {
        UIQuests.SetActive(false);
        UIMenu.SetActive(true);
        Enable3DMenu(true);

        CloseInfo();
    }

    /// <summary>
    /// Pays a quest reward once, and only when progress is complete and the reward has not been
    /// taken.
    /// </summary>
    private void OnQuestsTakeReward(GameObject sender)
    {
        int index = int.Parse(sender.name);
        GameStats.Quest quest = GameStats.GetQuest(index);

        if (quest.ProgressCur >= quest.ProgressMax && !GameData.RewardTaken[index])
        {
            GameData.ModifyMoney(quest.RewardCoins, quest.RewardBadges, "Quest reward " + quest.Name);

            AppMetr.TrackEvent("quest_completed", new Dictionary<string, object>() {
                {"quest_id", quest.Name}
            });

            GameData.RewardTaken[index] = true;
            // Assigning the array back to itself runs the property's setter, which writing one
            // element does not.
            GameData.RewardTaken = GameData.RewardTaken;
            RefreshInfo();
            RefreshQuests();
        }
    }

    /// <summary>
    /// Makes the dialog modal by switching off colliders on every panel under its parent, then
    /// re-enabling its own. With a cost it shows coins when cost[0] &gt; 0, otherwise badges,
    /// followed by "?".
    /// </summary>
    private void OpenAskMenu(string text, int[] cost, System.Action answerCallback)
    {
        Utils.EnableColliders(UIAskMenu.transform.parent, false);
        Utils.EnableColliders(UIAskMenu.transform, true);

        UIAskMenu.SetActive(true);
        Utils.FindNode(UIAskMenu.transform, "Info_Text").GetComponent<UILabel>().text = text;

        if (cost != null)
        {
            Utils.FindNode(UIAskMenu.transform, "Cost").gameObject.SetActive(true);
            if (cost[0] > 0)
            {
                Utils.FindNode(UIAskMenu.transform, "Cost_Badges").gameObject.SetActive(false);
                Utils.FindNode(UIAskMenu.transform, "Cost_Coins").gameObject.SetActive(true);
                Utils.FindNode(UIAskMenu.transform, "Cost_Value").GetComponent<UILabel>().text = string.Empty + cost[0] + "?";
            }
            else
            {
                Utils.FindNode(UIAskMenu.transform, "Cost_Coins").gameObject.SetActive(false);
                Utils.FindNode(UIAskMenu.transform, "Cost_Badges").gameObject.SetActive(true);
                Utils.FindNode(UIAskMenu.transform, "Cost_Value").GetComponent<UILabel>().text = string.Empty + cost[1] + "?";
            }
        }
        else
        {
            Utils.FindNode(UIAskMenu.transform, "Cost").gameObject.SetActive(false);
        }

        _AskMenuCallback = answerCallback;
    }

    /// <summary>
    /// Restores colliders under the panel root and hides the dialog; the stored action runs only
    /// for Yes.
    /// </summary>
    private void HideAskMenu(bool answer)
    {
        Utils.EnableColliders(UIAskMenu.transform.parent, true);

        UIAskMenu.SetActive(false);
        if (answer)
        {
            _AskMenuCallback();
        }
    }

    private void OnAskMenuYes()
    {
        HideAskMenu(true);
    }

    private void OnAskMenuNo()
    {
        HideAskMenu(false);
    }

    /// <summary>
    /// Closing the dialog counts as No.
    /// </summary>
    private void OnAskMenuClose()
    {
        HideAskMenu(false);
    }

    /// <summary>
    /// Shows the current promo popup over the menu or floors, and not over other panels. Outside
    /// game start it appears only for a Clover action for which ProcessEvent("ShowClover") returns
    /// true. The popup is made modal by disabling menu and floors colliders, and its texture is
    /// loaded from Resources by action type.
    /// </summary>
    private void OpenCurPromoAction(bool startGame)
    {
        PromoActions.PromoAction curAction = PromoActions.Instance.CurPromoAction;
        if (curAction == null)
        {
            return;
        }

        if (!UIMenu.activeInHierarchy && !UIFloors.activeInHierarchy)
        {
            return;
        }

        if (!startGame)
        {
            if (curAction.Type != PromoActions.PromoActionType.Clover || !GameData.ProcessEvent("ShowClover"))
            {
                return;
            }
        }

        Utils.EnableColliders(UIMenu.transform, false);
        Utils.EnableColliders(UIFloors.transform, false);
        UIPromoActions.SetActive(true);

        UITexture texture = Utils.FindNode(UIPromoActions.transform, "PromoActions_Texture").GetComponent<UITexture>();
        texture.mainTexture = (Texture)UnityEngine.Resources.Load("PromoActions/" + curAction.Type.ToString());
        NGUITools.MakePixelPerfect(texture.transform);

        // On the floors panel, the Store and Skills buttons are hidden while the popup is up.
        if(UIFloors.activeInHierarchy)
        {
            Utils.FindNode(UIFloors.transform, "Store").gameObject.SetActive(false);
            Utils.FindNode(UIFloors.transform, "Skills").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Undoes the popup's modal state, then opens the store at the item the action points to.
    /// </summary>
    private void OnPromoActionsUseNow()
    {
        Utils.EnableColliders(UIMenu.transform, true);
        Utils.EnableColliders(UIFloors.transform, true);
        UIPromoActions.SetActive(false);
        if (UIFloors.activeInHierarchy)
        {
            Utils.FindNode(UIFloors.transform, "Store").gameObject.SetActive(true);
            Utils.FindNode(UIFloors.transform, "Skills").gameObject.SetActive(true);
        }

        PromoActions.PromoAction curAction = PromoActions.Instance.CurPromoAction;
        if (curAction != null)
        {
            GoToStore(curAction.StoreScroll);
        }
    }

    private void OnPromoActionsClose()
    {
        Utils.EnableColliders(UIMenu.transform, true);
        Utils.EnableColliders(UIFloors.transform, true);
        UIPromoActions.SetActive(false);
        if (UIFloors.activeInHierarchy)
        {
            Utils.FindNode(UIFloors.transform, "Store").gameObject.SetActive(true);
            Utils.FindNode(UIFloors.transform, "Skills").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the timer, which UpdatePromoActions refills each frame, sets the text, and redraws
    /// open store slots for the new action.
    /// </summary>
    private void OnPromoActionStarted(PromoActions.PromoAction promoAction)
    {
        Utils.FindNode(_PromoAction.transform, "PromoAction_Timer").GetComponent<UILabel>().text = string.Empty;
        Utils.FindNode(_PromoAction.transform, "PromoAction_Text").GetComponent<UILabel>().text = promoAction.Description;
        
        if (UIStore.activeInHierarchy)
        {
            for (int i = 0; i < _StoreItems.Count; i++)
            {
                SetItemDescription(_StoreItems[i], _ItemsGrid.Find(i.ToString()));
            }
        }
    }

    /// <summary>
    /// The null check covers events arriving after the level switch destroyed UIStore. When a
    /// Clover action ends, the store is rebuilt. A selection after the "Clover Badges Pack" index
    /// is moved down one, which assumes the rebuilt list no longer holds that pack; for example, 5
    /// with the pack at 2 becomes 4.
    /// </summary>
    private void OnPromoActionFinished(PromoActions.PromoAction promoAction)
    {
        if (UIStore != null && UIStore.activeInHierarchy)
        {
            for (int i = 0; i < _StoreItems.Count; i++)
            {
                SetItemDescription(_StoreItems[i], _ItemsGrid.Find(i.ToString()));
            }

            if (promoAction.Type == PromoActions.PromoActionType.Clover)
            {
                int storeSelectedItem = _SelectedItem;
                if (storeSelectedItem != -1)
                {
                    int badgesPackIndex = _StoreItems.FindIndex(item => item.Name == "Clover Badges Pack");
                    if (storeSelectedItem > badgesPackIndex)
                    {
                        storeSelectedItem--;
                    }
                }

                OpenStore(_StoreBackToFloors);

                if (storeSelectedItem != -1)
                {
                    SelectStoreItem(storeSelectedItem, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Shows the promo node while an action exists and the menu is up, hides it when none exists,
    /// and updates its timer. It also writes the remaining time under the Clover pack's name in an
    /// open store.
    /// </summary>
    private void UpdatePromoActions()
    {
        PromoActions.PromoAction curAction = PromoActions.Instance.CurPromoAction;

        if (_PromoAction != null)
        {
            if (curAction != null && !_PromoAction.activeInHierarchy && UIMenu != null && UIMenu.activeInHierarchy)
            {
                _PromoAction.SetActive(true);
            }
            else if (curAction == null && _PromoAction.activeInHierarchy)
            {
                _PromoAction.SetActive(false);
            }

            if (curAction != null)
            {
                _PromoAction.transform.Find("PromoAction_Timer").GetComponent<UILabel>().text = PromoActions.Instance.ExpiredTimeText;
            }
        }

        if (UIStore != null && UIStore.activeInHierarchy && curAction != null && curAction.Type == PromoActions.PromoActionType.Clover)
        {
            int badgesPackIndex = _StoreItems.FindIndex(i => i.Name == "Clover Badges Pack");
            if (badgesPackIndex != -1)
            {
                UILabel uTime = _ItemsGrid.Find(badgesPackIndex.ToString()).Find("Item_Name").GetComponent<UILabel>();
                uTime.text = "Clover Badges Pack\n" + PromoActions.Instance.ExpiredTimeText;
            }
        }
    }

    /// <summary>
    /// Shows what disassembly could return. For each upgrade made, it adds the _UpgradeCostIngots
    /// entry to that position's ingot level; a plain item with 5 upgrades gives 1+2+3+4 = 10 level
    /// 1 and 1 level 2. The price is the coin part of UpgradeCost.
    /// </summary>
    private void OpenDisassemble()
    {
        UIDisassemble.SetActive(true);

        Item item = _StoreItems[_SelectedItem];
        int[] disassembleCost = new int[] { item.UpgradeCost[0], 0 };
        int[] ingotCounts = new int[3];
        for (int i = 0; i < item.Upgrades.Length; i++)
        {
            int ingotLevel = i <= 3 ? 1 : i <= 7 ? 2 : 3;
            int needIngots = _UpgradeCostIngots[i + (item.Rare ? 1 : (item.Epic ? 2 : 0)) * 11];
            ingotCounts[ingotLevel - 1] += needIngots;
        }

        for (int i = 0; i < 3; i++)
        {
            Utils.FindNode(UIDisassemble.transform, "Ingot" + (i + 1)).gameObject.SetActive(ingotCounts[i] > 0);
            if (ingotCounts[i] > 0)
            {
                // Each level shows its total followed by "-30%" as fixed text.
                Utils.FindNode(UIDisassemble.transform, "Ingot" + (i + 1) + "_Text2").GetComponent<UILabel>().text = ingotCounts[i] + "-30%";
            }
        }

        Utils.FindNode(UIDisassemble.transform, "DisassembleCoins_Count").GetComponent<UILabel>().text = string.Empty + disassembleCost[0];
        Utils.FindNode(UIDisassemble.transform, "DisassembleCoins_Background").GetComponent<GUIEvent>().Inactive = false;

        Utils.FindNode(UIDisassemble.transform, "Anim").gameObject.SetActive(false);

        item.SetPicture(Utils.FindNode(UIDisassemble.transform, "Info_Image").GetComponent<UISprite>());
        SetUpgradeSlots(item, Utils.FindNode(UIDisassemble.transform, "Upgrade"));
        Utils.FindNode(UIDisassemble.transform, "Info_Damage").GetComponent<UIWidget>().enabled = item.Type == "Weapon";
        Utils.FindNode(UIDisassemble.transform, "Info_Defence").GetComponent<UIWidget>().enabled = item.Type == "Armor";
        Utils.FindNode(UIDisassemble.transform, "Info_Value").GetComponent<UILabel>().text = "[FFC482]" + (item.Damagable ? item.Damage : (item.Defencable ? item.Defence : item.Count));
        Utils.FindNode(UIDisassemble.transform, "Info_ResultText").GetComponent<UIWidget>().enabled = false;
    }

    private void OnDisassembleDo()
    {
        StartCoroutine(OnDisassembleDoProcess());
    }

    /// <summary>
    /// Charges coins, plays a two-second animation alternating Anim_1 and Anim_2 every 0.2 s, then
    /// re-checks eligibility. It removes the item, and each ingot level independently returns its
    /// full total with a 30% chance. Finally the result is shown.
    /// </summary>
    private System.Collections.IEnumerator OnDisassembleDoProcess()
    {
        Item item = _StoreItems[_SelectedItem];
        int[] disassembleCost = new int[] { item.UpgradeCost[0], 0 };

        // A coin shortfall offers the coin store and stops before anything changes.
        if (GameData.Coins < disassembleCost[0])
        {
            OpenAskMenu("Not enough coins.\nBuy more?", new int[] { disassembleCost[0] - GameData.Coins, 0 }, () =>
            {
                GoToStore("Coins");
            });
            yield break;
        }

        GUIEvent.DisableInput = true;

        float endTime = Time.time + 2;
        int curPic = 1;
        while (Time.time < endTime)
        {
            Utils.SetActiveRecursively(Utils.FindNode(UIDisassemble.transform, "Anim"), false);
            Utils.FindNode(UIDisassemble.transform, "Anim").gameObject.SetActive(true);
            Utils.FindNode(UIDisassemble.transform, "Anim_" + curPic).gameObject.SetActive(true);
            curPic = curPic == 1 ? 2 : 1;

            yield return new WaitForSeconds(0.2f);
        }

        Utils.FindNode(UIDisassemble.transform, "Anim").gameObject.SetActive(false);

        // Same rule as the disassemble button in RefreshStoreButtons, plus a second coin check
        // after the animation.
        if (item.Equipped || item.Stacked || !item.Upgradable || item.Upgrades.Length == 0 || GameData.Coins < disassembleCost[0])
        {
            yield break;
        }

        // The item is removed before the returns are counted; the local reference still holds its
        // Upgrades.
        RemoveCurStoreItem();

        string result = string.Empty;
        int[] ingotCount = new int[3];
        for (int i = 0; i < item.Upgrades.Length; i++)
        {
            int ingotLevel = i <= 3 ? 1 : i <= 7 ? 2 : 3;
            int needIngots = _UpgradeCostIngots[i + (item.Rare ? 1 : (item.Epic ? 2 : 0)) * 11];
            ingotCount[ingotLevel - 1] += needIngots;
        }

        for (int i = 0; i < 3; i++)
        {
            if (ingotCount[i] > 0 && Random.value <= 0.3f)
            {
                Item.AddInventoryItem("Ingot Level " + (i + 1), ingotCount[i]);
                result += "Ingot Level " + (i + 1) + " +" + ingotCount[i] + "\n";
            }
        }

        // The coin price is charged whatever the rolls return.
        GameData.ModifyMoney(-disassembleCost[0], 0, "Disassemble " + item.Name);
        RefreshInfo();

        if (result.Length > 0)
        {
            SoundManager.Instance.PlaySound("Sound/upgrade_ok");
        }
        else
        {
            SoundManager.Instance.PlaySound("Sound/upgrade_failed");
        }

        UILabel resultLabel = Utils.FindNode(UIDisassemble.transform, "Info_ResultText").GetComponent<UILabel>();
        resultLabel.transform.localPosition = new Vector3(199, -43, 0);
        resultLabel.enabled = true;
        // Substring drops the trailing newline of the last line. With no returns, the label
        // reports that the item is gone.
        resultLabel.text = result.Length > 0 ? ("[00FF00]SUCCESS\n" + result.Substring(0, result.Length - 1)) : ("[FF0000]FAIL\nItem destroyed!");
        TweenPosition.Begin(resultLabel.gameObject, 2, new Vector3(199, 57, 0));

        // The item no longer exists, so the button stays inactive until the panel is reopened.
        Utils.FindNode(UIDisassemble.transform, "DisassembleCoins_Background").GetComponent<GUIEvent>().Inactive = true;

        GUIEvent.DisableInput = false;
    }

    /// <summary>
    /// Rebuilds the store and reselects the old index when there was one. RemoveCurStoreItem sets
    /// it to -1 if the slot was deleted.
    /// </summary>
    private void OnDisassembleBack()
    {
        UIDisassemble.SetActive(false);
        int oldItem = _SelectedItem;
        OpenStore(_StoreBackToFloors);
        if (oldItem != -1)
        {
            SelectStoreItem(oldItem, true, true);
        }
    }
}
