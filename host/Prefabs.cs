// The assets the scripts load with Resources.Load: the loading screen, the player and its models, items, effects, sounds (blank art).
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// Program.Main calls Register before Menu, Level and Samples register and before the first
    /// scene loads, so every prefab, texture and clip here exists by the time a scene's scripts
    /// look them up by path.
    /// </summary>
    public static class Prefabs
    {
        // The player's clips and their lengths in frames (30 a second), as the data's hit frames imply.
        private static readonly string[] _PlayerClips =
        {
            "idle 30", "run 20", "death 45", "armory 60", "on_hit 15", "on_hit2 20", "on_hit3 30",
            "attack0 15", "attack0_end 10", "attack0_1 15", "attack0_1_end 10", "attack0_1_2 20", "attack0_1_2_end 15", "attack_fury 20",
            "block_start 6", "block_idle 30", "block_end 6", "block_parry 20", "block_hit 10", "block_break 20",
            "charge_start 10", "charge_idle 30", "charge_attack 25", "dodge 20",
        };

        /// <summary>
        /// Armour node names; Character gives each character model one node per entry, each with a
        /// MeshRenderer.
        /// </summary>
        private static readonly string[] _Armor =
        {
            "Armor_BarbarianHelmet", "Armor_BarbarianPauldrons", "Armor_BarbarianBracers", "Armor_BarbarianTassets",
            "Armor_KnightHelmet", "Armor_KnightPauldrons", "Armor_KnightBracers", "Armor_KnightTassets",
        };

        /// <summary>
        /// Weapon model names under Weapons/; each model gets an AttackPoint01 node.
        /// </summary>
        private static readonly string[] _Weapons =
        {
            "SimpleSword", "IronMace", "FlameSword_Fire", "KnightSword", "FrostSword_Ice", "ThunderAxe_TS", "WarHammer", "DragonSword",
        };

        /// <summary>
        /// Each name becomes one clip registered at Sound/&lt;name&gt;, named exactly as the file
        /// because Clips adds no index when count is 1.
        /// </summary>
        private static readonly string[] _Sounds = { "music", "click", "upgrade_ok", "upgrade_failed", "drink" };

        public static void Register()
        {
            Menu.LoadingNodes(Engine.CreatePrefab("Loading/Loading"));
            // Only the size and the path's last segment matter for these blank splash textures;
            // that segment becomes the texture's name.
            Texture("Loading/SplashInitial_1136x640", 1136, 640);
            Texture("Loading/SplashInitial_960x640", 960, 640);
            Texture("Loading/SplashInitial", 1024, 768);
            Texture("Loading/Splash", 1136, 640);
            // One 512x256 texture per PromoActionType member, named after the member, so a member
            // added to the enum gets its texture with no change here.
            foreach (string type in System.Enum.GetNames(typeof(PromoActions.PromoActionType)))
            {
                Texture("PromoActions/" + type, 512, 256);
            }

            GameObject player = Engine.CreatePrefab("Characters/Player");
            CharacterController controller = player.AddComponent<CharacterController>();
            controller.center = new Vector3(0f, 1f, 0f);
            SoundSystem sound = player.AddComponent<SoundSystem>();
            // Arrays of more than one clip are named with an index, e.g.
            // Clips("Sound/weapon_native", 9) gives weapon_native0 through weapon_native8;
            // death_voice, with one clip, has no suffix.
            sound.WeaponNative = Clips("Sound/weapon_native", 9);
            sound.OnHitVoice = Clips("Sound/on_hit_voice", 8);
            sound.DeathVoice = Clips("Sound/death_voice", 1);
            // The Player component is set as the NetworkView's observed component.
            player.AddComponent<NetworkView>().observed = player.AddComponent<Player>();
            player.AddComponent<DieManager>();
            // Both character models get the same nodes, armour pieces and animation clips.
            Character("HumanFemale");
            Character("HumanMale");

            foreach (string weapon in _Weapons)
            {
                Node(Model("Weapons/" + weapon), "AttackPoint01", 0f, 0.8f, 0f);
            }
            Engine.CreatePrefab("Effects/ShadowProjector");
            Engine.CreatePrefab("Effects/ButtonGlow");
            GameObject shade = Engine.CreatePrefab("Effects/TutorialShade");
            Picture(shade, "BlackQuad");
            Label(shade, "Text");
            Node(shade, "Menu").AddComponent<TweenScale>();
            foreach (string name in _Sounds)
            {
                // Clips(..., 1)[0] takes the single clip, which carries no index suffix.
                Engine.RegisterResource("Sound/" + name, Clips("Sound/" + name, 1)[0]);
            }
        }

        // A character model (nodes the scripts look up, armour pieces, an Animation with the clips) and its root-motion twin.
        private static void Character(string name)
        {
            GameObject model = Engine.CreatePrefab("Characters/Models/" + name);
            Node(model, "Body").AddComponent<SkinnedMeshRenderer>();
            // The blank character has no arm to swing the weapon out: it holds it in front, within a creature's reach.
            Node(model, "WeaponRight", 0.3f, 0.2f, 0.6f);
            Nodes(model, "WeaponLeft", "Shadow", "Dummy Shadow L", "Dummy Shadow R");
            Node(model, "LifeBar", 0f, 2f, 0f);
            Node(model, "CameraPoint", 0f, 1.5f, 0f);
            foreach (string armor in _Armor)
            {
                Node(model, armor).AddComponent<MeshRenderer>();
            }
            // The _Position twin gets no nodes or armour, only an Animation with the same clips as
            // the model.
            GameObject position = Engine.CreatePrefab("Characters/Models/" + name + "_Position");
            foreach (GameObject go in new[] { model, position })
            {
                Animation animation = go.AddComponent<Animation>();
                foreach (string clip in _PlayerClips)
                {
                    // Each entry is "name frames": e.g. "attack0_1_2 20" gives a clip of 20 *
                    // AnimTimeFrame = 20/30, about 0.667 s; an entry without a space or with a
                    // non-numeric count makes the index or int.Parse throw.
                    string[] nameFrames = clip.Split(' ');
                    Engine.AddClip(animation, nameFrames[0], int.Parse(nameFrames[1]) * Utils.AnimTimeFrame);
                }
            }
        }

        /// <summary>
        /// Registers a blank texture of the given size at the path, named with the path's last
        /// segment, e.g. Loading/Splash is named Splash.
        /// </summary>
        private static void Texture(string path, int width, int height)
        {
            Texture2D texture = new Texture2D(width, height);
            texture.name = System.IO.Path.GetFileName(path);
            Engine.RegisterResource(path, texture);
        }

        /// <summary>
        /// Makes count blank clips named after the path's last segment, with the index appended
        /// only when count &gt; 1; a count of 0 gives an empty array.
        /// </summary>
        private static AudioClip[] Clips(string name, int count)
        {
            AudioClip[] clips = new AudioClip[count];
            for (int i = 0; i < count; i++)
            {
                clips[i] = new AudioClip();
                clips[i].name = System.IO.Path.GetFileName(name) + (count > 1 ? i.ToString() : string.Empty);
            }
            return clips;
        }
    }
}
