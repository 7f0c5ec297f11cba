// The Tutorial scene: the plain level with the tutorial's own activators in place of its two, one at each highlighted point
// (Points/Point1..Point5) with the waves the steps spawn: none, a mob, mobs for the charge, the mini boss by the barrel, the big battle.
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static class TutorialScene
    {
        public static void Build()
        {
            Level.Build("Tutorial");
            foreach (string plain in new[] { "SpawnActivator", "SpawnActivatorLast" })
            {
                GameObject go = GameObject.Find(plain);
                go.SetActive(false);
                Object.Destroy(go);
            }
            GameObject points = Node(null, "Points");
            float[] at = { -9f, -3f, 5f, 20f, 30f };
            for (int i = 0; i < at.Length; i++)
            {
                Node(points, "Point" + (i + 1), 0f, 0f, at[i]).AddComponent<MeshRenderer>();
            }
            Level.Activator("TutorialActivator1", at[0], null, null);
            Level.Activator("TutorialActivator2", at[1], null, null, Level.Spawn(1, "Womb", 0f, 3f));
            Level.Activator("TutorialActivator3", at[2], null, null, Level.Spawn(1, "Womb", -3f, 9f), Level.Spawn(1, "Womb", 0f, 10f), Level.Spawn(1, "Womb", 3f, 9f));
            Level.Activator("TutorialActivator4", at[3], null, null, Level.Spawn(1, "MiniBoss", 0f, 27f));
            Level.Activator("TutorialActivator5", at[4], null, null, Level.Spawn(1, "Womb", -3f, 36f), Level.Spawn(1, "Womb", 3f, 36f));
        }
    }
}
