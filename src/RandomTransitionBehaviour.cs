/*
 * On each state entry, writes a random integer into the named animator parameter so that
 * transitions conditioned on it pick a branch.
 */
using UnityEngine;

public class RandomTransitionBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private string RandomTrigger;

    [SerializeField]
    private int NumberOfTransitions = 1;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The integer Range excludes its upper bound, so 3 yields 0, 1 or 2, and 1 always yields
        // 0.
        int transitionNumber = Random.Range(0, NumberOfTransitions);
        animator.SetInteger(RandomTrigger, transitionNumber);
    }
}
