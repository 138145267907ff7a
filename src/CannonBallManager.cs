/*
 * Manages the cannon balls on deck. It spawns them at start, lets the player drag one and either
 * drop it or release it on the character to reload, and reacts to cannon timing events. The last
 * ball in the list is treated as loaded at start and is the one reloaded by a tap or a timed
 * reload. A successful shot removes the loaded ball from the list, while a miss respawns it after
 * hitRespawnDelay. After each shot, hints play on the last ball until a reload turns them off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lean.Touch;
using TimingEvents;

public partial class CannonBallManager : BaseController, ITimingEventListener<CannonTimingEvent>
{
    [SerializeField]
    private List<CannonBall> cannonBalls = new List<CannonBall>();

    [SerializeField]
    [Tooltip("Time between initial spawning of cannon balls")]
    private float spawnDelay = 0.25f;

    /* INTERACTION */
    
    [Header("Interaction")]
    [Tooltip("How far the cannon ball needs to be from it's origin to be dropped")]
    public float droppingThreshhold = 0.5f;
    [Tooltip("How low the cannon ball needs to be to disappear and be respawned")]
    public float fallingThreshhold = -6.0f;
    [Tooltip("How long after dropping until the cannon ball respawns")]
    public float dropRespawnDelay = 1.0f;

    [SerializeField] private CannonController cannon;
    [SerializeField] private CannonShooterController shooter;

    /* RELOADING */
    [Header("Reloading")]
    [SerializeField] private float timeUntilHints = 4.0f;
    [SerializeField] private float timeBetweenHints = 1.0f;
    [Tooltip("How long after hitting the octopus until the cannon ball respawns")]
    public float hitRespawnDelay = 1.5f;

    private float hintTimeCounter = 0.0f;
    private bool _showHints;
    /// <summary>
    /// Turning hints off also resets the timer, so each shot starts a fresh wait before the first
    /// hint.
    /// </summary>
    private bool ShowHints
    {
        get
        {
            return _showHints;
        }
        set
        {
            _showHints = value;
            if (!_showHints)
                hintTimeCounter = 0;
        }
    }

    [SerializeField] private GameObject waterSplashPrefab;

    [SerializeField] private AudioManager.Sound _SplashSound = AudioManager.Sound.Ship_WaterSplash;

    private LeanFinger pickFinger;
    private Vector3 pickOffset;
    private CannonBall pickedBall;

    private CannonBall loadedCannonBall;
    private HitZone nextTarget;

    private Coroutine spawnRoutine;

    public int BallCount { get { return cannonBalls.Count; } }

    private bool victory;

    private void Awake()
    {
        this.RegisterToAll<CannonTimingEvent>();
    }

    private void OnDestroy()
    {
        this.UnregisterFromAll<CannonTimingEvent>();
    }

    void Start()
    {
        // Needs at least one ball. Every ball except the last spawns after i * spawnDelay seconds
        // (0, 0.25, 0.5 … with the default); the last stays hidden as the loaded ball.
        for (int i = 0; i < BallCount - 1; i++)
            StartCoroutine(Co_SpawnCannonBall(cannonBalls[i], i * spawnDelay));

        loadedCannonBall = cannonBalls[BallCount - 1];
    }

    void Update()
    {
        ShowReloadHint();
        DragCannonBall();
    }

    private IEnumerator Co_SpawnCannonBall(CannonBall ball, float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        ball.Spawn();
    }

    public void ShootAt(HitZone target)
    {
        // Only stores the target; the shot itself starts when the Shoot timing event arrives.
        nextTarget = target;
    }

    public void Notify(CannonTimingEvent timing)
    {
        switch (timing)
        {
            case CannonTimingEvent.Shoot:
                StartShootingAt(nextTarget);
                ShowHints = true;
                break;
            case CannonTimingEvent.StartReload:
            case CannonTimingEvent.QuickReloadTap:
                ReloadCannon(cannonBalls[BallCount - 1]);
                break;
            case CannonTimingEvent.Victory:
                victory = true;
                break;
            default:
                break;
        }
    }

    private void StartShootingAt(HitZone target)
    {
        shooter.ShootAt(target);
        
        if (target.success)
            cannonBalls.Remove(loadedCannonBall);
        else
            spawnRoutine = StartCoroutine(Co_SpawnCannonBall(loadedCannonBall, hitRespawnDelay));
    }

    private void ShowReloadHint()
    {
        if (ShowHints && !victory)
        {
            hintTimeCounter += Time.deltaTime;
            // After timeUntilHints seconds, the first hint plays and the counter drops by
            // timeBetweenHints, so hints repeat at that interval. With 4 and 1, hints come at
            // about 4 s, 5 s and 6 s.
            if (hintTimeCounter > timeUntilHints)
            {
                hintTimeCounter -= timeBetweenHints;
                cannonBalls[BallCount - 1].PlayHint();
            }
        }
    }

    private void ReloadCannon(CannonBall ball)
    {
        // Reloading the ball that is already loaded means it missed and may be waiting to respawn.
        // Stopping that coroutine keeps it from reappearing on deck while it is in the cannon.
        if (loadedCannonBall == ball)
        {
            if (spawnRoutine != null)
                StopCoroutine(spawnRoutine);
        }
        else
        {
            loadedCannonBall = ball;
        }
        
        loadedCannonBall.Disappear();
        ShowHints = false;
    }

    /* INPUT */

    protected override void OnFingerDown(LeanFinger finger)
    {
        RaycastHit2D hit;
        // Only colliders on the Cannonballs layer can be grabbed. The stored offset keeps the grab
        // point under the finger instead of snapping the ball's centre to it.
        if (PerspectiveRayCast2D(finger.ScreenPosition, out hit, 1 << LayerMask.NameToLayer("Cannonballs")))
        {
            pickedBall = hit.transform.GetComponentInParent<CannonBall>();

            // Depth is the camera's distance along z, so the point lies on world z = 0 for a
            // camera looking straight along the z axis.
            Vector3 pickPosition = Camera.main.ScreenToWorldPoint(
                new Vector3(finger.ScreenPosition.x, finger.ScreenPosition.y,
                            Mathf.Abs(Camera.main.transform.position.z)));
            pickOffset = pickedBall.transform.position - pickPosition;

            pickFinger = finger;

            pickedBall.PickUp();
        }
    }

    protected override void OnFingerUp(LeanFinger finger)
    {
        // Only the finger that picked the ball can release it.
        if (pickedBall != null && finger == pickFinger)
        {
            RaycastHit2D hit;
            if (PerspectiveRayCast2D(finger.ScreenPosition, out hit, 1 << LayerMask.NameToLayer("Character")) && cannon.ReadyToReload)
            {
                // This manager's Notify ignores QuickReloadDrag. The dragged ball is therefore
                // loaded by the direct call below, while the broadcast drives the cannon's reload
                // animation.
                TimingEventManager<CannonTimingEvent>.Instance.Broadcast(CannonTimingEvent.QuickReloadDrag);
                ReloadCannon(pickedBall);
            }
            else
            {
                pickedBall.Drop();
            }
            pickedBall = null;
        }
    }

    private void DragCannonBall()
    {
        if (pickedBall != null)
        {
            Vector3 pickPosition = Camera.main.ScreenToWorldPoint(
                new Vector3(pickFinger.ScreenPosition.x, pickFinger.ScreenPosition.y,
                            Mathf.Abs(Camera.main.transform.position.z)));
            pickPosition += pickOffset;

            pickedBall.MoveTo(pickPosition);
        }
    }

    public void Splash(Vector3 position)
    {
        GameObject splashObject = Instantiate(waterSplashPrefab,
            position, Quaternion.identity);
        if (GameManager.Instance != null)
            GameManager.Instance.AudioManager.PlayOneShot(_SplashSound);
        Destroy(splashObject, 0.5f);
    }
}
