// Stand-in for the Unity engine's input, screen and camera (plain, not the real engine): Input fed by the host
// (mouse, touches, keys), the location service read from GAME_LOCATION, Screen, Camera.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { Escape }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
    }

    public static class Input
    {
        static Vector3 _mouse;
        static bool _held, _down, _up;
        static Touch[] _touches = new Touch[0];
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        static readonly LocationService _location = new LocationService();

        /// <summary>Host API: the mouse (left button) at a screen position in pixels, origin bottom-left.</summary>
        public static void SetMouse(Vector3 screenPosition, bool pressed)
        {
            _mouse = screenPosition;
            if (pressed && !_held) _down = true;
            if (!pressed && _held) _up = true;
            _held = pressed;
        }
        /// <summary>Host API: the touches reported from now until changed.</summary>
        public static void SetTouches(params Touch[] touches) { _touches = touches ?? new Touch[0]; }
        /// <summary>Host API: GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) { _keys.Add(key); }

        public static Vector3 mousePosition { get { return _mouse; } }
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always give false, while Unity reports the
        /// right and middle buttons too.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && _held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }
        public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key); }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static LocationService location { get { return _location; } }

        internal static void EndFrame() { _down = _up = false; _keys.Clear(); }
        internal static void Reset()
        {
            _mouse = new Vector3(0f, 0f, 0f); _held = _down = _up = false;
            _touches = new Touch[0]; _keys.Clear(); _location.Stop();
        }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        readonly float _lat, _lon;
        internal LocationInfo(float lat, float lon) { _lat = lat; _lon = lon; }
        public float latitude { get { return _lat; } }
        public float longitude { get { return _lon; } }
    }

    /// <summary>Position from GAME_LOCATION ("lat,lon"); unset = not enabled by the user.</summary>
    public class LocationService
    {
        LocationServiceStatus _status;
        LocationInfo _data;
        int _startFrame;

        static string Setting { get { return Environment.GetEnvironmentVariable("GAME_LOCATION"); } }
        public bool isEnabledByUser { get { return !string.IsNullOrEmpty(Setting); } }
        public LocationServiceStatus status { get { return _status; } }
        public LocationInfo lastData { get { return _data; } }
        public void Start() { _status = LocationServiceStatus.Initializing; _startFrame = Engine.frameCount; }
        public void Stop() { _status = LocationServiceStatus.Stopped; }

        internal void Tick()
        {
            if (_status != LocationServiceStatus.Initializing || Engine.frameCount <= _startFrame) return;
            var parts = (Setting ?? "").Split(',');
            float lat, lon;
            var inv = CultureInfo.InvariantCulture;
            if (parts.Length == 2 && float.TryParse(parts[0].Trim(), NumberStyles.Float, inv, out lat)
                && float.TryParse(parts[1].Trim(), NumberStyles.Float, inv, out lon))
            {
                _data = new LocationInfo(lat, lon);
                _status = LocationServiceStatus.Running;
            }
            else _status = LocationServiceStatus.Failed;
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = 1;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720 and nothing changes it, while Unity reports the
        /// actual size of the screen or window.
        /// </summary>
        static int _w = 1280, _h = 720;
        public static int width { get { return _w; } }
        public static int height { get { return _h; } }
        public static int sleepTimeout { get; set; }
    }

    /// <summary>Orthographic camera; ScreenToWorldPoint honours position, rotation, size and Screen size.</summary>
    public sealed class Camera : Behaviour
    {
        float _size = 5f;
        public float orthographicSize { get { return _size; } set { _size = value; } }

        /// <summary>The first enabled Camera on an active scene object.</summary>
        public static Camera main
        {
            // Any enabled camera on an active object qualifies, taken in component order, while
            // Unity's Camera.main returns only a camera tagged MainCamera.
            get
            {
                foreach (var c in Engine.components)
                {
                    var cam = c as Camera;
                    if (cam != null && !cam.destroyed && cam.enabled && cam.go.activeInHierarchy) return cam;
                }
                return null;
            }
        }

        /// <summary>
        /// This always maps orthographically, while Unity also handles perspective cameras.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float half = Screen.height / 2f;
            var local = new Vector3((p.x - Screen.width / 2f) / half * _size, (p.y - half) / half * _size, p.z);
            return transform.position + transform.rotation * local;
        }
    }
}
