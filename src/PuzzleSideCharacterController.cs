/*
 * Implements IPuzzleCharacter by firing triggers on a child Animator, with trigger names editable
 * in the inspector. Right, Wrong and Victory first fire CAN_EXIT_IDLE; Crash fires only its own
 * trigger.
 */
using UnityEngine;

internal class PuzzleSideCharacterController : MonoBehaviour, IPuzzleCharacter
{
    [SerializeField]
    private string crash = "CRASH";

    [SerializeField]
    private string rightGuess = "RIGHT";

    [SerializeField]
    private string wrongGuess = "WRONG";

    [SerializeField]
    private string victory = "VICTORY";

    private Animator _Animator;

    private void Awake()
    {
        // GetComponentInChildren also checks this object itself before its children.
        _Animator = GetComponentInChildren<Animator>();
    }

    public void Crash()
    {
        _Animator.SetTrigger(crash);
    }

    public void Right()
    {
        _Animator.SetTrigger("CAN_EXIT_IDLE");
        _Animator.SetTrigger(rightGuess);
    }

    public void Wrong()
    {
        _Animator.SetTrigger("CAN_EXIT_IDLE");
        _Animator.SetTrigger(wrongGuess);
    }

    public void Victory()
    {
        _Animator.SetTrigger("CAN_EXIT_IDLE");
        _Animator.SetTrigger(victory);
    }
}
