/*
 * Asks the AudioManager to play the configured music when the state is entered; skipped when no
 * GameManager exists. Exit does nothing.
 */
using UnityEngine;

public class StartMusicBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private AudioManager.Music m_Music;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayMusic(m_Music);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
