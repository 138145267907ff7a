/*
 * Animates a shot sprite from its start position to a target along a parabola. It then plays a
 * miss sound for unsuccessful targets and fires an EATEN or DISAPPEAR trigger.
 */
using System.Collections;
using UnityEngine;

public partial class CannonShooterController : MonoBehaviour
{
    private SpriteRenderer sprite;
    private Animator animator;
    private Vector3 origin;
    [SerializeField] float _velocity = 2.5f;
    
    [SerializeField] private AudioManager.Sound _TomatoHitSound = AudioManager.Sound.None;
    
    private void Awake()
    {
        sprite = GetComponentInChildren<SpriteRenderer>();
        animator = GetComponentInChildren<Animator>();

        origin = transform.position;
    }

    public void ShootAt(HitZone target)
    {
        StartCoroutine(Co_PlayCannonBallAnimation(target));
    }

    private IEnumerator Co_PlayCannonBallAnimation(HitZone target)
    {
        sprite.enabled = true;

        float t = 0;
        
        Vector3 diff = target.position - origin;

        Vector3 gravity = new Vector3(0, -9.81f);

        // Choosing vel = diff - gravity / 2 makes the path end exactly on the target at t = 1.
        // Since t advances by deltaTime * _velocity, the default 2.5 makes the flight last 0.4
        // seconds.
        Vector3 vel = diff - gravity / 2;

        while (t < 1)
        {
            transform.position = origin + vel * t + gravity / 2 * t * t;
            t += Time.deltaTime * _velocity;
            yield return null;
        }

        // The loop stops before drawing t = 1, so the final position is set here.
        transform.position = target.position;
        if (GameManager.Instance != null && !target.success)
            GameManager.Instance.AudioManager.PlayOneShot(_TomatoHitSound);

        if (target.ignoreParticles)
            animator.SetTrigger("EATEN");
        else
            animator.SetTrigger("DISAPPEAR");
    }
}
