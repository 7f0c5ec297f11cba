// The start's scenes: Loading (scene 0) and MainMenu, with the objects, nodes and buttons their scripts look up.
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// Registers the start scenes with the engine: Loading, MainMenu and Tutorial. Loading only
    /// builds the root that the Loading script works on. MainMenuScene builds the cameras and a UI
    /// anchor, and sets Build.Receiver to the MainMenu object before any panel exists. It then adds
    /// the MainMenu component and fills each of its UI fields from one panel builder. Each builder
    /// returns its panel root under the anchor, laying out the node names the menu's scripts look
    /// up. ItemNodes and UpgradeSlots repeat the same item and slot layout on several panels.
    /// </summary>
    public static class Menu
    {
        private static readonly string[] _Locations = { "Tutorial", "Dungeon", "Mountain", "Forest" };

        public static void Register()
        {
            // LoadingNodes is public and takes its root, so the same layout can be built under any
            // node.
            Engine.RegisterScene("Loading", () => LoadingNodes(Node(null, "Loading")));
            Engine.RegisterScene("MainMenu", MainMenuScene);
            Engine.RegisterScene("Tutorial", TutorialScene.Build);
        }

        // The Loading object: the splash, and the panel with the progress bar.
        public static void LoadingNodes(GameObject root)
        {
            // The Loading component goes on the root, then the splash texture and a panel whose
            // Bar holds the line and progress textures.
            root.AddComponent<Loading>();
            Node(root, "Splash").AddComponent<UITexture>();
            GameObject panel = Node(root, "Panel");
            panel.AddComponent<UIPanel>();
            GameObject bar = Node(panel, "Bar");
            Node(bar, "Bar_Line").AddComponent<UITexture>();
            Node(bar, "Bar_Progress").AddComponent<UITexture>();
        }

        private static void MainMenuScene()
        {
            GameObject camera = Node(null, "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            GameObject root = Node(null, "UI Root");
            root.AddComponent<UIRoot>();
            GameObject uiCamera = Node(root, "Camera");
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<UICamera>();
            GameObject anchor = Node(uiCamera, "Anchor");
            // Receiver is MainMenu before any panel is built, so every menu button's GUIEvent
            // points at it; this object sits at the scene root, apart from the UI.
            GameObject menuObject = Receiver = Node(null, "MainMenu");
            // Camera anchors for the base view and the locations view.
            Node(menuObject, "CameraBase", 0f, 1.5f, -5f);
            Node(menuObject, "CameraLocations", 0f, 8f, -12f);
            Node(null, "PromoActions").AddComponent<PromoActions>();
            // The component is added first so that each panel root a builder returns can be stored
            // in its field.
            MainMenu menu = menuObject.AddComponent<MainMenu>();
            menu.CharacterPosition = Node(menuObject, "CharacterPosition").transform;
            menu.UIMenu = MenuPanel(anchor);
            menu.UILocations = LocationsPanel(anchor);
            menu.UIFloors = FloorsPanel(anchor);
            menu.UIStore = StorePanel(anchor);
            menu.UIUpgrade = UpgradePanel(anchor);
            menu.UISkills = SkillsPanel(anchor);
            menu.UIQuests = QuestsPanel(anchor);
            menu.UISettings = SettingsPanel(anchor);
            menu.UIInfo = InfoPanel(anchor);
            menu.UIItemInfo = ItemInfoPanel(anchor);
            menu.UIAskMenu = AskPanel(anchor);
            menu.UIPromoActions = PromoPanel(anchor);
            menu.UIDisassemble = DisassemblePanel(anchor);
        }

        private static GameObject MenuPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIMenu");
            // Play is named Menu_Play; the other buttons take the handler's name without On, e.g.
            // Store, Male, Multiplayer.
            Button(p, "OnPlay", "Menu_Play");
            foreach (string handler in new[] { "OnStore", "OnSkills", "OnQuests", "OnSettings", "OnMale", "OnFemale", "OnMultiplayer" })
            {
                Button(p, handler);
            }
            GameObject promo = Node(p, "PromoAction");
            Labels(promo, "PromoAction_Timer", "PromoAction_Text");
            Button(promo, "OnAction");
            // Plain nodes for the cloud and the skills and quests notifications.
            Nodes(p, "Cloud", "Menu_Skills_Notification", "Menu_Quests_Notification");
            return p;
        }

        private static GameObject LocationsPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UILocations");
            // For each location, e.g. Dungeon: a Dungeon_Lock mark, Dungeon_Bonus and
            // Dungeon_BonusText nodes, a Dungeon_Active button, and stars Dungeon_Star_1..3, each
            // with a _Disabled twin. All four location buttons share OnLocationsChoose.
            foreach (string key in _Locations)
            {
                GameObject location = Node(p, key);
                Marks(location, key + "_Lock");
                Nodes(location, key + "_Bonus", key + "_BonusText");
                Button(location, "OnLocationsChoose", key + "_Active");
                for (int i = 1; i <= 3; i++)
                {
                    Marks(location, key + "_Star_" + i, key + "_Star_" + i + "_Disabled");
                }
            }
            Button(p, "OnLocationsBack");
            return p;
        }

        private static GameObject FloorsPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIFloors");
            GameObject floors = Node(p, "Floors");
            floors.AddComponent<UIGrid>();
            // One Floor prototype under the grid, with locked, new and boss marks, the
            // Floor_Unlocked button, a number label and three rating stars.
            GameObject floor = Node(floors, "Floor");
            Marks(floor, "Floor_Locked", "Floor_New", "Floor_Boss");
            Button(floor, "OnFloorsChoose", "Floor_Unlocked");
            Label(floor, "Floor_Number");
            Marks(Node(floor, "Floor_Rating"), "Rating_Star_1", "Rating_Star_2", "Rating_Star_3");
            // Difficulty buttons named after their backgrounds, one handler each.
            Button(p, "OnFloorsNormal", "Normal_Background");
            Button(p, "OnFloorsHard", "Hard_Background");
            Button(p, "OnFloorsHell", "Hell_Background");
            Label(p, "ModeInfo_Text");
            // The recommended item uses the short layout: no slot extras, no full description.
            ItemNodes(Node(p, "Recommended_Item"), false, false);
            Button(p, "OnFloorBuyItem", "Recommended_Buy");
            Marks(p, "Store_NewItems");
            Button(p, "OnFloorsStore", "Store");
            Button(p, "OnFloorsSkills", "Skills");
            Button(p, "OnFloorsBack", "Back");
            return p;
        }

        private static GameObject StorePanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIStore");
            GameObject draggable = Node(p, "PanelDraggable");
            draggable.AddComponent<UIDraggablePanel>();
            GameObject grid = Node(draggable, "ItemsGrid");
            grid.AddComponent<UIGrid>();
            // One SlotPrototype in the draggable grid: a tappable sprite that also drags the
            // panel, carrying ItemNodes' slot layout.
            GameObject slot = Button(grid, "OnStoreItemSelect", "SlotPrototype");
            slot.AddComponent<UIDragPanelContents>();
            ItemNodes(slot, true, false);
            Nodes(p, "Category");
            // Each action gets a node of its name holding a <name>_Background button, e.g.
            // Sell_Background sending OnStoreSell; Buy also gets Buy_Label.
            foreach (string action in new[] { "Equip", "Sell", "Upgrade", "Buy", "Disassemble" })
            {
                GameObject node = Node(p, action);
                Button(node, "OnStore" + action, action + "_Background");
                if (action == "Buy")
                {
                    Picture(node, "Buy_Label");
                }
            }
            Button(p, "OnStoreBack", "Back");
            return p;
        }

        // The nodes SetItemDescription fills: a store slot, the floors' recommended item, the item info's two items.
        private static void ItemNodes(GameObject node, bool slot, bool full)
        {
            Label(node, "Item_Name");
            Picture(node, "Item_Image");
            // Upgrade_Empty plus Upgrade_Type0..9, under Item_Upgrade.
            UpgradeSlots(node, "Item_Upgrade");
            GameObject cost = Node(node, "Item_Cost");
            Label(cost, "Item_Cost_Value");
            Pictures(cost, "Item_Cost_Coins", "Item_Cost_Badges");
            Marks(node, "Item_Owned", "Item_Equipped", "Item_Limited");
            GameObject locked = Node(node, "Item_Locked");
            Marks(locked, "Item_Locked_Lock");
            Nodes(locked, "Item_Locked_Line");
            Label(locked, "Item_Locked_Text");
            // Only the item info's Featured item passes full, getting Item_DescriptionFull.
            Label(node, full ? "Item_DescriptionFull" : "Item_Description");
            // Only store slots get the info button and the Selected mark.
            if (slot)
            {
                Button(Node(node, "Item_Info"), "OnItemInfo", "Item_Info_Background");
                Marks(node, "Item_Selected");
            }
        }

        private static GameObject UpgradePanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIUpgrade");
            GameObject info = Node(p, "Info");
            // Info_Crystal is a sprite holding a second Info_Crystal sprite as its child.
            Picture(Picture(info, "Info_Crystal").gameObject, "Info_Crystal");
            Picture(Node(info, "Info_Item"), "Info_Item");
            Labels(info, "Info_UpgradeValue", "Info_CrystalsCost", "Info_Value", "Info_ResultText");
            Label(info, "Info_CrystalsCount").gameObject.AddComponent<TweenScale>();
            Marks(info, "Info_Damage", "Info_Defence");
            Pictures(p, "Smith_1", "Smith_2", "Smith_3");
            UpgradeSlots(p, "Upgrade");
            // UpgradeCoins and UpgradeBadges: each a <node>_Pressed button, with success-rate and
            // count labels.
            foreach (string money in new[] { "Coins", "Badges" })
            {
                GameObject upgrade = Node(p, "Upgrade" + money);
                Button(upgrade, "OnUpgrade" + money, "Upgrade" + money + "_Pressed");
                Labels(upgrade, "Upgrade" + money + "_SuccessRate", "Upgrade" + money + "_Count");
            }
            GameObject ingot = Node(p, "IngotBuy");
            Label(ingot, "IngotBuy_Count");
            Button(ingot, "OnUpgradeIngotBuy", "IngotBuy_Background");
            Button(p, "OnUpgradeBack");
            return p;
        }

        private static GameObject SkillsPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UISkills");
            Label(p, "Description_Text");
            Button(p, "OnSkillsCoins", "UpgradeCoins_Background");
            Button(p, "OnSkillsBadges", "UpgradeBadges_Background");
            Labels(p, "UpgradeCoins_Count", "UpgradeBadges_Count");
            GameObject skills = Node(p, "Skills");
            GameObject levels = Node(skills, "Skills_Level");
            // Twelve icons, from Skills_Dash1 to Skills_Charge4. Each has Selected, Active and
            // Unlocked marks, a Locked sprite and a SkillsSelected button.
            foreach (string skill in new[] { "Dash", "Dodge", "Charge" })
            {
                for (int i = 1; i <= 4; i++)
                {
                    string prefix = "Skills_" + skill + i;
                    GameObject icon = Node(skills, prefix);
                    Marks(icon, prefix + "_Selected", prefix + "_Active", prefix + "_Unlocked");
                    Picture(icon, prefix + "_Locked");
                    Button(icon, "OnSkillsSelected");
                    // Levels 2 to 4 only: nine value marks such as Skills_Level_Dodge3Value, under
                    // Skills_Level.
                    if (i >= 2)
                    {
                        Marks(levels, "Skills_Level_" + skill + i + "Value");
                    }
                }
            }
            Button(p, "OnSkillsBack");
            return p;
        }

        private static GameObject QuestsPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIQuests");
            // One Quest prototype in QuestsGrid; the quest node is itself the OnQuestsTakeReward
            // button.
            GameObject quest = Button(Node(p, "QuestsGrid"), "OnQuestsTakeReward", "Quest");
            Labels(quest, "Quest_DescriptionText", "Quest_ProgressText", "Quest_RewardText");
            Picture(quest, "Quest_DescriptionComplete");
            Marks(quest, "Quest_Complete", "Quest_Reward", "Quest_RewardComplete");
            Button(p, "OnQuestsBack");
            return p;
        }

        private static GameObject SettingsPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UISettings");
            foreach (string setting in new[] { "Music", "Sound", "Notification" })
            {
                // SettingsMusic, SettingsSound and SettingsNotification buttons, each with _On and
                // _Off marks as children.
                Marks(Button(p, "OnSettings" + setting), setting + "_On", setting + "_Off");
            }
            Button(p, "OnSettingsFeedback");
            Button(p, "OnSettingsBack");
            Nodes(p, "Debug");
            return p;
        }

        private static GameObject InfoPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIInfo");
            // Same OnCoins and OnBadges handler names as the level GUI, but here they reach
            // MainMenu.
            Button(p, "OnCoins", "Coins_Background");
            Button(p, "OnBadges", "Badges_Background");
            Labels(p, "Coins_Count", "Badges_Count", "Level_Value");
            return p;
        }

        private static GameObject ItemInfoPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIItemInfo");
            Label(p, "Background_Title");
            ItemNodes(Node(p, "Equipped"), false, false);
            ItemNodes(Node(p, "Featured"), false, true);
            GameObject pack = Node(p, "PackInfo");
            Label(pack, "PackInfo_Title");
            // Ten tappable labels, PackInfo_Pack0..9, all sending OnItemInfoPackInfo; Tap puts the
            // collider on the label node itself.
            for (int i = 0; i < 10; i++)
            {
                Tap(Label(pack, "PackInfo_Pack" + i).gameObject, "OnItemInfoPackInfo");
            }
            Button(p, "OnItemInfoBack");
            return p;
        }

        private static GameObject AskPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIAskMenu");
            Label(p, "Info_Text");
            GameObject cost = Node(p, "Cost");
            // Two cost marks, coins and badges, beside a value label.
            Marks(cost, "Cost_Coins", "Cost_Badges");
            Label(cost, "Cost_Value");
            Button(p, "OnAskMenuYes");
            Button(p, "OnAskMenuNo");
            Button(p, "OnAskMenuClose");
            return p;
        }

        private static GameObject PromoPanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIPromoActions");
            Node(p, "PromoActions_Texture").AddComponent<UITexture>();
            Button(p, "OnPromoActionsUseNow");
            Button(p, "OnPromoActionsClose");
            return p;
        }

        private static GameObject DisassemblePanel(GameObject anchor)
        {
            GameObject p = Node(anchor, "UIDisassemble");
            // Ingot1..3, each with an Ingot<n>_Text2 label.
            for (int i = 1; i <= 3; i++)
            {
                Label(Node(p, "Ingot" + i), "Ingot" + i + "_Text2");
            }
            GameObject coins = Node(p, "DisassembleCoins");
            Label(coins, "DisassembleCoins_Count");
            Button(coins, "OnDisassembleDo", "DisassembleCoins_Background");
            Pictures(Node(p, "Anim"), "Anim_1", "Anim_2");
            Picture(p, "Info_Image");
            // The same Info_ names and upgrade slots as the upgrade panel, here under
            // UIDisassemble.
            Marks(p, "Info_Damage", "Info_Defence");
            UpgradeSlots(p, "Upgrade");
            Labels(p, "Info_Value", "Info_ResultText");
            Button(p, "OnDisassembleBack");
            return p;
        }
    }
}
