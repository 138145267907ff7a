/*
 * Exercises the hide-and-seek scene through the test host. Build wires a controller, hiding spots,
 * a dummy barrel, Bonnie, the pig, both cameras and the victory GUI under a root that stays
 * inactive until every field is set. Spot gives each spot a door animator, start and end points
 * and one prefab entry per candidate animal. Tests tap spots at their screen points, advance
 * simulated time and read animator triggers, the spots' m_IsPig and m_HidingCharacter, active
 * scene names and one-shot clip names. Only the first test boots the game and loads the scene by
 * name; the others build it directly.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using TimingEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using A = GlobalAttributes.Animals;

public class HideAndSeekTests : GameTest
{
    /// <summary>What the tests reach in the hide-and-seek scene.</summary>
    class Scene
    {
        /// <summary>
        /// Root of everything built, so destroying it clears a whole round, main camera included.
        /// </summary>
        public GameObject root;
        public List<HidingSpot> spots = new List<HidingSpot>();
        public Animator dummy, bonnie, pig, wideCamera, narrowCamera, gui;
    }

    /// <summary>
    /// Three spots with one candidate animal each.
    /// </summary>
    static readonly A[][] Three = { new[] { A.Mouse }, new[] { A.Owl }, new[] { A.Snail } };
    /// <summary>
    /// A 2 by 2 square centred on the object, used for every spot and the barrel.
    /// </summary>
    static readonly Vector2[] Square = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };

    static Animator Animated(GameObject go)
    {
        Animator animator = go.AddComponent<Animator>();
        // Open and Close clips of 0.5 s each.
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Open", 0.5f), new AnimationClip("Close", 0.5f));
        return animator;
    }

    /// <summary>
    /// Counts how many times the trigger was set, so repeated opens or hints can be told apart.
    /// </summary>
    static int Count(Component animator, string trigger) { return Host.TriggersSet(animator.GetComponent<Animator>()).Count(t => t == trigger); }

    static void TapOn(Component target) { Tap(ScreenOf(target.transform.position)); }

    /// <summary>A spot on the HidingSpot layer: door animator, start and end locations, one spawn entry (and prefab) per candidate animal.</summary>
    static HidingSpot Spot(GameObject container, Vector3 position, A[] animals)
    {
        GameObject go = Obj("Spot", container);
        go.layer = LayerMask.NameToLayer("HidingSpot");
        go.transform.position = position;
        HidingSpot spot = go.AddComponent<HidingSpot>();
        // The collider is fetched rather than added, so it has to come with the HidingSpot
        // component.
        go.GetComponent<PolygonCollider2D>().points = Square;
        Animated(go);
        Transform start = Obj("Start", go).transform, end = Obj("End", go).transform;
        // The end point is one unit above the start; the animal is expected to slide to spot
        // position plus Vector3.up.
        end.localPosition = Vector3.up;
        Host.Wire(spot, "_GeneralSpawnLocation", start);
        Host.Wire(spot, "debugOptions", new HidingSpotDebugOptions());
        Host.Wire(spot, "_OpenSound", AudioManager.Sound.Hide_ChestOpen);
        Host.Wire(spot, "_CloseSound", AudioManager.Sound.Hide_ChestClose);
        // The animal appears 0.2 s after opening, and the door stays open for 1 s.
        Host.Wire(spot, "_AnimalAppearDelay", 0.2f);
        Host.Wire(spot, "_OpenIdleTime", 1f);
        foreach (A animal in animals)
        {
            GameObject prefab = Host.CreatePrefab(animal.ToString());
            prefab.AddComponent<Animator>();
            prefab.AddComponent<MeshRenderer>();
            prefab.AddComponent<HidingSideCharacter>();
            // Every entry makes its animal vanish 0.3 s after it is told to leave.
            spot.m_Animals.Add(new AnimalSpawnLocation { m_Animal = animal, m_AnimalPrefab = prefab, m_SpawnLocationStart = start, m_SpawnLocationEnd = end, m_ShouldDisappear = true, m_DisappearDuration = 0.3f });
        }
        return spot;
    }

    /// <summary>The scene: controller with its spot container, a dummy spot, Bonnie, the pig, both cameras, the victory GUI, a main camera and LeanTouch.</summary>
    static Scene Build(A[][] candidates, HideAndSeekDebugOptions debug = null, int emptySpots = 0)
    {
        var s = new Scene { root = Obj("HideAndSeek") };
        // Kept inactive while wiring so the components start with all their fields already set.
        s.root.SetActive(false);
        // The main camera sits under the root, so it goes away with the root.
        BootScene.MainCamera(s.root.transform);
        Obj("LeanTouch", s.root).AddComponent<LeanTouch>();
        GameObject container = Obj("HidingSpots", s.root);
        // Spot i sits at x = 3i - 3, so three spots land at -3, 0 and 3.
        for (int i = 0; i < candidates.Length; i++) s.spots.Add(Spot(container, new Vector3(3f * i - 3f, 0f, 0f), candidates[i]));

        GameObject dummy = Obj("Barrel", s.root);
        dummy.layer = LayerMask.NameToLayer("HidingSpot");
        // The barrel sits below the spots at (0, -3) on the same layer, so taps reach it the same
        // way.
        dummy.transform.position = new Vector3(0f, -3f, 0f);
        dummy.AddComponent<PolygonCollider2D>().points = Square;
        s.dummy = Animated(dummy);
        dummy.AddComponent<DummyHidingSpot>().m_DummySound = AudioManager.Sound.Hide_BarrelTap;

        s.bonnie = Animated(Obj("Bonnie", s.root));
        HideAndSeekCharacterController bonnie = s.bonnie.gameObject.AddComponent<HideAndSeekCharacterController>();
        s.pig = Animated(Obj("Pig", s.root));
        // The pig's start point; the victory test expects it back here after running.
        s.pig.transform.position = new Vector3(-5f, -2f, 0f);
        s.pig.gameObject.AddComponent<MeshRenderer>();
        HidingMainCharacter pig = s.pig.gameObject.AddComponent<HidingMainCharacter>();
        Host.Wire(pig, "shadow", Obj("Shadow", s.pig.gameObject).AddComponent<SpriteRenderer>());
        Host.Wire(pig, "victorySound", AudioManager.Sound.PigletVictory);
        Host.Wire(pig, "runningDuration", 1f);

        s.gui = Animated(Obj("VictoryGui", s.root));
        Host.Wire(s.gui.gameObject.AddComponent<ShowOnVictory>(), "delay", 1f);

        HideAndSeekController controller = Obj("HideAndSeekController", s.root).AddComponent<HideAndSeekController>();
        s.wideCamera = Animated(Obj("WideCamera", s.root));
        s.narrowCamera = Animated(Obj("Camera4_3", s.root));
        Host.Wire(controller, "_WideScreenCamera", s.wideCamera.gameObject);
        Host.Wire(controller, "_4_3_Camera", s.narrowCamera.gameObject);
        Host.Wire(controller, "_HidingSpotContainer", container);
        // With no options given, the controller gets default debug options.
        Host.Wire(controller, "debugOptions", debug ?? new HideAndSeekDebugOptions());
        Host.Wire(controller, "_EmptySpots", emptySpots);
        // All five waits are 0.5 s, the phase length the 4:3 test steps by.
        foreach (string wait in new[] { "_WaitingTimeBeforeWave", "_WaitingTimeAfterWave", "_WaitingTimeBeforeCountdown", "_WaitingTimeAfterIntro", "_WaitingTimeAfterVictory" })
            Host.Wire(controller, wait, 0.5f);
        controller.m_BonnieController = bonnie;
        controller.m_PigController = pig;
        s.root.SetActive(true);
        return s;
    }

    static void RunUntil(string scene)
    {
        // At most 600 steps of 1/30 s, which is 20 simulated seconds, before the scene name is
        // asserted.
        for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != scene; i++) Host.Step(1f / 30f);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ARoundGoesFromTheIntroThroughAWrongSpotToThePigTheVictoryGuiAndTheWorldMap()
    {
        GameManager game = BootScene.Build("http://127.0.0.1:9");
        AudioManager audio = game.AudioManager;
        audio.m_Hide_ChestOpen.Add(BootScene.Clip("Hide_ChestOpen"));
        audio.m_Hide_ChestClose.Add(BootScene.Clip("Hide_ChestClose"));
        audio.m_Hide_BarrelTap.Add(BootScene.Clip("Hide_BarrelTap"));
        audio.m_PigletVictory.Add(BootScene.Clip("PigletVictory"));
        AudioSource sfx = audio.transform.Find("m_OneShotSFXSource").GetComponent<AudioSource>();
        string lastSound() => sfx.oneShots.Last().clip.name;
        Scene s = null;
        // The builder stores the built scene in s when the scene load calls it.
        Host.RegisterScene("Sc_Game_HideAndSeek", () => s = Build(Three));
        RunUntil("Sc_Menu_Main");
        game.SceneLoadingManager.LoadSceneByName(true, "Sc_Game_HideAndSeek");
        RunUntil("Sc_Game_HideAndSeek");
        // After 2.5 s on the default wide screen, the intro has played on the wide camera and the
        // pig has waved, run away and hidden.
        Host.Run(2.5f);
        Assert.Equal(new[] { "INTRO" }, Host.TriggersSet(s.wideCamera));
        Assert.Equal(new[] { "WAVE", "RUNAWAY" }, Host.TriggersSet(s.pig));
        Assert.False(s.pig.gameObject.activeSelf);

        // A wrong spot: door opens with its sound, the animal slides to its end, leaves, the door closes.
        HidingSpot wrong = s.spots[0];
        TapOn(wrong);
        Assert.Equal("Open", Host.TriggersSet(wrong.GetComponent<Animator>()).Last());
        Assert.Equal("Hide_ChestOpen", lastSound());
        // A wrong spot makes Bonnie react with AMAZED once.
        Assert.Equal(1, Count(s.bonnie, "AMAZED"));
        IHidingCharacter animal = wrong.m_HidingCharacter;
        // After 0.8 s the animal has appeared and slid to the end point.
        Host.Run(0.8f);
        Assert.True(animal.gameObject.activeSelf);
        Assert.Equal(wrong.transform.position + Vector3.up, animal.transform.position);
        TapOn(wrong);
        // A second tap while the door is open does not open it again.
        Assert.Equal(1, Count(wrong, "Open"));
        // After 1.3 s more, the animal has left and the door has closed with its sound.
        Host.Run(1.3f);
        Assert.False(animal.gameObject.activeSelf);
        Assert.Equal(1, Count(wrong, "Close"));
        Assert.Equal("Hide_ChestClose", lastSound());
        TapOn(s.dummy);
        Assert.Equal(1, Count(s.dummy, "Open"));
        // The barrel only plays its open animation and its tap sound.
        Assert.Equal("Hide_BarrelTap", lastSound());

        // The pig's spot wins.
        HidingSpot pigSpot = s.spots.Single(spot => spot.m_IsPig);
        TapOn(pigSpot);
        // Finding the pig disables every spot collider at once, so no further taps count.
        Assert.All(s.spots, spot => Assert.False(spot.GetComponent<PolygonCollider2D>().enabled));
        Host.Run(0.6f);
        Assert.All(s.spots, spot => Assert.True(Count(spot, "Open") >= 1));
        Assert.True(s.pig.GetBool("VICTORY"));
        Assert.Equal(1, Count(s.bonnie, "VICTORY"));
        // The GUI is still hidden at 0.8 s and shown by 1.1 s, after its 1 s delay.
        Host.Run(0.8f);
        Assert.False(s.gui.gameObject.activeSelf);
        Host.Run(0.3f);
        Assert.True(s.gui.gameObject.activeSelf);
        Assert.Equal(new[] { "Appear" }, Host.TriggersSet(s.gui));
        // 6 s later every door is closed, the pig is back at its start point and the victory sound
        // was the last one played.
        Host.Run(6f);
        Assert.All(s.spots, spot => Assert.Equal("Close", Host.TriggersSet(spot.GetComponent<Animator>()).Last()));
        Assert.Equal(new Vector3(-5f, -2f, 0f), s.pig.transform.position);
        Assert.Equal("PigletVictory", lastSound());

        // The GUI's animation ends the game.
        TimingEventManager<GameTimingEvent>.Instance.Broadcast(GameTimingEvent.ExitGame);
        // The exit waits: still in this scene after 4.9 s, then it reaches the world map.
        Host.Run(4.9f);
        Assert.Equal("Sc_Game_HideAndSeek", SceneManager.GetActiveScene().name);
        RunUntil("Sc_Menu_Worldmap");
        NoErrors();
    }

    [Fact]
    public void TightCandidateListsNeverGiveAnAnimalTwiceAndLeaveNoSpotEmpty()
    {
        // The lists overlap, and only one kind of answer has four different animals: spots 1 and 2
        // take Mouse and Snail, which forces Owl on spot 0 and Crab or Bug on spot 3.
        A[][] tight = { new[] { A.Mouse, A.Owl }, new[] { A.Mouse, A.Snail }, new[] { A.Mouse, A.Snail }, new[] { A.Owl, A.Crab, A.Bug } };
        // Thirty rebuilds cover the random choices.
        for (int roll = 0; roll < 30; roll++)
        {
            Scene s = Build(tight);
            Host.Step();
            // Four distinct names among filled spots means every spot got an animal and none got
            // the same one.
            Assert.Equal(4, s.spots.Where(spot => spot.m_HidingCharacter != null).Select(spot => spot.m_HidingCharacter.gameObject.name).Distinct().Count());
            // Destroys the root and steps once, so the next build starts without leftovers.
            Object.Destroy(s.root);
            Host.Step();
        }
    }

    [Fact]
    public void TheFirstTapNeverFindsThePigAndDebugFlagsCountOnlyWhenEnabled()
    {
        A[][] four = { new[] { A.Mouse }, new[] { A.Owl }, new[] { A.Snail }, new[] { A.Crab } };
        Scene s = null;
        for (int roll = 0; roll < 20; roll++)
        {
            if (s != null) Object.Destroy(s.root);
            // Four spots with one left empty. The debug flags are set while the options stay
            // disabled, so the flags must have no effect.
            s = Build(four, new HideAndSeekDebugOptions { spawnPigImmediately = true, preventExitGame = true }, 1);
            Host.Run(2.2f);
            // Cycles the tapped spot through all four across the rolls.
            HidingSpot tapped = s.spots[roll % 4];
            TapOn(tapped);
            Assert.False(tapped.m_IsPig);
            Assert.NotNull(tapped.m_HidingCharacter);
            Assert.Equal(1, s.spots.Count(spot => spot.m_IsPig));
            // Each round has exactly one pig spot and exactly one spot without a hiding character.
            Assert.Equal(1, s.spots.Count(spot => spot.m_HidingCharacter == null));
        }
        TimingEventManager<GameTimingEvent>.Instance.Broadcast(GameTimingEvent.ExitGame);
        // preventExitGame is ignored while the options are disabled, so the exit reaches the world
        // map.
        Host.Run(5.1f);
        Assert.Equal("Sc_Menu_Worldmap", SceneManager.GetActiveScene().name);

        // Once the options are enabled, spawnPigImmediately puts the pig on the first tapped spot,
        // and preventExitGame keeps the root alive after the exit event.
        s = Build(four, new HideAndSeekDebugOptions { enabled = true, spawnPigImmediately = true, preventExitGame = true });
        Host.Run(2.2f);
        TapOn(s.spots[1]);
        Assert.True(s.spots[1].m_IsPig);
        Assert.False(s.spots[1].GetComponent<PolygonCollider2D>().enabled);
        TimingEventManager<GameTimingEvent>.Instance.Broadcast(GameTimingEvent.ExitGame);
        Host.Run(6f);
        Assert.True(s.root != null);
    }

    [Fact]
    public void OnA4To3ScreenTheIntroPlaysInOrderAndIgnoresTapsUntilThePigHides()
    {
        // A 1024 by 768 screen makes the intro use the 4:3 camera, leaving the wide camera
        // inactive.
        Host.SetScreen(1024, 768);
        Scene s = Build(Three);
        Assert.False(s.wideCamera.gameObject.activeSelf);
        Host.Run(0.2f);
        for (int phase = 0; phase < 4; phase++)
        {
            // Taps on a spot and on the barrel during the intro open nothing and never place the
            // pig.
            TapOn(s.spots[0]);
            TapOn(s.dummy);
            Assert.Equal(new[] { "INTRO" }, Host.TriggersSet(s.narrowCamera));
            // Each phase adds one pig trigger, WAVE and then RUNAWAY; Bonnie's COUNTDOWN arrives
            // in the fourth phase.
            Assert.Equal(new[] { "WAVE", "RUNAWAY" }.Take(phase), Host.TriggersSet(s.pig));
            Assert.Equal(phase == 3, Count(s.bonnie, "COUNTDOWN") == 1);
            Assert.Equal(0, Count(s.spots[0], "Open") + Count(s.dummy, "Open"));
            Assert.DoesNotContain(s.spots, spot => spot.m_IsPig);
            // Subtracts the four Host.Step calls of the two taps, counted as 1/60 s each, so that
            // each phase lasts 0.5 s.
            Host.Run(0.5f - 4f / 60f);
        }
        Assert.False(s.pig.gameObject.activeSelf);
        // Once the pig has hidden, a spot tap opens the door.
        TapOn(s.spots[0]);
        Assert.Equal(1, Count(s.spots[0], "Open"));
    }

    [Fact]
    public void HintsPointAtThePigsSpotTenSecondsAfterTheFirstTapThenEveryFiveUntilItIsFound()
    {
        Scene s = Build(Three);
        Host.Run(2.5f);
        // The first tap starts the hint clock.
        TapOn(s.spots[0]);
        HidingSpot pigSpot = s.spots.Single(spot => spot.m_IsPig);
        int before = Count(pigSpot, "Hint"), all = s.spots.Sum(spot => Count(spot, "Hint"));
        // No hint by 9.9 s, the first by 10.1 s, still one at 14.9 s, and the second by 15.1 s.
        foreach (var (seconds, hints) in new[] { (9.9f, 0), (0.2f, 1), (4.8f, 1), (0.2f, 2) })
        {
            Host.Run(seconds);
            Assert.Equal(before + hints, Count(pigSpot, "Hint"));
        }
        // The total across all spots grows by exactly two, so only the pig's spot gets hints.
        Assert.Equal(all + 2, s.spots.Sum(spot => Count(spot, "Hint")));
        TapOn(pigSpot);
        Host.Run(20f);
        // Once the pig is found, 20 more seconds bring no further hints.
        Assert.Equal(before + 2, Count(pigSpot, "Hint"));
    }
}
