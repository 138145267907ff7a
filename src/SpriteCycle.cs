/*
 * Lays the sprites end to end along local x and scrolls them as a looping strip. Setting position
 * rebuilds the layout from x = 0, then shifts every sprite by the position modulo the strip width.
 * Any sprite that leaves the strip wraps around to the other end. Awake and OnValidate set
 * position to 0, so the layout follows inspector edits.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class SpriteCycle : MonoBehaviour
{
    public List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();

    [Range(0f, 1f)]
    public float offset = 0f;

    /// <summary>
    /// Holds the last position after dividing by the x scale.
    /// </summary>
    private float mPosition = 0f;

    private float totalWidth = 1f;

    public float position
    {
        get
        {
            return mPosition;
        }
        set
        {
            float xscale = transform.localScale.x;
            mPosition = value;
            if (xscale > 0f)
            {
                // The division only happens when the scale is positive, so the value is never
                // divided by zero or a negative scale.
                mPosition /= xscale;
            }

            Vector3 start = Vector3.zero;
            // The width is added up again on each set, so the strip follows changes to sprites and
            // the list. Entries without a sprite are skipped in both loops.
            totalWidth = 0;
            for (var k = 0; k < spriteRenderers.Count; k++)
            {
                SpriteRenderer spriteRenderer = spriteRenderers[k];
                if (spriteRenderer && spriteRenderer.sprite)
                {
                    spriteRenderer.transform.localPosition = start;
                    start.x += spriteRenderer.sprite.bounds.size.x;

                    totalWidth += spriteRenderer.sprite.bounds.size.x;
                }
            }

            // Example: two sprites 2 wide give totalWidth 4. A position of 7 gives p = 3, which
            // moves the sprites from 0 and 2 to 3 and 5, and the second then wraps to 1. A
            // negative position keeps its sign, so -5 gives p = -1.
            float p = mPosition % totalWidth;

            for (var k = 0; k < spriteRenderers.Count; k++)
            {
                SpriteRenderer spriteRenderer = spriteRenderers[k];
                if (spriteRenderer && spriteRenderer.sprite)
                {
                    Vector3 pos = spriteRenderer.transform.localPosition + Vector3.right * p;
                    // A sprite whose right edge is at or left of 0 moves to the right end; one
                    // that starts past totalWidth moves to the left. Because |p| < totalWidth, one
                    // wrap is always enough.
                    if (pos.x <= -spriteRenderer.sprite.bounds.size.x)
                    {
                        pos.x += totalWidth;
                    }
                    else if (pos.x > totalWidth)
                    {
                        pos.x -= totalWidth;
                    }

                    // The offset is a fraction of the strip width: 0.25 on a strip 4 wide shifts
                    // every sprite left by 1.
                    pos.x -= offset * totalWidth;
                    spriteRenderer.transform.localPosition = pos;
                }
            }
        }
    }

    private void Awake()
    {
        position = 0f;
    }

    private void OnValidate()
    {
        position = 0f;
    }
}
