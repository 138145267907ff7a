/*
 * Connects the sound and music toggles to the AudioManager. A toggle's left event mutes and its
 * right event unmutes, for SFX and music respectively.
 */
using UnityEngine;

public class SettingsButtonController : MonoBehaviour
{
    [SerializeField]
    private SettingsToggleController m_SoundButton;

    [SerializeField]
    private SettingsToggleController m_MusicButton;

    private void Awake()
    {
        m_SoundButton.leftEvent.AddListener(() => { GameManager.Instance.AudioManager.SetMuteSFX(true); });
        m_SoundButton.rightEvent.AddListener(() => { GameManager.Instance.AudioManager.SetMuteSFX(false); });

        m_MusicButton.leftEvent.AddListener(() => { GameManager.Instance.AudioManager.SetMuteMusic(true); });
        m_MusicButton.rightEvent.AddListener(() => { GameManager.Instance.AudioManager.SetMuteMusic(false); });
    }

    /// <summary>
    /// RemoveAllListeners clears every runtime listener on these events, not only the ones added in
    /// Awake.
    /// </summary>
    private void OnDestroy()
    {
        m_SoundButton.leftEvent.RemoveAllListeners();
        m_SoundButton.rightEvent.RemoveAllListeners();
        m_MusicButton.leftEvent.RemoveAllListeners();
        m_MusicButton.rightEvent.RemoveAllListeners();
    }
}
