/*
 * Runs a scripted tutorial as one long coroutine on a singleton object that survives scene loads.
 * Begin creates that object and starts the script at once if the main menu is showing or the
 * Tutorial scene is already loaded; otherwise it only loads the Tutorial scene. The script moves
 * forward by waiting on flags: other code calls the static SendMessage with a TutorialMessage,
 * which marks the awaited message as delivered and returns the reply data that WaitMessage stored.
 * SetHintMenu dims the screen and shows a clickable copy of one UI element until a ButtonPress
 * message arrives. Each step is reported to AppMetr, and Finish destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum TutorialMessage
{
    LevelLoaded,
    TapMovePad,
    SpawnActivated,
    ButtonPress,
    BarrelDestroyed,
}

public class Tutorial: MonoBehaviour
{
    /// <summary>
    /// Begin sets this and Finish clears it. Finish, SendMessage and ShowLocations use it without a
    /// null check, so they need Begin to have run first.
    /// </summary>
    static Tutorial _Instance;

    /// <summary>
    /// This field and the next two form a handshake: WaitMessage sets all three, and SendMessage
    /// flips _MessageDelivered on the first matching message and returns _MessageReplyData.
    /// </summary>
    TutorialMessage _WaitMessage;
    bool _MessageDelivered;
    object _MessageReplyData;
    /// <summary>
    /// Recorded by every SpawnActivated message. SpawnNextWave sends to it, so no wave can spawn
    /// until the player has reached at least one point.
    /// </summary>
    SpawnActivator _CurSpawnActivator;
    /// <summary>
    /// Set once near the end of the script and read through ShowLocations.
    /// </summary>
    bool _ShowLocations;
    /// <summary>
    /// Non-null while a hint overlay is up. SetHintMenu waits for it to clear, so only one hint
    /// shows at a time.
    /// </summary>
    GameObject _HintShade;

    public static bool Active
    {
        get
        {
            return _Instance != null;
        }
    }

    public static bool HintMenuActive
    {
        get
        {
            return _Instance != null && _Instance._HintShade != null;
        }
    }

    public static void Begin()
    {
        if (Active)
        {
            Debug.LogError("Redundant call of Tutorial.Begin.");
            return;
        }

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "Start" }
        });

        GameObject go = new GameObject("Tutorial");
        // Keeps the object and its running coroutine alive across the scene loads the script waits
        // through, from the menu to the level and back to the menu.
        DontDestroyOnLoad(go);
        _Instance = go.AddComponent<Tutorial>();

        MainMenu menu = (MainMenu)FindObjectOfType(typeof(MainMenu));

        // If the main menu is visible, the script starts there and walks the player through the
        // Play, Locations and Floors menus. Outside the Tutorial scene only the scene is loaded.
        // Inside it, the script starts at the in-level part.
        if (menu != null && menu.UIMenu.activeInHierarchy)
        {
            _Instance.StartCoroutine(_Instance.TutorialProcess());
        }
        else if (Application.loadedLevelName != "Tutorial")
        {
            Application.LoadLevel("Tutorial");
        }
        else
        {
            _Instance.StartCoroutine(_Instance.TutorialProcess());
        }
    }

    public static void Finish()
    {
        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "Finish" }
        });

        // Must only be called while active, because _Instance is used directly and then cleared so
        // that Active reports false.
        Destroy(_Instance.gameObject);
        _Instance = null;
    }

    IEnumerator TutorialProcess()
    {
        // The menu walkthrough runs only when the script starts outside the Tutorial scene; both
        // starting paths meet at the LevelLoaded wait below.
        if (Application.loadedLevelName != "Tutorial")
        {
            MainMenu menu = (MainMenu)FindObjectOfType(typeof(MainMenu));

            // Polls once per frame until the menu panel becomes active.
            while (!menu.UIMenu.activeInHierarchy)
            {
                yield return 0;
            }

            yield return 0;

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "1 MainMenu" }
            });

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(menu.UIMenu.transform, "Menu_Play"), "Press to play.", null, false));

            while (!menu.UILocations.activeInHierarchy)
            {
                yield return 0;
            }

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "2 Locations" }
            });

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(menu.UILocations.transform, "Tutorial"), "To choose a location, tap on \"Tutorial\".", null, false));

            while (!menu.UIFloors.activeInHierarchy)
            {
                yield return 0;
            }

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "3 Floors" }
            });

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(menu.UIFloors.transform, "0"), "Choose floor.", null, false));
        }

        // Blocks until some caller sends LevelLoaded.
        yield return StartCoroutine(WaitMessage(TutorialMessage.LevelLoaded));

        // Hides every child of Points. ActivatePoint later shows them one at a time, and it can
        // still find Points because only the children are deactivated.
        GameObject points = GameObject.Find("Points");
        foreach (var point in points.transform)
        {
            ((Transform)point).gameObject.SetActive(false);
        }

        // Hides all four skill buttons; later calls enable them step by step.
        SetSkills(false, false, false, false);

        GUIGame.Instance.SetTipMessage("Press on the left part of the screen to show the movement marker.");
        yield return StartCoroutine(WaitMessage(TutorialMessage.TapMovePad));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "4 CheckPad" }
        });

        GUIGame.Instance.SetTipMessage("Using the marker reach the highlighted point on the floor.");
        ActivatePoint("Point1", true);

        // The SpawnActivated message also stores the activator, and the SpawnNextWave call right
        // after it depends on that.
        yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));
        SpawnNextWave();
        ActivatePoint("Point1", false);
        ActivatePoint("Point2", true);

        GUIGame.Instance.SetTipMessage("Reach next highlighted point on the floor.");
        yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));
        ActivatePoint("Point2", false);

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "5 UsePad" }
        });

        // ShowGUIMessage blocks until the player dismisses the message.
        yield return StartCoroutine(ShowGUIMessage("You’ve done well. Your rewards is 10 exp, 10 coins and 1 badge."));

        GUIGame.Instance.AddExperience(10);
        GUIGame.Instance.AddFlyMessageCoins(10);
        GUIGame.Instance.AddFlyMessage("+1 Badge");
        // The reward is also added to the round's collected loot, not only shown as floating text.
        Item.AddItem(RoundManager.Instance.CollectedLoot, "Coins Pack 1", 10);
        Item.AddItem(RoundManager.Instance.CollectedLoot, "Badges Pack 1", 1);

        GUIGame.Instance.SetTipMessage("There is an enemy ahead, use the strike button to kill the enemy.");
        SetSkills(true, false, false, false);
        SpawnNextWave();

        // WaitAllMobsDead first waits for the spawned creatures to appear, then for all of them to
        // die, then 3 more seconds.
        yield return StartCoroutine(WaitAllMobsDead());
        SpawnNextWave();

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "6 KillMob" }
        });

        yield return StartCoroutine(ShowGUIMessage("Excellent job! You will receive exp for each enemy killed. Some kills will also earn you gold."));

        GUIGame.Instance.SetTipMessage("Reach next highlighted point on the floor.");
        ActivatePoint("Point3", true);

        yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));
        ActivatePoint("Point3", false);

        GUIGame.Instance.SetTipMessage("When you’re surrounded by enemies, use the Charge superstrike. Hold the strike button to deal maximum damage to the enemies."); 
        SetSkills(false, false, false, true);
        SpawnNextWave();

        // Adds 1000 to player damage for the duration of this fight and removes it afterwards, so
        // the net change is zero once the wave is cleared.
        Player.Instance.Damage += 1000;
        yield return StartCoroutine(WaitAllMobsDead());
        Player.Instance.Damage -= 1000;

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "7 KillMobs" }
        });

        yield return StartCoroutine(ShowGUIMessage("Congratulations – you’ve reached a new level. Each new level will increase your health. When you reach a new level, your health and rage are fully restored."));

        GUIGame.Instance.AddExperience(40);
        SetSkills(true, true, true, true);
        yield return new WaitForSeconds(2f);

        // Lowers rage to at most 50 before the rage-vial hint, so the vial has rage to restore.
        if (Player.Instance.Rage > 50)
        {
            Player.Instance.Rage = 50;
        }

        yield return StartCoroutine(SetHintMenu(Utils.FindNode(GUIGame.Instance.transform, "PotionRage"), "Superstrikes consume your rage. Use a rage vial to restore it.", null, false));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "8 UseRage" }
        });

        SpawnNextWave();

        GUIGame.Instance.SetTipMessage("Reach next highlighted point on the floor.");
        ActivatePoint("Point4", true);

        yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));
        ActivatePoint("Point4", false);

        GUIGame.Instance.SetTipMessage("Break the barrel. It may contain items and gold. Items need to be picked.");

        // This list is the reply data: the first BarrelDestroyed sender receives a list holding
        // the Barbarian Helmet prototype.
        List<Item> replyItem = new List<Item>();
        replyItem.Add(Item.GetPrototype("Barbarian Helmet"));
        yield return StartCoroutine(WaitMessage(TutorialMessage.BarrelDestroyed, replyItem));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "9 DestroyBarrel" }
        });

        SpawnNextWave();
        GUIGame.Instance.SetTipMessage("Kill the miniboss. Try to use the superstrike. " +
                                       "Ingots and badges fall from the minibosses. " +
                                       "Pick the items up right away for they will disappear in a while.");
        yield return StartCoroutine(WaitAllMobsDead());

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "10 MiniBoss" }
        });

        yield return new WaitForSeconds(2f);

        // Caps health at half of the maximum before the health-vial hint; for example, MaxHealth
        // 200 and Health 180 becomes 100, while Health 80 is left as is.
        if (Player.Instance.Health > Player.Instance.MaxHealth / 2)
        {
            Player.Instance.Health = Player.Instance.MaxHealth / 2;
        }

        yield return StartCoroutine(SetHintMenu(Utils.FindNode(GUIGame.Instance.transform, "PotionHealth"), "Enemies reduce your health – use the health vial to restore health.", null, false));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "11 UseHealth" }
        });

        SpawnNextWave();
        GUIGame.Instance.SetTipMessage("Follow to the next room.");
        ActivatePoint("Point5", true);

        yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));
        ActivatePoint("Point5", false);

        GUIGame.Instance.SetTipMessage("Destroy all enemies.");
        SpawnNextWave();

        yield return StartCoroutine(WaitAllMobsDead());

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
        {
            { "step", "12 BigBattle" }
        });

        yield return StartCoroutine(ShowGUIMessage("Excellent victory. You are awarded 5 badges."));

        GUIGame.Instance.AddFlyMessage("+5 Badges");
        Item.AddItem(RoundManager.Instance.CollectedLoot, "Badges Pack 1", 5);

        SpawnNextWave();

        // Makes sure the helmet is in the loot, so the store steps below have one to show.
        if (RoundManager.Instance.CollectedLoot.Find(i => i.Name == "Barbarian Helmet") == null)
        {
            RoundManager.Instance.CollectedLoot.Add(Item.GetPrototype("Barbarian Helmet"));
        }

        {
            // Polls every frame until a MainMenu exists again after returning from the level.
            MainMenu mainMenu = null;
            while (mainMenu == null)
            {
                yield return 0;
                mainMenu = (MainMenu)FindObjectOfType(typeof(MainMenu));
            }

            while (!mainMenu.UIFloors.activeInHierarchy)
            {
                yield return 0;
            }

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(mainMenu.UIFloors.transform, "Store"), "To view new items, tap on \"Store\".", null, false));

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "13 InStore" }
            });

            List<Item> storeItems = Item.GetStoreItems();
            int barbarianHelmetIndex = -1;
            int healthPotionIndex = -1;

            // barbarianHelmetIndex takes the first unequipped helmet, and healthPotionIndex takes
            // the last Health Potion; each stays -1 if no item matches.
            for (int i = 0; i < storeItems.Count; ++i)
            {
                Item storeItem = storeItems[i];

                if (barbarianHelmetIndex == -1 && storeItem.Name == "Barbarian Helmet" && storeItem.Equipped == false)
                {
                    barbarianHelmetIndex = i;
                }

                if (storeItem.Name == "Health Potion") healthPotionIndex = i;
            }

            // Scrolls the store to the helmet and blocks all clicks under the store's root for the
            // 2 seconds of the scroll.
            mainMenu.SendMessage("ScrollTo", storeItems[barbarianHelmetIndex].Name);
            Utils.EnableColliders(mainMenu.UIStore.transform.root, false);

            yield return new WaitForSeconds(2f);

            Utils.EnableColliders(mainMenu.UIStore.transform.root, true);
            
            Transform itemsGrid = Utils.FindNode(mainMenu.UIStore.transform, "ItemsGrid");
            Transform activateNode = null;

            // The grid's children are named after their store index, so string.Empty + i turns an
            // index such as 3 into the child name "3".
            for (int i = 0; i < storeItems.Count; ++i)
            {
                if (i == barbarianHelmetIndex)
                {
                    activateNode = itemsGrid.Find(string.Empty + i);
                }
            }

            // The callback removes the drag component and the info-background collider from the
            // copy, and disablePulse removes the pulsing scale tween.
            yield return StartCoroutine(SetHintMenu(activateNode, "To wear an item,\ntap on it.", (menuClone) =>
            {
                Destroy(menuClone.GetComponent<UIDragPanelContents>());
                Utils.FindNode(menuClone.transform, "Item_Info_Background").collider.enabled = false;
            }, true));

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(mainMenu.UIStore.transform, "Equip"), "After that tap on \"Equip\" button.", null, false));

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "14 EquipHelmet" }
            });

            mainMenu.SendMessage("ScrollTo", storeItems[healthPotionIndex].Name);
            Utils.EnableColliders(mainMenu.UIStore.transform.root, false);

            yield return new WaitForSeconds(2f);

            Utils.EnableColliders(mainMenu.UIStore.transform.root, true);
            
            // Finds the grid cell for the health potion by its index name, reusing activateNode.
            for (int i = 0; i < storeItems.Count; ++i)
            {
                if (i == healthPotionIndex)
                {
                    activateNode = itemsGrid.Find(string.Empty + i);
                }
            }

            yield return StartCoroutine(SetHintMenu(activateNode, "To buy an item,\ntap on it.", (menuClone) =>
            {
                Destroy(menuClone.GetComponent<UIDragPanelContents>());
                Utils.FindNode(menuClone.transform, "Item_Info_Background").collider.enabled = false;
            }, true));

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(mainMenu.UIStore.transform, "Buy"), "And then tap on \"Buy\".", null, false));

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "15 BuyHealth" }
            });

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(mainMenu.UIStore.transform, "Back"), "Use \"Back\" to return to the previous menu.", null, false));

            while (!mainMenu.UIFloors.activeInHierarchy)
            {
                yield return 0;
            }

            yield return StartCoroutine(SetHintMenu(Utils.FindNode(mainMenu.UIFloors.transform, "Back"), "Back to locations.", null, false));

            // Unity's null check is also true for destroyed objects, so if the menu is torn down
            // while waiting, the tutorial finishes early.
            while (!mainMenu.UILocations.activeInHierarchy)
            {
                yield return 0;

                if (mainMenu == null || mainMenu.UILocations == null)
                {
                    Finish();
                    yield break;
                }
            }

            // Input stays off while the location screen is shown and the glow effects play; it is
            // turned back on before the final hint.
            GUIEvent.DisableInput = true;

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object>
            {
                { "step", "16 BackToLocations" }
            });

            mainMenu.SendMessage("OnPlayInstantly", true);
            yield return new WaitForSeconds(1f);

            _ShowLocations = true;
            mainMenu.SendMessage("OnPlayInstantly", false);

            // Spawns two glow effects on the Dungeon button, one second apart, at a fixed local
            // offset of (68, 8, -1).
            for (int i = 0; i < 2; ++i)
            {
                GameObject effectPrefab = (GameObject)Resources.Load("Effects/ButtonGlow");
                GameObject effect = (GameObject)Instantiate(effectPrefab);
                effect.transform.parent = Utils.FindNode(mainMenu.UILocations.transform, "Dungeon");
                effect.transform.localPosition = new Vector3(68f, 8f, -1f);
                effect.transform.localRotation = Quaternion.identity;

                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(1f);

            GUIEvent.DisableInput = false;
            yield return StartCoroutine(SetHintMenu(Utils.FindNode(mainMenu.UILocations.transform, "Dungeon"), "Tutorial complete!\nChoose next location to play.", null, false));

            Finish();
        }
    }

    /// <summary>
    /// A SpawnActivated message always stores its activator, even when nothing waits for it. Only
    /// the first message matching the current wait is delivered; later or non-matching messages
    /// return null. For example, while waiting on BarrelDestroyed, a ButtonPress returns null, the
    /// first BarrelDestroyed returns the helmet list, and a second one returns null.
    /// </summary>
    public static object SendMessage(TutorialMessage message, object data = null)
    {
        if (message == TutorialMessage.SpawnActivated)
        {
            _Instance._CurSpawnActivator = (SpawnActivator)data;
        }

        if (message == _Instance._WaitMessage && !_Instance._MessageDelivered)
        {
            _Instance._MessageDelivered = true;
            return _Instance._MessageReplyData;
        }

        return null;
    }

    /// <summary>
    /// Each call replaces the previous wait and resets the delivered flag, so a message sent before
    /// this call does not count.
    /// </summary>
    IEnumerator WaitMessage(TutorialMessage message, object replyData = null)
    {
        _WaitMessage = message;
        _MessageDelivered = false;
        _MessageReplyData = replyData;

        while (!_MessageDelivered)
        {
            yield return 0;
        }
    }

    IEnumerator ShowGUIMessage(string message)
    {
        // Clears the tip line, then waits until the message's callback sets messageOk.
        GUIGame.Instance.SetTipMessage(string.Empty);
        bool messageOk = false;
        GUIGame.Instance.ShowMessage(message, () => messageOk = true);

        while (!messageOk)
        {
            yield return 0;
        }
    }

    void ActivatePoint(string pointName, bool enable)
    {
        // GameObject.Find only finds active objects, which is why the Points parent itself is
        // never deactivated.
        GameObject points = GameObject.Find("Points");
        Utils.FindNode(points.transform, pointName).gameObject.SetActive(enable);
    }

    IEnumerator WaitAllMobsDead()
    {
        // Right after SpawnNextWave the creature count can still be 0, so this first loop keeps
        // the wait from ending before the wave appears.
        while (RoundManager.Instance.GetCreaturesCount() == 0)
        {
            yield return 0;
        }

        while (RoundManager.Instance.GetCreaturesCount() > 0)
        {
            yield return 0;
        }

        yield return new WaitForSeconds(3f);
    }

    void SpawnNextWave()
    {
        // Unity's SendMessage calls SpawnNextWave on the stored activator; this needs an activator
        // recorded by a SpawnActivated message.
        _CurSpawnActivator.SendMessage("SpawnNextWave");
    }

    public static bool ShowLocations()
    {
        return _Instance._ShowLocations;
    }

    /// <summary>
    /// Turns each of the four skill buttons on or off, and adds a highlight effect only to the
    /// buttons being enabled.
    /// </summary>
    void SetSkills(bool attack, bool dash, bool dodge, bool charge)
    {
        Utils.FindNode(GUIGame.Instance.transform, "Attack_Base").gameObject.SetActive(attack);
        Utils.FindNode(GUIGame.Instance.transform, "Attack_Dash").gameObject.SetActive(dash);
        Utils.FindNode(GUIGame.Instance.transform, "Attack_Dodge").gameObject.SetActive(dodge);
        Utils.FindNode(GUIGame.Instance.transform, "Attack_Charge").gameObject.SetActive(charge);

        if (attack) GUIGame.Instance.CreateSkillButtonEffect(Utils.FindNode(GUIGame.Instance.transform, "Attack_Base"));
        if (dash) GUIGame.Instance.CreateSkillButtonEffect(Utils.FindNode(GUIGame.Instance.transform, "Attack_Dash"));
        if (dodge) GUIGame.Instance.CreateSkillButtonEffect(Utils.FindNode(GUIGame.Instance.transform, "Attack_Dodge"));
        if (charge) GUIGame.Instance.CreateSkillButtonEffect(Utils.FindNode(GUIGame.Instance.transform, "Attack_Charge"));
    }

    /// <summary>
    /// Waits until no other hint is up, then finds the UI root's "Anchor", falling back to
    /// "AnchorCenter", and blocks every collider under it. It fades in the shade and then the text,
    /// puts a copy of the target element into the shade's Menu node, and makes only that copy
    /// clickable. After a ButtonPress it removes the copy, fades out, turns the colliders back on
    /// and destroys the shade.
    /// </summary>
    IEnumerator SetHintMenu(Transform menu, string text, System.Action<GameObject> menuCloneConstruct = null, bool disablePulse = false)
    {
        while (_HintShade != null)
        {
            yield return 0;
        }

        Transform mainAnchor = Utils.FindNode(menu.root, "Anchor");

        if (mainAnchor == null)
        {
            mainAnchor = Utils.FindNode(menu.root, "AnchorCenter");
        }

        Utils.EnableColliders(mainAnchor.root, false);

        yield return new WaitForSeconds(0.5f);

        _HintShade = (GameObject)Instantiate(Resources.Load("Effects/TutorialShade"));
        _HintShade.transform.parent = mainAnchor;
        _HintShade.transform.localPosition = Vector3.zero;
        _HintShade.transform.localScale = Vector3.one;

        UISprite blackQuadSprite = _HintShade.transform.Find("BlackQuad").GetComponent<UISprite>();
        blackQuadSprite.alpha = 0;

        UILabel textLabel = _HintShade.transform.Find("Text").GetComponent<UILabel>();
        textLabel.text = text;
        textLabel.alpha = 0;

        TweenAlpha.Begin(blackQuadSprite.gameObject, 0.5f, 1f);

        yield return new WaitForSeconds(1f);

        TweenAlpha.Begin(textLabel.gameObject, 0.5f, 1f);

        yield return new WaitForSeconds(1f);

        Transform menuNode = _HintShade.transform.Find("Menu");
        GameObject menuClone = (GameObject)Instantiate(menu.gameObject);
        // The copy keeps the original's name, so lookups by name, such as "Item_Info_Background"
        // in the callbacks, still work on it.
        menuClone.name = menu.name;
        menuClone.transform.parent = menuNode.transform;
        menuClone.transform.position = Vector3.zero;
        menuClone.transform.rotation = Quaternion.identity;
        menuClone.transform.localScale = menu.transform.localScale;
        // Moves the Menu node, and the copy with it, to the original element's world position, so
        // the copy lies over the real element.
        menuNode.position = menu.transform.position;

        // The original's colliders were turned off along with the whole root above, so the copy
        // inherits disabled colliders and has to enable them again.
        Utils.EnableColliders(menuClone.transform, true);

        if (menuCloneConstruct != null)
        {
            menuCloneConstruct(menuClone);
        }

        if (disablePulse)
        {
            Destroy(menuNode.GetComponent<TweenScale>());
        }

        yield return StartCoroutine(WaitMessage(TutorialMessage.ButtonPress));

        Destroy(menuClone);

        TweenAlpha.Begin(blackQuadSprite.gameObject, 0.5f, 0f);
        TweenAlpha.Begin(textLabel.gameObject, 0.5f, 0f);

        yield return new WaitForSeconds(0.5f);

        // Colliders come back only after the fade-out, so nothing under the shade can be clicked
        // while it is still visible.
        Utils.EnableColliders(mainAnchor.root, true);

        Destroy(_HintShade);
        _HintShade = null;
    }
}
