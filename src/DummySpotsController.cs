/*
 * Lets taps animate hiding spots. While alive it listens to LeanTouch taps and casts a 2D ray from
 * the main camera. If the hit collider is on the HidingSpot layer and the tap is not over GUI, it
 * fires the TriggerName trigger on that collider's Animator.
 */
using Lean.Touch;
using UnityEngine;
using UnityEngine.EventSystems;

public class DummySpotsController : MonoBehaviour
{
    public string TriggerName;

    private void Awake()
    {
        LeanTouch.OnFingerTap += OnFingerTap;
    }

    private void OnDestroy()
    {
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    void OnFingerTap(LeanFinger finger)
    {
        RaycastHit2D _Hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(finger.ScreenPosition), Mathf.Infinity);
        if (_Hit.collider != null)
        {
            if (_Hit.collider.gameObject.layer == LayerMask.NameToLayer("HidingSpot"))
            {
                if (!LeanTouch.PointOverGui(finger.ScreenPosition))
                {
                    _Hit.collider.GetComponent<Animator>().SetTrigger(TriggerName);
                }
            }
        }
    }
}
