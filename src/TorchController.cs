/*
 * Makes tapped lights react. While alive it listens to LeanTouch taps and casts a 2D ray from the
 * main camera. For a collider on the Lights layer that is not under GUI, it fires the Animator's
 * TAP trigger and plays the first ParticleSystem found on that object or its children.
 */
using Lean.Touch;
using UnityEngine;
using UnityEngine.EventSystems;

public class TorchController : MonoBehaviour
{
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
        if(_Hit.collider != null)
        {
            if (_Hit.collider.gameObject.layer == LayerMask.NameToLayer("Lights"))
            {
                if (!LeanTouch.PointOverGui(finger.ScreenPosition))
                {
                    _Hit.collider.GetComponent<Animator>().SetTrigger("TAP");
                    _Hit.collider.GetComponentInChildren<ParticleSystem>().Play();
                }
            }
        }
    }
}
