/*
 * Handles Lean Touch taps by raycasting the tapped point from the main camera into 2D physics. A
 * hit collider on the Lights layer gets its partylights_tap trigger and plays the LightsTap sound.
 */
using UnityEngine;
using Lean.Touch;

public class PartyLightController : MonoBehaviour
{
    private void Awake()
    {
        LeanTouch.OnFingerTap += OnFingerTap;
    }

    private void OnDestroy()
    {
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    private void OnFingerTap(LeanFinger finger)
    {
        var hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(finger.ScreenPosition));

        if (hit.collider != null)
        {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Lights"))
            {
                // The hit light object is expected to carry an Animator.
                hit.collider.GetComponent<Animator>().SetTrigger("partylights_tap");
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.LightsTap);
                }
            }
        }
    }
}
