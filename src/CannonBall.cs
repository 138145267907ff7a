/*
 * A draggable cannon ball that returns to its starting spot. CannonBallManager calls Spawn, then
 * PickUp, then MoveTo each frame while dragging, then Drop. A drop far enough from the origin
 * starts a fall that ends in a splash and a delayed respawn, while a short drop snaps the ball
 * back. Thresholds and the respawn delay are read live from the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CannonBall : MonoBehaviour
{
    [SerializeField] private CannonBallManager manager;

    [SerializeField] private Animator animator;

    [SerializeField] private float maxThrowSpeed = 0.3f;
    [SerializeField] private GameObject shadow;

    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// The vector is normalized, so the fall uses a downward acceleration of 1 unit per second
    /// squared, not 9.81.
    /// </summary>
    private Vector3 acceleration = new Vector3(0, -9.81f).normalized;
    private bool isFalling;
    private Vector3 originPosition, positionLastFrame;

    private float droppingThreshhold { get { return manager.droppingThreshhold; } }
    private float fallingThreshhold { get { return manager.fallingThreshhold; } }
    private float respawnDelay { get { return manager.dropRespawnDelay; } }

    private void Awake()
    {
        if (manager == null)
            manager = GetComponentInParent<CannonBallManager>();
        if (animator == null)
            animator = GetComponentInChildren<Animator>();

        // The origin is captured before the object deactivates itself; the ball stays hidden until
        // the manager spawns it.
        originPosition = transform.position;
        SetActive(false);
    }

    void Update()
    {
        if (isFalling)
            Falling();
    }

    public void SetActive(bool active)
    {
        if (gameObject.activeSelf != active) gameObject.SetActive(active);
    }

    public void Spawn()
    {
        transform.position = originPosition;
        animator.SetTrigger("APPEAR");
        // Clears any DISAPPEAR trigger still pending so it cannot hide the ball right after it
        // reappears.
        animator.ResetTrigger("DISAPPEAR");
        SetActive(true);
        shadow.SetActive(true);
    }

    private void Spawn(float delay)
    {
        StartCoroutine(Co_Spawn(delay));
    }

    private IEnumerator Co_Spawn(float delay)
    {
        yield return new WaitForSeconds(delay);
        Spawn();
    }

    public void Disappear()
    {
        animator.SetTrigger("DISAPPEAR");
        PickUp(false);
    }

    public void PlayHint()
    {
        if (!isFalling)
            animator.SetTrigger("HINT");
    }

    public void PickUp()
    {
        PickUp(true);
    }

    private void PickUp(bool pickUp)
    {
        animator.SetBool("PICKED_UP", pickUp);
    }

    public void MoveTo(Vector3 position)
    {
        isFalling = false;

        // Keeping the previous position gives Drop the last frame's movement as the throw
        // velocity. Clearing isFalling stops the fall if a falling ball is grabbed.
        positionLastFrame = transform.position;

        transform.position = position;
    }

    public void Drop()
    {
        PickUp(false);
        if ((transform.position - originPosition).magnitude >= droppingThreshhold)
        {
            isFalling = true;
            shadow.SetActive(false);
            velocity = transform.position - positionLastFrame;
            // Velocity is a per-frame displacement capped at maxThrowSpeed: a last move of 0.5
            // units becomes 0.3 in the same direction.
            velocity = velocity.magnitude <= maxThrowSpeed ? velocity : velocity.normalized * maxThrowSpeed;
        }
        else
        {
            transform.position = originPosition;
        }
    }

    private void Falling()
    {
        Vector3 deltaGravity = acceleration * Time.deltaTime;
        // Only the gravity change is scaled by frame time; the velocity itself is applied once per
        // frame as a displacement.
        velocity += deltaGravity / 2;

        transform.position += velocity;

        if (transform.position.y < fallingThreshhold)
        {
            isFalling = false;
            manager.Splash(transform.position);
            Spawn(respawnDelay);
        }
    }
}
