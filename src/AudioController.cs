/*
 * Plays two optional clips through one AudioSource, which Awake fetches from the same object. The
 * amazement clip starts only when the source is idle, so it never interrupts another sound. The
 * victory clip stops whatever is playing and always takes over. A missing clip only logs a
 * warning.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    [SerializeField]
    AudioClip amazement;
    [SerializeField]
    AudioClip victory;

    AudioSource source;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    public void PlayAmazement()
    {
        if (amazement != null)
        {
            // The amazement clip is only set when nothing is playing, so a playing victory is not
            // cut off.
            if (!source.isPlaying)
            {
                source.clip = amazement;
            }
            if (!source.isPlaying)
            {
                source.Play();
            }
        }
        else
        {
            Debug.LogWarning("Missing audio clip \"amazement\" should have been played.");
        }
    }

    public void PlayVictory()
    {
        if (victory != null)
        {
            if (source.isPlaying)
            {
                source.Stop();
            }

            source.clip = victory;
            source.Play();
        }
        else
        {
            Debug.LogWarning("Missing audio clip \"victory\" should have been played.");
        }
    }
}
