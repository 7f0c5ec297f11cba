// Stand-in for Unity's Behaviour and MonoBehaviour (UnityEngine): enabled, coroutines, Invoke, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs MonoBehaviour features for this engine. Setting enabled sends OnEnable or OnDisable
    /// once the behaviour has awoken on an active, non-asset object. Coroutines advance one step at
    /// a time through Coroutine.Step, and Ready tells whether the value each one last yielded is
    /// satisfied. Invoke timers are queued in Engine._Invokes.
    /// </summary>
    public class Behaviour : Component
    {
        private bool _Enabled = true;
        [NonSerialized] internal bool _Awoken;
        [NonSerialized] internal bool _Started;

        public bool enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled == value)
                {
                    return;
                }
                _Enabled = value;
                if (_Awoken && !gameObject._IsAsset && gameObject.activeInHierarchy)
                {
                    Engine.Call(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine._Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine._Coroutines)
            {
                if (ReferenceEquals(c._Owner, this))
                {
                    c._Done = true;
                }
            }
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine._Invokes.Add(new Engine.PendingInvoke { Owner = this, Method = methodName, Time = Time.time + time, Rate = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            Engine._Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this) && i.Method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine._Invokes.Exists(i => ReferenceEquals(i.Owner, this) && i.Method == methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _Seconds;

        public WaitForSeconds(float seconds)
        {
            _Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool _Done;

        public bool isDone
        {
            get { return _Done; }
        }

        /// <summary>
        /// Jumps straight from 0 to 1 when done, whereas Unity reports values in between while an
        /// operation loads.
        /// </summary>
        public float progress
        {
            get { return _Done ? 1f : 0f; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _Owner;
        internal readonly IEnumerator _Routine;
        internal bool _Done;
        internal object _Wait;
        internal float _WakeTime;
        internal int _StepFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _Owner = owner;
            _Routine = routine;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (_Wait is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (_Wait is WaitForSeconds)
            {
                return Time.time >= _WakeTime;
            }
            if (_Wait is Coroutine nested)
            {
                return nested._Done;
            }
            if (_Wait is AsyncOperation op)
            {
                return op._Done;
            }
            return Time.frameCount > _StepFrame;
        }

        internal void Step()
        {
            _StepFrame = Time.frameCount;
            bool more;
            try
            {
                more = _Routine.MoveNext();
            }
            catch (Exception e)
            {
                _Done = true;
                Debug.LogException(e);
                return;
            }
            if (!more)
            {
                _Done = true;
                Coroutine parent = Engine._Coroutines.Find(c => c._Wait == this && !c._Done);
                if (parent != null)
                {
                    parent.Step();
                }
                return;
            }
            _Wait = _Routine.Current;
            if (_Wait is WaitForSeconds w)
            {
                _WakeTime = Time.time + w._Seconds;
            }
        }
    }
}
