/*
 * Runs the soundboard scene. It registers itself on the GameManager, stops music and ambient
 * sound, sizes the overlay render texture to the screen, and shows the mute image when sound is
 * muted. A coroutine raises OnBeatHit once per bar and then clears its listeners, so anything
 * queued, such as AudioSourceHandler toggles, fires exactly once on the next bar. Taps on the
 * Instrument layer toggle the tapped instrument.
 */
using System.Collections;
using Lean.Touch;
using UnityEngine;
using UnityEngine.Events;

public class SoundboardController : BaseController
{
    [SerializeField]
    private Camera _OverlayCamera;

    [SerializeField]
    private GameObject _MuteImage;

    private float _BeatIntervall;
    private const float SECONDS_PER_MINUTE = 60f;
    public float m_BeatsPerMinute = 100f;
    public UnityEvent OnBeatHit = new UnityEvent();

    [Header("Instruments")]
    public float fadeInDuration = 1f;

    public float fadeOutDuration = 1f;

    private void Awake()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.m_SoundboardController = this;
            GameManager.Instance.AudioManager.StopMusic();
            GameManager.Instance.AudioManager.StopAmbient();
        }

        HandleRenderTextures();

        _MuteImage.SetActive(PlayerPrefs.GetInt("settings_sound", 0) == 1);

        StartCoroutine(CoBeatChecker());
    }

    private IEnumerator CoBeatChecker()
    {
        // Four beats per bar: at 100 BPM this gives 60 / 100 * 4 = 2.4 s. It is computed once, so
        // later changes to m_BeatsPerMinute have no effect.
        _BeatIntervall = SECONDS_PER_MINUTE / m_BeatsPerMinute * 4; // 4 Beats per Bar

        while (true)
        {
            yield return new WaitForSeconds(_BeatIntervall);

            if (OnBeatHit != null)
            {
                OnBeatHit.Invoke();
                // Listeners are one-shot: each must be re-added to fire on a later bar.
                OnBeatHit.RemoveAllListeners();
            }
        }
    }

    protected override void OnFingerTap(LeanFinger finger)
    {
        RaycastHit2D hit;
        // Shifting 1 by the layer index builds a mask that hits only the Instrument layer.
        if (PerspectiveRayCast2D(finger.ScreenPosition, out hit, 1 << LayerMask.NameToLayer("Instrument")))
        {
            var instrument = hit.collider.GetComponent<SpotLightInstrumentController>();
            if (instrument != null)
            {
                instrument.TogglePlay();
            }
        }
    }

    private void HandleRenderTextures()
    {
        _OverlayCamera.targetTexture.width = Screen.width;
        _OverlayCamera.targetTexture.height = Screen.height;
    }
}
