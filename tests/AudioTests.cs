/*
 * Exercises the AudioManager's four sources (music, ambient, looping effects and one-shots) from a
 * booted main menu, along with the animator state behaviours that drive it and the per-character
 * AudioController. Boot builds the game and steps it past the title fade-in. Sources are then
 * looked up as the child named "m_" + field + "Source". Time only moves through Host.Step and
 * Host.Run, so every fade and delay assertion depends on those step sizes. The tests cover
 * scene-change fades, faded stops, delayed and quieter one-shots, and the warnings for sounds with
 * nothing to play.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Sound = AudioManager.Sound;

public class AudioTests : GameTest
{
    /// <summary>Boots into the main menu (its audio handler starts the title music) and runs past the fade-in.</summary>
    static AudioManager Boot()
    {
        // Registering the menu before Build means the boot loads it, and that scene's audio
        // handler starts the title music.
        Host.RegisterScene("Sc_Menu_Main", BootScene.MainMenu);
        AudioManager audio = BootScene.Build("http://127.0.0.1:9").AudioManager;
        // Two seconds of 0.05 s steps let the fade-in finish, so each test starts with the title
        // music at full volume.
        Host.Run(2f, 0.05f);
        return audio;
    }

    /// <summary>A source of the boot object, by the field it is wired to.</summary>
    internal static AudioSource Source(AudioManager audio, string field) { return audio.transform.Find("m_" + field + "Source").GetComponent<AudioSource>(); }

    /// <summary>
    /// Each PlayOneShot on the source adds one entry, so this counts the shots played so far.
    /// </summary>
    static int Count(AudioSource source) { return source.oneShots.Count; }

    [Fact]
    public void BootPlaysTitleMusicTheWorldMapFadesToItsTrackAndSavedSettingMutesEffects()
    {
        // The saved setting is read at boot: the effect and one-shot sources come up muted, while
        // music and ambient stay audible.
        PlayerPrefs.SetInt("settings_sound", 1);
        AudioManager audio = Boot();
        AudioSource music = Source(audio, "Music"), sfx = Source(audio, "SFX"), oneShot = Source(audio, "OneShotSFX");
        Assert.True(sfx.mute && oneShot.mute);
        Assert.False(music.mute || Source(audio, "Ambient").mute);
        Assert.True(music.clip == audio.m_TitleMusic && music.isPlaying && music.volume == 1f);

        // The manager registered the inspector lists themselves, so clips in them are played.
        audio.m_ButtonClick.AddRange(new[] { BootScene.Clip("Click1"), BootScene.Clip("Click2") });
        // PlayOneShot returns the source it used and picks one of the list's clips.
        Assert.Same(oneShot, audio.PlayOneShot(Sound.ButtonClick));
        Assert.Contains(oneShot.oneShots.Single().clip, audio.m_ButtonClick);

        audio.m_Ship_Sailing.Add(BootScene.Clip("Sailing", 20f));
        audio.StartPlaySFX(Sound.Ship_Sailing);
        Assert.True(sfx.isPlaying);
        Host.RegisterScene("Sc_Menu_Worldmap", BootScene.WorldMap);
        // Loading the world map stops the looping effect within the call, before any frame has
        // run.
        GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, "Sc_Menu_Worldmap");
        Assert.False(sfx.isPlaying);

        // Waits at most 100 steps of 0.05 s for the title to fade out and the world map track to
        // take its place.
        for (int i = 0; i < 100 && music.clip != audio.m_WorldMapMusic; i++) Host.Step(0.05f);
        // Half volume 0.75 s after the switch and full volume 0.5 s later pin down the fade-in's
        // timing.
        Host.Run(0.75f, 0.05f);
        Assert.True(music.clip == audio.m_WorldMapMusic && music.isPlaying);
        Assert.Equal(0.5f, music.volume, 2);
        Host.Run(0.5f, 0.05f);
        Assert.True(music.isPlaying && music.volume == 1f);
    }

    [Fact]
    public void MusicKeepsItsTrackAmbientSwitchesAtOnceFadedStopsRestoreVolume()
    {
        AudioManager audio = Boot();
        AudioSource music = Source(audio, "Music"), ambient = Source(audio, "Ambient");
        // Asking for the track that is already playing must not restart it, so its play position
        // keeps growing.
        float playedFor = music.time;
        audio.PlayMusic(AudioManager.Music.Title);
        Host.Step(0.05f);
        Assert.True(music.time > playedFor);

        // Ambient switches without a fade: the clip is playing as soon as the call returns.
        audio.PlayAmbient(AudioManager.Music.WorldmapAmbient);
        Assert.True(ambient.clip == audio.m_WorldMapAmbient && ambient.isPlaying);

        // Both stops fade. The music is at half volume after 0.25 s and stopped by 0.55 s, with
        // its volume reset to 1 for the next track. The ambient fade is still running then and
        // ends by 1.05 s.
        audio.StopMusic(true);
        audio.StopAmbient(true);
        Host.Run(0.25f, 0.05f);
        Assert.True(music.isPlaying);
        Assert.Equal(0.5f, music.volume, 2);
        Host.Run(0.3f, 0.05f);
        Assert.True(!music.isPlaying && music.volume == 1f && ambient.isPlaying);
        Host.Run(0.5f, 0.05f);
        Assert.True(!ambient.isPlaying && ambient.volume == 1f);
    }

    [Fact]
    public void DelayedOneShotsWaitForTheirDelayAndQuieterOnesKeepTheirScale()
    {
        AudioManager audio = Boot();
        AudioSource oneShot = Source(audio, "OneShotSFX");
        audio.m_TreeTap.Add(BootScene.Clip("TreeTap"));

        // With a 0.5 s delay nothing plays by 0.45 s and one shot has played by 0.55 s. A zero
        // delay plays within the call.
        audio.PlayOneShot(Sound.TreeTap, 0.5f);
        Host.Run(0.45f, 0.05f);
        Assert.Equal(0, Count(oneShot));
        Host.Run(0.1f, 0.05f);
        Assert.Equal(1, Count(oneShot));

        audio.PlayOneShot(Sound.TreeTap, 0f);
        Assert.Equal(2, Count(oneShot));

        // The quieter shot is scaled through its volumeScale of 0.3, and the source's own volume
        // stays at 1.
        Assert.Same(oneShot, audio.PlayOneShotQuieter(Sound.TreeTap, 0.3f));
        Assert.Equal(0.3f, oneShot.oneShots.Last().volumeScale);
        Assert.Equal(1f, oneShot.volume);
    }

    [Fact]
    public void StopPlaySFXActsOnlyAfterAStartAndResetsPitchAndVolume()
    {
        AudioManager audio = Boot();
        AudioSource sfx = Source(audio, "SFX");
        audio.m_LightsTap.Add(BootScene.Clip("Lights", 10f));
        // Pitch and volume are set before any start. Stopping without a start leaves the pitch at
        // 2, because the stop acts only while a loop is playing.
        audio.SetSFXLoopSpeed(2f);
        audio.SetSFXVolume(0.4f);
        audio.StopPlaySFX();
        Assert.Equal(2f, sfx.pitch);

        // The start applies the stored volume of 0.4. The stop then clears the flag and resets
        // pitch and volume to 1.
        audio.StartPlaySFX(Sound.LightsTap);
        Assert.True(sfx.isPlaying && audio.m_IsPlayingSFX);
        Assert.Equal(0.4f, sfx.volume);
        audio.StopPlaySFX();
        Assert.True(!sfx.isPlaying && !audio.m_IsPlayingSFX && sfx.pitch == 1f && sfx.volume == 1f);
    }

    [Fact]
    public void NoneEmptyAndUnregisteredSoundsPlayNothing()
    {
        AudioManager audio = Boot();
        // Logs are cleared so the check that Sound.None logs nothing at all is exact.
        Host.Logs.Clear();

        Assert.Null(audio.PlayOneShot(Sound.None));
        Assert.Empty(Host.Logs);
        Assert.Null(audio.PlayOneShotQuieter(Sound.Cannon_Hit, 0.5f));
        Assert.True(Logged(LogType.Warning, "Cannon_Hit list is emptry."));
        // A name that matches no sound gives a value that PlayOneShot reports as not found,
        // returning null.
        Assert.Null(audio.PlayOneShot(audio.GetSoundFromString("999")));
        Assert.True(Logged(LogType.Warning, "Could not find 999"));

        // Unlike PlayOneShot, StartPlaySFX warns even for None.
        audio.StartPlaySFX(Sound.None);
        Assert.True(Logged(LogType.Warning, "Could not find None"));
        audio.StartPlaySFX(Sound.ChestOpen);
        Assert.True(Logged(LogType.Warning, "ChestOpen list is emptry."));
        Assert.False(audio.m_IsPlayingSFX || Source(audio, "SFX").isPlaying);
        Assert.Empty(Source(audio, "OneShotSFX").oneShots);
    }

    static T State<T>(string type = null) where T : StateMachineBehaviour
    {
        // A type name is looked up in the game's assembly, for behaviours the test cannot name
        // directly. CreateInstance is needed because state behaviours are ScriptableObjects.
        return (T)ScriptableObject.CreateInstance(type == null ? typeof(T) : typeof(AudioManager).Assembly.GetType(type));
    }

    /// <summary>Runs a SoundTimingBehaviour (internal to the game) for the given time: it plays once; returns when (0: on exit).</summary>
    static float RunTiming(Animator animator, AudioSource oneShot, float seconds, float normalizedDelay, float absoluteDelay = -1f)
    {
        StateMachineBehaviour state = State<StateMachineBehaviour>("SoundTimingBehaviour");
        Host.Wire(state, "sound", Sound.OwlIdle);
        Host.Wire(state, "normalizedDelay", normalizedDelay);
        Host.Wire(state, "useAbsoluteTime", absoluteDelay >= 0f);
        Host.Wire(state, "absoluteDelay", absoluteDelay);
        // Remembers the shot count so the loop can note the first 0.25 s step at which it grew.
        int before = Count(oneShot);
        float playedAt = 0f;
        animator.Play("Hoot");
        // The animator is not driven here, so the enter, update and exit callbacks are called by
        // hand around its Play.
        state.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        for (float t = 0.25f; t <= seconds; t += 0.25f)
        {
            Host.Step(0.25f);
            state.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
            if (playedAt == 0f && Count(oneShot) > before) playedAt = t;
        }
        state.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        // Exactly one more shot, whether it came during an update or on exit.
        Assert.Equal(before + 1, Count(oneShot));
        return playedAt;
    }

    [Fact]
    public void SoundTimingBehaviourPlaysOncePerEntryAtItsDelayOrOnExit()
    {
        AudioManager audio = Boot();
        AudioSource oneShot = Source(audio, "OneShotSFX");
        audio.m_OwlIdle.Add(BootScene.Clip("Hoot"));
        Animator animator = Obj("Owl", null, typeof(Animator)).GetComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Hoot", 2f));

        // 0.5 of the 2 s state: once past 1 s.
        Assert.Equal(1.25f, RunTiming(animator, oneShot, 2f, 0.5f));
        // The absolute delay of 0.3 s overrides the normalized one, so the shot comes at the
        // second step, 0.5 s.
        Assert.Equal(0.5f, RunTiming(animator, oneShot, 2f, 0.9f, 0.3f));
        // 0.9 of the 2 s state is 1.8 s, past the 1.5 s run, so the shot plays only on exit and
        // the returned time stays 0.
        Assert.Equal(0f, RunTiming(animator, oneShot, 1.5f, 0.9f));
    }

    [Fact]
    public void AudioStateBehavioursDriveTheManagerOnlyWithAGameManager()
    {
        AudioManager audio = Boot();
        AudioSource sfx = Source(audio, "SFX");
        audio.m_ChestOpen.Add(BootScene.Clip("Creak", 10f));
        Animator animator = Obj("Chest", null, typeof(Animator)).GetComponent<Animator>();
        StateMachineBehaviour[] onEntry = { Host.Wire(State<StartMusicBehaviour>(), "m_Music", AudioManager.Music.CannonMusic),
            Host.Wire(State<StartSFXBehaviour>(), "m_Sound", Sound.ChestOpen), Host.Wire(State<PlayOneShotSFX>(), "m_Sound", Sound.ChestOpen) };
        // The first pass runs with the GameManager, the second after it is set to null. Without it
        // the start behaviour plays no effect and no second one-shot is added.
        for (int boot = 1; boot >= 0; boot--)
        {
            foreach (StateMachineBehaviour state in onEntry) state.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
            Assert.Equal(boot == 1, sfx.isPlaying);
            Assert.Single(Source(audio, "OneShotSFX").oneShots);
            State<StopSFXBehaviour>().OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
            Assert.False(sfx.isPlaying);
            GameManager.Instance = null;
        }
        // The music clip is still the cannon track from the first pass.
        Assert.Same(audio.m_CannonMusic, Source(audio, "Music").clip);
    }

    [Fact]
    public void AmazementPlaysOnlyOverSilenceAndVictoryTakesOver()
    {
        GameObject go = Obj("Character", null, typeof(AudioSource));
        // The object is inactive while the clip is wired, so the controller's Awake runs only
        // after the field is set.
        go.SetActive(false);
        AudioController controller = go.AddComponent<AudioController>();
        AudioClip amazement = BootScene.Clip("Wow"), victory = BootScene.Clip("Yay");
        Host.Wire(controller, "amazement", amazement);
        go.SetActive(true);
        AudioSource source = go.GetComponent<AudioSource>();

        // Without a victory clip the call only warns.
        controller.PlayVictory();
        Assert.True(Logged(LogType.Warning, "Missing audio clip \"victory\""));
        controller.PlayAmazement();
        Host.Run(0.5f, 0.05f);
        // A second amazement while the first is still playing does not restart it, so its time is
        // past 0.4 s.
        controller.PlayAmazement();
        Assert.Same(amazement, source.clip);
        Assert.True(source.time > 0.4f);

        Host.Wire(controller, "victory", victory);
        // Victory restarts the source from 0, and a later amazement does not replace it.
        controller.PlayVictory();
        Assert.Same(victory, source.clip);
        Assert.True(source.isPlaying);
        Assert.Equal(0f, source.time);
        controller.PlayAmazement();
        Assert.Same(victory, source.clip);
        // Once the victory has ended, amazement plays its own clip.
        Host.Run(2.5f, 0.05f);
        controller.PlayAmazement();
        Assert.Same(amazement, source.clip);
        Assert.True(source.isPlaying);
    }
}
