// The level scene, one plain level for any floor name (DungeonPart01 ...): floor and its walls, player start, the managers, the camera, the GUIGame
// panel, a camera zone, a billboard, a decoration, barrels, and two spawn activators with doors and waves (no level geometry).
using System.Collections.Generic;
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// Builds the one level scene used for any floor name and makes it the engine's default scene.
    /// Register makes the prefabs first and then hands Build over. Build clears the shared obstacle
    /// list and lays out the floor, walls, props, doors, activators and spawn points. Only then
    /// does it pass the floor bounds, and the obstacles that Solid gathered, to LevelPrefabs.Map.
    /// The managers, camera rig and GUI follow. Gui points Build.Receiver at the GUIGame node
    /// before it makes any button, so every in-level button reports there.
    /// </summary>
    public static class Level
    {
        /// <summary>
        /// Shared across calls: cleared at the start of each Build, added to by each Solid, and
        /// read by LevelPrefabs.Map.
        /// </summary>
        private static readonly List<Bounds> _Obstacles = new List<Bounds>();

        public static void Register()
        {
            // Makes the creature prefabs that Spawn later loads as Creatures/<kind>.
            LevelPrefabs.Register();
            // Build fits the scene delegate by taking the scene name, which it uses for the boss
            // check and for the map's resource key.
            Engine.DefaultScene = Build;
        }

        // Corridor x -10..10, z -20..40: the start at z -15, the first activator at z 0 (its arena to z 15), the last at z 20.
        public static void Build(string name)
        {
            // Without this, a second Build would also bar the cells of the previous level's
            // obstacles.
            _Obstacles.Clear();
            // Box of 20 x 1 x 60 centred at (0, -0.5, 10): it spans x -10..10 and z -20..40, with
            // its top face at y 0, where the props and spawn points stand.
            GameObject floor = Node(null, "Floor", 0f, -0.5f, 10f);
            floor.layer = LayerMask.NameToLayer("Floor");
            floor.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 60f);
            // Side walls at x ±10.5 span x 10..11 outward and are 62 long (z -21..41), so they
            // meet the end walls at z -20.5 and 40.5.
            Wall(-10.5f, 10f, 1f, 62f);
            Wall(10.5f, 10f, 1f, 62f);
            Wall(0f, -20.5f, 20f, 1f);
            Wall(0f, 40.5f, 20f, 1f);
            Node(null, "PlayerStart", 0f, 0f, -15f);
            Node(null, "Decorations");
            // Hidden 2-unit pillar at (5, 4), covering x 4..6 and z 3..5; it is still solid and
            // still barred in the map.
            Solid("Pillar", 5f, 4f, false);
            Solid("Barrel", 3.5f, -15.5f, true).AddComponent<Barrel>();
            Solid("Barrel", -6.5f, 25.5f, true).AddComponent<Barrel>();
            GameObject decoration = Solid("Decoration", -3.5f, -14.5f, true);
            // This 0.01-mass body becomes the Decoration's CollideRigidbody; Solid has already
            // listed the decoration as an obstacle.
            Rigidbody body = decoration.AddComponent<Rigidbody>();
            body.mass = 0.01f;
            decoration.AddComponent<Decoration>().CollideRigidbody = body;
            Node(null, "Billboard", 4f, 1f, 5f).AddComponent<MeshRenderer>().gameObject.AddComponent<Billboard>();
            // Zone 3 deep (z -9.5..-6.5) across the full width, crossed between the start at z -15
            // and the entrance at z -5.
            GameObject zone = Node(null, "CameraZone", 0f, 1f, -8f);
            zone.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 3f);
            zone.AddComponent<CameraZone>().CameraDistance = 5f;

            // The entrance starts open and the exit closed. The first activator takes the entrance
            // as CloseDoor and the exit as OpenDoor; the last takes the exit as CloseDoor and
            // opens nothing.
            Door first = Door("DoorEntrance", -5f, true);
            Door second = Door("DoorExit", 15f, false);
            // Waves 1 to 3 of the first arena; Spawn makes each point at the root and Activator
            // reparents it.
            Activator("SpawnActivator", 0f, first, second, Spawn(1, "Womb", 0f, 8f), Spawn(2, "Archer", -4f, 12f), Spawn(2, "Mage", 4f, 12f), Spawn(3, "MiniBoss", 0f, 10f));
            GameObject last = Activator("SpawnActivatorLast", 20f, second, null, Spawn(1, "Womb", -3f, 28f), Spawn(1, "Archer", 3f, 30f));
            // Reads the number after "Part": "DungeonPart06" gives 6, and 6 % 3 == 0 adds the
            // boss, while "DungeonPart01" gives 1 and adds none. A name without "Part" skips this
            // check. Text after "Part" that is not a whole number makes int.Parse throw.
            if (name.Contains("Part") && int.Parse(name.Substring(name.IndexOf("Part") + 4)) % 3 == 0)
            {
                Spawn(2, "BigBoss", 0f, 32f).transform.parent = last.transform; // the boss floors (3, 6, 9) end with the big boss
            }
            // Runs after every Solid. The 20 x 60 floor bounds give a map of 20 x 60 cells.
            LevelPrefabs.Map(name, floor.collider.bounds, _Obstacles);

            Node(null, "RoundManager").AddComponent<RoundManager>();
            Node(null, "DamageSystem").AddComponent<DamageSystem>();
            Node(null, "Router").AddComponent<Router>();
            Node(null, "LevelEffects").AddComponent<LevelEffects>();
            // Camera animation rig: the Anim child holds 1 s finish and fury_attack clips, with
            // Camera Point001 at (0, 3, 6) under it.
            GameObject cameraAnim = Node(null, "CameraAnim");
            GameObject anim = Node(cameraAnim, "Anim");
            Node(anim, "Camera Point001", 0f, 3f, 6f);
            Animation cameraClips = anim.AddComponent<Animation>();
            Engine.AddClip(cameraClips, "finish", 1f);
            Engine.AddClip(cameraClips, "fury_attack", 1f);
            // Sits at z -25, 8 up, pitched 35 degrees down toward +z; in Unity the MainCamera tag
            // is what Camera.main finds.
            GameObject camera = Node(null, "Main Camera", 0f, 8f, -25f);
            camera.tag = "MainCamera";
            camera.transform.rotation = Quaternion.Euler(35f, 0f, 0f);
            camera.AddComponent<Camera>();
            Node(camera, "CinemaPlane").AddComponent<MeshRenderer>();
            Node(camera, "BlackPlane").AddComponent<MeshRenderer>();
            camera.AddComponent<CameraControl>();
            Gui();
        }

        // A solid box of 1 (2 for the pillar) standing on the floor, barred in the path-finding map.
        private static GameObject Solid(string name, float x, float z, bool shown)
        {
            // Hidden obstacles are 2 units and shown ones 1; placing the centre at half the size
            // puts the base at y 0.
            float size = shown ? 1f : 2f;
            GameObject go = Node(null, name, x, size / 2f, z);
            go.AddComponent<BoxCollider>().size = new Vector3(size, size, size);
            if (shown)
            {
                go.AddComponent<MeshRenderer>();
            }
            // Read after the collider is added. A barrel at (3.5, -15.5) spans x 3..4 and z
            // -16..-15, and with Map's strict tests it bars only the cell at x 3, y -16.
            _Obstacles.Add(go.collider.bounds);
            return go;
        }

        // An unseen wall along an edge of the floor, outside the path-finding map.
        private static void Wall(float x, float z, float width, float length)
        {
            // 4 high, centred at y 2; walls never enter _Obstacles, so Map leaves the cells beside
            // them free.
            Node(null, "Wall", x, 2f, z).AddComponent<BoxCollider>().size = new Vector3(width, 4f, length);
        }

        /// <summary>
        /// The Door component sits on the root; its child model "Door" carries the renderer and 1 s
        /// open, close and idle clips.
        /// </summary>
        private static Door Door(string name, float z, bool opened)
        {
            GameObject go = Node(null, name, 0f, 0f, z);
            Door door = go.AddComponent<Door>();
            door.Opened = opened;
            GameObject model = Node(go, "Door");
            model.AddComponent<MeshRenderer>();
            Animation animation = model.AddComponent<Animation>();
            foreach (string clip in new[] { "open", "close", "idle" })
            {
                Engine.AddClip(animation, clip, 1f);
            }
            return door;
        }

        public static GameObject Activator(string name, float z, Door close, Door open, params GameObject[] spawns)
        {
            // Trigger strip as wide as the floor, 2 deep and 1 up; the spawn points reparented
            // under it travel with it.
            GameObject go = Node(null, name, 0f, 1f, z);
            go.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 2f);
            SpawnActivator activator = go.AddComponent<SpawnActivator>();
            activator.CloseDoor = close;
            activator.OpenDoor = open;
            foreach (GameObject spawn in spawns)
            {
                spawn.transform.parent = go.transform;
            }
            return go;
        }

        // A spawn point of the wave; the default kind (Womb) is left for SpawnPoint to load.
        public static GameObject Spawn(int wave, string kind, float x, float z)
        {
            // Named SpawnPoint plus the kind, e.g. SpawnPointArcher.
            GameObject go = Node(null, "SpawnPoint" + kind, x, 0f, z);
            SpawnPoint point = go.AddComponent<SpawnPoint>();
            point.Wave = wave;
            if (kind != "Womb")
            {
                // Kinds other than Womb need the prefab that LevelPrefabs registered under
                // Creatures/<kind>.
                point.CreatureToSpawn = ((GameObject)Resources.Load("Creatures/" + kind)).GetComponent<Creature>();
            }
            return go;
        }

        // The in-level GUI: every node GUIGame looks up, and a button for each of its handlers.
        private static void Gui()
        {
            GameObject root = Node(null, "UI Root");
            root.AddComponent<UIRoot>();
            GameObject uiCamera = Node(root, "Camera");
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<UICamera>();
            // Receiver is set before any Button or Tap in this method: Tap copies it into each
            // GUIEvent as the button is made.
            GameObject gui = Receiver = Node(uiCamera, "GUIGame");
            GameObject center = Node(Node(gui, "AnchorCenter"), "GamePanel");
            GameObject left = Node(gui, "AnchorLeft");
            GameObject right = Node(gui, "AnchorRight");
            Picture(Node(left, "DangerPanel"), "Danger_Left");
            Picture(Node(right, "DangerPanel"), "Danger_Right");

            foreach (string pool in new[] { "Health", "Rage", "Experience" })
            {
                Picture(center, "Stats_Pool" + pool);
            }
            Labels(center, "Stats_Level", "Coins_Count", "Badges_Count", "ExitMessage", "TipMessage");
            Button(center, "OnCoins");
            Button(center, "OnBadges");
            Button(center, "OnPause");
            Picture(Node(center, "Move"), "Move_Joystick");
            Picture(Node(center, "LifeBar"), "LifeBar_Bar");
            Picture(Node(center, "EnemyIndicator"), "EnemyIndicator_Background");
            Label(Node(center, "PlayerGet_Hits"), "Hits_Count");
            Label(Node(center, "PlayerGet_FlyMessage"), "FlyMessage_Text");
            Label(Node(center, "PlayerGet_XP"), "XP_Text");
            Label(Node(center, "PlayerGet_Gold"), "Gold_Text");

            GameObject leftPanel = Node(left, "GamePanel");
            foreach (string potion in new[] { "Health", "Rage" })
            {
                // Each potion, Health or Rage, gets a count label, star and active sprites, and a
                // UseHealth or UseRage button.
                GameObject node = Node(leftPanel, "Potion" + potion);
                Label(node, "Potion" + potion + "_Count");
                Pictures(node, "Potion" + potion + "_Star", "Potion" + potion + "_Active");
                Button(node, "OnUse" + potion);
            }
            GameObject rightPanel = Node(right, "GamePanel");
            foreach (string attack in new[] { "Base", "Dash", "Block", "Charge", "Dodge" })
            {
                GameObject node = Node(rightPanel, "Attack_" + attack);
                // Dash, Charge and Dodge buttons are named Attack_<name>_Active and get an
                // inactive image and a timer; Base and Block take the handler's name, e.g.
                // BaseAttack.
                bool skill = attack == "Dash" || attack == "Charge" || attack == "Dodge";
                GUIEvent e = Button(node, "On" + attack + "Attack", skill ? "Attack_" + attack + "_Active" : null).GetComponent<GUIEvent>();
                e.SendPress = true;
                e.SendClick = false;
                if (skill)
                {
                    e.InactiveImage = Picture(node, "Attack_" + attack + "_Inactive");
                    // The inactive sprite shows art named after its own node, as Marks does.
                    e.InactiveImage.spriteName = e.InactiveImage.name;
                    Picture(node, "Attack_" + attack + "_Timer");
                }
            }

            GameObject pause = Node(gui, "PausePanel");
            Button(pause, "OnResume");
            // Marks goes under the button node that Button returns, so Music_TextOn and
            // Music_TextOff are children of the Music button.
            Marks(Button(pause, "OnMusic"), "Music_TextOn", "Music_TextOff");
            Marks(Button(pause, "OnSound"), "Sound_TextOn", "Sound_TextOff");
            Button(pause, "OnMainMenu");

            GameObject buy = Node(gui, "BuyPanel");
            foreach (string pack in new[] { "Buy1", "Buy2" })
            {
                // The pack node itself is the tap target: it gets a collider and a GUIEvent but no
                // sprite.
                GameObject node = Tap(Node(buy, pack), "On" + pack);
                Picture(node, pack + "_Image");
                Labels(node, pack + "_Description", pack + "_Price");
            }
            Button(buy, "OnBuyClose");

            GameObject killed = Node(gui, "KilledPanel");
            Labels(killed, "Lose_Text1", "Lose_Text2");
            Picture(killed, "Lose_Background");
            GameObject loot = Node(killed, "Loot");
            loot.AddComponent<UIDraggablePanel>();
            GameObject grid = Node(loot, "LootGrid");
            grid.AddComponent<UIGrid>();
            Label(Picture(grid, "SlotPrototype").gameObject, "Slot_Count");
            GameObject revive = Node(killed, "Revive");
            Button(revive, "OnKilledRevive", "Revive_Background");
            Label(revive, "Revive_Text");
            Picture(revive, "Revive_Badges");
            // The revive price label starts at 15.
            Label(revive, "Revive_BadgesCount").text = "15";
            Button(Node(killed, "GiveUp"), "OnKilledGiveUp");

            GameObject message = Node(gui, "MessagePanel");
            Label(message, "Message_Text");
            Button(message, "OnMessageOk");
            // Added after every node and button exists, because GUIGame looks them up.
            gui.AddComponent<GUIGame>();
            root.transform.position = new Vector3(0f, 1000f, 0f); // away from the level, as its buttons' colliders are boxes too
        }
    }
}
