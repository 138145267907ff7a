/*
 * Plays the ship puzzle end to end. Build makes a scene in code with one piece controller per
 * piece index, floating locations, ship animation parts and characters, then wires the
 * PuzzleController to them by field name. The root stays inactive until everything is wired. Intro
 * plays the ship's crash and lets the pieces surface. Tests then drag pieces with simulated
 * pointer input and read the resulting animator triggers, one-shot sounds and active states. Boot,
 * used where sounds are checked, waits for the menu scene and gives each requested sound a named
 * clip, so OneShots lists only those sounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using TimingEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Sound = AudioManager.Sound;

public class PuzzleTests : GameTest
{
    /// <summary>
    /// Handles a test needs after Build: the ship animator, the main character's animator, the
    /// outro object, and pieces and parts in index order.
    /// </summary>
    class Scene
    {
        public ShipBreakController breaker;
        public Animator ship, main;
        public GameObject outro;
        public List<PuzzlePieceController> pieces = new List<PuzzlePieceController>();
        public List<PuzzleAnimationController> parts = new List<PuzzleAnimationController>();
    }

    static T Add<T>(string name, GameObject parent, params Type[] others) where T : Component => Obj(name, parent, others).AddComponent<T>();

    /// <summary>
    /// A unit square collider on the named layer; pieces use PuzzlePiece and slots use PuzzleSlot,
    /// so each can be found apart from the other.
    /// </summary>
    static GameObject Square(string name, GameObject parent, string layer)
    {
        var collider = Add<PolygonCollider2D>(name, parent);
        collider.gameObject.layer = LayerMask.NameToLayer(layer);
        collider.points = new[] { new Vector2(-.5f, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(-.5f, .5f) };
        return collider.gameObject;
    }

    /// <summary>
    /// Sets each named field in turn and returns the target, so construction and wiring fit in one
    /// expression.
    /// </summary>
    static T Wire<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields) Host.Wire(target, field, value);
        return target;
    }

    /// <summary>A private serializable class, as Unity deserializes it.</summary>
    static object Nested(Type owner, string type, params (string, object)[] fields) =>
        Wire(Activator.CreateInstance(owner.GetNestedType(type, System.Reflection.BindingFlags.NonPublic), true), fields);

    /// <summary>The puzzle scene: a piece controller per piece index; parts[0] is the ship, parts[1] has no break animation.</summary>
    static Scene Build(int locations, int[][] parts, int[] exclusive = null, float hintsAfter = 10f, float maxDrop = 5f)
    {
        var s = new Scene();
        BootScene.MainCamera();
        Add<LeanTouch>("LeanTouch", null);
        GameObject root = Obj("Puzzle");
        root.SetActive(false);
        var puzzle = root.AddComponent<PuzzleController>();
        GameObject pieces = Obj("Pieces", root), floating = Obj("Floating", root, typeof(FloatingLocationController)), shipContainer = Obj("Ship", root);
        // count is the total number of piece indices, so the part lists must together cover 0 to
        // count - 1; for instance {{0,1},{2}} gives three pieces.
        int count = parts.Sum(p => p.Length);
        for (int i = 0; i < count; i++)
        {
            var pc = Add<PuzzlePieceController>("Piece" + i, pieces);
            // Pieces sit 2 units apart at y = 2, so the unit squares never overlap; with three
            // pieces x is -3, -1 and 1.
            pc.transform.position = new Vector3(2f * i - count, 2f, 0f);
            pc.m_Piece = Obj("Piece", pc.gameObject, typeof(SpriteRenderer));
            Square("Collider", pc.m_Piece, "PuzzlePiece");
            pc.m_Slot = Square("Slot", pc.gameObject, "PuzzleSlot");
            pc.m_Decoration = Obj("Decoration", pc.gameObject);
            pc.m_Hint = Add<PuzzlePieceHint>("Hint", pc.gameObject, typeof(Animator), typeof(SpriteRenderer));
            pc.m_CorrectSound = Sound.Ship_PieceSlotCorrect;
            s.pieces.Add(pc);
        }
        for (int i = 0; i < locations; i++)
        {
            GameObject location = Obj("Location" + i, floating);
            // Floating locations form a second row at y = -2, below the pieces.
            location.transform.position = new Vector3(2f * i - locations, -2f, 0f);
            Host.Wire(Add<FloatingWaterlineController>("Float", location, typeof(Animator)), "waterline", Add<SpriteRenderer>("Waterline", location));
        }

        s.ship = Add<Animator>("ShipAnimation", shipContainer);
        // Intro lasts 2 s and outro 3 s; the ship starts in intro.
        s.ship.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("intro", 2f), new AnimationClip("outro", 3f));
        s.ship.Play("intro");
        // The break controller sits on the ship animator's object and is pointed back at the
        // puzzle.
        s.breaker = Host.Wire(s.ship.gameObject.AddComponent<ShipBreakController>(), "_PuzzleController", puzzle);
        for (int k = 0; k < parts.Length; k++)
        {
            var part = Add<PuzzleAnimationController>("Part" + k, shipContainer);
            part._PuzzlePieceControllers.AddRange(parts[k].Select(i => s.pieces[i]));
            part.m_Animator = Add<Animator>("Animation", part.gameObject);
            part.m_IntroAnimationPart = Obj("Intro", part.gameObject);
            part.m_IsShip = k == 0;
            // Only part 1 has the break animation turned off; part 0 is also flagged as the ship.
            Wire(part, ("_UseBreakAnimation", k != 1), ("_CompleteSound", Sound.Ship_HullCorrect),
                ("_Subanimators", new List<Animator> { Add<Animator>("Sub", part.gameObject, typeof(PuzzleAnimator)) }),
                ("_CharacterAnimators", new List<Animator> { Add<Animator>("Character", Obj("Spot", part.gameObject)) }));
            s.parts.Add(part);
        }

        var manager = Add<CharacterManager>("Characters", root);
        var character = Add<PuzzleCharacterController>("Main", manager.gameObject, typeof(Animator));
        s.main = character.GetComponent<Animator>();
        // Trigger names come from the reaction names: crash gives CRASH, rightGuess gives RIGHT,
        // wrongGuess gives WRONG, victory gives VICTORY. Only victory has a sound.
        foreach (string reaction in new[] { "crash", "rightGuess", "wrongGuess", "victory" })
            Host.Wire(character, reaction + "Reaction", Nested(typeof(PuzzleCharacterController), "Reaction", ("trigger", reaction.Replace("Guess", "").ToUpper()),
                ("sound", reaction == "victory" ? Sound.Ship_FrogVictory : Sound.None)));
        // The side character type is looked up by name, and the list is built with MakeGenericType
        // so its element type is exactly the one the field holds.
        Type sideType = typeof(CharacterManager).Assembly.GetType("PuzzleSideCharacterController");
        var sides = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(sideType));
        sides.Add(Obj("Side", manager.gameObject, typeof(Animator)).AddComponent(sideType));
        Wire(manager, ("mainCharacter", character), ("sideCharacters", sides),
            ("sideCharacterSounds", Nested(typeof(CharacterManager), "SideCharacterSounds", ("crash", Sound.Ship_ShipCrash))));

        s.outro = Obj("Outro", root);
        Transform reset = Obj("ResetHeight", root).transform;
        // The reset height is y = -3; the drop test expects a sinking piece to get at least that
        // low.
        reset.position = Vector3.down * 3f;
        // A null exclusive array becomes an empty list.
        Wire(puzzle, ("_PuzzlePieceContainer", pieces.transform), ("_FloatingLocationContainer", floating.transform),
            ("_ShipContainer", shipContainer.transform), ("_ResetHeight", reset), ("_ShipAnimator", s.ship), ("_SplashPrefab", Host.CreatePrefab("Splash")),
            ("_DisableOnOutro", new List<GameObject> { s.outro }), ("_ExclusivePieces", (exclusive ?? new int[0]).Select(i => s.pieces[i]).ToList()),
            ("TimeUntilHints", hintsAfter), ("_MaxDropVelocity", maxDrop));
        root.SetActive(true);
        return s;
    }

    /// <summary>The ship's intro: its crash event one second in, then on until every piece floats.</summary>
    static void Intro(Scene s, float after = 4.5f)
    {
        Host.Run(1f);
        // Breaking is started by calling BreakParts directly at the one second mark.
        s.breaker.BreakParts();
        Host.Run(after);
    }

    static void Drag(GameObject piece, Vector3 to)
    {
        // Three frames: press on the piece, move while held to the target, then release there.
        foreach (var (at, down) in new[] { (piece.transform.position, true), (to, true), (to, false) })
        {
            Host.SetPointer(ScreenOf(at), down);
            Host.Step();
        }
    }

    static void Place(PuzzlePieceController pc) => Drag(pc.m_Piece, pc.m_Slot.transform.position);

    /// <summary>
    /// The triggers set so far on the animator of the given component's object.
    /// </summary>
    static IReadOnlyList<string> Set(Component animated) => Host.TriggersSet(animated.GetComponent<Animator>());

    static GameManager Boot(params Sound[] sounds)
    {
        GameManager game = BootScene.Build("http://127.0.0.1:9");
        // At most 300 frames are stepped while waiting for the menu scene to become active.
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "Sc_Menu_Main"; i++) Host.Step();
        foreach (Sound sound in sounds)
            ((List<AudioClip>)typeof(AudioManager).GetField("m_" + sound).GetValue(game.AudioManager)).Add(BootScene.Clip(sound.ToString()));
        return game;
    }

    static List<string> OneShots(GameManager game) =>
        game.AudioManager.GetComponentsInChildren<AudioSource>().First(a => a.name == "m_OneShotSFXSource").oneShots.Select(o => o.clip.name).ToList();

    [Fact]
    public void PiecesPlacedOnTheirSlotsWinAndExitGameLandsInTheWorldMap()
    {
        GameManager game = Boot(Sound.Ship_Sailing, Sound.Ship_ShipCrash, Sound.Ship_PieceSlotCorrect, Sound.Ship_FrogVictory);
        // Two locations, a ship part with pieces 0 and 1, and a second part with piece 2.
        Scene s = Build(2, new[] { new[] { 0, 1 }, new[] { 2 } });
        Assert.Equal(new[] { "Ship_Sailing" }, OneShots(game));
        // Before the intro, every piece is inactive.
        Assert.All(s.pieces, p => Assert.False(p.gameObject.activeSelf));

        Intro(s);
        // Only the pieces that broke during the intro need placing.
        foreach (var pc in s.pieces.Where(p => p.m_ShouldBreak)) Place(pc);
        Assert.Equal(new[] { "CRASH", "CAN_EXIT_IDLE", "RIGHT", "CAN_EXIT_IDLE", "RIGHT" }, Set(s.main));
        Assert.Equal(new[] { "Ship_Sailing", "Ship_ShipCrash", "Ship_PieceSlotCorrect", "Ship_PieceSlotCorrect" }, OneShots(game));

        // 2.1 s after the last correct piece, the ship plays its outro and the frog its victory.
        Host.Run(2.1f);
        Assert.Contains("OUTRO", Set(s.ship));
        Assert.Equal("VICTORY", Set(s.main).Last());
        Assert.Equal("Ship_FrogVictory", OneShots(game).Last());
        // Objects listed to disable on outro are off by now.
        Assert.False(s.outro.activeSelf);

        s.ship.Play("outro");
        // Calls the ExitGame timing behaviour's OnStateExit directly, with normalized time 1, on
        // the ship's outro state.
        Wire(ScriptableObject.CreateInstance<PuzzleEventBehaviour>(), ("timing", PuzzleTimingEvent.ExitGame), ("normalizedTime", 1f)).OnStateExit(s.ship, s.ship.GetCurrentAnimatorStateInfo(0), 0);
        Host.Run(2f);
        Assert.Equal("Sc_Menu_Worldmap", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    [Fact]
    public void APieceDroppedOffItsSlotSinksSplashesAndResurfacesAtItsOwnLocation()
    {
        // A drop speed cap of 0.02 makes the sinking steps easy to read.
        Scene s = Build(2, new[] { new[] { 0, 1 } }, maxDrop: 0.02f);
        Intro(s);
        PuzzlePieceController a = s.pieces[0], b = s.pieces[1];
        Transform spot = a.m_FloatingLocation;
        var sprite = a.m_Piece.GetComponent<SpriteRenderer>();
        Assert.NotSame(spot, b.m_FloatingLocation);
        // Before any drag, a floating piece's sprite is drawn at sorting order -1.
        Assert.Equal(-1, sprite.sortingOrder);

        // Dropping the piece on another piece's slot counts as a wrong guess.
        Drag(a.m_Piece, b.m_Slot.transform.position);
        Assert.Equal("WRONG", Set(s.main).Last());
        var steps = new List<float>();
        // Six heights give five per-step falls.
        for (int i = 0; i < 6; i++, Host.Step()) steps.Add(a.m_Piece.transform.position.y);
        // The fall grows by about 0.0036 per step until the 0.02 cap passed as maxDrop holds it
        // there.
        Assert.Equal(new[] { 0.0071f, 0.0107f, 0.0143f, 0.0178f, 0.02f }, steps.Zip(steps.Skip(1), (y0, y1) => (float)Math.Round(y0 - y1, 4)));

        // Up to 400 steps are allowed for the piece to sink until its sprite is hidden.
        for (int i = 0; i < 400 && sprite.enabled; i++) Host.Step();
        Assert.True(a.m_Piece.transform.position.y <= -3f);
        // The splash is spawned at the place where the piece ended its fall.
        Assert.Equal(a.m_Piece.transform.position, GameObject.Find("Splash(Clone)").transform.position);
        Host.Run(1.05f);
        // Once resurfaced, the piece is back under its own floating location at local zero.
        Assert.Equal((spot, Vector3.zero), (a.m_Piece.transform.parent, a.m_Piece.transform.localPosition));
        // The location has been told to surface twice, and the piece's sprite is shown again but
        // still almost transparent.
        Assert.Equal(new[] { "SURFACE", "SURFACE" }, Set(spot));
        Assert.True(sprite.enabled && sprite.color.a < 0.1f);

        // Released over open water it is wrong as well.
        Drag(a.m_Piece, new Vector3(0f, 4f, 0f));
        Assert.Equal(2, Set(s.main).Count(t => t == "WRONG"));
        NoErrors();
    }

    [Fact]
    public void EachRollBreaksAPieceALocationAtMostOneExclusiveAndPartsCrashWithTheirPiecesBits()
    {
        var combinations = new HashSet<int>();
        bool Crashed(PuzzleAnimationController part) => part._PuzzlePieceControllers.Any(p => p.m_ShouldBreak);
        // Sixteen seeds, each with a fresh scene, collect which pieces break.
        for (int seed = 0; seed < 16; seed++)
        {
            Host.Reset(seed);
            // Part 0 is an empty ship, part 1 holds pieces 0 to 2, part 2 holds piece 3, and
            // pieces 1 and 2 are exclusive.
            Scene s = Build(2, new[] { new int[0], new[] { 0, 1, 2 }, new[] { 3 } }, exclusive: new[] { 1, 2 });
            Intro(s, 0f);
            // Each broken piece i adds 1 << i; pieces 0 and 3 breaking gives 1 + 8 = 9.
            int bits = Enumerable.Range(0, 4).Where(i => s.pieces[i].m_ShouldBreak).Sum(i => 1 << i);
            combinations.Add(bits);
            foreach (var part in s.parts.Skip(1))
            {
                var sub = part.GetComponentInChildren<PuzzleAnimator>();
                // Part 1 receives the broken bits of its pieces 0 to 2, so 9 & 7 = 1; part 2 is
                // expected to report 0.
                Assert.Equal(part == s.parts[1] ? bits & 7 : 0, part.m_Animator.GetInteger("CRASHCOMBINATION"));
                Assert.Equal(Crashed(part), Set(sub).Contains("CRASH"));
                Assert.NotEqual(Crashed(part), part.m_IntroAnimationPart.activeSelf);
                // HitWater deactivates the sub animator's object.
                sub.HitWater();
                Assert.False(sub.gameObject.activeSelf);
            }
            Host.Run(1.1f);
            // Unbroken parts are whole at once, unbroken pieces lose their colliders and slots.
            foreach (var part in s.parts.Skip(1))
            {
                // One second later, a part's own animator object is on exactly when none of its
                // pieces broke.
                Assert.NotEqual(Crashed(part), part.m_Animator.gameObject.activeSelf);
                if (Crashed(part)) continue;
                Assert.Equal("COMPLETE", Set(part.m_Animator).Last());
                Assert.False(part.m_IntroAnimationPart.activeSelf || part._PuzzlePieceControllers[0].m_Piece.activeSelf);
            }
            // An unbroken piece's slot has been destroyed, which Unity's equality reports as null,
            // and no collider remains even on inactive children.
            Assert.All(s.pieces.Where(p => !p.m_ShouldBreak), p => Assert.True(p.m_Slot == null && p.m_Piece.GetComponentInChildren<PolygonCollider2D>(true) == null));
        }
        // Two pieces each roll, never both exclusive ones (1 and 2 = 6).
        Assert.Equal(new[] { 3, 5, 9, 10, 12 }, combinations.OrderBy(b => b));
        // Besides the rolled combinations, no errors may have been logged across all seeds.
        NoErrors();
    }

    [Fact]
    public void APartCompletesOnlyWithAllItsPiecesIn()
    {
        GameManager game = Boot(Sound.Ship_HullCorrect);
        // Three locations, a ship part holding piece 2, and part 1 holding pieces 0 and 1.
        Scene s = Build(3, new[] { new[] { 2 }, new[] { 0, 1 } });
        PuzzleAnimationController part = s.parts[1];
        // The character animator was the last Animator created under the part, so it is the last
        // one found.
        Animator character = part.GetComponentsInChildren<Animator>().Last();
        // A part may have no intro animation object.
        part.m_IntroAnimationPart = null;
        Intro(s);

        // With one of its two pieces in, the part stays incomplete and its pieces stay visible.
        Place(s.pieces[0]);
        Assert.False(part.m_Animator.gameObject.activeSelf);
        Assert.True(s.pieces[0].m_Piece.activeSelf && s.pieces[0].m_Decoration.activeSelf);
        Assert.Empty(Set(character));
        // Boot gave a clip only to Ship_HullCorrect, so the one-shot list tracks that sound alone.
        Assert.Empty(OneShots(game));

        // The second piece completes the part: COMPLETE is set, its pieces and decorations are
        // hidden, its character appears and the hull sound plays.
        Place(s.pieces[1]);
        Assert.True(part.m_Animator.gameObject.activeSelf && Set(part.m_Animator).Last() == "COMPLETE");
        Assert.All(part._PuzzlePieceControllers, p => Assert.False(p.m_Piece.activeSelf || p.m_Decoration.activeSelf));
        Assert.Equal(new[] { "APPEAR" }, Set(character));
        Assert.Equal(new[] { "Ship_HullCorrect" }, OneShots(game));
        // The ship part gets no CORRECT until its own piece is placed.
        Assert.DoesNotContain("CORRECT", Set(s.parts[0].m_Animator));

        Place(s.pieces[2]);
        Assert.Contains("CORRECT", Set(s.parts[0].m_Animator));
        NoErrors();
    }

    [Fact]
    public void HintsComeAfterTimeWithoutARightPieceAndOnlyForMissingPieces()
    {
        // Hints are due 4 s after the last right piece.
        Scene s = Build(2, new[] { new int[0], new[] { 0, 1 } }, hintsAfter: 4f);
        Intro(s);
        PuzzlePieceController placed = s.pieces[0], missing = s.pieces[1];
        var sprite = missing.m_Hint.GetComponent<SpriteRenderer>();
        Place(placed);
        // 3.9 s after the placement no hint has appeared.
        Host.Run(3.9f);
        Assert.Empty(Set(missing.m_Hint));

        // By 4.1 s the missing piece hints, and its floating location adds HINT after its earlier
        // SURFACE.
        Host.Run(0.2f);
        Assert.Equal(new[] { "APPEAR" }, Set(missing.m_Hint));
        Assert.Equal(new[] { "SURFACE", "HINT" }, Set(missing.m_FloatingLocation));
        Assert.True(sprite.enabled);
        // The hint disappears 2 s after appearing, and its sprite is turned off within another
        // second.
        Host.Run(2f);
        Assert.Equal(new[] { "APPEAR", "DISAPPEAR" }, Set(missing.m_Hint));
        Host.Run(1f);
        Assert.False(sprite.enabled);

        Host.Run(20f);
        // Over the next 20 s the hint keeps coming back, reaching six appearances, while the
        // placed piece never hints.
        Assert.Equal(6, Set(missing.m_Hint).Count(t => t == "APPEAR"));
        Assert.Empty(Set(placed.m_Hint));
        NoErrors();
    }
}
