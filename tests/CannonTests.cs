/*
 * Scenario tests for the cannon mini-game. Each test builds the scene in code, either directly or
 * through a registered scene builder. It then drives the scene frame by frame through Host,
 * broadcasting CannonTimingEvent values to advance the game's timed steps and tapping or dragging
 * at screen points taken from world positions. Assertions read back the triggers and bools the
 * controllers set on the animators, object positions, active flags, the ball count and the active
 * scene. The helpers rely on the fields Build fills, so Build must run before any helper is used.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using TimingEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class CannonTests : GameTest
{
    KrakenController kraken;
    CannonController cannon;
    CannonBallManager manager;
    Animator krakenAnimator, cannonAnimator, freddyAnimator, tomatoAnimator;
    GameObject shooter, freddy;
    readonly List<CannonBall> balls = new List<CannonBall>();
    /// <summary>
    /// Holds the non-success zones in the order they were added (Tentacle, Head); a test indexes
    /// this list with the kraken's HIT_RND integer to find the zone the cannon aimed at.
    /// </summary>
    readonly List<HitZone> body = new List<HitZone>();

    /// <summary>
    /// Creates a named child zone at a world position. success and ignoreParticles share one flag,
    /// and only the mouth is built with it set.
    /// </summary>
    static HitZone Zone(string name, GameObject parent, Vector3 position, bool success)
    {
        HitZone zone = Obj(name, parent).AddComponent<HitZone>();
        zone.transform.position = position;
        zone.success = zone.ignoreParticles = success;
        return zone;
    }

    /// <summary>The cannon scene: kraken with its zones, cannon with its balls, shooter, Freddy, camera, input.</summary>
    void Build(int ballCount)
    {
        BootScene.MainCamera();
        Obj("LeanTouch", null, typeof(LeanTouch));
        Obj("EventSystem", null, typeof(EventSystem));
        GameObject root = Obj("CannonGame");
        // The root stays inactive while components are added and their fields wired, and is
        // activated only at the end, so the components start with their references in place.
        root.SetActive(false);

        GameObject k = Obj("Kraken", root);
        krakenAnimator = k.AddComponent<Animator>();
        // The kraken's children are created in the order Mouth, Tentacle, Head, so child 0 is the
        // mouth at (4, 2), which the first test reads.
        var hits = new CannonHits { mouth = Zone("Mouth", k, new Vector3(4f, 2f, 0f), true) };
        body.Add(Zone("Tentacle", k, new Vector3(3f, 1f, 0f), false));
        body.Add(Zone("Head", k, new Vector3(5f, 3f, 0f), false));
        hits.body.AddRange(body);
        kraken = k.AddComponent<KrakenController>();
        Host.Wire(kraken, "animator", krakenAnimator);
        Host.Wire(kraken, "cannonHits", hits);
        Host.Wire(kraken, "krakenTimings", new KrakenTimings());

        shooter = Obj("Shooter", root);
        shooter.transform.position = new Vector3(0f, -2f, 0f);
        GameObject tomato = Obj("Tomato", shooter, typeof(SpriteRenderer));
        tomatoAnimator = tomato.AddComponent<Animator>();
        // The tomato sprite starts hidden; a test checks that it is hidden again after the shooter
        // is reset.
        tomato.GetComponent<SpriteRenderer>().enabled = false;
        CannonShooterController shooterController = shooter.AddComponent<CannonShooterController>();

        GameObject c = Obj("Cannon", root);
        cannonAnimator = c.AddComponent<Animator>();
        GameObject m = Obj("Cannonballs", root);
        manager = m.AddComponent<CannonBallManager>();
        for (int i = 0; i < ballCount; i++)
        {
            GameObject ball = Obj("Ball" + i, m);
            // Balls sit in a row at y = -3, spaced 1.5 apart: with two balls they are at x = -6
            // and -4.5, and a third goes to -3.
            ball.transform.position = new Vector3(-6f + 1.5f * i, -3f, 0f);
            ball.layer = LayerMask.NameToLayer("Cannonballs");
            ball.AddComponent<CircleCollider2D>();
            // The Animation child is added before Shadow, so it is child 0, which Of depends on.
            Obj("Animation", ball, typeof(Animator));
            CannonBall cannonBall = ball.AddComponent<CannonBall>();
            Host.Wire(cannonBall, "shadow", Obj("Shadow", ball));
            balls.Add(cannonBall);
        }
        cannon = c.AddComponent<CannonController>();
        Host.Wire(cannon, "manager", manager);
        // The manager gets a copy of the list, so whatever it does to its own list leaves the
        // test's list unchanged.
        Host.Wire(manager, "cannonBalls", new List<CannonBall>(balls));
        Host.Wire(manager, "cannon", cannon);
        Host.Wire(manager, "shooter", shooterController);
        // Instances of this prefab are found later by the name WaterSplash(Clone).
        Host.Wire(manager, "waterSplashPrefab", Host.CreatePrefab("WaterSplash"));

        freddy = Obj("Freddy", root);
        freddy.transform.position = new Vector3(3f, -3f, 0f);
        freddy.layer = LayerMask.NameToLayer("Character");
        // A 2 x 2 box centred on (3, -3) is the drop target the drag tests aim at.
        freddy.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        freddyAnimator = Obj("Spine", freddy).AddComponent<Animator>();
        CannonCharacterController character = freddy.AddComponent<CannonCharacterController>();

        CannonGameManager game = Obj("CannonGameManager", root).AddComponent<CannonGameManager>();
        Host.Wire(game, "Kraken", kraken);
        Host.Wire(game, "Cannon", cannon);
        Host.Wire(game, "Freddy", character);
        root.SetActive(true);
    }

    /// <summary>
    /// Sends a cannon timing step through the shared TimingEventManager instance; no frame is
    /// stepped.
    /// </summary>
    static void Fire(CannonTimingEvent timing) { TimingEventManager<CannonTimingEvent>.Instance.Broadcast(timing); }

    /// <summary>
    /// Counts how often the trigger was set on the animator, using the host's record of set
    /// triggers.
    /// </summary>
    static int Count(Animator animator, string trigger) { return Host.TriggersSet(animator).Count(t => t == trigger); }

    static Animator Of(CannonBall ball) { return ball.transform.GetChild(0).GetComponent<Animator>(); }

    /// <summary>
    /// Taps the screen point over world (0, 3). This is away from the kraken's zones at x 3 to 5,
    /// the balls at y = -3 and Freddy's box.
    /// </summary>
    void TapSea(bool overUI = false) { Tap(ScreenOf(new Vector3(0f, 3f, 0f)), overUI); }

    void WaitForMouth(KrakenController.Krakenstate state)
    {
        // Steps at most 600 frames, so a state that is never reached fails the assertion instead
        // of looping forever.
        for (int n = 0; kraken.CurrentKrakenstate != state && n < 600; n++) Host.Step();
        Assert.Equal(state, kraken.CurrentKrakenstate);
    }

    /// <summary>Picks the ball up, moves it to a world point, holds it still a frame, lets go.</summary>
    void Drag(CannonBall ball, Vector3 to)
    {
        // The pointer goes down over the ball for one frame before it moves.
        Host.SetPointer(ScreenOf(ball.transform.position), true);
        Host.Step();
        Host.SetPointer(ScreenOf(to), true);
        Host.Step();
        Host.Step();
        Host.SetPointer(ScreenOf(to), false);
        Host.Step();
    }

    [Fact]
    public void FeedingTheOpenMouthOnceForEveryBallWinsAndExitGameLandsOnTheWorldMap()
    {
        // Registering the builders lets LoadScene build the game, and gives ExitGame a world map
        // scene to load at the end.
        Host.RegisterScene("Sc_Game_Cannon", () => Build(3));
        Host.RegisterScene("Sc_Menu_Worldmap", () => { });
        SceneManager.LoadScene("Sc_Game_Cannon");
        Host.Run(1f);
        Assert.True(balls[0].gameObject.activeSelf && balls[1].gameObject.activeSelf);
        // Of three balls, only two are shown after the first second.
        Assert.False(balls[2].gameObject.activeSelf);
        Fire(CannonTimingEvent.IntroFinished);

        // In each round the mouth opens, a sea tap fires while it is open, the kraken eats, and
        // timing events advance the rest of the cycle; only the first two rounds reload.
        for (int shot = 0; shot < 3; shot++)
        {
            Fire(CannonTimingEvent.OctopusReady);
            WaitForMouth(KrakenController.Krakenstate.MOUTH_OPEN);
            TapSea();
            Assert.Equal(KrakenController.Krakenstate.EATING, kraken.CurrentKrakenstate);
            Assert.True(freddyAnimator.GetBool("LIKE"));
            Fire(CannonTimingEvent.Shoot);
            Host.Run(0.5f);
            Assert.Equal(kraken.transform.GetChild(0).position, shooter.transform.position);
            Assert.Equal(shot + 1, Count(tomatoAnimator, "EATEN"));
            Assert.Equal(2 - shot, manager.BallCount);
            Fire(CannonTimingEvent.StartEating);
            Fire(CannonTimingEvent.ShootFinished);
            Fire(CannonTimingEvent.ReactionFinished);
            Fire(CannonTimingEvent.EatingFinished);
            if (shot < 2)
            {
                TapSea();
                Fire(CannonTimingEvent.ReloadFinished);
            }
        }

        // Three shots split into two START_SHOOT and one SHOOT_FINAL, and the two RELOAD triggers
        // match the two reload taps.
        Assert.Equal(new[] { 2, 1, 2 }, new[] { Count(cannonAnimator, "START_SHOOT"), Count(cannonAnimator, "SHOOT_FINAL"), Count(cannonAnimator, "RELOAD") });
        Assert.Equal(1, Count(krakenAnimator, "VICTORY"));
        Assert.True(freddyAnimator.GetBool("VICTORY"));
        // After victory no ball reappears, and a further OctopusReady and tap give no fourth shot:
        // Freddy's SHOOT count stays at 3.
        Host.Run(5f);
        Assert.False(balls[2].gameObject.activeSelf);
        Fire(CannonTimingEvent.OctopusReady);
        TapSea();
        Assert.Equal(3, Count(freddyAnimator, "SHOOT"));
        Assert.Equal(0, balls.Sum(b => Count(Of(b), "HINT")));

        TimingEventManager<GameTimingEvent>.Instance.Broadcast(GameTimingEvent.ExitGame);
        // The world map must load between 4.9 and 5.1 seconds after ExitGame.
        Host.Run(4.9f);
        Assert.Equal("Sc_Game_Cannon", SceneManager.GetActiveScene().name);
        Host.Run(0.2f);
        Assert.Equal("Sc_Menu_Worldmap", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    [Fact]
    public void AShotAtTheClosedMouthAngersTheKrakenMissesAndTheBallComesBackWithHints()
    {
        Build(2);
        Host.Step();
        Fire(CannonTimingEvent.IntroFinished);
        Fire(CannonTimingEvent.OctopusReady);
        Assert.True(krakenAnimator.GetBool("BLINK_ALLOW"));
        Vector3 ballOrigin = balls[1].transform.position;

        TapSea();
        Assert.Equal(KrakenController.Krakenstate.ANGRY, kraken.CurrentKrakenstate);
        // The body zone the cannon aimed at is the one indexed by the kraken's HIT_RND integer.
        Assert.Same(body[krakenAnimator.GetInteger("HIT_RND")], cannon.hitZone);
        Assert.False(freddyAnimator.GetBool("LIKE"));
        Assert.Equal(1, Count(cannonAnimator, "START_SHOOT"));

        ResetShooterBehaviour template = ScriptableObject.CreateInstance<ResetShooterBehaviour>();
        // Makes a copy of a ResetShooterBehaviour whose ShooterAnchor is wired to the name
        // Shooter; Host.Wire returns the object it wired.
        ResetShooterBehaviour reset = Object.Instantiate(Host.Wire(template, "ShooterAnchor", "Shooter"));
        Fire(CannonTimingEvent.Shoot);
        Host.Run(0.5f);
        Assert.Equal(cannon.hitZone.position, shooter.transform.position);
        Assert.Equal(1, Count(tomatoAnimator, "DISAPPEAR"));
        // OnStateExit is called directly with the tomato animator; it puts the shooter back at its
        // start (0, -2) and hides the tomato sprite.
        reset.OnStateExit(tomatoAnimator, tomatoAnimator.GetCurrentAnimatorStateInfo(0), 0);
        Assert.Equal(new Vector3(0f, -2f, 0f), shooter.transform.position);
        Assert.False(shooter.GetComponentInChildren<SpriteRenderer>().enabled);

        Fire(CannonTimingEvent.StartAngry);
        Fire(CannonTimingEvent.AngryFinished);
        Assert.Equal(1, Count(krakenAnimator, "ANGRY"));
        Assert.Equal(2, Count(krakenAnimator, "MOUTH_CLOSED"));
        // After 1.1 more seconds the missed ball is back where it started and the count is 2
        // again; its first HINT comes only after 2.5 seconds more.
        Host.Run(1.1f);
        Assert.True(balls[1].gameObject.activeSelf);
        Assert.Equal(ballOrigin, balls[1].transform.position);
        Assert.Equal(2, manager.BallCount);
        Assert.Equal(0, Count(Of(balls[1]), "HINT"));
        Host.Run(2.5f);
        Assert.Equal(1, Count(Of(balls[1]), "HINT"));
        NoErrors();
    }

    [Fact]
    public void NoShotBeforeOctopusReadyOverUIOrUnloadedAndATapDuringTheReactionReloadsQuickly()
    {
        Build(2);
        Host.Step();
        Fire(CannonTimingEvent.IntroFinished);
        WaitForMouth(KrakenController.Krakenstate.MOUTH_OPEN);
        Assert.False(krakenAnimator.GetBool("BLINK_ALLOW"));
        // With the mouth open but no OctopusReady yet, this tap fires nothing, and the following
        // tap over UI fires nothing either.
        TapSea();
        Fire(CannonTimingEvent.OctopusReady);
        TapSea(overUI: true);
        Assert.Empty(Host.TriggersSet(cannonAnimator));
        Assert.Equal(KrakenController.Krakenstate.MOUTH_OPEN, kraken.CurrentKrakenstate);

        TapSea();
        Fire(CannonTimingEvent.OctopusReady);
        TapSea();
        Assert.Equal(new[] { "START_SHOOT" }, Host.TriggersSet(cannonAnimator));
        Fire(CannonTimingEvent.Shoot);
        Fire(CannonTimingEvent.ShootFinished);
        // A tap after ShootFinished sets QUICK_RELOAD_TAP on both the cannon and Freddy and makes
        // ball 0 disappear.
        TapSea();
        Assert.Equal(new[] { "START_SHOOT", "QUICK_RELOAD_TAP" }, Host.TriggersSet(cannonAnimator));
        Assert.Equal(1, Count(freddyAnimator, "QUICK_RELOAD_TAP"));
        Assert.Equal(1, Count(Of(balls[0]), "DISAPPEAR"));
    }

    [Fact]
    public void DraggingABallOntoTheCharacterReloadsOnlyWhenTheCannonCanTakeIt()
    {
        Build(2);
        Host.Step();
        Host.Run(0.5f);
        // Before the intro ends, a ball dropped on Freddy reloads nothing.
        Drag(balls[0], freddy.transform.position);
        Assert.Empty(Host.TriggersSet(cannonAnimator));

        Fire(CannonTimingEvent.IntroFinished);
        Fire(CannonTimingEvent.OctopusReady);
        TapSea();
        Fire(CannonTimingEvent.Shoot);
        Fire(CannonTimingEvent.ShootFinished);
        Host.Run(2f);
        // Two seconds after the shot, a ball dropped on Freddy reloads with QUICK_RELOAD_DRAG,
        // disappears and is no longer marked as picked up.
        Drag(balls[0], freddy.transform.position);
        Assert.Equal(new[] { "START_SHOOT", "QUICK_RELOAD_DRAG" }, Host.TriggersSet(cannonAnimator));
        Assert.Equal(1, Count(Of(balls[0]), "DISAPPEAR"));
        Assert.False(Of(balls[0]).GetBool("PICKED_UP"));
    }

    [Fact]
    public void AShortDragSnapsBackALongOneSplashesAndTheBallRespawns()
    {
        // The boot scene runs first so that GameManager.Instance and its AudioManager exist for
        // the splash sound.
        BootScene.Build("http://127.0.0.1:9");
        Host.Run(3f);
        AudioClip splashClip = BootScene.Clip("Splash", 1f);
        GameManager.Instance.AudioManager.m_Ship_WaterSplash.Add(splashClip);
        Build(2);
        Host.Run(0.1f);
        Vector3 origin = balls[0].transform.position;

        // A drag of (0.3, 0.2) snaps the ball back to its origin; the drag of (1, 2) below lets it
        // fall until a splash appears.
        Drag(balls[0], origin + new Vector3(0.3f, 0.2f, 0f));
        Assert.Equal(origin, balls[0].transform.position);
        Assert.False(Of(balls[0]).GetBool("PICKED_UP"));

        Drag(balls[0], origin + new Vector3(1f, 2f, 0f));
        GameObject splash = null;
        // Steps up to 300 frames waiting for the splash instance, so a missing splash fails the
        // NotNull check.
        for (int n = 0; splash == null && n < 300; n++) { Host.Step(); splash = GameObject.Find("WaterSplash(Clone)"); }
        Assert.NotNull(splash);
        Assert.True(balls[0].transform.position.y < manager.fallingThreshhold);
        AudioSource oneShots = GameManager.Instance.AudioManager.GetComponentsInChildren<AudioSource>().First(s => s.name == "m_OneShotSFXSource");
        Assert.Contains(oneShots.oneShots, o => o.clip == splashClip);
        // The splash is gone within 0.52 s and the ball has played APPEAR once; 0.55 s later it is
        // back at its origin with a second APPEAR.
        Host.Run(0.52f);
        Assert.True(splash == null);
        Assert.Equal(1, Count(Of(balls[0]), "APPEAR"));
        Host.Run(0.55f);
        Assert.Equal(origin, balls[0].transform.position);
        Assert.Equal(2, Count(Of(balls[0]), "APPEAR"));
        NoErrors();
    }
}
