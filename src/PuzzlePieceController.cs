/*
 * Tracks whether one puzzle piece is completed and handles its visuals. StartFloating surfaces the
 * piece at a floating location, fading it in behind a waterline, and records the sprite and
 * waterline that later steps reuse. ShowHint runs a timed hint through that waterline and a
 * PuzzlePieceHint. UpdatePuzzlePiece(true) cancels any hint and raises OnPieceCompleted.
 * CompletePuzzle restores the sorting order and hides the sprites and colliders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PuzzlePieceController : MonoBehaviour
{
    public GameObject m_Piece;
    public GameObject m_Slot;
    public GameObject m_Decoration;
    public PuzzlePieceHint m_Hint;
    /// <summary>
    /// Starts true, so ShowHint refuses to run until UpdatePuzzlePiece(false) marks the piece as
    /// open.
    /// </summary>
    public bool m_IsCompleted = true;
    public bool m_ShouldBreak;
    public Transform m_FloatingLocation;
    public UnityAction OnPieceCompleted;
    public AudioManager.Sound m_CorrectSound = AudioManager.Sound.None;
    public float showHintDuration = 2f;

    private SpriteRenderer sprite;
    private int originSortingOrder;
    private FloatingWaterlineController waterline;
    private bool showingHint;

    private Coroutine hintRoutine;

    /// <summary>
    /// Stopping the coroutine also skips its own StopHint, which is why StopHint is called
    /// explicitly while a hint is showing. Passing false only stores the flag.
    /// </summary>
    public void UpdatePuzzlePiece(bool completed)
    {
        m_IsCompleted = completed;
        if (completed)
        {
            if (hintRoutine != null)
                StopCoroutine(hintRoutine);

            if (showingHint)
                StopHint();

            if (OnPieceCompleted != null)
                OnPieceCompleted();
        }
    }

    public void CompletePuzzle()
    {
        // reset sorting order
        if (sprite != null)
            sprite.sortingOrder = originSortingOrder;

        // The true argument includes inactive children, so renderers and colliders on disabled
        // objects are switched off too.
        foreach (var childrenSprite in GetComponentsInChildren<SpriteRenderer>(true))
        {
            childrenSprite.enabled = false;
        }

        foreach (var childrenCollider in GetComponentsInChildren<Collider2D>(true))
        {
            childrenCollider.enabled = false;
        }

        m_Piece.SetActive(false);
        m_Decoration.SetActive(false);
    }

    public void StartFloating(Transform floatingLocation, float SurfaceFadeInDuration)
    {
        m_FloatingLocation = floatingLocation;

        m_Piece.SetActive(true);
        // worldPositionStays is false, so the piece keeps its local pose relative to the floating
        // location.
        m_Piece.transform.SetParent(m_FloatingLocation, false);

        var animator = m_FloatingLocation.GetComponent<Animator>();

        // Returning here leaves sprite and waterline unset, so later hints skip the waterline and
        // CompletePuzzle skips the sorting reset.
        if (animator == null)
            return;

        animator.SetTrigger("SURFACE");

        // fade in - sort behind waterline
        sprite = animator.transform.GetComponentInChildren<SpriteRenderer>();

        if (sprite == null)
            return;

        waterline = m_FloatingLocation.GetComponent<FloatingWaterlineController>();
        originSortingOrder = sprite.sortingOrder;
        // Places the sprite one step behind the waterline; for example, a waterline order of 10
        // gives 9. The original order is kept for CompletePuzzle.
        sprite.sortingOrder = waterline.SortingOrder - 1;

        Color color = sprite.color;
        // Starts fully transparent, then tweens alpha to 1 over SurfaceFadeInDuration with no
        // delay.
        color.a = 0f;
        sprite.color = color;

        color.a = 1f;
        Pixelplacement.Tween.Color(sprite, color, SurfaceFadeInDuration, 0f, null);
    }

    public void ShowHint()
    {
        if (m_IsCompleted == true)
            return;

        if (showingHint)
            return;

        // The handle is kept so UpdatePuzzlePiece can cancel the hint early.
        hintRoutine = StartCoroutine(Co_ShowHint());
    }

    IEnumerator Co_ShowHint()
    {
        // Set before anything else, so repeated ShowHint calls return early until StopHint clears
        // it.
        showingHint = true;

        if (waterline != null)
            waterline.ShowHint();

        m_Hint.Appear();

        yield return new WaitForSeconds(showHintDuration);

        StopHint();
    }

    void StopHint()
    {
        if (waterline != null)
            waterline.StopHint();
        m_Hint.Disappear();

        showingHint = false;
    }
}
