// Stand-in for Unity's Transform (UnityEngine): the hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores only local position, rotation and scale, deriving world values by walking up the
    /// parent chain on each read; world setters convert back into the parent's space, and a
    /// division by a zero scale gives zero. SetParent keeps the world pose when asked, makes the
    /// child an asset under an asset parent, and tells Engine when the object's active-in-hierarchy
    /// state changes.
    /// </summary>
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _Parent;
        [NonSerialized] internal readonly List<Transform> _Children = new List<Transform>();
        [NonSerialized] internal Vector3 _LocalPosition;
        [NonSerialized] internal Quaternion _LocalRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 _LocalScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return _LocalPosition; }
            set { _LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _LocalRotation; }
            set { _LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _LocalScale; }
            set { _LocalScale = value; }
        }

        public Vector3 position
        {
            get { return _Parent == null ? _LocalPosition : _Parent.TransformPoint(_LocalPosition); }
            set { _LocalPosition = _Parent == null ? value : _Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _Parent == null ? _LocalRotation : _Parent.rotation * _LocalRotation; }
            set { _LocalRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return _Parent == null ? _LocalScale : Vector3.Scale(_Parent.lossyScale, _LocalScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Transform parent
        {
            get { return _Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == _Parent)
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (_Parent != null)
            {
                _Parent._Children.Remove(this);
            }
            _Parent = newParent;
            if (newParent != null)
            {
                newParent._Children.Add(this);
                if (newParent.gameObject._IsAsset && !gameObject._IsAsset)
                {
                    Engine.MakeAsset(gameObject);
                }
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                _LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (!gameObject._IsAsset && wasActive != gameObject.activeInHierarchy)
            {
                Engine.ActivationChanged(gameObject, !wasActive);
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public Transform root
        {
            get { return _Parent == null ? this : _Parent.root; }
        }

        public int childCount
        {
            get { return _Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return _Children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return _Children.ToArray().GetEnumerator();
        }

        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                current = current._Children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._Parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _LocalRotation * Vector3.Scale(_LocalScale, p) + _LocalPosition;
            return _Parent == null ? local : _Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _Parent == null ? p : _Parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_LocalRotation) * (inParent - _LocalPosition);
            return new Vector3(Div(v.x, _LocalScale.x), Div(v.y, _LocalScale.y), Div(v.z, _LocalScale.z));
        }

        public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulerAngles);
            if (relativeTo == Space.Self)
            {
                _LocalRotation = _LocalRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(x, y, z), relativeTo);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }
    }
}
