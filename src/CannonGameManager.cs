/*
 * Runs the round. On each StartShooting, it asks the kraken to try feeding and hands the resulting
 * hit zone to the cannon. It then sets the character's LIKE to whether the hit succeeded, counts
 * successes, and broadcasts Victory once they reach the cannon's ball count. On ExitGame, it waits
 * _TimeBeforeExit seconds and loads the world map.
 */
using System.Collections;
using UnityEngine;
using TimingEvents;
using UnityEngine.SceneManagement;

public class CannonGameManager : BaseController, ITimingEventListener<CannonTimingEvent>, ITimingEventListener<GameTimingEvent>
{
    [Header("Character")]
    [SerializeField] private KrakenController Kraken;
    [SerializeField] private CannonController Cannon;
    [SerializeField] private CannonCharacterController Freddy;

    [Header("Game Over")]
    [SerializeField] private float _TimeBeforeExit = 5.0f;

    [HideInInspector] public HitZone hitZone;
    private int _Hits = 0;
    private bool _AllowShooting;

    private void Awake()
    {
        this.RegisterToAll<CannonTimingEvent>();
        this.RegisterToAll<GameTimingEvent>();
        // Music plays only when a GameManager exists; the scene still runs without one.
        if (GameManager.Instance != null)
            GameManager.Instance.AudioManager.PlayMusic(AudioManager.Music.CannonMusic);
    }

    private void OnDestroy()
    {
        this.UnregisterFromAll<CannonTimingEvent>();
        this.UnregisterFromAll<GameTimingEvent>();
    }

    public void Notify(CannonTimingEvent timing)
    {
        if (timing == CannonTimingEvent.StartShooting)
            KrakenWasHit();
    }

    public void Notify(GameTimingEvent timing)
    {
        if (timing == GameTimingEvent.ExitGame)
            StartCoroutine(CoBackToWorldMap());
    }
    

    private void KrakenWasHit()
    {
        Kraken.TryFeeding();
        HitZone zone = Kraken.HitZone;

        Cannon.hitZone = zone;
        Freddy.Like = zone.success;
        if (Cannon.hitZone.success)
        {
            _Hits++;
            // This count is kept separately from the cannon's own hit counter but compared against
            // the same BallCount, so Victory is broadcast on the same hit that plays SHOOT_FINAL.
            if (_Hits >= Cannon.BallCount)
                TimingEventManager<CannonTimingEvent>.Instance.Broadcast(CannonTimingEvent.Victory);
        }
    }

    private IEnumerator CoBackToWorldMap()
    {
        yield return new WaitForSeconds(_TimeBeforeExit);
        GoToMainMenu();
    }
}
