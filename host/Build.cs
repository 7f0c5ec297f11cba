// Small helpers the host builds its scenes and prefabs with: named nodes, NGUI widgets, GUIEvent buttons.
using UnityEngine;

namespace Host
{
    public static class Build
    {
        public static GameObject Receiver;

        public static GameObject Node(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent.transform;
            }
            return go;
        }

        public static GameObject Node(GameObject parent, string name, float x, float y, float z)
        {
            GameObject go = Node(parent, name);
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        public static void Nodes(GameObject parent, params string[] names)
        {
            foreach (string name in names)
            {
                Node(parent, name);
            }
        }

        public static UILabel Label(GameObject parent, string name)
        {
            return Node(parent, name).AddComponent<UILabel>();
        }

        public static void Labels(GameObject parent, params string[] names)
        {
            foreach (string name in names)
            {
                Label(parent, name);
            }
        }

        public static UISprite Picture(GameObject parent, string name)
        {
            return Node(parent, name).AddComponent<UISprite>();
        }

        public static void Pictures(GameObject parent, params string[] names)
        {
            foreach (string name in names)
            {
                Picture(parent, name);
            }
        }

        // Sprites that show a state (locks, marks, toggles): their art named after their node, so `screen` shows them.
        public static void Marks(GameObject parent, params string[] names)
        {
            foreach (string name in names)
            {
                Picture(parent, name).spriteName = name;
            }
        }

        // A tappable NGUI sprite: collider and GUIEvent sending the handler to Receiver; named after the handler without "On" unless given a name.
        public static GameObject Button(GameObject parent, string handler, string name = null)
        {
            return Tap(Picture(parent, name ?? handler.Substring(2)).gameObject, handler);
        }

        public static GameObject Tap(GameObject go, string handler)
        {
            go.AddComponent<BoxCollider>();
            GUIEvent e = go.AddComponent<GUIEvent>();
            e.Receiver = Receiver;
            e.Method = handler;
            return go;
        }

        // Upgrade slots as the store, upgrade and disassemble panels show them.
        public static void UpgradeSlots(GameObject parent, string name)
        {
            GameObject node = Node(parent, name);
            Picture(node, "Upgrade_Empty");
            for (int i = 0; i < 10; i++)
            {
                Picture(node, "Upgrade_Type" + i);
            }
        }

        // A blank model: an object with a renderer and nothing to draw.
        public static GameObject Model(string path)
        {
            GameObject go = Engine.CreatePrefab(path);
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }
}
