/*
 * On the first state entry, sets the animator speed to a random multiplier. It restores the
 * previous speed after staggerDuration seconds, or on exit if that comes first. Each behaviour
 * instance staggers only once, unless the resetOn bool is true at entry; that bool is then cleared
 * and a new stagger starts.
 */
using UnityEngine;

public class StaggerAnimationBehaviour : StateMachineBehaviour
{
    [Tooltip("Time until the animation speed will be set to normal.")]
    [SerializeField]
    private float staggerDuration = 1f;

    [SerializeField]
    [Tooltip("Staggering can be re-applied if following boolean is true.")]
    private string resetOn;

    private float previousSpeed = 1f;
    private bool initComplete = false;
    private float time = 0f;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Clearing the bool consumes the reset request, so a single request causes only one new
        // stagger.
        if (initComplete && resetOn != "" && animator.GetBool(resetOn))
        {
            animator.SetBool(resetOn, false);
            initComplete = false;
        }

        if (!initComplete)
        {
            // The float Range includes both ends, giving a speed from 0.5 to 1.5; a roll of 0.3
            // gives 0.8.
            float speedMultiplier = (Random.Range(0f, 1f) + 0.5f);
            // Saved before overwriting, so the speed can be restored later.
            previousSpeed = animator.speed;
            animator.speed = speedMultiplier;
            time = 0f;

            initComplete = true;
        }
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The timer restarts with every stagger, so speed returns to normal after each one.
        if (time <= staggerDuration)
        {
            time += Time.deltaTime;
            if (time > staggerDuration)
            {
                animator.speed = previousSpeed;
            }
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Covers leaving the state before the stagger timer has run out.
        if (animator.speed != previousSpeed)
        {
            animator.speed = previousSpeed;
        }
    }
}
