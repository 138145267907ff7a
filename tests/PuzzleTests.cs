using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

    static GameObject Square(string name, GameObject parent, string layer)
    {
        GameObject go = Obj(name, parent, typeof(PolygonCollider2D));
        go.layer = LayerMask.NameToLayer(layer);
        go.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-.5f, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(-.5f, .5f) };
        return go;
    }

    static object Nested(Type owner, string type, params (string field, object value)[] fields)
    {
        object value = Activator.CreateInstance(owner.GetNestedType(type, BindingFlags.NonPublic), true);
        foreach (var f in fields) Host.Wire(value, f.field, f.value);
        return value;
    }

    static object Reaction(string trigger, Sound sound = Sound.None)
    {
        return Nested(typeof(PuzzleCharacterController), "Reaction", ("trigger", trigger), ("sound", sound));
    }

    /// <summary>The puzzle scene: one piece controller a piece index, parts[0] is the ship, the others use their break animation or not.</summary>
    static Scene Build(int locations, int[][] parts, bool breakAnimation = true, int[] exclusive = null, float hintsAfter = 10f, float maxDrop = 5f)
    {
        var s = new Scene();
        BootScene.MainCamera();
        Obj("LeanTouch", null, typeof(LeanTouch));
        GameObject root = Obj("Puzzle");
        root.SetActive(false);
        s.puzzle = root.AddComponent<PuzzleController>();

        GameObject pieces = Obj("Pieces", root);
        int count = parts.Sum(p => p.Length);
        for (int i = 0; i < count; i++)
        {
            PuzzlePieceController pc = Obj("Piece" + i, pieces, typeof(PuzzlePieceController)).GetComponent<PuzzlePieceController>();
            pc.transform.position = new Vector3(2f * i - count, 2f, 0f);
            pc.m_Piece = Obj("Piece", pc.gameObject, typeof(SpriteRenderer));
            Square("Collider", pc.m_Piece, "PuzzlePiece");
            pc.m_Slot = Square("Slot", pc.gameObject, "PuzzleSlot");
            pc.m_Decoration = Obj("Decoration", pc.gameObject);
            pc.m_Hint = Obj("Hint", pc.gameObject, typeof(Animator), typeof(SpriteRenderer), typeof(PuzzlePieceHint)).GetComponent<PuzzlePieceHint>();
            pc.m_CorrectSound = Sound.Ship_PieceSlotCorrect;
            s.pieces.Add(pc);
        }

        GameObject floating = Obj("FloatingLocations", root, typeof(FloatingLocationController));
        for (int i = 0; i < locations; i++)
        {
            GameObject location = Obj("Location" + i, floating);
            location.transform.position = new Vector3(2f * i - locations, -2f, 0f);
            GameObject spot = Obj("Float", location, typeof(Animator), typeof(FloatingWaterlineController));
            GameObject line = Obj("Waterline", location, typeof(SpriteRenderer));
            line.GetComponent<SpriteRenderer>().sortingOrder = 5;
            Host.Wire(spot.GetComponent<FloatingWaterlineController>(), "waterline", line.GetComponent<SpriteRenderer>());
        }

        GameObject shipContainer = Obj("Ship", root);
        GameObject shipAnimation = Obj("ShipAnimation", shipContainer, typeof(Animator), typeof(ShipBreakController));
        s.ship = shipAnimation.GetComponent<Animator>();
        s.ship.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("intro", 2f), new AnimationClip("outro", 3f));
        s.ship.Play("intro");
        s.breaker = shipAnimation.GetComponent<ShipBreakController>();
        Host.Wire(s.breaker, "_PuzzleController", s.puzzle);
        for (int k = 0; k < parts.Length; k++)
        {
            PuzzleAnimationController part = Obj("Part" + k, shipContainer, typeof(PuzzleAnimationController)).GetComponent<PuzzleAnimationController>();
            part._PuzzlePieceControllers.AddRange(parts[k].Select(i => s.pieces[i]));
            part.m_Animator = Obj("Animation", part.gameObject, typeof(Animator)).GetComponent<Animator>();
            part.m_IntroAnimationPart = Obj("Intro", part.gameObject);
            part.m_IsShip = k == 0;
            Host.Wire(part, "_UseBreakAnimation", breakAnimation || k == 0);
            Host.Wire(part, "_Subanimators", new List<Animator> { Obj("Sub", part.gameObject, typeof(Animator), typeof(PuzzleAnimator)).GetComponent<Animator>() });
            Host.Wire(part, "_CharacterAnimators", new List<Animator> { Obj("Character", Obj("Spot", part.gameObject), typeof(Animator)).GetComponent<Animator>() });
            Host.Wire(part, "_CompleteSound", Sound.Ship_HullCorrect);
            s.parts.Add(part);
        }

        GameObject characters = Obj("Characters", root);
        GameObject main = Obj("Main", characters, typeof(Animator));
        s.main = main.GetComponent<Animator>();
        PuzzleCharacterController character = main.AddComponent<PuzzleCharacterController>();
        Host.Wire(character, "crashReaction", Reaction("CRASH"));
        Host.Wire(character, "rightGuessReaction", Reaction("RIGHT"));
        Host.Wire(character, "wrongGuessReaction", Reaction("WRONG"));
        Host.Wire(character, "victoryReaction", Reaction("VICTORY", Sound.Ship_FrogVictory));
        Type sideType = typeof(CharacterManager).Assembly.GetType("PuzzleSideCharacterController");
        var sides = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(sideType));
        sides.Add(Obj("Side", characters, typeof(Animator)).AddComponent(sideType));
        CharacterManager manager = characters.AddComponent<CharacterManager>();
        Host.Wire(manager, "mainCharacter", character);
        Host.Wire(manager, "sideCharacters", sides);
        Host.Wire(manager, "sideCharacterSounds", Nested(typeof(CharacterManager), "SideCharacterSounds", ("crash", Sound.Ship_ShipCrash)));

        s.outro = Obj("Outro", root);
        GameObject reset = Obj("ResetHeight", root);
        reset.transform.position = new Vector3(0f, -3f, 0f);
        Host.Wire(s.puzzle, "_PuzzlePieceContainer", pieces.transform);
        Host.Wire(s.puzzle, "_FloatingLocationContainer", floating.transform);
        Host.Wire(s.puzzle, "_ShipContainer", shipContainer.transform);
        Host.Wire(s.puzzle, "_ResetHeight", reset.transform);
        Host.Wire(s.puzzle, "_ShipAnimator", s.ship);
        Host.Wire(s.puzzle, "_SplashPrefab", Host.CreatePrefab("Splash"));
        Host.Wire(s.puzzle, "_DisableOnOutro", new List<GameObject> { s.outro });
        Host.Wire(s.puzzle, "_ExclusivePieces", (exclusive ?? new int[0]).Select(i => s.pieces[i]).ToList());
        Host.Wire(s.puzzle, "TimeUntilHints", hintsAfter);
        Host.Wire(s.puzzle, "_MaxDropVelocity", maxDrop);
        root.SetActive(true);
        return s;
    }

    /// <summary>The ship's intro: the crash event one second in, then until every piece floats.</summary>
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

    static int Count(Animator animator, string trigger) { return Host.TriggersSet(animator).Count(t => t == trigger); }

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
        Assert.Contains("CRASH", Host.TriggersSet(s.main));
        Assert.Contains("Ship_ShipCrash", OneShots(game));
        foreach (PuzzlePieceController pc in s.pieces.Where(p => p.m_ShouldBreak)) Place(pc);
        Assert.Equal(2, OneShots(game).Count(n => n == "Ship_PieceSlotCorrect"));
        Assert.Equal(2, Count(s.main, "RIGHT"));

        Host.Run(2.1f);
        Assert.Contains("OUTRO", Host.TriggersSet(s.ship));
        Assert.Contains("VICTORY", Host.TriggersSet(s.main));
        Assert.Contains("Ship_FrogVictory", OneShots(game));
        Assert.False(s.outro.activeSelf);

        s.ship.Play("outro");
        PuzzleEventBehaviour exit = ScriptableObject.CreateInstance<PuzzleEventBehaviour>();
        Host.Wire(exit, "timing", PuzzleTimingEvent.ExitGame);
        Host.Wire(exit, "normalizedTime", 1f);
        exit.OnStateExit(s.ship, s.ship.GetCurrentAnimatorStateInfo(0), 0);
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "Sc_Menu_Worldmap"; i++) Host.Step();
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
        Assert.NotSame(spot, b.m_FloatingLocation);
        Assert.Same(spot, a.m_Piece.transform.parent);
        Assert.Equal(1, Count(spot.GetComponent<Animator>(), "SURFACE"));
        SpriteRenderer sprite = a.m_Piece.GetComponent<SpriteRenderer>();
        Assert.Equal(4, sprite.sortingOrder);

        Drag(a.m_Piece, b.m_Slot.transform.position);
        Assert.Equal(1, Count(s.main, "WRONG"));
        Assert.False(a.m_IsCompleted);
        Assert.Null(a.m_Piece.transform.parent);
        var ys = new List<float> { a.m_Piece.transform.position.y };
        for (int i = 0; i < 6; i++) { Host.Step(); ys.Add(a.m_Piece.transform.position.y); }
        float[] steps = ys.Zip(ys.Skip(1), (y0, y1) => y0 - y1).ToArray();
        Assert.Equal(new[] { 0.0071f, 0.0107f, 0.0143f, 0.0178f, 0.02f, 0.02f }, steps.Select(d => (float)Math.Round(d, 4)));

        for (int i = 0; i < 400 && sprite.enabled; i++) Host.Step();
        Assert.True(a.m_Piece.transform.position.y <= -3f);
        GameObject splash = GameObject.Find("Splash(Clone)");
        Assert.Equal(a.m_Piece.transform.position, splash.transform.position);
        Host.Run(0.6f);
        Assert.True(splash == null);
        Assert.False(sprite.enabled);
        Host.Run(0.45f);
        Assert.Same(spot, a.m_Piece.transform.parent);
        Assert.Equal(Vector3.zero, a.m_Piece.transform.localPosition);
        Assert.Equal(2, Count(spot.GetComponent<Animator>(), "SURFACE"));
        Assert.True(sprite.enabled);
        Assert.InRange(sprite.color.a, 0f, 0.1f);

        // Released over open water it sinks the same way.
        Drag(a.m_Piece, new Vector3(0f, 4f, 0f));
        Assert.Equal(2, Count(s.main, "WRONG"));
        Assert.Equal(0, Count(s.main, "RIGHT"));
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
            Assert.Equal(0, broken[0]);
            Assert.Equal(2, broken.Length);
            broke.Add(broken[1]);
        }
        Assert.Equal(new[] { 1, 2, 3 }, broke.OrderBy(i => i));
    }

    [Fact]
    public void BrokenPartsCrashWithTheirPiecesBitsAndUnbrokenPartsAreCompleteAtOnce()
    {
        var combinations = new HashSet<int>();
        for (int seed = 0; seed < 8; seed++)
        {
            Host.Reset(seed);
            Scene s = Build(2, new[] { new int[0], new[] { 0, 1, 2 } }, breakAnimation: false);
            PuzzleAnimationController part = s.parts[1];
            Animator sub = part.GetComponentInChildren<PuzzleAnimator>().GetComponent<Animator>();
            Intro(s, 0f);
            int bits = Enumerable.Range(0, 3).Where(i => s.pieces[i].m_ShouldBreak).Sum(i => 1 << i);
            combinations.Add(bits);
            Assert.Equal(bits, part.m_Animator.GetInteger("CRASHCOMBINATION"));
            Assert.Equal(bits, sub.GetInteger("CRASHCOMBINATION"));
            Assert.Equal(new[] { "CRASH" }, Host.TriggersSet(sub));
            Assert.True(part.m_Animator.gameObject.activeSelf);
            Assert.False(part.m_IntroAnimationPart.activeSelf);

            // The crashed part falls into the water; the unbroken ship stays as it is.
            sub.GetComponent<PuzzleAnimator>().HitWater();
            Assert.False(sub.gameObject.activeSelf);
            Assert.True(s.parts[0].m_IntroAnimationPart.activeSelf);
            Assert.Empty(Host.TriggersSet(s.parts[0].GetComponentInChildren<PuzzleAnimator>().GetComponent<Animator>()));
            Host.Run(1.1f);
            Assert.False(part.m_Animator.gameObject.activeSelf);
            Assert.Contains("CORRECT", Host.TriggersSet(s.parts[0].m_Animator));
            PuzzlePieceController whole = s.pieces.Single(p => !p.m_ShouldBreak);
            Assert.Empty(whole.m_Piece.GetComponentsInChildren<PolygonCollider2D>(true));
            Assert.True(whole.m_Slot == null);
        }
        Assert.Equal(new[] { 3, 5, 6 }, combinations.OrderBy(b => b));

        // With its break animation a part gets no bits, and a part with nothing broken is whole at once.
        Host.Reset();
        Scene t = Build(1, new[] { new int[0], new[] { 0 }, new[] { 1 } });
        Intro(t, 1.1f);
        PuzzleAnimationController broken = t.parts.Single(p => !p.m_IsShip && p._PuzzlePieceControllers[0].m_ShouldBreak), whole2 = t.parts.Single(p => p != broken && !p.m_IsShip);
        Assert.Equal(new[] { "CRASH" }, Host.TriggersSet(broken.m_Animator));
        Assert.Equal(0, broken.m_Animator.GetInteger("CRASHCOMBINATION"));
        Assert.Contains("COMPLETE", Host.TriggersSet(whole2.m_Animator));
        Assert.True(whole2.m_Animator.gameObject.activeSelf);
        Assert.False(whole2.m_IntroAnimationPart.activeSelf);
        Assert.False(whole2._PuzzlePieceControllers[0].m_Piece.activeSelf);
        Assert.Contains("APPEAR", Host.TriggersSet(whole2.GetComponentsInChildren<Animator>().Last()));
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
        Assert.DoesNotContain("COMPLETE", Host.TriggersSet(part.m_Animator));
        Assert.False(part.m_Animator.gameObject.activeSelf);
        Assert.True(s.pieces[0].m_Piece.activeSelf);
        Assert.True(s.pieces[0].m_Decoration.activeSelf);
        Assert.Empty(Host.TriggersSet(character));
        Assert.Empty(OneShots(game));

        Place(s.pieces[1]);
        Assert.Contains("COMPLETE", Host.TriggersSet(part.m_Animator));
        Assert.True(part.m_Animator.gameObject.activeSelf);
        Assert.False(part.m_IntroAnimationPart.activeSelf);
        Assert.All(part._PuzzlePieceControllers, p => Assert.False(p.m_Piece.activeSelf || p.m_Decoration.activeSelf));
        Assert.Equal(new[] { "APPEAR" }, Host.TriggersSet(character));
        Assert.Equal(new[] { "Ship_HullCorrect" }, OneShots(game));
        Assert.DoesNotContain("CORRECT", Host.TriggersSet(s.parts[0].m_Animator));
        Assert.DoesNotContain("OUTRO", Host.TriggersSet(s.ship));

        Place(s.pieces[2]);
        Assert.Contains("CORRECT", Host.TriggersSet(s.parts[0].m_Animator));
        Assert.False(s.parts[0].GetComponentInChildren<PuzzleAnimator>(true).gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void HintsComeAfterTimeWithoutARightPieceAndOnlyForMissingPieces()
    {
        Scene s = Build(2, new[] { new int[0], new[] { 0, 1 } }, hintsAfter: 4f);
        Intro(s);
        PuzzlePieceController placed = s.pieces[0], missing = s.pieces[1];
        Animator waterline = missing.m_FloatingLocation.GetComponent<Animator>(), hint = missing.m_Hint.GetComponent<Animator>();
        SpriteRenderer sprite = missing.m_Hint.GetComponent<SpriteRenderer>();
        Assert.False(sprite.enabled);
        Place(placed);
        Host.Run(3.9f);
        Assert.Empty(Host.TriggersSet(hint));

        Host.Run(0.2f);
        Assert.Equal(new[] { "APPEAR" }, Host.TriggersSet(hint));
        Assert.Equal(new[] { "SURFACE", "HINT" }, Host.TriggersSet(waterline));
        Assert.True(sprite.enabled);
        Host.Run(2f);
        Assert.Equal(new[] { "APPEAR", "DISAPPEAR" }, Host.TriggersSet(hint));
        Assert.True(sprite.enabled);
        Host.Run(1f);
        Assert.False(sprite.enabled);

        Host.Run(20f);
        Assert.Equal(6, Count(hint, "APPEAR"));
        Assert.Empty(Host.TriggersSet(placed.m_Hint.GetComponent<Animator>()));
        NoErrors();
    }
}
