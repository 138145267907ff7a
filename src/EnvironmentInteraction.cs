/*
 * Makes a 2D environment object react to taps with any mix of a particle burst, an Animator
 * parameter change and an instrument sound. The OnFingerTap override raycasts only against the
 * EnvironmentInteraction layer and reacts only when the hit collider is this object's own. The
 * ConditionalHide attributes show the particle and animation fields in the Inspector only when
 * their flag is set, and the value fields only when the matching parameter type is chosen. Awake
 * falls back to components on this object when collider or animator are left empty.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Lean.Touch;

public class EnvironmentInteraction : BaseController
{
    [SerializeField]
    private PolygonCollider2D collider;
    [Header("Particle")]
    [SerializeField]
    private bool enableParticle = default;
    [SerializeField, ConditionalHideAttribute("enableParticle", false)]
    private ParticleSystem particlePrefab = default;
    [Header("Animation")]
    [SerializeField]
    private bool triggerAnimation = default;
    [SerializeField, ConditionalHideAttribute("triggerAnimation", false)]
    private Animator animator = default;
    [SerializeField, ConditionalHideAttribute("triggerAnimation", false)]
    private AnimationParameter parameter = default;
    [SerializeField, ConditionalHideAttribute("triggerAnimation", false)]
    private string parameterName = default;

    [ConditionalHideAttribute("triggerAnimation", "parameter", AnimationParameter.Float, false)]
    [SerializeField]
    private float floatValue = default;
    [ConditionalHideAttribute("triggerAnimation", "parameter", AnimationParameter.Integer, false)]
    [SerializeField]
    private int integerValue = default;
    [SerializeField, ConditionalHideAttribute("triggerAnimation", "parameter", AnimationParameter.Boolean, false)]
    private bool booleanValue = default;

    [SerializeField]
    private AudioSourceHandler _Instrument;

    void Awake()
    {
        if (collider == null)
        {
            collider = GetComponent<PolygonCollider2D>();
        }

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }

    protected override void OnFingerTap(LeanFinger finger)
    {
        RaycastHit2D _Hit;
        // The mask has a single bit set: a layer number of 8 would give 1 << 8 = 256.
        if (PerspectiveRayCast2D(finger.ScreenPosition, out _Hit, 1 << LayerMask.NameToLayer("EnvironmentInteraction")))
        {
            if (_Hit.collider == collider)
            {
                // The screen point is projected at a depth equal to the camera's distance from z =
                // 0. With the camera at z = -10 looking along +z, the effect lands on the z = 0
                // plane.
                Vector3 _TargetPos = Camera.main.ScreenToWorldPoint(new Vector3(finger.ScreenPosition.x, finger.ScreenPosition.y, Mathf.Abs(Camera.main.transform.position.z)));

                if (enableParticle)
                {
                    PlayParticleEffect(_TargetPos);
                }
                if (triggerAnimation)
                {
                    PlayAnimation();
                }
                if (_Instrument != null)
                {
                   _Instrument.PlayOneShot();
                }
            }
        }
    }

    void PlayParticleEffect(Vector3 position)
    {
        ParticleSystem _ParticleInstance = Instantiate<ParticleSystem>(particlePrefab, transform);
        _ParticleInstance.transform.position = position;
        _ParticleInstance.Play();

        // The instance is a child of this object and is destroyed after the prefab's main
        // duration, in seconds.
        Destroy(_ParticleInstance.gameObject, particlePrefab.main.duration);
    }

    void PlayAnimation()
    {
        // Any parameter value other than Float, Integer or Boolean falls to the default branch and
        // fires parameterName as a trigger.
        switch (parameter)
        {
            case AnimationParameter.Float:
                animator.SetFloat(parameterName, floatValue);
                break;
            case AnimationParameter.Integer:
                animator.SetInteger(parameterName, integerValue);
                break;
            case AnimationParameter.Boolean:
                animator.SetBool(parameterName, booleanValue);
                break;
            default:
                animator.SetTrigger(parameterName);
                break;
        }
    }
}
