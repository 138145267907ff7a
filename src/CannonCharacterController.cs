/*
 * Drives the character's Animator from cannon timing events. It fires intro, shoot, reload and
 * quick-reload triggers, sets a victory bool, and exposes a LIKE bool that is set from outside
 * through Like.
 */
using UnityEngine;
using TimingEvents;

public class CannonCharacterController : MonoBehaviour, ITimingEventListener<CannonTimingEvent>
{
    Animator animator;

    /// <summary>
    /// Uses the Animator found in Awake, so setting Like before Awake would fail.
    /// </summary>
    public bool Like { set { animator.SetBool("LIKE", value); } }

    private void Awake()
    {
        this.RegisterToAll<CannonTimingEvent>();
        animator = GetComponentInChildren<Animator>();
    }

    private void OnDestroy()
    {
        this.UnregisterFromAll<CannonTimingEvent>();
    }

    public void Notify(CannonTimingEvent timing)
    {
        switch (timing)
        {
            case CannonTimingEvent.StartCharacterIntro:
                SetTrigger("INTRO");
                break;
            case CannonTimingEvent.StartShooting:
                SetTrigger("SHOOT");
                break;
            case CannonTimingEvent.StartReload:
                SetTrigger("RELOAD");
                break;
            case CannonTimingEvent.QuickReloadTap:
                SetTrigger("QUICK_RELOAD_TAP");
                break;
            case CannonTimingEvent.Victory:
                animator.SetBool("VICTORY", true);
                break;
            default:
                break;
        }
    }

    private void SetTrigger(string trigger)
    {
        // Every action trigger is paired with CAN_EXIT_IDLE, which is set first, so both are
        // pending together.
        animator.SetTrigger("CAN_EXIT_IDLE");
        animator.SetTrigger(trigger);
    }
}
