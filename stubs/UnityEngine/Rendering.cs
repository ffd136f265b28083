// Stand-in for the Unity engine's assets, rendering, animation and audio (plain, not the real engine): these only
// hold what is set (nothing is drawn or played; a source counts as playing until its clip's length has passed).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class Material : Object { }

    public class AudioClip : Object
    {
        float _length = 1f;
        /// <summary>Seconds (default 1).</summary>
        public float length { get { return _length; } set { _length = value; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        float _speed = 1f;

        public float speed { get { return _speed; } set { _speed = value; } }
        public void SetTrigger(string name) { }
        public void SetInteger(string name, int value) { _values[name] = value; }
        public void SetBool(string name, bool value) { _values[name] = value; }
        public bool GetBool(string name) { object v; return _values.TryGetValue(name, out v) && v is bool && (bool)v; }
    }

    public class AudioSource : Behaviour
    {
        float _volume = 1f;
        public bool mute { get; set; }
        public AudioClip clip { get; set; }
        public float volume { get { return _volume; } set { _volume = value; } }
        public bool loop { get; set; }
        bool _playing;
        float _startTime;
        /// <summary>A clip that does not loop stops when it ends.</summary>
        public bool isPlaying { get { return _playing && (loop || clip == null || Time.realtimeSinceStartup < _startTime + clip.length); } }
        /// <summary>A source on an inactive object does not play, as in Unity.</summary>
        public void Play() { if (gameObject.activeInHierarchy) { _playing = true; _startTime = Time.realtimeSinceStartup; } }
        public void Stop() { _playing = false; }
    }

    public class Renderer : Component
    {
        bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public Material material { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
    }

    public class TrailRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
