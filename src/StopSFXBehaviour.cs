/*
 * Animator state behaviour that stops the audio manager's sound effects when its state is exited,
 * if a game manager exists.
 */
using UnityEngine;

public class StopSFXBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.StopPlaySFX();
        }
    }
}
