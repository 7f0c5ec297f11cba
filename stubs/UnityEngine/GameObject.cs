// Stand-in for Unity's GameObject and Component (UnityEngine): components, activation, tags, layers, lookups, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        internal bool _ActiveSelf = true;
        internal bool _IsAsset;
        internal bool _KeepOnLoad;
        private int _Layer;
        private string _Tag = "Untagged";

        public GameObject(string name) : this(name, false)
        {
            Engine.AddToScene(this);
        }

        internal GameObject(string name, bool unregistered)
        {
            this.name = name;
            var t = new Transform();
            t._GameObject = this;
            _Components.Add(t);
        }

        public Transform transform
        {
            get { return (Transform)_Components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return _Layer; }
            // Any int is stored here, including values outside 0 to 31, unlike Unity, which
            // accepts only layers 0 to 31 and reports an error for any other value.
            set { _Layer = value; }
        }

        public string tag
        {
            get { return _Tag; }
            // Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
            // defined in the project's tag list.
            set { _Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return _Tag == tag;
        }

        public bool activeSelf
        {
            get { return _ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform._Parent;
                return _ActiveSelf && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _ActiveSelf = value;
            if (was != activeInHierarchy)
            {
                Engine.ActivationChanged(this, !was);
            }
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (Transform child in transform._Children.ToArray())
            {
                child.gameObject.SetActiveRecursively(state);
            }
            SetActive(state);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._GameObject = this;
            _Components.Add(c);
            Serializer.SetDefaults(c, 0);
            if (!_IsAsset)
            {
                Engine.ComponentCreated(c);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _Components)
            {
                if (type.IsInstanceOfType(c) && !c._Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component[] GetComponents(Type type)
        {
            return _Components.FindAll(c => type.IsInstanceOfType(c) && !c._Destroyed).ToArray();
        }

        public T[] GetComponents<T>() where T : Component
        {
            return Array.ConvertAll(GetComponents(typeof(T)), c => (T)c);
        }

        public Component GetComponentInChildren(Type type)
        {
            Component[] all = GetComponentsInChildren(type, false);
            return all.Length > 0 ? all[0] : null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponentInChildren(typeof(T)) as T;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform._Children)
            {
                child.gameObject.CollectInChildren(type, includeInactive, found);
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject go in Engine._Objects)
                {
                    if (go.transform._Parent == null && go.name == parts[0] && go.activeInHierarchy)
                    {
                        Transform t = go.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            return Engine._Objects.Find(go => !go._Destroyed && go.name == name && go.activeInHierarchy);
        }

        public void SendMessage(string methodName)
        {
            Engine.Send(this, methodName, null, false);
        }

        public void SendMessage(string methodName, object value)
        {
            Engine.Send(this, methodName, value, true);
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _GameObject;

        public GameObject gameObject
        {
            get { return _GameObject; }
        }

        public Transform transform
        {
            get { return _GameObject.transform; }
        }

        public override string name
        {
            get { return _GameObject.name; }
            set { _GameObject.name = value; }
        }

        internal virtual void CopiedFrom(Component source)
        {
        }

        public T GetComponent<T>() where T : Component { return _GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return _GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return _GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return _GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName) { _GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _GameObject.SendMessage(methodName, value); }

        public Renderer renderer { get { return _GameObject.renderer; } }
        public Collider collider { get { return _GameObject.collider; } }
        public Rigidbody rigidbody { get { return _GameObject.rigidbody; } }
        public Animation animation { get { return _GameObject.animation; } }
        public Camera camera { get { return _GameObject.camera; } }
        public AudioSource audio { get { return _GameObject.audio; } }
        public NetworkView networkView { get { return _GameObject.networkView; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
