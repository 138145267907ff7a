/*
 * Opens and closes a chest when the player taps it. A handler for global LeanTouch taps is added
 * in Awake and removed in OnDestroy. Each tap casts a 2D ray from the main camera, and the chest
 * sound plays only if a GameManager exists.
 */
using Lean.Touch;
using UnityEngine;

public class ChestController : MonoBehaviour
{
    public Animator m_Animator;

    private bool _IsChestOpen;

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
        Ray ray = Camera.main.ScreenPointToRay(finger.ScreenPosition);

        RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity);
        // Only colliders on the Chest layer count, so taps on anything else are ignored.
        if (hit.collider != null && hit.collider.gameObject.layer == LayerMask.NameToLayer("Chest"))
        {
            ChangeChestState(!_IsChestOpen);
            if (_IsChestOpen)
            {
                if(GameManager.Instance != null)
                {
                    GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.ChestOpen);
                } 
            }
            else
            {
                if(GameManager.Instance != null)
                {
                    GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.ChestClose);
                } 
            }
        }
    }

    public void ChangeChestState(bool open)
    {
        // The animator is touched only on a real change, so calling this again with the current
        // state does nothing.
        if(_IsChestOpen != open)
        {
            _IsChestOpen = open;
            m_Animator.SetBool("chest_open", _IsChestOpen);
        }
    }
}
