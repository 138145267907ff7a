/*
 * Drives one animal that a HidingSpot spawns. The spot places it and sets its timings and its
 * start, end and fallback locations, then calls Appear and later Disappear. Appear activates the
 * object, triggers APPEAR and tweens it to the end location. Disappear reports how long leaving
 * takes and runs a coroutine that either plays the disappear animation or just waits, then tweens
 * back to the start and deactivates the object. Victory sets the VICTORY bool and plays its own
 * sound at victoryVolume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pixelplacement;

public class HidingSideCharacter : MonoBehaviour, IHidingCharacter
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private MeshRenderer mesh;

    private HidingSpot HidingSpot;
    public Transform GeneralSpawnLocation { private get; set; }
    public Transform StartSpawnLocation { private get; set; }
    public Transform EndSpawnLocation { private get; set; }

    [SerializeField, Header("Sounds")]
    private AudioManager.Sound appearSound = AudioManager.Sound.None;
    [SerializeField]
    private AudioManager.Sound disappearSound = AudioManager.Sound.None;
    [SerializeField]
    private AudioManager.Sound idleSound = AudioManager.Sound.None;
    [SerializeField]
    private AudioManager.Sound victorySound = AudioManager.Sound.None;
    [SerializeField]
    private float volume = 1.0f;
    [SerializeField]
    private float victoryVolume = 0.5f;

    /// <summary>
    /// This is overwritten by each TweenTo result, which is always 0.5 here. Disappear reads it
    /// before CoDisappear starts its own return tween.
    /// </summary>
    private float tweenDuration = 0.5f;
    private float disappearDuration;
    private float waitBeforeDisappear;

    public bool ShouldDisappear { get; set; }

    public int SortingOrder { set { mesh.sortingOrder = value; } }

    GameObject IHidingCharacter.gameObject => gameObject;
    Transform IHidingCharacter.transform => transform;

    private void Awake()
    {
        if (!animator)
        {
            animator = GetComponentInChildren<Animator>();
        }
        if (!mesh)
        {
            mesh = GetComponentInChildren<MeshRenderer>();
        }

        // The object starts inactive, and Appear or the hiding spot activates it again.
        gameObject.SetActive(false);
    }

    public void SetHidingSpot(HidingSpot spot, Transform location)
    {
        HidingSpot = spot;
        // World position and rotation are copied, but the scale copied is the location's local
        // scale.
        transform.position = location.position;
        transform.rotation = location.rotation;
        transform.localScale = location.localScale;
    }

    public void SetTimings(bool shouldDisappear, float disappearDuration, float waitBeforeDisappear)
    {
        ShouldDisappear = shouldDisappear;
        this.disappearDuration = disappearDuration;
        this.waitBeforeDisappear = waitBeforeDisappear;
    }

    public void Appear()
    {
        gameObject.SetActive(true);
        animator.SetTrigger("APPEAR");
        tweenDuration = TweenToEndLocation();

        Play(appearSound, volume);
    }

    // returns value of ShouldDisappear
    // duration includes the disappear duration only when ShouldDisappear is true,
    // otherwise it is the tween duration alone
    public bool Disappear(out float duration)
    {
        // With tweenDuration 0.5 and disappearDuration 1.2, duration is 1.7 when ShouldDisappear
        // is true and 0.5 otherwise. waitBeforeDisappear is never included, and HidingSpot waits
        // on duration only when this returns true.
        duration = ShouldDisappear ? tweenDuration + disappearDuration : tweenDuration;
        StartCoroutine(CoDisappear());
        return ShouldDisappear;
    }

    IEnumerator CoDisappear()
    {
        if (ShouldDisappear)
        {
            animator.SetTrigger("DISAPPEAR");
            Play(disappearSound, volume);
            yield return new WaitForSeconds(disappearDuration);
        }
        else
        {
            yield return new WaitForSeconds(waitBeforeDisappear);
        }

        tweenDuration = TweenToStartLocation();
        yield return new WaitForSeconds(tweenDuration);

        // Deactivation waits for the return tween, so the object does not vanish partway through
        // the move.
        gameObject.SetActive(false);
    }

    public void Victory()
    {
        animator.SetBool("VICTORY", true);
        Play(victorySound, victoryVolume);
    }

    public void StopTween()
    {
        // Stops position tweens on this transform, looked up by its instance id, such as the one
        // TweenTo started.
        Tween.Stop(transform.GetInstanceID(), Tween.TweenType.Position);
    }

    public float TweenToStartLocation()
    {
        return TweenTo(StartSpawnLocation);
    }

    public float TweenToEndLocation()
    {
        return TweenTo(EndSpawnLocation);
    }

    private float TweenTo(Transform location)
    {
        float duration = 0.5f;

        // truf - (True Unity Fact) when Unity checks if an object is null,
        // it actually doesn't check for null reference, but it checks if it is destroyed
        // if a null (unassigned) serialized field is passed to a function as a reference,
        // it is somehow not the same as 'null' anymore.
        Vector3 position = location != null ? location.position : GeneralSpawnLocation.position;

        // The move is linear, takes 0.5 seconds and has no delay. A null location falls back to
        // GeneralSpawnLocation, which must then be set.
        Tween.Position(transform, position, duration, 0, Tween.EaseLinear);

        return duration;
    }

    /// <summary>
    /// The sound is scaled by volumeScale and skipped when no GameManager exists.
    /// </summary>
    private void Play(AudioManager.Sound sound, float volumeScale = 1.0f)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayOneShotQuieter(sound, volumeScale);
        }
    }
}
