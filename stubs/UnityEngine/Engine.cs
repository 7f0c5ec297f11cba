// Stand-in only (Unity has no such class): how the host plays the Unity player's part; the frame loop and object registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameStep = 1f / 30f;
        public static string ResourcesFolder = FindResources();
        public static string PrefsFolder = Directory.GetCurrentDirectory();
        public static Action<string> DefaultScene;
        public static readonly List<string> GuiTexts = new List<string>();
        public static string GuiClick;

        internal class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Rate;
        }

        internal static readonly List<GameObject> _Objects = new List<GameObject>();
        internal static readonly List<Behaviour> _Behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> _Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> _Invokes = new List<PendingInvoke>();
        internal static readonly List<string> _SceneNames = new List<string>();
        internal static readonly Dictionary<string, Object> _Resources = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Action> _SceneBuilders = new Dictionary<string, Action>();
        private static readonly List<KeyValuePair<Object, float>> _PendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _Methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static List<Component> _Deferred;
        private static string _PendingLevel;
        private static AsyncOperation _PendingOperation;

        private static string FindResources()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "src", "Assets", "Resources");
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets", "Resources");
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!_SceneBuilders.ContainsKey(name))
            {
                _SceneNames.Add(name);
            }
            _SceneBuilders[name] = build;
        }

        public static GameObject CreatePrefab(string path)
        {
            var go = new GameObject(Path.GetFileName(path), true);
            go._IsAsset = true;
            _Resources[path] = go;
            return go;
        }

        public static void RegisterResource(string path, Object asset)
        {
            _Resources[path] = asset;
        }

        public static AnimationState AddClip(Animation animation, string name, float length)
        {
            var clip = new AnimationClip();
            clip.name = name;
            clip._Length = length;
            animation.AddClip(clip, name);
            return animation[name];
        }

        public static void LoadLevel(string nameOrNull)
        {
            _PendingLevel = nameOrNull ?? (_SceneNames.Count > 0 ? _SceneNames[0] : null);
            DoLevelLoad();
        }

        public static void SetTouch(Vector2? position)
        {
            Input._Down = position.HasValue;
            if (position.HasValue)
            {
                Input._Position = position.Value;
            }
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return _Objects.FindAll(go => !go._Destroyed);
        }

        public static void Seed(int seed)
        {
            Random._Generator = new System.Random(seed);
        }

        public static void Step()
        {
            DoLevelLoad();
            Time._Frame++;
            // Every frame lasts exactly FrameStep of game time, scaled by timeScale, however long
            // the host takes; Unity measures each real frame.
            Time._DeltaTime = FrameStep * Time.timeScale;
            Time._Time += Time._DeltaTime;
            Time._RealTime += FrameStep;
            Input.NextFrame();
            // Physics is given one step per frame with the frame's delta, and FixedUpdate is never
            // called, unlike Unity's fixed-rate physics loop.
            Physics.Simulate(Time._DeltaTime);
            foreach (Behaviour b in _Behaviours.ToArray())
            {
                if (!b._Started && b._Awoken && Runs(b))
                {
                    b._Started = true;
                    object result = Call(b, "Start");
                    if (result is System.Collections.IEnumerator routine)
                    {
                        ((MonoBehaviour)b).StartCoroutine(routine);
                    }
                }
            }
            CallAll("Update");
            ResumeCoroutines(false);
            RunInvokes();
            Animation.AdvanceAll(Time._DeltaTime);
            CallAll("LateUpdate");
            Network.SerializeViews();
            GuiTexts.Clear();
            // OnGUI runs once per frame here, while Unity calls it once per GUI event, often
            // several times a frame.
            CallAll("OnGUI");
            ResumeCoroutines(true);
            foreach (var pending in _PendingDestroys.ToArray())
            {
                if (pending.Value <= Time._Time)
                {
                    _PendingDestroys.Remove(pending);
                    if (pending.Key != null)
                    {
                        DestroyNow(pending.Key);
                    }
                }
            }
            DoLevelLoad();
        }

        private static bool Runs(Behaviour b)
        {
            return !b._Destroyed && b._Awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void CallAll(string message)
        {
            foreach (Behaviour b in _Behaviours.ToArray())
            {
                if (b._Started && Runs(b))
                {
                    Call(b, message);
                }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in _Coroutines.ToArray())
            {
                if (c._Done)
                {
                    continue;
                }
                if (c._Owner._Destroyed || !c._Owner.gameObject.activeInHierarchy)
                {
                    c._Done = true;
                }
                else if (c.Ready(endOfFrame))
                {
                    c.Step();
                }
            }
            _Coroutines.RemoveAll(c => c._Done);
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke i in _Invokes.ToArray())
            {
                if (i.Owner._Destroyed)
                {
                    _Invokes.Remove(i);
                    continue;
                }
                if (i.Time > Time._Time || !_Invokes.Contains(i))
                {
                    continue;
                }
                if (i.Rate > 0f)
                {
                    i.Time += i.Rate;
                }
                else
                {
                    _Invokes.Remove(i);
                }
                if (i.Owner.gameObject.activeInHierarchy)
                {
                    Call(i.Owner, i.Method);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int maxParameters = 1)
        {
            var key = (type, name, maxParameters);
            MethodInfo found;
            if (_Methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxParameters && (found == null || m.GetParameters().Length < found.GetParameters().Length))
                    {
                        found = m;
                    }
                }
            }
            _Methods[key] = found;
            return found;
        }

        internal static object Call(Component target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            return m == null ? null : Invoke(target, m, null, false);
        }

        internal static object Invoke(object target, MethodBase m, object arg, bool hasArg)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg)
        {
            bool received = false;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go._Components.ToArray())
                {
                    MethodInfo m = c is MonoBehaviour && !c._Destroyed ? FindMethod(c.GetType(), name) : null;
                    if (m != null)
                    {
                        received = true;
                        Invoke(c, m, arg, hasArg);
                    }
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        internal static void SendToBehaviours(GameObject go, string name, object arg)
        {
            foreach (Component c in go._Components.ToArray())
            {
                if (c is MonoBehaviour b && b._Awoken && !b._Destroyed)
                {
                    MethodInfo m = FindMethod(c.GetType(), name);
                    if (m != null)
                    {
                        Invoke(c, m, arg, true);
                    }
                }
            }
        }

        internal static void AddToScene(GameObject go)
        {
            _Objects.Add(go);
        }

        internal static void MakeAsset(GameObject go)
        {
            go._IsAsset = true;
            _Objects.Remove(go);
            foreach (Component c in go._Components)
            {
                if (c is Behaviour b)
                {
                    _Behaviours.Remove(b);
                }
            }
            foreach (Transform child in go.transform._Children)
            {
                MakeAsset(child.gameObject);
            }
        }

        internal static void ComponentCreated(Component c)
        {
            if (c is Behaviour b)
            {
                _Behaviours.Add(b);
                if (_Deferred != null)
                {
                    _Deferred.Add(b);
                }
                else if (c.gameObject.activeInHierarchy)
                {
                    Awake(b);
                }
            }
        }

        private static void Awake(Behaviour b)
        {
            if (b._Awoken || b._Destroyed || b.gameObject._IsAsset)
            {
                return;
            }
            b._Awoken = true;
            Call(b, "Awake");
            if (b.enabled && !b._Destroyed && b.gameObject.activeInHierarchy)
            {
                Call(b, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go._Components.ToArray())
            {
                if (c is Behaviour b && !b._Destroyed)
                {
                    if (nowActive && !b._Awoken)
                    {
                        if (_Deferred == null)
                        {
                            Awake(b);
                        }
                        else if (!_Deferred.Contains(b))
                        {
                            _Deferred.Add(b);
                        }
                    }
                    else if (b._Awoken && b.enabled)
                    {
                        Call(b, nowActive ? "OnEnable" : "OnDisable");
                    }
                }
            }
            if (!nowActive)
            {
                foreach (Coroutine c in _Coroutines)
                {
                    if (c._Owner.gameObject == go)
                    {
                        c._Done = true;
                    }
                }
            }
            foreach (Transform child in go.transform._Children.ToArray())
            {
                if (child.gameObject._ActiveSelf)
                {
                    ActivationChanged(child.gameObject, nowActive);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            _PendingDestroys.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform._Children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go._Components.ToArray())
                {
                    DestroyComponent(c);
                }
                if (go.transform._Parent != null)
                {
                    go.transform._Parent._Children.Remove(go.transform);
                }
                go._Destroyed = true;
                _Objects.Remove(go);
                if (go._IsAsset)
                {
                    foreach (var pair in new List<KeyValuePair<string, Object>>(_Resources))
                    {
                        if (ReferenceEquals(pair.Value, go))
                        {
                            _Resources.Remove(pair.Key);
                        }
                    }
                }
            }
            else if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c);
                c.gameObject._Components.Remove(c);
            }
            else if (!(obj is Transform))
            {
                obj._Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c._Destroyed)
            {
                return;
            }
            if (c is Behaviour b && b._Awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy)
                {
                    Call(b, "OnDisable");
                }
                Call(b, "OnDestroy");
            }
            c._Destroyed = true;
            if (c is Behaviour dead)
            {
                _Behaviours.Remove(dead);
            }
        }

        internal static void RequestLevel(string name, AsyncOperation operation)
        {
            _PendingLevel = name;
            _PendingOperation = operation;
        }

        private static void DoLevelLoad()
        {
            if (_PendingLevel == null)
            {
                return;
            }
            string name = _PendingLevel;
            AsyncOperation operation = _PendingOperation;
            _PendingLevel = null;
            _PendingOperation = null;
            foreach (GameObject go in _Objects.ToArray())
            {
                if (!go._Destroyed && go.transform._Parent == null && !go._KeepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            if (!_SceneNames.Contains(name) && DefaultScene != null)
            {
                _SceneNames.Add(name);
            }
            Application._LoadedLevelName = name;
            Application._LoadedLevel = _SceneNames.IndexOf(name);
            _Deferred = new List<Component>();
            try
            {
                Action build;
                if (_SceneBuilders.TryGetValue(name, out build))
                {
                    build();
                }
                else if (DefaultScene != null)
                {
                    DefaultScene(name);
                }
                else
                {
                    // By now the old scene's root objects are destroyed and this name is recorded
                    // as loaded, with loadedLevel -1; Unity logs this error but keeps the current
                    // scene.
                    Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                }
            }
            finally
            {
                List<Component> deferred = _Deferred;
                _Deferred = null;
                foreach (Component c in deferred)
                {
                    if (c is Behaviour b && !b._Destroyed && b.gameObject.activeInHierarchy)
                    {
                        Awake(b);
                    }
                }
            }
            if (operation != null)
            {
                operation._Done = true;
            }
        }
    }
}
