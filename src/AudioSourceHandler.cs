/*
 * Drives one AudioSource on the soundboard. The source starts silent and, for looping sources, its
 * volume fades each frame toward its starting volume or down to zero. Fade times come from the
 * SoundboardController. On/off requests are queued on the controller's beat event, so they take
 * effect on the next bar. A ToggleInstrument event is broadcast when a fade-in request takes
 * effect and when a fade-out reaches zero, letting listeners update their animations.
 */
using TimingEvents;
using UnityEngine;

public class AudioSourceHandler : MonoBehaviour
{
    private AudioSource _Source;
    private SoundboardController _SoundboardController;
    private bool fadeIn;
    private float originVolume;

    private float fadeInDuration
    {
        get { return _SoundboardController.fadeInDuration; }
    }

    private float fadeOutDuration
    {
        get { return _SoundboardController.fadeOutDuration; }
    }

    private void Awake()
    {
        // Prefer the controller registered on the GameManager; otherwise fall back to the nearest
        // one in the parent hierarchy.
        if (GameManager.Instance != null &&
            GameManager.Instance.m_SoundboardController != null)
        {
            _SoundboardController = GameManager.Instance.m_SoundboardController;
        }
        else
        {
            _SoundboardController = GetComponentInParent<SoundboardController>();
        }
        
        _Source = GetComponent<AudioSource>();
        _Source.mute = IsMuted();
        // The authored volume becomes the fade-in target, and zeroing it makes a looping source
        // start inaudible until it is toggled on.
        originVolume = _Source.volume;
        _Source.volume = 0;
    }

    /// <summary>
    /// A stored value of 1 under "settings_sound" means muted; a missing key defaults to 0, which
    /// means audible.
    /// </summary>
    private bool IsMuted()
    {
        if (PlayerPrefs.GetInt("settings_sound", 0) != 1) return false;
        return true;
    }

    private void Update()
    {
        FadeAudio();
    }

    public void StartPlaying()
    {
        if (!_Source.isPlaying)
        {
            _Source.Play();
        }
    }

    /// <summary>
    /// Forces full volume, bypassing the fade target. It returns the clip length so the caller can
    /// time the end of playback.
    /// </summary>
    public float PlayOneShot()
    {
        _Source.mute = IsMuted();
        _Source.volume = 1;
        _Source.PlayOneShot(_Source.clip);
        return _Source.clip.length;
    }

    /// <summary>
    /// The listener runs on the next beat, and the controller then removes all beat listeners. If
    /// this is called several times before a beat, the listeners run in order and the last one
    /// decides fadeIn.
    /// </summary>
    public void ToggleAudioSource(bool on)
    {
        _SoundboardController.OnBeatHit.AddListener(
            () =>
            {
                fadeIn = on;

                if (fadeIn)
                {
                    _Source.mute = IsMuted();
                    TimingEventManager<SoundboardTimingEvent>.Instance.Broadcast(
                        SoundboardTimingEvent.ToggleInstrument);
                }
            });
    }

    /// <summary>
    /// Returns 0 when there is no source, which callers treat as "not known yet".
    /// </summary>
    public float GetClipLength()
    {
        return _Source != null ? _Source.clip.length : 0f;
    }

    private void FadeAudio()
    {
        // Only looping sources fade; one-shot playback keeps whatever volume PlayOneShot set.
        if (!_Source.loop)
        {
            return;
        }

        if (fadeIn)
        {
            if (_Source.volume < originVolume)
            {
                // Adds deltaTime/fadeInDuration each frame, measured on a 0–1 scale. With an
                // originVolume of 0.5 and a 1 s duration, the target is reached in about 0.5 s. A
                // duration of zero or less jumps straight to originVolume.
                _Source.volume += fadeInDuration <= 0f ? (originVolume) : Time.deltaTime / fadeInDuration;

                if (_Source.volume > originVolume)
                {
                    _Source.volume = originVolume;
                }
            }
        }
        else
        {
            if (_Source.volume > 0f)
            {
                // Once the volume hits zero, the outer check fails, so the mute and broadcast
                // below happen only once per fade-out.
                _Source.volume -= fadeOutDuration <= 0f ? (_Source.volume) : Time.deltaTime / fadeOutDuration;

                if (_Source.volume <= 0)
                {
                    _Source.volume = 0;
                    _Source.mute = true;
                    TimingEventManager<SoundboardTimingEvent>.Instance.Broadcast(
                        SoundboardTimingEvent.ToggleInstrument);
                }
            }
        }
    }
}
