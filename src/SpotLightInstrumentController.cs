/*
 * An instrument the player taps on the soundboard, linking a spotlight, an AudioSourceHandler and
 * a child Animator. One-shot instruments play their clip once and switch the light back off after
 * the clip length. Looping instruments toggle on and off, setting WAIT at once while the audio
 * change waits for the next beat. The handler's ToggleInstrument broadcast comes back through
 * Notify to set PLAYING. Update keeps a timer that wraps at the clip length and fires SPECIAL at
 * the listed time codes.
 */
using System.Collections;
using System.Collections.Generic;
using TimingEvents;
using UnityEngine;

public class SpotLightInstrumentController : MonoBehaviour, ITimingEventListener<SoundboardTimingEvent>
{
    public SpotlightController m_Spotlight;
    public AudioSourceHandler m_Instrument;
    
    [SerializeField]
    private bool _IsOneShot;
    
    [SerializeField]
    private List<float> _SpecialAnimTimeCodeInSeconds = new List<float>();
    
    private Animator _Animator;
    private bool m_IsPlaying;
    private float _Timer;
    private float _TotalClipLength = -1f;
    

    public void Awake()
    {
        // Registration in Awake is paired with unregistration in OnDestroy, so a destroyed
        // instrument is never notified.
        TimingEventExtensions.RegisterToAll<SoundboardTimingEvent>(this);
    }

    public void OnDestroy()
    {
        TimingEventExtensions.UnregisterFromAll<SoundboardTimingEvent>(this);
    }

    public void Start()
    {
        _Animator = GetComponentInChildren<Animator>();
        _SpecialAnimTimeCodeInSeconds.Sort();
    }

    public void Notify(SoundboardTimingEvent timing)
    {
        switch (timing)
        {
            case SoundboardTimingEvent.ToggleInstrument:
            {
                TogglePlayingAnimation();
                break;
            }
        }
    }

    public void TogglePlay()
    {
        // Taps on a one-shot instrument are ignored while it is playing; CoStopPlaying flips the
        // flag back after the returned clip length.
        if (_IsOneShot && !m_IsPlaying)
        {
            m_IsPlaying = !m_IsPlaying;
            m_Spotlight.SwitchLight(m_IsPlaying);
            StartCoroutine(CoStopPlaying(m_Instrument.PlayOneShot()));
            // When the Animator was not cached yet, it is only fetched here, and the trigger is
            // skipped for this tap. The same pattern appears below.
            if (_Animator == null)
            {
                _Animator = GetComponentInChildren<Animator>();
            }
            else
            {
                _Animator.SetTrigger("PLAYING");
            }
        }
        else if (!_IsOneShot)
        {       
            m_IsPlaying = !m_IsPlaying;
            m_Spotlight.SwitchLight(m_IsPlaying);
            m_Instrument.ToggleAudioSource(m_IsPlaying);
            
            if (_Animator == null)
            {
                _Animator = GetComponentInChildren<Animator>();
            }
            else
            {
                // WAIT follows the tap immediately, while PLAYING is set only once the
                // beat-delayed broadcast arrives.
                _Animator.SetBool("WAIT", m_IsPlaying);
            }
        }
    }

    private IEnumerator CoStopPlaying(float duration)
    {
        yield return new WaitForSeconds(duration);

        m_IsPlaying = !m_IsPlaying;
        m_Spotlight.SwitchLight(m_IsPlaying);
    }

    private void TogglePlayingAnimation()
    {
        if (_Animator == null)
        {
            _Animator = GetComponentInChildren<Animator>();
        }
        else
        {
            _Animator.SetBool("PLAYING", m_IsPlaying);
        }
    }

    private void Update()
    {
        // Retries until a positive length arrives, because GetClipLength returns 0 while no source
        // is known.
        if(_TotalClipLength <= 0f)
        {
            _TotalClipLength = m_Instrument.GetClipLength();
        }
        
        // The timer runs even while not playing; it is only wrapped while playing.
        _Timer += Time.deltaTime;

        if (m_IsPlaying)
        {
            foreach (var specialAnimTimeCode in _SpecialAnimTimeCodeInSeconds)
            {
                // The window is half a frame on each side. With deltaTime at 0.02, the trigger
                // fires when the timer is within 0.01 of a time code.
                if (Mathf.Abs(specialAnimTimeCode - _Timer) <= Time.deltaTime / 2)
                {
                    _Animator.SetTrigger("SPECIAL");
                }
            }

            if (_Timer >= _TotalClipLength)
            {
                // Subtracting keeps the overshoot: with a 4 s clip, a timer of 4.03 becomes 0.03
                // rather than 0.
                _Timer -= _TotalClipLength;
            }
        }
    }
}
