/*
 * Tracks the cannon's load, shoot and reload state from timing events and turns finger taps into a
 * shot or a reload request. A tap shoots when the cannon is loaded, the octopus has signalled
 * ready, and victory has not been reached. Otherwise, once the cannon is unloaded and the shot has
 * finished, a tap broadcasts a quick reload while the reaction is still playing, or a normal
 * reload after it. Reload animations start only from the unloaded, not-loading state, and
 * ReloadFinished returns the cannon to loaded.
 */
using UnityEngine;
using Lean.Touch;
using UnityEngine.EventSystems;
using TimingEvents;

public class CannonController : BaseController, ITimingEventListener<CannonTimingEvent>
{
    [SerializeField] public Animator cannonAnimator;

    [SerializeField] private CannonBallManager manager;

    [HideInInspector] public HitZone hitZone;
    private int _hitCounter = 0;
    private bool _victory = false;
    private bool _octopusIsReady = false;
    private bool _isLoaded = true;
    private bool _isLoading = false;

    private bool _IsShooting = false;
    private bool _IsCheering = false;

    private bool ReadyToShoot { get { return !_victory && _isLoaded && _octopusIsReady; } }
    public bool ReadyToReload { get { return !_victory && !_isLoading && !_isLoaded && !_IsShooting; } }
    /// <summary>
    /// Captured from the manager in Awake, before any successful shot shrinks its list, so it stays
    /// the total number of balls.
    /// </summary>
    public int BallCount { get; private set; }

    void Awake()
    {
        if (cannonAnimator == null)
            cannonAnimator = GetComponentInChildren<Animator>();
        if (manager == null)
            manager = GetComponentInChildren<CannonBallManager>();

        BallCount = manager.BallCount;

        this.RegisterToAll<CannonTimingEvent>();
    }

    private void OnDestroy()
    {
        this.UnregisterFromAll<CannonTimingEvent>();
    }

    public void Notify(CannonTimingEvent timing)
    {
        switch (timing)
        {
            case CannonTimingEvent.StartShooting:
                _isLoaded = false;
                _IsShooting = true;
                _IsCheering = true;
                _octopusIsReady = false;
                break;
            case CannonTimingEvent.ReactionFinished:
                _IsCheering = false;
                break;
            case CannonTimingEvent.ShootFinished:
                _IsShooting = false;
                break;
            case CannonTimingEvent.QuickReloadTap:
                Reload("QUICK_RELOAD_TAP");
                break;
            case CannonTimingEvent.QuickReloadDrag:
                Reload("QUICK_RELOAD_DRAG");
                break;
            case CannonTimingEvent.StartReload:
                Reload("RELOAD");
                break;
            case CannonTimingEvent.ReloadFinished:
                _isLoading = false;
                _isLoaded = true;
                break;
            case CannonTimingEvent.OctopusReady:
                _octopusIsReady = true;
                break;
            case CannonTimingEvent.Victory:
                Victory();
                break;
            default:
                break;
        }
    }

    protected override void OnFingerTap(LeanFinger finger)
    {
        // Only a shot checks for UI under the finger.
        if (ReadyToShoot && !LeanTouch.PointOverGui(finger.ScreenPosition))
            Shoot();
        else if (ReadyToReload)
        {
            // _IsCheering stays true from StartShooting until ReactionFinished, and while it is
            // true the tap requests a quick reload.
            if (_IsCheering)
                TimingEventManager<CannonTimingEvent>.Instance.Broadcast(CannonTimingEvent.QuickReloadTap);
            else
                TimingEventManager<CannonTimingEvent>.Instance.Broadcast(CannonTimingEvent.StartReload);
        }
    }

    private void Shoot()
    {
        // hitZone is read after this broadcast. CannonGameManager assigns it when handling
        // StartShooting, and the ball manager stores it as the next target.
        TimingEventManager<CannonTimingEvent>.Instance.Broadcast(CannonTimingEvent.StartShooting);

        manager.ShootAt(hitZone);

        if (hitZone.success) _hitCounter++;

        // With 3 balls, the third successful hit brings the counter to 3 and plays SHOOT_FINAL
        // instead of START_SHOOT.
        if (_hitCounter >= BallCount)
            cannonAnimator.SetTrigger("SHOOT_FINAL");
        else
            cannonAnimator.SetTrigger("START_SHOOT");
    }

    private void Reload(string trigger)
    {
        // The guard lets only the first of several reload events start an animation until
        // ReloadFinished arrives.
        if (!_isLoading && !_isLoaded)
        {
            _isLoading = true;
            cannonAnimator.SetTrigger(trigger);
        }
    }

    private void Victory()
    {
        _victory = true;
    }
}
