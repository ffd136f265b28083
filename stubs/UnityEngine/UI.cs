// Stand-in for the Unity engine's UI and events (plain, not the real engine): Text, Image, Button (the host
// presses it with Click()), UnityEvent/UnityAction.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
        internal UnityEvent Copy()
        {
            var e = (UnityEvent)MemberwiseClone();
            e._listeners = new List<UnityAction>(_listeners);
            return e;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { }

    public class Text : Graphic
    {
        string _text = "";
        public string text { get { return _text; } set { _text = value; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>Nothing to size here; kept for the callers.</summary>
        public void SetNativeSize() { }
    }

    public class Selectable : MonoBehaviour
    {
        bool _interactable = true;
        public bool interactable { get { return _interactable; } set { _interactable = value; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

        /// <summary>Host API: a press; invokes onClick if the button is interactable, enabled and active. Returns whether it did.</summary>
        public bool Click()
        {
            if (!interactable || !enabled || destroyed || !gameObject.activeInHierarchy) return false;
            _onClick.Invoke();
            return true;
        }
    }
}
