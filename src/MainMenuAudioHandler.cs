/*
 * Starts title music on Awake, but only when a GameManager instance already exists.
 */
using UnityEngine;

public class MainMenuAudioHandler : MonoBehaviour
{


    private void Awake()
    {
        if(GameManager.Instance != null)
            GameManager.Instance.AudioManager.PlayMusic(AudioManager.Music.Title);
    }


}
