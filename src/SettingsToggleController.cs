/*
 * A two-position toggle whose state is stored in PlayerPrefs as 1 for left and 0 for right. Init
 * must run first: it fetches the Animator and applies the stored state. ToggleIsLeft flips the
 * state. Each update saves the value, plays a click, invokes the left or right event, and sets the
 * IS_LEFT animator bool.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Animator))]
public class SettingsToggleController : MonoBehaviour
{
    private Animator animator;

    public string playerPrefsKey;
    public bool defaultIsLeft = true;
    public UnityEvent leftEvent;
    public UnityEvent rightEvent;

    private bool _isLeft;

    public bool IsLeft
    {
        get
        {
            var defaultValue = defaultIsLeft ? 1 : 0;
            // A missing key falls back to defaultIsLeft.
            return PlayerPrefs.GetInt(playerPrefsKey, defaultValue) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(playerPrefsKey, value ? 1 : 0);
        }
    }

    public void Init()
    {
        animator = GetComponent<Animator>();

        // Init also plays the click and invokes the matching event, so listeners receive the
        // stored state at startup.
        UpdateIsLeft(IsLeft);
    }

    public void ToggleIsLeft()
    {
        UpdateIsLeft(!IsLeft);
    }

    private void UpdateIsLeft(bool newIsLeft)
    {
        IsLeft = newIsLeft;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.ButtonClick);
        }

        if (newIsLeft)
        {
            leftEvent.Invoke();
        }
        else
        {
            rightEvent.Invoke();
        }

        // The animator is assigned only in Init, so Init must run before any toggle.
        animator.SetBool("IS_LEFT", IsLeft);
    }
}
