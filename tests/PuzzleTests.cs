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
    class Scene
    {
        public PuzzleController puzzle;
        public ShipBreakController breaker;
        public Animator ship, main;
        public GameObject outro;
        public List<PuzzlePieceController> pieces = new List<PuzzlePieceController>();
        public List<PuzzleAnimationController> parts = new List<PuzzleAnimationController>();
    }

    static T Add<T>(string name, GameObject parent, params Type[] others) where T : Component
    {
        return Obj(name, parent, others).AddComponent<T>();
    }

    static GameObject Square(string name, GameObject parent, string layer)
    {
        var collider = Add<PolygonCollider2D>(name, parent);
        collider.gameObject.layer = LayerMask.NameToLayer(layer);
        collider.points = new[] { new Vector2(-.5f, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(-.5f, .5f) };
        return collider.gameObject;
    }

    /// <summary>A private serializable class instance, as Unity deserializes it.</summary>
    static object Nested(Type owner, string type, params (string field, object value)[] fields)
    {
        object value = Activator.CreateInstance(owner.GetNestedType(type, System.Reflection.BindingFlags.NonPublic), true);
        foreach (var f in fields) Host.Wire(value, f.field, f.value);
        return value;
    }

    /// <summary>The puzzle scene: a piece controller per piece index; parts[0] is the ship, parts[1] has no break animation.</summary>
    static Scene Build(int locations, int[][] parts, int[] exclusive = null, float hintsAfter = 10f, float maxDrop = 5f)
    {
        var s = new Scene();
        BootScene.MainCamera();
        Add<LeanTouch>("LeanTouch", null);
        GameObject root = Obj("Puzzle");
        root.SetActive(false);
        s.puzzle = root.AddComponent<PuzzleController>();
        GameObject pieces = Obj("Pieces", root), floating = Obj("Floating", root, typeof(FloatingLocationController)), shipContainer = Obj("Ship", root);
        int count = parts.Sum(p => p.Length);
        for (int i = 0; i < count; i++)
        {
            var pc = Add<PuzzlePieceController>("Piece" + i, pieces);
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
            location.transform.position = new Vector3(2f * i - locations, -2f, 0f);
            var waterline = Add<FloatingWaterlineController>("Float", location, typeof(Animator));
            var line = Add<SpriteRenderer>("Waterline", location);
            line.sortingOrder = 5;
            Host.Wire(waterline, "waterline", line);
        }

        s.ship = Add<Animator>("ShipAnimation", shipContainer);
        s.ship.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("intro", 2f), new AnimationClip("outro", 3f));
        s.ship.Play("intro");
        s.breaker = Host.Wire(s.ship.gameObject.AddComponent<ShipBreakController>(), "_PuzzleController", s.puzzle);
        for (int k = 0; k < parts.Length; k++)
        {
            var part = Add<PuzzleAnimationController>("Part" + k, shipContainer);
            part._PuzzlePieceControllers.AddRange(parts[k].Select(i => s.pieces[i]));
            part.m_Animator = Add<Animator>("Animation", part.gameObject);
            part.m_IntroAnimationPart = Obj("Intro", part.gameObject);
            part.m_IsShip = k == 0;
            Host.Wire(part, "_UseBreakAnimation", k != 1);
            Host.Wire(part, "_Subanimators", new List<Animator> { Add<Animator>("Sub", part.gameObject, typeof(PuzzleAnimator)) });
            Host.Wire(part, "_CharacterAnimators", new List<Animator> { Add<Animator>("Character", Obj("Spot", part.gameObject)) });
            Host.Wire(part, "_CompleteSound", Sound.Ship_HullCorrect);
            s.parts.Add(part);
        }

        var manager = Add<CharacterManager>("Characters", root);
        var character = Add<PuzzleCharacterController>("Main", manager.gameObject, typeof(Animator));
        s.main = character.GetComponent<Animator>();
        foreach (string reaction in new[] { "crash", "rightGuess", "wrongGuess", "victory" })
            Host.Wire(character, reaction + "Reaction", Nested(typeof(PuzzleCharacterController), "Reaction", ("trigger", reaction.Replace("Guess", "").ToUpper()),
                ("sound", reaction == "victory" ? Sound.Ship_FrogVictory : Sound.None)));
        Type sideType = typeof(CharacterManager).Assembly.GetType("PuzzleSideCharacterController");
        var sides = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(sideType));
        sides.Add(Obj("Side", manager.gameObject, typeof(Animator)).AddComponent(sideType));
        Host.Wire(manager, "mainCharacter", character);
        Host.Wire(manager, "sideCharacters", sides);
        Host.Wire(manager, "sideCharacterSounds", Nested(typeof(CharacterManager), "SideCharacterSounds", ("crash", Sound.Ship_ShipCrash)));

        s.outro = Obj("Outro", root);
        Transform reset = Obj("ResetHeight", root).transform;
        reset.position = new Vector3(0f, -3f, 0f);
        foreach (var (field, value) in new (string, object)[] { ("_PuzzlePieceContainer", pieces.transform), ("_FloatingLocationContainer", floating.transform),
            ("_ShipContainer", shipContainer.transform), ("_ResetHeight", reset), ("_ShipAnimator", s.ship), ("_SplashPrefab", Host.CreatePrefab("Splash")),
            ("_DisableOnOutro", new List<GameObject> { s.outro }), ("_ExclusivePieces", (exclusive ?? new int[0]).Select(i => s.pieces[i]).ToList()),
            ("TimeUntilHints", hintsAfter), ("_MaxDropVelocity", maxDrop) })
            Host.Wire(s.puzzle, field, value);
        root.SetActive(true);
        return s;
    }

    /// <summary>The ship's intro: its crash event one second in, then on until every piece floats.</summary>
    static void Intro(Scene s, float after = 4.5f)
    {
        Host.Run(1f);
        s.breaker.BreakParts();
        Host.Run(after);
    }

    static void Drag(GameObject piece, Vector3 to)
    {
        Host.SetPointer(ScreenOf(piece.transform.position), true);
        Host.Step();
        Host.SetPointer(ScreenOf(to), true);
        Host.Step();
        Host.SetPointer(ScreenOf(to), false);
        Host.Step();
    }

    static void Place(PuzzlePieceController pc) { Drag(pc.m_Piece, pc.m_Slot.transform.position); }

    static IReadOnlyList<string> Set(Component animated) { return Host.TriggersSet(animated.GetComponent<Animator>()); }

    static GameManager Boot(params Sound[] sounds)
    {
        GameManager game = BootScene.Build("http://127.0.0.1:9");
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "Sc_Menu_Main"; i++) Host.Step();
        foreach (Sound sound in sounds)
            ((List<AudioClip>)typeof(AudioManager).GetField("m_" + sound).GetValue(game.AudioManager)).Add(BootScene.Clip(sound.ToString()));
        return game;
    }

    static List<string> OneShots(GameManager game)
    {
        return game.AudioManager.GetComponentsInChildren<AudioSource>().First(a => a.name == "m_OneShotSFXSource").oneShots.Select(o => o.clip.name).ToList();
    }

    [Fact]
    public void PiecesPlacedOnTheirSlotsWinAndExitGameLandsInTheWorldMap()
    {
        GameManager game = Boot(Sound.Ship_Sailing, Sound.Ship_ShipCrash, Sound.Ship_PieceSlotCorrect, Sound.Ship_FrogVictory);
        Scene s = Build(2, new[] { new[] { 0, 1 }, new[] { 2 } });
        Assert.Equal(new[] { "Ship_Sailing" }, OneShots(game));
        Assert.All(s.pieces, p => Assert.False(p.gameObject.activeSelf));

        Intro(s);
        Assert.Equal(new[] { "CRASH" }, Set(s.main));
        foreach (PuzzlePieceController pc in s.pieces.Where(p => p.m_ShouldBreak)) Place(pc);
        Assert.Equal(new[] { "CRASH", "CAN_EXIT_IDLE", "RIGHT", "CAN_EXIT_IDLE", "RIGHT" }, Set(s.main));
        Assert.Equal(new[] { "Ship_Sailing", "Ship_ShipCrash", "Ship_PieceSlotCorrect", "Ship_PieceSlotCorrect" }, OneShots(game));

        Host.Run(2.1f);
        Assert.Contains("OUTRO", Set(s.ship));
        Assert.Equal("VICTORY", Set(s.main).Last());
        Assert.Equal("Ship_FrogVictory", OneShots(game).Last());
        Assert.False(s.outro.activeSelf);

        s.ship.Play("outro");
        PuzzleEventBehaviour exit = ScriptableObject.CreateInstance<PuzzleEventBehaviour>();
        Host.Wire(exit, "timing", PuzzleTimingEvent.ExitGame);
        Host.Wire(exit, "normalizedTime", 1f);
        exit.OnStateExit(s.ship, s.ship.GetCurrentAnimatorStateInfo(0), 0);
        Host.Run(2f);
        Assert.Equal("Sc_Menu_Worldmap", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    [Fact]
    public void APieceDroppedOffItsSlotSinksSplashesAndResurfacesAtItsOwnLocation()
    {
        Scene s = Build(2, new[] { new[] { 0, 1 } }, maxDrop: 0.02f);
        Intro(s);
        PuzzlePieceController a = s.pieces[0], b = s.pieces[1];
        Transform spot = a.m_FloatingLocation;
        SpriteRenderer sprite = a.m_Piece.GetComponent<SpriteRenderer>();
        Assert.NotSame(spot, b.m_FloatingLocation);
        Assert.Same(spot, a.m_Piece.transform.parent);
        Assert.Equal(new[] { "SURFACE" }, Set(spot));
        Assert.Equal(4, sprite.sortingOrder);

        Drag(a.m_Piece, b.m_Slot.transform.position);
        Assert.Equal("WRONG", Set(s.main).Last());
        var ys = new List<float> { a.m_Piece.transform.position.y };
        for (int i = 0; i < 6; i++) { Host.Step(); ys.Add(a.m_Piece.transform.position.y); }
        Assert.Equal(new[] { 0.0071f, 0.0107f, 0.0143f, 0.0178f, 0.02f, 0.02f }, ys.Zip(ys.Skip(1), (y0, y1) => (float)Math.Round(y0 - y1, 4)));

        for (int i = 0; i < 400 && sprite.enabled; i++) Host.Step();
        Assert.True(a.m_Piece.transform.position.y <= -3f);
        Assert.Equal(a.m_Piece.transform.position, GameObject.Find("Splash(Clone)").transform.position);
        Host.Run(0.6f);
        Assert.Null(GameObject.Find("Splash(Clone)"));
        Assert.False(sprite.enabled);
        Host.Run(0.45f);
        Assert.Same(spot, a.m_Piece.transform.parent);
        Assert.Equal(Vector3.zero, a.m_Piece.transform.localPosition);
        Assert.Equal(new[] { "SURFACE", "SURFACE" }, Set(spot));
        Assert.True(sprite.enabled);
        Assert.InRange(sprite.color.a, 0f, 0.1f);

        // Released over open water it is wrong as well.
        Drag(a.m_Piece, new Vector3(0f, 4f, 0f));
        Assert.Equal(2, Set(s.main).Count(t => t == "WRONG"));
        Assert.DoesNotContain("RIGHT", Set(s.main));
        NoErrors();
    }

    [Fact]
    public void EachRollBreaksOnePieceALocationAndAtMostOneExclusivePiece()
    {
        var broke = new HashSet<int>();
        for (int seed = 0; seed < 20; seed++)
        {
            Host.Reset(seed);
            Scene s = Build(2, new[] { new[] { 0, 1, 2, 3 } }, exclusive: new[] { 1, 2, 3 });
            int[] broken = Enumerable.Range(0, 4).Where(i => s.pieces[i].m_ShouldBreak).ToArray();
            Assert.Equal(2, broken.Length);
            Assert.Equal(0, broken[0]);
            broke.Add(broken[1]);
        }
        Assert.Equal(new[] { 1, 2, 3 }, broke.OrderBy(i => i));
    }

    [Fact]
    public void BrokenPartsCrashWithTheirPiecesBitsAndUnbrokenPartsAreCompleteAtOnce()
    {
        var combinations = new HashSet<int>();
        bool Crashed(PuzzleAnimationController part) => part._PuzzlePieceControllers.Any(p => p.m_ShouldBreak);
        for (int seed = 0; seed < 16; seed++)
        {
            Host.Reset(seed);
            Scene s = Build(2, new[] { new int[0], new[] { 0, 1, 2 }, new[] { 3 } });
            Intro(s, 0f);
            int bits = Enumerable.Range(0, 4).Where(i => s.pieces[i].m_ShouldBreak).Sum(i => 1 << i);
            combinations.Add(bits);
            foreach (PuzzleAnimationController part in s.parts.Skip(1))
            {
                PuzzleAnimator sub = part.GetComponentInChildren<PuzzleAnimator>();
                Assert.Equal(part == s.parts[1] ? bits & 7 : 0, part.m_Animator.GetInteger("CRASHCOMBINATION"));
                Assert.Equal(Crashed(part), Set(sub).Contains("CRASH"));
                Assert.NotEqual(Crashed(part), part.m_IntroAnimationPart.activeSelf);
                sub.HitWater();
                Assert.False(sub.gameObject.activeSelf);
            }
            Host.Run(1.1f);
            foreach (PuzzleAnimationController part in s.parts.Skip(1))
            {
                Assert.NotEqual(Crashed(part), part.m_Animator.gameObject.activeSelf);
                if (Crashed(part)) continue;
                Assert.Equal("COMPLETE", Set(part.m_Animator).Last());
                Assert.False(part.m_IntroAnimationPart.activeSelf || part._PuzzlePieceControllers[0].m_Piece.activeSelf);
                Assert.Equal(new[] { "APPEAR" }, Set(part.GetComponentsInChildren<Animator>().Last()));
            }
            PuzzlePieceController whole = s.pieces.First(p => !p.m_ShouldBreak);
            Assert.Empty(whole.m_Piece.GetComponentsInChildren<PolygonCollider2D>(true));
            Assert.True(whole.m_Slot == null);
        }
        Assert.Equal(new[] { 3, 5, 6, 9, 10, 12 }, combinations.OrderBy(b => b));
        NoErrors();
    }

    [Fact]
    public void APartCompletesOnlyWithAllItsPiecesIn()
    {
        GameManager game = Boot(Sound.Ship_HullCorrect);
        Scene s = Build(3, new[] { new[] { 2 }, new[] { 0, 1 } });
        PuzzleAnimationController part = s.parts[1];
        Animator character = part.GetComponentsInChildren<Animator>().Last();
        Intro(s);

        Place(s.pieces[0]);
        Assert.True(s.pieces[0].m_IsCompleted);
        Assert.Same(s.pieces[0].transform, s.pieces[0].m_Piece.transform.parent);
        Assert.False(part.m_Animator.gameObject.activeSelf);
        Assert.True(s.pieces[0].m_Piece.activeSelf && s.pieces[0].m_Decoration.activeSelf);
        Assert.Empty(Set(character));
        Assert.Empty(OneShots(game));

        Place(s.pieces[1]);
        Assert.Equal("COMPLETE", Set(part.m_Animator).Last());
        Assert.True(part.m_Animator.gameObject.activeSelf);
        Assert.False(part.m_IntroAnimationPart.activeSelf);
        Assert.All(part._PuzzlePieceControllers, p => Assert.False(p.m_Piece.activeSelf || p.m_Decoration.activeSelf));
        Assert.Equal(new[] { "APPEAR" }, Set(character));
        Assert.Equal(new[] { "Ship_HullCorrect" }, OneShots(game));
        Assert.DoesNotContain("CORRECT", Set(s.parts[0].m_Animator));

        Place(s.pieces[2]);
        Assert.Contains("CORRECT", Set(s.parts[0].m_Animator));
        Assert.False(s.parts[0].GetComponentInChildren<PuzzleAnimator>(true).gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void HintsComeAfterTimeWithoutARightPieceAndOnlyForMissingPieces()
    {
        Scene s = Build(2, new[] { new int[0], new[] { 0, 1 } }, hintsAfter: 4f);
        Intro(s);
        PuzzlePieceController placed = s.pieces[0], missing = s.pieces[1];
        SpriteRenderer sprite = missing.m_Hint.GetComponent<SpriteRenderer>();
        Place(placed);
        Host.Run(3.9f);
        Assert.Empty(Set(missing.m_Hint));
        Assert.False(sprite.enabled);

        Host.Run(0.2f);
        Assert.Equal(new[] { "APPEAR" }, Set(missing.m_Hint));
        Assert.Equal(new[] { "SURFACE", "HINT" }, Set(missing.m_FloatingLocation));
        Assert.True(sprite.enabled);
        Host.Run(2f);
        Assert.Equal(new[] { "APPEAR", "DISAPPEAR" }, Set(missing.m_Hint));
        Host.Run(1f);
        Assert.False(sprite.enabled);

        Host.Run(20f);
        Assert.Equal(6, Set(missing.m_Hint).Count(t => t == "APPEAR"));
        Assert.Empty(Set(placed.m_Hint));
        NoErrors();
    }
}
