using UnityEngine;

/// <summary>
/// Runs Execute once per state entry, at a delay that is a fraction of the state length or in
/// seconds.
/// </summary>
abstract class TimingBehaviour : StateMachineBehaviour
{
    [SerializeField]
    [Tooltip("The normalized time stamp, in case the event should be called during the animation")]
    [Range(0f, 1f)]
    private float normalizedDelay = 0f;

    [SerializeField]
    [Tooltip("If true, the normalized time will be ignored and the absolute timestamp will be used")]
    protected bool useAbsoluteTime = false;

    [SerializeField]
    [ConditionalHide("useAbsoluteTime", false)]
    [Tooltip("The absolute time stamp, in case the event should be called during the animation")]
    private float absoluteDelay = 0f;

    private float time;

    private bool playOnce;

    /// <summary>
    /// Event to be implemented from derived classes.
    /// </summary>
    protected abstract void Execute();

    /// <summary>
    /// Reset timer and play flag.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        time = 0f;
        playOnce = true;
    }

    /// <summary>
    /// Increment time.
    /// If relative time is desired use normalizedDelay otherwise use absoluteDelay.
    /// </summary>
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (playOnce)
        {
            time += Time.deltaTime;

            // Normalized delay is scaled by the state's length, e.g. 0.5 on a 2 s state fires
            // after 1 s.
            if ((useAbsoluteTime && time > absoluteDelay) || (!useAbsoluteTime && time > normalizedDelay * stateInfo.length))
            {
                Execute();
                playOnce = false;
            }
        }
    }

    /// <summary>
    /// In case the time stamp was never reach the event is called before exiting.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Fires on exit if the delay was not reached, so Execute runs exactly once per entry.
        if (playOnce)
        {
            Execute();
            playOnce = false;
        }
    }
}
