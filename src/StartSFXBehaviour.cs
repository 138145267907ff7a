/*
 * Starts the configured sound through AudioManager.StartPlaySFX on state entry, skipped when no
 * GameManager is present.
 */
using UnityEngine;

public class StartSFXBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private AudioManager.Sound m_Sound;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.StartPlaySFX(m_Sound);
        }
    }
}
