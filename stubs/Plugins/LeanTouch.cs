// Stand-in for the Lean Touch plug-in (Lean.Touch): a LeanTouch component in the scene turns the
// host's pointer input into one LeanFinger per touch and raises down, drag (held and moving), up,
// tap (a short press with little movement) and swipe (released after a fast, long enough move).
using System;
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public Vector2 StartScreenPosition;
        public Vector2 LastScreenPosition;
        public Vector2 ScreenPosition;
        public float Age;
        public bool Set;

        /// <summary>How far the finger moved from where it went down, in pixels.</summary>
        public Vector2 SwipeDelta { get { return ScreenPosition - StartScreenPosition; } }
    }

    [DefaultExecutionOrder(-100)]
    public class LeanTouch : MonoBehaviour
    {
        /// <summary>A press shorter than this, in seconds, can be a tap.</summary>
        public float TapThreshold = 0.2f;
        /// <summary>A move longer than this, in pixels, is no tap and can be a swipe.</summary>
        public float SwipeThreshold = 50f;

        public static event Action<LeanFinger> OnFingerDown, OnFingerDrag, OnFingerUp, OnFingerTap, OnFingerSwipe;

        LeanFinger m_Finger;

        static LeanTouch() { Host.s_ResetHooks.Add(() => { OnFingerDown = OnFingerDrag = OnFingerUp = OnFingerTap = OnFingerSwipe = null; }); }

        /// <summary>True when the scene's event system has a UI element at the screen point, for a touch or the mouse alike.</summary>
        public static bool PointOverGui(Vector2 screenPosition)
        {
            return UnityEngine.EventSystems.EventSystem.current != null && Host.s_PointerOverUI && screenPosition == Host.s_PointerPosition;
        }

        void Update()
        {
            Vector2 position = Input.mousePosition;
            bool pressed = Input.GetMouseButton(0);
            if (pressed && m_Finger == null)
            {
                m_Finger = new LeanFinger { StartScreenPosition = position, LastScreenPosition = position, ScreenPosition = position, Set = true };
                OnFingerDown?.Invoke(m_Finger);
                return;
            }
            if (m_Finger == null) return;
            LeanFinger finger = m_Finger;
            finger.Age += Time.unscaledDeltaTime;
            finger.LastScreenPosition = finger.ScreenPosition;
            finger.ScreenPosition = position;
            if (pressed)
            {
                if (finger.ScreenPosition != finger.LastScreenPosition) OnFingerDrag?.Invoke(finger);
                return;
            }
            finger.Set = false;
            m_Finger = null;
            OnFingerUp?.Invoke(finger);
            float moved = finger.SwipeDelta.magnitude;
            if (moved >= SwipeThreshold)
            {
                if (finger.Age <= TapThreshold * 2f) OnFingerSwipe?.Invoke(finger);
            }
            else if (finger.Age <= TapThreshold) OnFingerTap?.Invoke(finger);
        }
    }
}
