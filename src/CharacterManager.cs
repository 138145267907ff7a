/*
 * Relays puzzle timing events to the puzzle characters and plays a matching sound. Awake registers
 * this listener through RegisterToAll, and OnDestroy unregisters it. Notify maps ShipCrash,
 * RightPuzzlePiece, WrongPuzzlePiece and Victory to one handler each. Each handler calls the main
 * character first, then each side character in list order, and then plays the sound configured for
 * that event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class CharacterManager : MonoBehaviour, TimingEvents.ITimingEventListener<TimingEvents.PuzzleTimingEvent>
{
    [SerializeField]
    private PuzzleCharacterController mainCharacter;
    [SerializeField]
    private List<PuzzleSideCharacterController> sideCharacters;

    [SerializeField, Space]
    private SideCharacterSounds sideCharacterSounds;

    /// <summary>
    /// Holds one sound per handled event, and each one defaults to Sound.None.
    /// </summary>
    [Serializable]
    class SideCharacterSounds
    {
        public AudioManager.Sound crash = AudioManager.Sound.None;
        public AudioManager.Sound rightGuess = AudioManager.Sound.None;
        public AudioManager.Sound wrongGuess = AudioManager.Sound.None;
        public AudioManager.Sound victory = AudioManager.Sound.None;
    }

    private void Awake()
    {
        TimingEvents.TimingEventExtensions.RegisterToAll(this);
    }

    private void OnDestroy()
    {
        // Unregistering on destroy keeps a destroyed instance from receiving later notifications.
        TimingEvents.TimingEventExtensions.UnregisterFromAll(this);
    }

    public void Notify(TimingEvents.PuzzleTimingEvent timing)
    {
        switch (timing)
        {
            case TimingEvents.PuzzleTimingEvent.ShipCrash:
                Crash();
                break;
            case TimingEvents.PuzzleTimingEvent.RightPuzzlePiece:
                Right();
                break;
            case TimingEvents.PuzzleTimingEvent.WrongPuzzlePiece:
                Wrong();
                break;
            case TimingEvents.PuzzleTimingEvent.Victory:
                Victory();
                break;
            // Any other timing event is ignored by this listener.
            default:
                break;
        }
    }

    private void Crash() 
    {
		mainCharacter.Crash();
        foreach (var chara in sideCharacters) 
        {
            chara.Crash();
        }
        PlaySound(sideCharacterSounds.crash);
	}

    private void Right() 
    {
		mainCharacter.Right();
        foreach (var chara in sideCharacters)
        {
            chara.Right();
        }
        PlaySound(sideCharacterSounds.rightGuess);
    }

    private void Wrong() 
    {
		mainCharacter.Wrong();
        foreach (var chara in sideCharacters)
        {
            chara.Wrong();
        }
        PlaySound(sideCharacterSounds.wrongGuess);
    }

    private void Victory() 
    {
        mainCharacter.Victory();
        foreach (var chara in sideCharacters) 
		{
            chara.Victory();
        }
        PlaySound(sideCharacterSounds.victory);
    }

    /// <summary>
    /// Playback is skipped when no GameManager instance exists, but the handlers' character calls
    /// have already run by then.
    /// </summary>
    private void PlaySound(AudioManager.Sound sound)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayOneShot(sound);
        }
	}
}
