/*
 * Handles Lean Touch taps by raycasting the tapped screen point from the main camera into 2D
 * physics. When the hit collider is on the Mirror layer, it triggers mirror_tap, emits five
 * particles and plays the ChangeDress sound.
 */
using UnityEngine;
using Lean.Touch;

public class MirrorController : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem m_ParticleSystem;

    private void Awake()
    {
        LeanTouch.OnFingerTap += OnFingerTap;
    }

    private void OnDestroy()
    {
        // Unsubscribing from the static event keeps it from calling into a destroyed object.
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    private void OnFingerTap(LeanFinger finger)
    {
        var hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(finger.ScreenPosition));

        if (hit.collider != null)
        {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Mirror"))
            {
                hit.collider.GetComponent<Animator>().SetTrigger("mirror_tap");
                m_ParticleSystem.Emit(5);
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.ChangeDress);
                }
            }
        }
    }
}
