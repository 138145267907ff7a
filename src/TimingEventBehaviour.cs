using UnityEngine;

/// <summary>
/// A timing event that will be called from within a normal animation
/// </summary>
/// <typeparam name="T">The type of the event enum</typeparam>
public abstract class TimingEventBehaviour<T> : StateMachineBehaviour
{
    ///<summary> The timing event that will be called </summary>
    [SerializeField]
    protected T timing;
    ///<summary> The normalized time stamp, in case the event should be called during the animation </summary>
    [SerializeField, Tooltip("The normalized time stamp, in case the event should be called during the animation"), Range(0f,1f)]
    protected float normalizedTime = 0f;
    ///<summary> If true, the normalized time will be ignored and the absolute timestamp will be used </summary>
    [SerializeField, Tooltip("If true, the normalized time will be ignored and the absolute timestamp will be used")]
    protected bool useAbsoluteTime = false;
    ///<summary> The absolute time stamp, in case the event should be called during the animation </summary>
    [SerializeField, ConditionalHide("useAbsoluteTime", false), Tooltip("The absolute time stamp, in case the event should be called during the animation")]
    protected float absoluteTime = 0f;

    private float time = 0f;
    private bool eventWasSent = false;

    /// <summary>
    /// Resets all values
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        time = 0f;
        eventWasSent = false;
        // A timestamp of exactly 0 fires on entry instead of waiting for the first update frame.
        if ((useAbsoluteTime && absoluteTime == 0f) || (!useAbsoluteTime && normalizedTime == 0f))
        {
            SendMessage();
        }
    }

    /// <summary>
    /// Tracks the elapsed time of the state animation and sends the event if the set conditions are met
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Once sent, the event is not sent again until the state is entered again.
        if (!eventWasSent)
        {
            // Stop tracking time, if the message has been sent
            time += Time.deltaTime;
            // Time is summed from frame deltas since entry. The check is strictly greater-than:
            // normalizedTime 0.5 on a 2 s state fires on the first frame after 1 s.
            if ((useAbsoluteTime && time > absoluteTime) || (!useAbsoluteTime && time > normalizedTime * stateInfo.length))
            {
                SendMessage();
            }
        }
    }

    /// <summary>
    /// Sends the event as fallback if not already done so, when the state animation has ended reagardless of timestamp
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!eventWasSent)
        {
            // Only a timestamp of exactly 1 gets this exit fallback; any other unreached timestamp
            // sends nothing when the state is left early. In absolute mode this means 1 second.
            if ((useAbsoluteTime && absoluteTime == 1f) || (!useAbsoluteTime && normalizedTime == 1f))
            {
                SendMessage();
            }
        }
    }

    /// <summary>
    /// Sends the timing event to whomever it may concern :-)
    /// </summary>
    protected void SendMessage()
    {
        TimingEvents.TimingEventManager<T>.Instance.Broadcast(timing);
        // Set after the broadcast so OnStateUpdate stops counting.
        eventWasSent = true;
    }
}
