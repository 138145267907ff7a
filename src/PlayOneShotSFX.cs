/*
 * Plays the configured sound once each time its animator state is entered, if a GameManager
 * exists.
 */
using UnityEngine;

public class PlayOneShotSFX : StateMachineBehaviour
{
    [SerializeField]
    private AudioManager.Sound m_Sound;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayOneShot(m_Sound);
        }
    }
}
