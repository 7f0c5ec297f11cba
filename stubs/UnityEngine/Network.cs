// Stand-in for Unity's legacy networking (UnityEngine): a server on this machine only; RPCs run locally, state is serialized into a write-only BitStream; each Instantiate, Destroy, RPC and a view's first serialization is logged.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs legacy networking as a lone local server. RPC uses reflection to find methods marked
    /// with the RPC attribute on the object's MonoBehaviours and calls them, adding a
    /// NetworkMessageInfo when the method takes one extra parameter. SerializeViews calls
    /// OnSerializeNetworkView on observed scripts with a write-only BitStream.
    /// </summary>
    public enum NetworkPeerType
    {
        Disconnected,
        Server
    }

    public enum NetworkConnectionError
    {
        NoError = 0
    }

    public enum RPCMode
    {
        Others = 1,
        All = 2,
        OthersBuffered = 5
    }

    public enum NetworkStateSynchronization
    {
        Off,
        ReliableDeltaCompressed
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute
    {
    }

    public struct NetworkViewID
    {
        internal int _Id;

        /// <summary>
        /// True for any nonzero id, so every view allocated here counts as this peer's; Unity's
        /// isMine reports whether this peer owns the view.
        /// </summary>
        public bool isMine
        {
            get { return _Id != 0; }
        }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a._Id == b._Id; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a._Id != b._Id; }
        public override bool Equals(object other) { return other is NetworkViewID id && id._Id == _Id; }
        public override int GetHashCode() { return _Id; }
        public override string ToString() { return "AllocatedID: " + _Id; }
    }

    public struct NetworkMessageInfo
    {
        public double timestamp;
        public NetworkView networkView;
    }

    public class BitStream
    {
        internal readonly List<object> _Written = new List<object>();

        /// <summary>
        /// Always false, so scripts only ever take their writing branch; in Unity a stream is
        /// reading when state arrives from a peer.
        /// </summary>
        public bool isReading { get { return false; } }

        public void Serialize(ref int value) { _Written.Add(value); }
        public void Serialize(ref float value) { _Written.Add(value); }
        public void Serialize(ref Vector3 value) { _Written.Add(value); }
        public void Serialize(ref Quaternion value) { _Written.Add(value); }
    }

    public class NetworkView : Behaviour
    {
        private static int _LastId;
        [NonSerialized] internal bool _Serialized;
        public Component observed;
        public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        public int group;
        [NonSerialized] private NetworkViewID _ViewId = new NetworkViewID { _Id = ++_LastId };

        public NetworkViewID viewID
        {
            get { return _ViewId; }
            set { _ViewId = value; }
        }

        public bool isMine
        {
            get { return _ViewId.isMine; }
        }

        public static NetworkView Find(NetworkViewID viewID)
        {
            foreach (NetworkView view in FindObjectsOfType<NetworkView>())
            {
                if (view._ViewId == viewID)
                {
                    return view;
                }
            }
            return null;
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            Debug.Log("Network: RPC " + name + " " + mode + " on " + gameObject.name);
            if (mode == RPCMode.Others || mode == RPCMode.OthersBuffered)
            {
                return;
            }
            var info = new NetworkMessageInfo { timestamp = Time.realtimeSinceStartup, networkView = this };
            bool found = false;
            foreach (Component c in gameObject._Components.ToArray())
            {
                for (Type t = c is MonoBehaviour ? c.GetType() : null; t != null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.IsDefined(typeof(RPC), true))
                        {
                            found = true;
                            object[] callArgs = args;
                            if (m.GetParameters().Length == args.Length + 1)
                            {
                                callArgs = new object[args.Length + 1];
                                args.CopyTo(callArgs, 0);
                                callArgs[args.Length] = info;
                            }
                            try
                            {
                                m.Invoke(c, callArgs);
                            }
                            catch (TargetInvocationException e)
                            {
                                Debug.LogException(e.InnerException);
                            }
                        }
                    }
                }
            }
            if (!found)
            {
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
            }
        }
    }

    public static class Network
    {
        private static NetworkPeerType _PeerType = NetworkPeerType.Disconnected;

        public static bool isServer { get { return _PeerType == NetworkPeerType.Server; } }

        /// <summary>
        /// Ignores every argument, opens no socket and always returns NoError, whereas Unity starts
        /// a real server listening on the port.
        /// </summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            _PeerType = NetworkPeerType.Server;
            return NetworkConnectionError.NoError;
        }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            Debug.Log("Network: Instantiate " + prefab.name);
            Object copy = Object.Instantiate(prefab, position, rotation);
            GameObject go = copy as GameObject ?? ((Component)copy).gameObject;
            foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>(true))
            {
                view.group = group;
            }
            return copy;
        }

        public static void Destroy(GameObject gameObject)
        {
            Debug.Log("Network: Destroy " + gameObject.name);
            Object.Destroy(gameObject);
        }

        internal static void SerializeViews()
        {
            if (_PeerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            foreach (NetworkView view in Object.FindObjectsOfType<NetworkView>())
            {
                MonoBehaviour observed = view.observed as MonoBehaviour;
                MethodInfo m = observed != null && view.enabled && view.stateSynchronization != NetworkStateSynchronization.Off
                    ? Engine.FindMethod(observed.GetType(), "OnSerializeNetworkView", 2) : null;
                if (m != null && observed.gameObject.activeInHierarchy)
                {
                    var info = new NetworkMessageInfo { timestamp = Time.realtimeSinceStartup, networkView = view };
                    try
                    {
                        var stream = new BitStream();
                        m.Invoke(observed, new object[] { stream, info });
                        if (!view._Serialized)
                        {
                            view._Serialized = true;
                            Debug.Log("Network: OnSerializeNetworkView " + observed.name + " wrote " + stream._Written.Count + " values");
                        }
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                }
            }
        }
    }
}
