// The assets the in-level scripts load: creatures and their models, ragdolls, effects, bonuses, and the path-finding map (blank art).
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// Registers the level's assets as engine prefabs and resources under the paths the in-level
    /// scripts load: effects, materials, bonus models, creatures and ragdolls. Creature assembles
    /// each kind's prefab, together with a model prefab and a _Position prefab that share one set
    /// of animation clips. Map is separate: Level.Build calls it once the layout exists. It turns
    /// the floor bounds and obstacle boxes into a binary cell grid, registered as
    /// PFS/&lt;level&gt;.
    /// </summary>
    public static class LevelPrefabs
    {
        /// <summary>
        /// Effects made as bare prefabs with no renderer.
        /// </summary>
        private static readonly string[] _Effects =
        {
            "On hit", "On hit2", "On hit3", "Magus Staff Efect", "Super Hit Flame", "LevelUpEffect", "Coins", "Life Effect", "Rage Effect",
            "Destroy Soul", "Frozen", "FrozenHit", "FrozenDeath",
        };

        /// <summary>
        /// Effects that get a mesh renderer with a shader-less material.
        /// </summary>
        private static readonly string[] _Shown = { "Arrow", "Destroy", "Barrel Destroy Effect", "BossGround" };

        public static void Register()
        {
            foreach (string name in _Effects)
            {
                Engine.CreatePrefab("Effects/" + name);
            }
            foreach (string name in _Shown)
            {
                Model("Effects/" + name).sharedMaterial = new Material((Shader)null);
            }
            foreach (string name in new[] { "Magus Cast Effect", "Lightning Cast Effect" })
            {
                Engine.CreatePrefab("Effects/" + name).AddComponent<ParticleEmitter>();
            }
            // The target cast effect gets a Magus Cast Effect01 child and a 106-frame prepare
            // clip. The strike clip is its default clip but does not play automatically.
            GameObject target = Engine.CreatePrefab("Effects/MageCastEffectOnTarget");
            Node(target, "Magus Cast Effect01");
            Animation lightning = target.AddComponent<Animation>();
            Engine.AddClip(lightning, "mage_attack_prepare", 106 * Utils.AnimTimeFrame);
            lightning.clip = Engine.AddClip(lightning, "mage_attack_strike", 0.5f).clip;
            lightning.playAutomatically = false;
            Engine.RegisterResource("Effects/Ice", new Material((Shader)null) { name = "Ice" });
            Engine.RegisterResource("Materials/BarrelHighlight", new Material((Shader)null) { name = "BarrelHighlight" });
            // One bonus model for each name in Bonus.Reward, so a new reward value gets its model
            // here.
            foreach (string name in System.Enum.GetNames(typeof(Bonus.Reward)))
            {
                Model("Bonuses/" + name);
            }

            // Attack distance is 1.5 for melee kinds and 8 for Archer and Mage; the last two
            // arguments are the attack clip's length and name.
            Creature("Womb", 1.5f, 1f, "attack").Zomby = true;
            Creature("Archer", 8f, 1f, "shoot").Ork = true;
            Creature("Mage", 8f, 4f, "cast").BaseWeapon = WeaponType.Staff;
            Creature("MiniBoss", 1.5f, 40 * Utils.AnimTimeFrame, "miniboss_attack").MiniBoss = true;
            Creature boss = Creature("BigBoss", 1.5f, 2f, "boss_attack");
            boss.BigBoss = true;
            boss.StartGroundEffect = 30;
            // Loads the BossGround prefab made in the _Shown loop above, so that loop must run
            // first.
            boss.GroundEffectPrefab = (GameObject)Resources.Load("Effects/BossGround");
            // Only Womb and Archer get ragdolls: a box collider lifted 0.5 and a body of mass 50.
            foreach (string kind in new[] { "Womb", "Archer" })
            {
                GameObject ragdoll = Model("Creatures/Ragdolls/" + kind).gameObject;
                ragdoll.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
                ragdoll.AddComponent<Rigidbody>().mass = 50f;
            }
        }

        // A creature kind: the prefab (controller, sound, the animation names, the creature, its death) and its model and root-motion twin.
        private static Creature Creature(string kind, float attackDistance, float attackLength, string attack)
        {
            GameObject go = Engine.CreatePrefab("Creatures/" + kind);
            go.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            go.AddComponent<SoundSystem>();
            // The animator's first attack name is the kind's attack clip; a NetworkView observes
            // the Creature.
            go.AddComponent<Animator>().DefDescr.AttackNames[0] = attack;
            Creature creature = go.AddComponent<Creature>();
            creature.AttackDistance = attackDistance;
            go.AddComponent<NetworkView>().observed = creature;
            go.AddComponent<DieManager>();

            GameObject model = Engine.CreatePrefab("Creatures/Models/" + kind);
            Node(model, "Body").AddComponent<SkinnedMeshRenderer>();
            Node(model, "LifeBar", 0f, 2.2f, 0f);
            Node(model, "CameraPoint", 0f, 2f, 4f);
            // Attack point 1 ahead and 1 up, scaled 1.5 on x and z.
            Node(model, "AttackPoint01", 0f, 1f, 1f).transform.localScale = new Vector3(1.5f, 1f, 1.5f);
            if (kind == "Mage")
            {
                Node(model, "Magus Cast").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                Nodes(model, "Magus Staff Effect01", "Magus Cast Effect01");
            }
            GameObject position = Engine.CreatePrefab("Creatures/Models/" + kind + "_Position");
            // The model and its _Position twin get the same clips: on_hit 0.5 s, death 1.5 s, the
            // others 1 s, and the attack at attackLength.
            foreach (GameObject m in new[] { model, position })
            {
                Animation animation = m.AddComponent<Animation>();
                foreach (string clip in new[] { "spawn", "idle", "walk", "on_hit", "death" })
                {
                    Engine.AddClip(animation, clip, clip == "on_hit" ? 0.5f : clip == "death" ? 1.5f : 1f);
                }
                Engine.AddClip(animation, attack, attackLength);
            }
            return creature;
        }

        private static MeshRenderer Model(string path)
        {
            return Build.Model(path).GetComponent<MeshRenderer>();
        }

        // The path-finding map in the binary shape PFSMap reads: cells of 1 x 1 over the floor, barred where an obstacle stands.
        public static void Map(string level, Bounds floor, List<Bounds> obstacles)
        {
            // The floor bounds are rounded outward: x -10..10 and z -20..40 give origin (-10, -20)
            // and 20 x 60 cells.
            int minX = Mathf.FloorToInt(floor.min.x), minY = Mathf.FloorToInt(floor.min.z);
            int sizeX = Mathf.CeilToInt(floor.max.x) - minX, sizeY = Mathf.CeilToInt(floor.max.z) - minY;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(minX);
            writer.Write(minY);
            writer.Write(sizeX);
            writer.Write(sizeY);
            // The two floats are the cell size, 1 x 1.
            writer.Write(1f);
            writer.Write(1f);
            // One byte per cell, x outer and z inner; the 20 x 60 floor writes 1200 bytes after
            // the header.
            for (int x = minX; x < minX + sizeX; x++)
            {
                for (int y = minY; y < minY + sizeY; y++)
                {
                    // Strict tests bar a cell only when an obstacle overlaps its interior; a box
                    // edge lying on a cell border leaves that cell free.
                    bool bar = obstacles.Exists(b => b.min.x < x + 1 && b.max.x > x && b.min.z < y + 1 && b.max.z > y);
                    writer.Write((byte)(bar ? PFSType.BAR : PFSType.FREE));
                }
            }
            Engine.RegisterResource("PFS/" + level, new TextAsset(stream.ToArray()));
        }
    }
}
