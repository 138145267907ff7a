using UnityEngine;
using Lean.Touch;

public class TreeController : MonoBehaviour
{
    public Vector2 m_StartDelayRange = new Vector2(0, 1);

    private void Awake()
    {
        // The third argument is a normalized start time, so the default range gives each tree a
        // random phase within its idle cycle.
        GetComponent<Animator>().Play("tree_idle", 0, Random.Range(m_StartDelayRange.x, m_StartDelayRange.y));

        // Static event; every tree instance receives every tap and must unsubscribe on destroy.
        LeanTouch.OnFingerTap += OnFingerTap;
    }

    private void OnDestroy()
    {
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    /// <summary>
    /// Cast ray on tap to catch delicious fruits :-)
    /// </summary>
    /// <param name="finger"></param>
    private void OnFingerTap(LeanFinger finger)
    {
        RaycastHit2D rayHit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(finger.ScreenPosition), Mathf.Infinity);
        // Every tree receives every tap, so each acts only when the ray hits its own collider. Taps
        // on other layers are ignored.
        if (rayHit.collider != null && rayHit.collider.gameObject == gameObject && rayHit.collider.gameObject.layer == LayerMask.NameToLayer("Trees"))
        {
            rayHit.collider.GetComponent<Animator>().SetTrigger("tree_tap");
            if (GameManager.Instance != null)
            {
                GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.TreeTap);
            }
        }
    }
}
