// Stand-in for Unity's UI (UnityEngine.UI), UnityEngine.Events and UnityEngine.EventSystems: plain
// state, nothing drawn. A host "presses" a button by invoking its onClick, as the UI would;
// EventSystem.IsPointerOverGameObject answers from the host's pointer state.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners added in code or, in a scene, wired in the inspector (here: added by the host).
    /// Serializable as in Unity: a clone gets its own event, holding the listeners the original held.</summary>
    [System.Serializable]
    public class UnityEvent
    {
        List<UnityAction> m_Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }
        public void Invoke() { foreach (UnityAction a in m_Listeners.ToArray()) a(); }
    }

    [System.Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in m_Listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        static EventSystem s_Current;

        /// <summary>The enabled event system of the scene.</summary>
        public static EventSystem current
        {
            get { return s_Current != null && s_Current.isActiveAndEnabled ? s_Current : (s_Current = Object.FindObjectOfType<EventSystem>()); }
        }

        /// <summary>True while the host's mouse pointer is over a UI element; a touch is a pointer of its own.</summary>
        public bool IsPointerOverGameObject() { return Host.s_PointerOverUI && !Host.s_PointerIsTouch; }
    }
}
