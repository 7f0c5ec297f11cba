// Stand-in for Unity's legacy Animation (UnityEngine): named clip states advanced with game time; nothing is skinned.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public class AnimationClip : Object
    {
        internal float _Length;
        public WrapMode wrapMode;

        public float length
        {
            get { return _Length; }
        }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        public float time;
        public float weight;
        public bool enabled;
        public int layer;
        public WrapMode wrapMode;

        public float length
        {
            get { return clip.length; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal void Stop()
        {
            enabled = false;
            time = 0f;
            weight = 0f;
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [NonSerialized] private List<AnimationState> _States = new List<AnimationState>();
        [NonSerialized] private readonly List<string> _Queue = new List<string>();

        public AnimationState this[string name]
        {
            get { return _States.Find(s => s.name == name); }
        }

        public bool isPlaying
        {
            get { return _States.Exists(s => s.enabled); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = this[newName];
            if (state == null)
            {
                state = new AnimationState { name = newName };
                _States.Add(state);
            }
            state.clip = clip;
            state.wrapMode = clip.wrapMode;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in _States)
            {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
                {
                    other.Stop();
                }
            }
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            // fadeLength is ignored: the clip switches at once, where Unity blends the weights
            // over that time.
            Play(animation, mode);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = this[animation];
            if (state != null)
            {
                if (queue == QueueMode.PlayNow || !isPlaying)
                {
                    Play(animation, mode);
                }
                else
                {
                    // Unity queues a copy of the state and returns that copy; here the name is
                    // queued and the clip's own state is returned.
                    _Queue.Add(animation);
                }
            }
            return state;
        }

        public void Stop()
        {
            _Queue.Clear();
            foreach (AnimationState state in _States)
            {
                state.Stop();
            }
        }

        private void OnEnable()
        {
            if (playAutomatically && clip != null)
            {
                if (this[clip.name] == null)
                {
                    AddClip(clip, clip.name);
                }
                Play(clip.name);
            }
        }

        internal override void CopiedFrom(Component source)
        {
            foreach (AnimationState s in ((Animation)source)._States)
            {
                _States.Add(new AnimationState { name = s.name, clip = s.clip, speed = s.speed, time = s.time, weight = s.weight, enabled = s.enabled, layer = s.layer, wrapMode = s.wrapMode });
            }
        }

        internal static void AdvanceAll(float dt)
        {
            foreach (GameObject go in Engine._Objects.ToArray())
            {
                Animation a = go.activeInHierarchy ? go.GetComponent<Animation>() : null;
                if (a != null && a.enabled)
                {
                    a.Advance(dt);
                }
            }
        }

        private void Advance(float dt)
        {
            foreach (AnimationState state in _States)
            {
                if (!state.enabled)
                {
                    continue;
                }
                state.time += dt * state.speed;
                WrapMode mode = state.wrapMode == WrapMode.Default ? wrapMode : state.wrapMode;
                if ((mode == WrapMode.Default || mode == WrapMode.Once) && (state.time >= state.length || state.time < 0f))
                {
                    state.Stop();
                }
            }
            if (_Queue.Count > 0 && !isPlaying)
            {
                string next = _Queue[0];
                _Queue.RemoveAt(0);
                Play(next);
            }
        }
    }
}
