/*
 * Drives the soundboard and scenery scenes through simulated taps and clock advances, then checks
 * instrument audio, animator flags and triggers against the bar clock. Scene and Instrument build
 * the soundboard hierarchy while its root is inactive and wire private fields, then activate it so
 * components start with everything in place; Piece does the same for scenery pieces. Tests move
 * time with RunTo to absolute clock values and read state back through name-based lookups, so the
 * object names given while building must match the names the tests look up.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SoundboardTests : GameTest
{
    /// <summary>The soundboard scene: main camera, LeanTouch, the controller (overlay camera with its
    /// render texture, mute image, 120 BPM = a 2 s bar, fading in over 0.5 s and out over 1 s) holding a looping
    /// instrument with two special time codes and a one-shot instrument.</summary>
    static SoundboardController Scene()
    {
        BootScene.MainCamera();
        Obj("LeanTouch", null, typeof(LeanTouch));
        GameObject root = Obj("Soundboard");
        // Kept inactive until every field is wired and only activated at the end, so the
        // controller's Awake and OnEnable never run against an unwired overlay camera, mute image
        // or instrument.
        root.SetActive(false);
        SoundboardController board = root.AddComponent<SoundboardController>();
        Camera overlay = Obj("OverlayCamera", root).AddComponent<Camera>();
        // Starts at 256 by 256; the first test expects it at the 1024 by 768 screen size once the
        // scene has loaded.
        overlay.targetTexture = new RenderTexture(256, 256, 24);
        Host.Wire(board, "_OverlayCamera", overlay);
        Host.Wire(board, "_MuteImage", Obj("MuteImage", root, typeof(Image)));
        board.m_BeatsPerMinute = 120f;
        board.fadeInDuration = 0.5f;
        board.fadeOutDuration = 1f;
        // The drums loop with special time codes at 0.5 and 1.5 s into their 2 s clip; the bell is
        // one-shot and has none.
        Instrument(root, "Drums", -3f, false, 1.5f, 0.5f);
        Instrument(root, "Bell", 3f, true);
        root.SetActive(true);
        return board;
    }

    /// <summary>An instrument: collider on the Instrument layer, animator child, audio child with its
    /// handler (scene volume 0.8, a 2 s clip), and its spotlight with animator beside it.</summary>
    static void Instrument(GameObject board, string name, float x, bool oneShot, params float[] timeCodes)
    {
        GameObject go = Obj(name, board);
        go.transform.position = new Vector3(x, 0f, 0f);
        // NameToLayer returns -1 if the project defines no layer with this name.
        go.layer = LayerMask.NameToLayer("Instrument");
        go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        var instrument = go.AddComponent<SpotLightInstrumentController>();
        Obj(name + "Animation", go, typeof(Animator));
        AudioSource source = Obj(name + "Audio", go).AddComponent<AudioSource>();
        source.clip = BootScene.Clip(name, 2f);
        source.volume = 0.8f;
        // Looping instruments start playing on awake, so switching them on and off shows up in
        // volume and mute; one-shot ones stay silent until tapped.
        source.loop = source.playOnAwake = !oneShot;
        instrument.m_Instrument = source.gameObject.AddComponent<AudioSourceHandler>();
        // The spotlight goes under the board root beside the instrument rather than inside it.
        instrument.m_Spotlight = Obj(name + "Spotlight", board, typeof(Animator)).AddComponent<SpotlightController>();
        Host.Wire(instrument, "_IsOneShot", oneShot);
        Host.Wire(instrument, "_SpecialAnimTimeCodeInSeconds", new List<float>(timeCodes));
    }

    static Animator Anim(string name) { return GameObject.Find(name).GetComponent<Animator>(); }
    static AudioSource Audio(string name) { return GameObject.Find(name + "Audio").GetComponent<AudioSource>(); }
    static void TapOn(string name) { Tap(ScreenOf(GameObject.Find(name).transform.position)); }
    /// <summary>
    /// Takes an absolute clock time, so RunTo(2.6f) advances only by whatever remains until 2.6 s.
    /// </summary>
    static void RunTo(float time) { Host.Run(time - Time.time); }

    [Fact]
    public void AnInstrumentComesInFadedOnTheNextBarAndGoesOutFadedOnTheBarAfterTheSecondTap()
    {
        // Registers the builder under the scene name so the later load by that name builds this
        // hierarchy.
        Host.RegisterScene("Sc_Game_Soundboard", () => Scene());
        GameManager game = BootScene.Build("http://127.0.0.1:9");
        Host.Run(1f);
        // Title music and ambience are started before the load; once the soundboard is active,
        // every audio source under the audio manager is expected to have stopped.
        game.AudioManager.PlayMusic(AudioManager.Music.Title);
        game.AudioManager.PlayAmbient(AudioManager.Music.Ambient);
        Host.SetScreen(1024, 768);
        game.SceneLoadingManager.LoadSceneByName(false, "Sc_Game_Soundboard");
        // Steps at most 300 frames waiting for the load, so a load that never finishes fails the
        // assertion below instead of hanging.
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "Sc_Game_Soundboard"; i++) Host.Step();
        Assert.Equal("Sc_Game_Soundboard", SceneManager.GetActiveScene().name);
        // The first bar boundary is taken as 2 s after the scene became active, and later times
        // are offsets from it: bar + 0.55 is 0.05 s after the 0.5 s fade-in should have ended.
        float bar = Time.time + 2f;
        SoundboardController board = Object.FindObjectOfType<SoundboardController>();
        Assert.Same(board, game.m_SoundboardController);
        Assert.All(game.AudioManager.GetComponentsInChildren<AudioSource>(), s => Assert.False(s.isPlaying));
        RenderTexture overlay = board.GetComponentInChildren<Camera>().targetTexture;
        Assert.Equal((1024, 768), (overlay.width, overlay.height));
        Assert.False(board.transform.Find("MuteImage").gameObject.activeSelf);

        AudioSource drums = Audio("Drums");
        Animator animation = Anim("DrumsAnimation"), light = Anim("DrumsSpotlight");
        TapOn("Drums");
        Assert.True(light.GetBool("LIGHTSWITCH"));
        Assert.True(animation.GetBool("WAIT"));
        // Just before the bar the drums are already waiting but still silent and not playing.
        RunTo(bar - 0.05f);
        Assert.Equal(0f, drums.volume);
        Assert.False(animation.GetBool("PLAYING"));
        RunTo(bar + 0.55f);
        Assert.Equal(0.8f, drums.volume, 4);
        Assert.False(drums.mute);
        Assert.True(animation.GetBool("PLAYING"));

        // The second tap, 1.8 s into the first playing bar, switches the light and the waiting
        // flag off at once, yet the sound keeps full volume until the next bar at bar + 2.
        RunTo(bar + 1.8f);
        TapOn("Drums");
        Assert.False(light.GetBool("LIGHTSWITCH"));
        Assert.False(animation.GetBool("WAIT"));
        Assert.Equal(0.8f, drums.volume, 4);
        RunTo(bar + 2.5f);
        // Halfway through the 1 s fade-out that began at bar + 2; a straight-line fade would give
        // 0.4, and the range leaves room for frame timing.
        Assert.InRange(drums.volume, 0.25f, 0.4f);
        Assert.True(animation.GetBool("PLAYING"));
        RunTo(bar + 3.05f);
        Assert.Equal(0f, drums.volume);
        Assert.True(drums.mute);
        Assert.False(animation.GetBool("PLAYING"));
        // On from the load to 3.8 s after it: the time codes 0.5 and 1.5 s, then again one clip length later.
        Assert.Equal(4, Host.TriggersSet(animation).Count(t => t == "SPECIAL"));

        // A third tap switches the drums back on, and 0.05 s after the following bar at bar + 4
        // they are unmuted.
        TapOn("Drums");
        RunTo(bar + 4.05f);
        Assert.False(drums.mute);
        NoErrors();
    }

    [Fact]
    public void TheMutedSettingShowsTheMuteIconAndKeepsASwitchedOnInstrumentMutedOnTheBarClock()
    {
        // Set before building so the controller sees it when the scene activates; a value of 1
        // here means muted, as the shown mute image confirms.
        PlayerPrefs.SetInt("settings_sound", 1);
        SoundboardController board = Scene();
        int beats = 0;
        board.OnBeatHit.AddListener(() => beats++);
        Assert.True(board.transform.Find("MuteImage").gameObject.activeSelf);

        TapOn("Drums");
        // By 2.6 s the drums are past the bar at 2 s and the 0.5 s fade-in, so they play at full
        // 0.8 volume yet stay muted.
        RunTo(2.6f);
        Assert.Equal(0.8f, Audio("Drums").volume, 4);
        Assert.True(Audio("Drums").mute);
        Assert.True(Anim("DrumsAnimation").GetBool("PLAYING"));
        RunTo(4.1f);
        // Exactly one OnBeatHit invocation is expected within the first 4.1 s.
        Assert.Equal(1, beats);
        NoErrors();
    }

    [Fact]
    public void AOneShotInstrumentPlaysOnceAtFullVolumeAndIgnoresTapsUntilItsClipHasEnded()
    {
        Scene();
        AudioSource bell = Audio("Bell");
        Animator light = Anim("BellSpotlight");

        TapOn("Bell");
        // One-shot playback is recorded in oneShots and runs at volume 1, not the source's 0.8.
        Assert.Single(bell.oneShots);
        Assert.Equal(1f, bell.volume);
        Assert.True(light.GetBool("LIGHTSWITCH"));
        Assert.Equal(new[] { "PLAYING" }, Host.TriggersSet(Anim("BellAnimation")));

        // At 1.5 s the 2 s clip is still playing, so this tap adds no second shot and the light
        // stays on.
        RunTo(1.5f);
        TapOn("Bell");
        Assert.Single(bell.oneShots);
        Assert.True(light.GetBool("LIGHTSWITCH"));
        // Past the end of the 2 s clip the light switches off without a tap, and the next tap
        // plays again.
        RunTo(2.1f);
        Assert.False(light.GetBool("LIGHTSWITCH"));
        TapOn("Bell");
        Assert.Equal(2, bell.oneShots.Count);
        NoErrors();
    }

    /// <summary>A scenery piece at x: triangle polygon collider on the EnvironmentInteraction layer
    /// and an animator on itself, setting one parameter to the given value.</summary>
    static EnvironmentInteraction Piece(GameObject scenery, float x, AnimationParameter parameter, string field = null, object value = null)
    {
        // Named from the enum value, such as TriggerPiece, which the test looks up; the animator
        // parameter name is its upper-case form, such as FLOAT.
        GameObject go = Obj(parameter + "Piece", scenery);
        go.transform.position = new Vector3(x, 0f, 0f);
        go.layer = LayerMask.NameToLayer("EnvironmentInteraction");
        // Triangle around the piece: a tap at (-4.2, 0.3) is (0.3, 0.3) relative to the piece at
        // -4.5, which is inside because the right edge at y 0.3 lies at x 0.48.
        go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(0f, 1.5f) };
        go.AddComponent<Animator>();
        var piece = go.AddComponent<EnvironmentInteraction>();
        Host.Wire(piece, "triggerAnimation", true);
        Host.Wire(piece, "parameter", parameter);
        Host.Wire(piece, "parameterName", parameter.ToString().ToUpper());
        // Only the value field the caller names is set; the trigger piece gets none.
        if (field != null) Host.Wire(piece, field, value);
        return piece;
    }

    [Fact]
    public void EachSceneryPieceReactsOnlyToItsOwnColliderWithItsParticleParameterAndInstrument()
    {
        BootScene.MainCamera();
        Obj("LeanTouch", null, typeof(LeanTouch));
        GameObject scenery = Obj("Scenery");
        scenery.SetActive(false);
        EnvironmentInteraction trigger = Piece(scenery, -4.5f, AnimationParameter.Trigger);
        GameObject sparkle = Host.CreatePrefab("Sparkle");
        ParticleSystem.MainModule main = sparkle.AddComponent<ParticleSystem>().main;
        // A 1 s particle run, so the spawned copy is expected to be gone after 1.1 s.
        main.duration = 1f;
        Host.Wire(trigger, "enableParticle", true);
        Host.Wire(trigger, "particlePrefab", sparkle.GetComponent<ParticleSystem>());
        AudioSource chime = Obj("Chime", scenery).AddComponent<AudioSource>();
        chime.clip = BootScene.Clip("Chime", 1f);
        chime.playOnAwake = false;
        Host.Wire(trigger, "_Instrument", chime.gameObject.AddComponent<AudioSourceHandler>());
        Piece(scenery, -1.5f, AnimationParameter.Float, "floatValue", 0.7f);
        Piece(scenery, 1.5f, AnimationParameter.Integer, "integerValue", 3);
        Piece(scenery, 4.5f, AnimationParameter.Boolean, "booleanValue", true);
        scenery.SetActive(true);
        Animator floats = Anim("FloatPiece"), integers = Anim("IntegerPiece"), bools = Anim("BooleanPiece");

        // The tap is off the piece's centre, so the particle's position shows it spawns at the
        // touch point and not at the piece.
        Tap(ScreenOf(new Vector3(-4.2f, 0.3f, 0f)));
        Assert.Equal(new[] { "TRIGGER" }, Host.TriggersSet(Anim("TriggerPiece")));
        ParticleSystem particle = trigger.GetComponentInChildren<ParticleSystem>();
        Assert.True(particle.isPlaying);
        Assert.Equal(-4.2f, particle.transform.position.x, 3);
        Assert.Equal(0.3f, particle.transform.position.y, 3);
        Assert.Single(chime.oneShots);
        Assert.Equal((0f, 0, false), (floats.GetFloat("FLOAT"), integers.GetInteger("INTEGER"), bools.GetBool("BOOLEAN")));
        Host.Run(1.1f);
        // Unity's overloaded == treats a destroyed object as null, so this checks the spawned
        // particle was destroyed after its run.
        Assert.True(particle == null);

        TapOn("FloatPiece");
        TapOn("IntegerPiece");
        TapOn("BooleanPiece");
        // Each other piece writes its own value to its own parameter, while the trigger piece is
        // not triggered again and the chime is not replayed, so each tap reaches only the collider
        // under it.
        Assert.Equal((0.7f, 3, true), (floats.GetFloat("FLOAT"), integers.GetInteger("INTEGER"), bools.GetBool("BOOLEAN")));
        Assert.Single(Host.TriggersSet(Anim("TriggerPiece")));
        Assert.Single(chime.oneShots);
        NoErrors();
    }
}
