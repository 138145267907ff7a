/*
 * Controls the pig character. Awake records its starting parent, transform and sorting orders.
 * SetHidingSpot moves it onto a spot's location, hides its shadow and marks it hidden, and
 * Co_Runforward later restores the recorded values and plays a victory sound after a running
 * delay. The remaining methods set Animator parameters or flags, and ShowHint forwards to the
 * assigned spot, so SetHidingSpot must run first.
 */
using UnityEngine;
using System.Collections;

public partial class HidingMainCharacter : MonoBehaviour, IHidingCharacter
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private MeshRenderer mesh;
    [SerializeField]
    private SpriteRenderer shadow;
    [SerializeField]
    private AudioManager.Sound victorySound = AudioManager.Sound.None;

    public bool IsHidden { get; private set; }
    /// <summary>
    /// Read only by Disappear, together with disappearDuration; both are set through SetTimings.
    /// </summary>
    public bool ShouldDisappear { get; set; }
    private HidingSpot HidingSpot;
    private float disappearDuration;
    private Transform originParent;
    private int originLayer;
    private int originShadowLayer;
    private Vector3 originPosition, originScale;
    private Quaternion originRotation;

    [SerializeField]
    private float runningDuration;

    private AudioSource victoryAudioSource;

    GameObject IHidingCharacter.gameObject => this.gameObject;
    Transform IHidingCharacter.transform => this.transform;
    
    private void Awake()
    {
        if(animator == null) {
            animator = GetComponentInChildren<Animator>();
        }

        if(mesh == null) {
            mesh = GetComponentInChildren<MeshRenderer>();
        }

        originParent = transform.parent;
        originPosition = transform.position;
        originRotation = transform.rotation;
        originScale = transform.localScale;
        // Saved so Co_Runforward can undo the sorting orders a spot applies.
        originLayer = mesh.sortingOrder;
        originShadowLayer = shadow.sortingOrder;
        IsHidden = false;
	}

    private void OnDestroy() {
        if(victoryAudioSource != null) {
            victoryAudioSource.Stop();
        }
    }

    public void SetHidingSpot(HidingSpot spot, Transform location)
    {
        HidingSpot = spot;

        // The local values are then copied from location, so the pig sits exactly where location
        // sits under the same parent.
        transform.SetParent(location.parent, false);
        transform.localPosition = location.localPosition;
        transform.localRotation = location.localRotation;
        transform.localScale = location.localScale;
        mesh.sortingOrder = HidingSpot.m_PigLayer;

        shadow.gameObject.SetActive(false);
        // One below the pig's order, so the shadow draws behind it: a pig layer of 5 gives the
        // shadow 4.
        shadow.sortingOrder= HidingSpot.m_PigLayer - 1;
        // Chooses which appear animation the spot uses.
        animator.SetInteger("APPEARID", HidingSpot.m_LocationAnimationID);
        IsHidden = true;
    }

    public void SetTimings(bool shouldDisappear, float disappearDuration)
    {
        ShouldDisappear = shouldDisappear;
        this.disappearDuration = disappearDuration;
    }

    public void Wave()
    {
        animator.SetTrigger("WAVE");
    }

    public void Appear()
    {
        animator.SetTrigger("APPEAR");
    }

    public bool Disappear(out float duration)
    {
        // The duration is output even when no trigger fires; callers check the returned flag.
        duration = disappearDuration;
        if (ShouldDisappear)
        {
            animator.SetTrigger("DISAPPEAR");
        }
        return ShouldDisappear;
    }

    public void Victory()
    {
        IsHidden = false;
        animator.SetBool("VICTORY", true);
    }

    public void RunAway()
    {
        animator.SetTrigger("RUNAWAY");
    }

    public void RunForward()
    {
        StartCoroutine(Co_Runforward());
    }

    public IEnumerator Co_Runforward() {
        animator.SetTrigger("RUNFORWARD");
		yield return null;

        // Reparenting keeps the world transform, which is then overwritten by the recorded world
        // position and rotation; the scale was recorded as local under this same parent.
        transform.SetParent(originParent);
        transform.position = originPosition;
        transform.rotation = originRotation;
        transform.localScale = originScale;
        mesh.sortingOrder = originLayer;
        shadow.gameObject.SetActive(true);
        shadow.sortingOrder = originShadowLayer;

        yield return new WaitForSeconds(runningDuration);

        if(GameManager.Instance != null) {
            // Kept so OnDestroy can stop the sound.
            victoryAudioSource = GameManager.Instance.AudioManager.PlayOneShot(victorySound);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ShowHint()
    {
        HidingSpot.ShowHint();
    }
}
