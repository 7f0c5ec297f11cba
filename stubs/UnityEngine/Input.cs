// Stand-in for Unity's Input (UnityEngine): one finger fed by Engine.SetTouch, mirrored as mouse button 0.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static bool _Down;
        internal static Vector2 _Position;
        private static bool _WasDown;
        private static Vector2 _LastPosition;
        private static Touch[] _Touches = new Touch[0];
        private static TouchPhase _Phase;

        internal static void NextFrame()
        {
            if (_Down || _WasDown)
            {
                _Phase = !_WasDown ? TouchPhase.Began : !_Down ? TouchPhase.Ended : _Position != _LastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
                _Touches = new[] { new Touch { fingerId = 0, position = _Position, phase = _Phase } };
            }
            else
            {
                _Touches = new Touch[0];
            }
            _WasDown = _Down;
            _LastPosition = _Position;
        }

        public static Touch[] touches
        {
            get { return (Touch[])_Touches.Clone(); }
        }

        public static Vector3 mousePosition
        {
            get { return _Position; }
        }

        /// <summary>
        /// Only button 0 can ever be down in this stub, because the single finger drives it;
        /// buttons 1 and 2 always give false, whereas Unity reports the real mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button)
        {
            return button == 0 && _Touches.Length > 0 && _Phase != TouchPhase.Ended;
        }
    }
}
