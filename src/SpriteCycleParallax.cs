/*
 * Drives a SpriteCycle from a target's position, falling back to the main camera when no target is
 * set. Each frame, the target's x times factor.x becomes the looping scroll position, and the
 * target's y times factor.y sets this object's local y.
 */
using UnityEngine;


[RequireComponent(typeof(SpriteCycle))]
[ExecuteInEditMode]
public partial class SpriteCycleParallax : MonoBehaviour
{
    public Transform target;
    public Vector2 factor;

    private SpriteCycle spriteCycle;

    private void Awake()
    {
        spriteCycle = GetComponent<SpriteCycle>();
    }

    private void Start()
    {
        if (!target && Camera.main)
        {
            target = Camera.main.transform;
        }
    }

    private void Update()
    {
        if (target && spriteCycle)
        {
            // The horizontal parallax goes through SpriteCycle, so the strip wraps instead of
            // running out.
            spriteCycle.position = (target.position.x * factor.x);

            Vector3 pos = transform.localPosition;
            // The vertical movement is not wrapped; it follows the target directly, scaled by
            // factor.y.
            pos.y = target.position.y * factor.y;
            transform.localPosition = pos;
        }
    }
}
