/*
 * Plays the configured one-shot sound when TimingBehaviour calls Execute.
 */
using UnityEngine;

class SoundTimingBehaviour : TimingBehaviour {
    public AudioManager.Sound sound = AudioManager.Sound.None;

    protected override void Execute()
    {
		if (GameManager.Instance != null)
		{
			GameManager.Instance.AudioManager.PlayOneShot(sound);
		}
	}
}
