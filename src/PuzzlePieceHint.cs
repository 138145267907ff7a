/*
 * Shows and hides a hint sprite using animator triggers and optional particle bursts. The sprite
 * starts hidden. Appear shows it at once, while Disappear plays the exit animation and hides the
 * sprite only after disappearDuration seconds.
 */
using UnityEngine;
using System.Collections;

public class PuzzlePieceHint : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem appear;

    [SerializeField]
    private ParticleSystem disappear;

    private Animator animator;
    private SpriteRenderer sprite;
    /// <summary>
    /// Fixed at one second and not exposed in the inspector; it should match the length of the
    /// disappear animation.
    /// </summary>
    private float disappearDuration = 1f;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        sprite = GetComponent<SpriteRenderer>();

        sprite.enabled = false;
    }

    public void Appear()
    {
        // A pending hide from Disappear would hide the sprite shown again here.
        StopAllCoroutines();
        sprite.enabled = true;

        animator.SetTrigger("APPEAR");

        if (appear != null)
            appear.Play();
    }

    public void Disappear()
    {
        StartCoroutine(Co_Disappear());
    }

    private IEnumerator Co_Disappear()
    {
        animator.SetTrigger("DISAPPEAR");

        if (disappear != null)
            disappear.Play();

        yield return new WaitForSeconds(disappearDuration);

        // Reached only if Appear has not stopped this coroutine in the meantime.
        sprite.enabled = false;
    }
}
