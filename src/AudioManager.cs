/*
 * Plays music, ambient loops and sound effects by mapping the Music and Sound enums to clips
 * assigned in the Unity inspector. There are four AudioSources: one for music, one for ambient
 * loops, one for a single stoppable effect, and one for overlapping one-shot effects. Awake copies
 * the inspector fields into two dictionaries and applies the saved mute settings, so every play
 * call depends on Awake having run first. Music and ambient requests look up one clip, while
 * effect requests look up a list and pick one clip from it at random. Fades use Pixelplacement
 * Tween value tweens that write the source volume on each update and put it back to 1 when a
 * fade-out ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pixelplacement;

/// <summary>
/// The scene needs all four AudioSource fields assigned. StopPlaySFX is the only method that checks
/// its source for null before using it.
/// </summary>
public class AudioManager : Singleton<AudioManager> 
{
	#region Private Variables
	/// <summary>
	/// Filled once in Awake from the public clip fields below. It keeps the clip references as they
	/// were at that moment, so assigning a new clip to a field such as m_TitleMusic later does not
	/// change what PlayMusic or PlayAmbient find.
	/// </summary>
	private Dictionary<Music,AudioClip> m_MusicDictionary = new Dictionary<Music, AudioClip>();
	/// <summary>
	/// Each value is the same List instance as the matching public field. Clips added to or removed
	/// from a field's list after Awake are seen by the next lookup, but assigning a whole new list
	/// to the field is not.
	/// </summary>
	private Dictionary<Sound,List<AudioClip>> m_SFXDictionary = new Dictionary<Sound, List<AudioClip>>();

	//Fields
	[SerializeField] private AudioSource m_MusicSource = default;
	/// <summary>
	/// Plays the clips PlayAmbient picks from the music table. SetMuteMusic mutes it together with
	/// the music source.
	/// </summary>
	[SerializeField] private AudioSource m_AmbientSource = default;
	/// <summary>
	/// Holds one effect at a time for StartPlaySFX, so starting a new effect stops the previous
	/// one. Its pitch and volume are the only ones that SetSFXLoopSpeed and SetSFXVolume change.
	/// </summary>
	[SerializeField] private AudioSource m_SFXSource = default;
	/// <summary>
	/// Shared by every one-shot call, so several effects can overlap on it. PlayOneShot and
	/// PlayOneShotQuieter hand this same source back to their callers.
	/// </summary>
	[SerializeField] private AudioSource m_OneShotSFXSource = default;

	/// <summary>
	/// Single clips for the Music table, each registered under one Music key in Awake. A field left
	/// unassigned puts a null clip under its key.
	/// </summary>
	public AudioClip m_TitleMusic = default;
	public AudioClip m_Ambient = default;
	public AudioClip m_WorldMapAmbient = default;
	public AudioClip m_WorldMapMusic = default;
	public AudioClip m_CannonMusic = default;
	public AudioClip m_DressUpMusic = default;
	public AudioClip m_HideAndSeekMusic = default;
	public AudioClip m_PuzzleMusic = default;

	/// <summary>
	/// Clip lists for the Sound table, each registered under the Sound member of the same name.
	/// Each play picks one clip at random, so a list with several variations makes the sound vary.
	/// An empty list makes every play of that sound log a warning and do nothing.
	/// </summary>
	public List<AudioClip> m_NameDoody = new List<AudioClip>();
	public List<AudioClip> m_NameFreddy = new List<AudioClip>();
	public List<AudioClip> m_NameKitty = new List<AudioClip>();
	public List<AudioClip> m_NameBonnie = new List<AudioClip>();
	
	public List<AudioClip> m_DoodyLike = new List<AudioClip>();
	public List<AudioClip> m_DoodyDislike = new List<AudioClip>();
	public List<AudioClip> m_DoodyWave = new List<AudioClip>();
	public List<AudioClip> m_DoodyAmazed = new List<AudioClip>();
	public List<AudioClip> m_DoodyIndecisive = new List<AudioClip>();
	public List<AudioClip> m_DoodyDance = new List<AudioClip>();
	
	public List<AudioClip> m_FreddyLike = new List<AudioClip>();
	public List<AudioClip> m_FreddyDislike = new List<AudioClip>();
	public List<AudioClip> m_FreddyWave = new List<AudioClip>();
	public List<AudioClip> m_FreddyAmazed = new List<AudioClip>();
	public List<AudioClip> m_FreddyIndecisive = new List<AudioClip>();
	public List<AudioClip> m_FreddyDance = new List<AudioClip>();
	
	public List<AudioClip> m_KittyLike = new List<AudioClip>();
	public List<AudioClip> m_KittyDislike = new List<AudioClip>();
	public List<AudioClip> m_KittyWave = new List<AudioClip>();
	public List<AudioClip> m_KittyAmazed = new List<AudioClip>();
	public List<AudioClip> m_KittyIndecisive = new List<AudioClip>();
	public List<AudioClip> m_KittyDance = new List<AudioClip>();
	
	public List<AudioClip> m_BonnieLike = new List<AudioClip>();
	public List<AudioClip> m_BonnieDislike = new List<AudioClip>();
	public List<AudioClip> m_BonnieWave = new List<AudioClip>();
	public List<AudioClip> m_BonnieAmazed = new List<AudioClip>();
	public List<AudioClip> m_BonnieIndecisive = new List<AudioClip>();
	public List<AudioClip> m_BonnieDance = new List<AudioClip>();

	public List<AudioClip> m_ButtonClick = new List<AudioClip>();
	public List<AudioClip> m_ChangeDress = new List<AudioClip>();
	public List<AudioClip> m_ChestOpen = new List<AudioClip>();
	public List<AudioClip> m_ChestClose = new List<AudioClip>();
	public List<AudioClip> m_TreeTap = new List<AudioClip>();
	public List<AudioClip> m_LightsTap = new List<AudioClip>();

	//Boat

	public List<AudioClip> m_Ship_AnchorCorrect = new List<AudioClip>();
	/// <summary>
	/// Lists for the ship-building sounds, registered under the Ship_ members. Ship_PieceCorrect is
	/// declared further down and registered after the Hide_ group.
	/// </summary>
	public List<AudioClip> m_Ship_AnchorCrash = new List<AudioClip>();
	public List<AudioClip> m_Ship_BuntingCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_FishCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_FlagFlap = new List<AudioClip>();
	public List<AudioClip> m_Ship_FrogAppear = new List<AudioClip>();
	public List<AudioClip> m_Ship_FrogVictory = new List<AudioClip>();
	public List<AudioClip> m_Ship_LadderRip = new List<AudioClip>();
	public List<AudioClip> m_Ship_LadderRustle = new List<AudioClip>();
	public List<AudioClip> m_Ship_LanternCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_PieceSlotCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_PieceSlotWrong = new List<AudioClip>();
	public List<AudioClip> m_Ship_PortholeOpen = new List<AudioClip>();
	public List<AudioClip> m_Ship_SailFlap = new List<AudioClip>();
	public List<AudioClip> m_Ship_SailRip = new List<AudioClip>();
	public List<AudioClip> m_Ship_ShipComplete = new List<AudioClip>();
	public List<AudioClip> m_Ship_ShipCrash = new List<AudioClip>();
	public List<AudioClip> m_Ship_HullCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_Sailing = new List<AudioClip>();
	public List<AudioClip> m_Ship_SteerwheelCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_SteerwheelCrash = new List<AudioClip>();
	public List<AudioClip> m_Ship_WaterSplash = new List<AudioClip>();
	public List<AudioClip> m_Ship_WindowCorrect = new List<AudioClip>();
	public List<AudioClip> m_Ship_WindowCrash = new List<AudioClip>();

	public List<AudioClip> m_Cannon_Loading = new List<AudioClip>();
	public List<AudioClip> m_Cannon_Shoot = new List<AudioClip>();
	public List<AudioClip> m_Cannon_Hit = new List<AudioClip>();

	public List<AudioClip> m_Hide_BarrelTap = new List<AudioClip>();
	public List<AudioClip> m_Hide_BoxesClose = new List<AudioClip>();
	public List<AudioClip> m_Hide_BoxesOpen = new List<AudioClip>();
	public List<AudioClip> m_Hide_BushRustle = new List<AudioClip>();
	public List<AudioClip> m_Hide_CaveClose = new List<AudioClip>();
	public List<AudioClip> m_Hide_CaveOpen = new List<AudioClip>();
	public List<AudioClip> m_Hide_ChestClose = new List<AudioClip>();
	public List<AudioClip> m_Hide_ChestOpen = new List<AudioClip>();
	public List<AudioClip> m_Hide_Monstera = new List<AudioClip>();
	public List<AudioClip> m_Hide_PalmTap = new List<AudioClip>();
	public List<AudioClip> m_Hide_RockTap = new List<AudioClip>();

	public List<AudioClip> m_Ship_PieceCorrect = new List<AudioClip>();

	//Characters
	public List<AudioClip> m_FreddyGreet = new List<AudioClip>();
	/// <summary>
	/// Character voice lists. Each needs at least one clip in the inspector, or the matching play
	/// call logs a warning and stays silent.
	/// </summary>
	public List<AudioClip> m_FreddyHit = new List<AudioClip>();
	public List<AudioClip> m_FreddyMiss = new List<AudioClip>();
	public List<AudioClip> m_FreddyVictory = new List<AudioClip>();
	public List<AudioClip> m_OctopusEating = new List<AudioClip>();
	public List<AudioClip> m_OctopusHappy = new List<AudioClip>();
	public List<AudioClip> m_OctopusHungry = new List<AudioClip>();
	public List<AudioClip> m_OctopusIdle = new List<AudioClip>();
	public List<AudioClip> m_OctopusUnhappy = new List<AudioClip>();
	public List<AudioClip> m_OctopusVictory = new List<AudioClip>();
	public List<AudioClip> m_TomatoEaten = new List<AudioClip>();
	public List<AudioClip> m_KittyCrash = new List<AudioClip>();
	public List<AudioClip> m_KittyHappy = new List<AudioClip>();
	public List<AudioClip> m_KittyVictory = new List<AudioClip>();
	public List<AudioClip> m_KittyWorried = new List<AudioClip>();
	public List<AudioClip> m_KittyWrong = new List<AudioClip>();
	public List<AudioClip> m_PigletCrash = new List<AudioClip>();
	public List<AudioClip> m_PigletHappy = new List<AudioClip>();
	public List<AudioClip> m_PigletVictory = new List<AudioClip>();
	public List<AudioClip> m_PigletWrong = new List<AudioClip>();
	public List<AudioClip> m_ShipComplete = new List<AudioClip>();
	public List<AudioClip> m_BonnieAstonished = new List<AudioClip>();
	public List<AudioClip> m_BonnieCounting = new List<AudioClip>();
	public List<AudioClip> m_BonnieGreet = new List<AudioClip>();
	public List<AudioClip> m_BonnieHappy = new List<AudioClip>();
	public List<AudioClip> m_BonnieStartSeek = new List<AudioClip>();
	public List<AudioClip> m_BonnieVictory = new List<AudioClip>();
	public List<AudioClip> m_BonnieWondering = new List<AudioClip>();
	public List<AudioClip> m_PirateAppear = new List<AudioClip>();
	public List<AudioClip> m_PirateDisappear = new List<AudioClip>();
	public List<AudioClip> m_PirateGreet = new List<AudioClip>();
	public List<AudioClip> m_PirateRun = new List<AudioClip>();
	public List<AudioClip> m_PirateVictory = new List<AudioClip>();

	//Animals
	public List<AudioClip> m_BatAppear = new List<AudioClip>();
	/// <summary>
	/// The animal groups follow one pattern of Appear, Disappear, Idle and Victory lists, each
	/// keyed by the Sound member of the same name.
	/// </summary>
	public List<AudioClip> m_BatDisappear = new List<AudioClip>();
	public List<AudioClip> m_BatIdle = new List<AudioClip>();
	public List<AudioClip> m_BatVictory = new List<AudioClip>();
	public List<AudioClip> m_BugAppear = new List<AudioClip>();
	public List<AudioClip> m_BugDisappear = new List<AudioClip>();
	public List<AudioClip> m_BugIdle = new List<AudioClip>();
	public List<AudioClip> m_BugVictory = new List<AudioClip>();
	public List<AudioClip> m_ButterfliesAppear = new List<AudioClip>();
	public List<AudioClip> m_ButterfliesDisappear = new List<AudioClip>();
	public List<AudioClip> m_ButterfliesIdle = new List<AudioClip>();
	public List<AudioClip> m_ButterfliesVictory = new List<AudioClip>();
	public List<AudioClip> m_CrabAppear = new List<AudioClip>();
	public List<AudioClip> m_CrabDisappear = new List<AudioClip>();
	public List<AudioClip> m_CrabIdle = new List<AudioClip>();
	public List<AudioClip> m_CrabVictory = new List<AudioClip>();
	public List<AudioClip> m_FlowerAppear = new List<AudioClip>();
	public List<AudioClip> m_FlowerDisappear = new List<AudioClip>();
	public List<AudioClip> m_FlowerIdle = new List<AudioClip>();
	public List<AudioClip> m_FlowerVictory = new List<AudioClip>();
	public List<AudioClip> m_MouseAppear = new List<AudioClip>();
	public List<AudioClip> m_MouseDisappear = new List<AudioClip>();
	public List<AudioClip> m_MouseIdle = new List<AudioClip>();
	public List<AudioClip> m_MouseVictory = new List<AudioClip>();
	public List<AudioClip> m_OwlAppear = new List<AudioClip>();
	public List<AudioClip> m_OwlDisappear = new List<AudioClip>();
	public List<AudioClip> m_OwlIdle = new List<AudioClip>();
	public List<AudioClip> m_OwlVictory = new List<AudioClip>();
	public List<AudioClip> m_ParrotAppear = new List<AudioClip>();
	public List<AudioClip> m_ParrotDisappear = new List<AudioClip>();
	public List<AudioClip> m_ParrotIdle = new List<AudioClip>();
	public List<AudioClip> m_ParrotVictory = new List<AudioClip>();
	public List<AudioClip> m_OctopusSmallAppear = new List<AudioClip>();
	public List<AudioClip> m_OctopusSmallDisappear = new List<AudioClip>();
	public List<AudioClip> m_OctopusSmallIdle = new List<AudioClip>();
	public List<AudioClip> m_OctopusSmallVictory = new List<AudioClip>();
	public List<AudioClip> m_SnailAppear = new List<AudioClip>();
	public List<AudioClip> m_SnailDisappear = new List<AudioClip>();
	public List<AudioClip> m_SnailIdle = new List<AudioClip>();
	public List<AudioClip> m_SnailVictory = new List<AudioClip>();
	public List<AudioClip> m_SpiderAppear = new List<AudioClip>();
	public List<AudioClip> m_SpiderDisappear = new List<AudioClip>();
	public List<AudioClip> m_SpiderIdle = new List<AudioClip>();
	public List<AudioClip> m_SpiderVictory = new List<AudioClip>();
	#endregion

	#region Public Variables
	/// <summary>
	/// Records StartPlaySFX and StopPlaySFX calls, not the source's real state. It stays true after
	/// a non-looping effect ends on its own, until StopPlaySFX runs. Other code can read it, but
	/// only this class sets it.
	/// </summary>
	public bool m_IsPlayingSFX { get; private set;}
	#endregion

	#region Public Methods
	private void Awake()
	{
		// Starting false means a StopPlaySFX call before any effect does nothing.
		m_IsPlayingSFX = false;
		
		// PlayerPrefs.GetInt returns 0 for a missing key, so on first run both groups start
		// unmuted and only a stored 1 mutes. These calls use the serialized sources, which Unity
		// assigns before Awake runs.
		SetMuteSFX(PlayerPrefs.GetInt("settings_sound") == 1);
		SetMuteMusic(PlayerPrefs.GetInt("settings_music") == 1);


		// Dictionary.Add throws on a repeated key, so each Music member can be registered only
		// once. A member left out here makes PlayMusic and PlayAmbient log a warning and return.
		m_MusicDictionary.Add(Music.Title,m_TitleMusic);
		m_MusicDictionary.Add(Music.Ambient,m_Ambient);
		m_MusicDictionary.Add(Music.WorldmapAmbient,m_WorldMapAmbient);
		m_MusicDictionary.Add(Music.WorldMapMusic,m_WorldMapMusic);
		m_MusicDictionary.Add(Music.CannonMusic,m_CannonMusic);
		m_MusicDictionary.Add(Music.DressUpMusic,m_DressUpMusic);
		m_MusicDictionary.Add(Music.HideAndSeekMusic,m_HideAndSeekMusic);
		m_MusicDictionary.Add(Music.PuzzleMusic,m_PuzzleMusic);

		// Sound members reach the table only through these lines, so a new member needs its own
		// public list and an Add here. None is never added: StartPlaySFX reports it as not found,
		// while the one-shot methods reject it quietly in CheckForClip.
		m_SFXDictionary.Add(Sound.NameDoody,m_NameDoody);
		m_SFXDictionary.Add(Sound.NameFreddy,m_NameFreddy);
		m_SFXDictionary.Add(Sound.NameKitty,m_NameKitty);
		m_SFXDictionary.Add(Sound.NameBonnie,m_NameBonnie);
		m_SFXDictionary.Add(Sound.DoodyLike,m_DoodyLike);
		m_SFXDictionary.Add(Sound.DoodyDislike,m_DoodyDislike);
		m_SFXDictionary.Add(Sound.DoodyWave,m_DoodyWave);
		m_SFXDictionary.Add(Sound.DoodyAmazed,m_DoodyAmazed);
		m_SFXDictionary.Add(Sound.DoodyIndecisive,m_DoodyIndecisive);
		m_SFXDictionary.Add(Sound.DoodyDance,m_DoodyDance);
		m_SFXDictionary.Add(Sound.FreddyLike,m_FreddyLike);
		m_SFXDictionary.Add(Sound.FreddyDislike,m_FreddyDislike);
		m_SFXDictionary.Add(Sound.FreddyWave,m_FreddyWave);
		m_SFXDictionary.Add(Sound.FreddyAmazed,m_FreddyAmazed);
		m_SFXDictionary.Add(Sound.FreddyIndecisive,m_FreddyIndecisive);
		m_SFXDictionary.Add(Sound.FreddyDance,m_FreddyDance);
		m_SFXDictionary.Add(Sound.KittyLike,m_KittyLike);
		m_SFXDictionary.Add(Sound.KittyDislike,m_KittyDislike);
		m_SFXDictionary.Add(Sound.KittyWave,m_KittyWave);
		m_SFXDictionary.Add(Sound.KittyAmazed,m_KittyAmazed);
		m_SFXDictionary.Add(Sound.KittyIndecisive,m_KittyIndecisive);
		m_SFXDictionary.Add(Sound.KittyDance,m_KittyDance);
		m_SFXDictionary.Add(Sound.BonnieLike,m_BonnieLike);
		m_SFXDictionary.Add(Sound.BonnieDislike,m_BonnieDislike);
		m_SFXDictionary.Add(Sound.BonnieWave,m_BonnieWave);
		m_SFXDictionary.Add(Sound.BonnieAmazed,m_BonnieAmazed);
		m_SFXDictionary.Add(Sound.BonnieIndecisive,m_BonnieIndecisive);
		m_SFXDictionary.Add(Sound.BonnieDance,m_BonnieDance);
		m_SFXDictionary.Add(Sound.ButtonClick,m_ButtonClick);
		m_SFXDictionary.Add(Sound.ChangeDress,m_ChangeDress);
		m_SFXDictionary.Add(Sound.ChestOpen,m_ChestOpen);
		m_SFXDictionary.Add(Sound.ChestClose,m_ChestClose);
		m_SFXDictionary.Add(Sound.TreeTap,m_TreeTap);
		m_SFXDictionary.Add(Sound.LightsTap,m_LightsTap);

		m_SFXDictionary.Add(Sound.Ship_AnchorCorrect,m_Ship_AnchorCorrect);
		m_SFXDictionary.Add(Sound.Ship_AnchorCrash,m_Ship_AnchorCrash);
		m_SFXDictionary.Add(Sound.Ship_BuntingCorrect,m_Ship_BuntingCorrect);
		m_SFXDictionary.Add(Sound.Ship_FishCorrect,m_Ship_FishCorrect);
		m_SFXDictionary.Add(Sound.Ship_FlagFlap,m_Ship_FlagFlap);
		m_SFXDictionary.Add(Sound.Ship_FrogAppear,m_Ship_FrogAppear);
		m_SFXDictionary.Add(Sound.Ship_FrogVictory,m_Ship_FrogVictory);
		m_SFXDictionary.Add(Sound.Ship_LadderRip,m_Ship_LadderRip);
		m_SFXDictionary.Add(Sound.Ship_LadderRustle,m_Ship_LadderRustle);
		m_SFXDictionary.Add(Sound.Ship_LanternCorrect,m_Ship_LanternCorrect);
		m_SFXDictionary.Add(Sound.Ship_PieceSlotCorrect,m_Ship_PieceSlotCorrect);
		m_SFXDictionary.Add(Sound.Ship_PieceSlotWrong,m_Ship_PieceSlotWrong);
		m_SFXDictionary.Add(Sound.Ship_PortholeOpen,m_Ship_PortholeOpen);
		m_SFXDictionary.Add(Sound.Ship_SailFlap,m_Ship_SailFlap);
		m_SFXDictionary.Add(Sound.Ship_SailRip,m_Ship_SailRip);
		m_SFXDictionary.Add(Sound.Ship_ShipComplete,m_Ship_ShipComplete);
		m_SFXDictionary.Add(Sound.Ship_ShipCrash,m_Ship_ShipCrash);
		m_SFXDictionary.Add(Sound.Ship_HullCorrect,m_Ship_HullCorrect);
		m_SFXDictionary.Add(Sound.Ship_Sailing,m_Ship_Sailing);
		m_SFXDictionary.Add(Sound.Ship_SteerwheelCorrect,m_Ship_SteerwheelCorrect);
		m_SFXDictionary.Add(Sound.Ship_SteerwheelCrash,m_Ship_SteerwheelCrash);
		m_SFXDictionary.Add(Sound.Ship_WaterSplash,m_Ship_WaterSplash);
		m_SFXDictionary.Add(Sound.Ship_WindowCorrect,m_Ship_WindowCorrect);
		m_SFXDictionary.Add(Sound.Ship_WindowCrash,m_Ship_WindowCrash);

		m_SFXDictionary.Add(Sound.Cannon_Loading,m_Cannon_Loading);
		m_SFXDictionary.Add(Sound.Cannon_Shoot,m_Cannon_Shoot);
		m_SFXDictionary.Add(Sound.Cannon_Hit,m_Cannon_Hit);

		m_SFXDictionary.Add(Sound.Hide_BarrelTap,m_Hide_BarrelTap);
		m_SFXDictionary.Add(Sound.Hide_BoxesClose,m_Hide_BoxesClose);
		m_SFXDictionary.Add(Sound.Hide_BoxesOpen,m_Hide_BoxesOpen);
		m_SFXDictionary.Add(Sound.Hide_BushRustle,m_Hide_BushRustle);
		m_SFXDictionary.Add(Sound.Hide_CaveClose,m_Hide_CaveClose);
		m_SFXDictionary.Add(Sound.Hide_CaveOpen,m_Hide_CaveOpen);
		m_SFXDictionary.Add(Sound.Hide_ChestClose,m_Hide_ChestClose);
		m_SFXDictionary.Add(Sound.Hide_ChestOpen,m_Hide_ChestOpen);
		m_SFXDictionary.Add(Sound.Hide_Monstera,m_Hide_Monstera);
		m_SFXDictionary.Add(Sound.Hide_PalmTap,m_Hide_PalmTap);
		m_SFXDictionary.Add(Sound.Hide_RockTap,m_Hide_RockTap);

		// The order of the Add calls does not affect lookups, so this member can sit apart from
		// the other Ship_ entries.
		m_SFXDictionary.Add(Sound.Ship_PieceCorrect,m_Ship_PieceCorrect);
		m_SFXDictionary.Add(Sound.FreddyGreet,m_FreddyGreet);
		m_SFXDictionary.Add(Sound.FreddyHit,m_FreddyHit);
		m_SFXDictionary.Add(Sound.FreddyMiss,m_FreddyMiss);
		m_SFXDictionary.Add(Sound.FreddyVictory,m_FreddyVictory);

		m_SFXDictionary.Add(Sound.OctopusEating,m_OctopusEating);
		m_SFXDictionary.Add(Sound.OctopusHappy,m_OctopusHappy);
		m_SFXDictionary.Add(Sound.OctopusHungry,m_OctopusHungry);
		m_SFXDictionary.Add(Sound.OctopusIdle,m_OctopusIdle);
		m_SFXDictionary.Add(Sound.OctopusUnhappy,m_OctopusUnhappy);
		m_SFXDictionary.Add(Sound.OctopusVictory,m_OctopusVictory);
		m_SFXDictionary.Add(Sound.TomatoEaten,m_TomatoEaten);

		m_SFXDictionary.Add(Sound.KittyCrash,m_KittyCrash);
		m_SFXDictionary.Add(Sound.KittyHappy,m_KittyHappy);
		m_SFXDictionary.Add(Sound.KittyVictory,m_KittyVictory);
		m_SFXDictionary.Add(Sound.KittyWorried,m_KittyWorried);
		m_SFXDictionary.Add(Sound.KittyWrong,m_KittyWrong);
		
		m_SFXDictionary.Add(Sound.PigletCrash,m_PigletCrash);
		m_SFXDictionary.Add(Sound.PigletHappy,m_PigletHappy);
		m_SFXDictionary.Add(Sound.PigletVictory,m_PigletVictory);
		m_SFXDictionary.Add(Sound.PigletWrong,m_PigletWrong);
		
		m_SFXDictionary.Add(Sound.ShipComplete,m_ShipComplete);
		m_SFXDictionary.Add(Sound.BonnieAstonished,m_BonnieAstonished);
		m_SFXDictionary.Add(Sound.BonnieCounting,m_BonnieCounting);
		m_SFXDictionary.Add(Sound.BonnieGreet,m_BonnieGreet);
		m_SFXDictionary.Add(Sound.BonnieHappy,m_BonnieHappy);
		m_SFXDictionary.Add(Sound.BonnieStartSeek,m_BonnieStartSeek);
		m_SFXDictionary.Add(Sound.BonnieVictory,m_BonnieVictory);
		m_SFXDictionary.Add(Sound.BonnieWondering,m_BonnieWondering);

		m_SFXDictionary.Add(Sound.PirateAppear,m_PirateAppear);
		m_SFXDictionary.Add(Sound.PirateDisappear,m_PirateDisappear);
		m_SFXDictionary.Add(Sound.PirateGreet,m_PirateGreet);
		m_SFXDictionary.Add(Sound.PirateRun,m_PirateRun);
		m_SFXDictionary.Add(Sound.PirateVictory,m_PirateVictory);

		m_SFXDictionary.Add(Sound.BatAppear,m_BatAppear);
		m_SFXDictionary.Add(Sound.BatDisappear,m_BatDisappear);
		m_SFXDictionary.Add(Sound.BatIdle,m_BatIdle);
		m_SFXDictionary.Add(Sound.BatVictory,m_BatVictory);

		m_SFXDictionary.Add(Sound.BugAppear,m_BugAppear);
		m_SFXDictionary.Add(Sound.BugDisappear,m_BugDisappear);
		m_SFXDictionary.Add(Sound.BugIdle,m_BugIdle);
		m_SFXDictionary.Add(Sound.BugVictory,m_BugVictory);
		m_SFXDictionary.Add(Sound.ButterfliesAppear,m_ButterfliesAppear);
		m_SFXDictionary.Add(Sound.ButterfliesDisappear,m_ButterfliesDisappear);
		m_SFXDictionary.Add(Sound.ButterfliesIdle,m_ButterfliesIdle);
		m_SFXDictionary.Add(Sound.ButterfliesVictory,m_ButterfliesVictory);

		m_SFXDictionary.Add(Sound.CrabAppear,m_CrabAppear);
		m_SFXDictionary.Add(Sound.CrabDisappear,m_CrabDisappear);
		m_SFXDictionary.Add(Sound.CrabIdle,m_CrabIdle);
		m_SFXDictionary.Add(Sound.CrabVictory,m_CrabVictory);

		m_SFXDictionary.Add(Sound.FlowerAppear,m_FlowerAppear);
		m_SFXDictionary.Add(Sound.FlowerDisappear,m_FlowerDisappear);
		m_SFXDictionary.Add(Sound.FlowerIdle,m_FlowerIdle);
		m_SFXDictionary.Add(Sound.FlowerVictory,m_FlowerVictory);

		m_SFXDictionary.Add(Sound.MouseAppear,m_MouseAppear);
		m_SFXDictionary.Add(Sound.MouseDisappear,m_MouseDisappear);
		m_SFXDictionary.Add(Sound.MouseIdle,m_MouseIdle);
		m_SFXDictionary.Add(Sound.MouseVictory,m_MouseVictory);

		m_SFXDictionary.Add(Sound.OwlAppear,m_OwlAppear);
		m_SFXDictionary.Add(Sound.OwlDisappear,m_OwlDisappear);
		m_SFXDictionary.Add(Sound.OwlIdle,m_OwlIdle);
		m_SFXDictionary.Add(Sound.OwlVictory,m_OwlVictory);

		m_SFXDictionary.Add(Sound.ParrotAppear,m_ParrotAppear);
		m_SFXDictionary.Add(Sound.ParrotDisappear,m_ParrotDisappear);
		m_SFXDictionary.Add(Sound.ParrotIdle,m_ParrotIdle);
		m_SFXDictionary.Add(Sound.ParrotVictory,m_ParrotVictory);

		m_SFXDictionary.Add(Sound.OctopusSmallAppear,m_OctopusSmallAppear);
		m_SFXDictionary.Add(Sound.OctopusSmallDisappear,m_OctopusSmallDisappear);
		m_SFXDictionary.Add(Sound.OctopusSmallIdle,m_OctopusSmallIdle);
		m_SFXDictionary.Add(Sound.OctopusSmallVictory,m_OctopusSmallVictory);

		m_SFXDictionary.Add(Sound.SnailAppear,m_SnailAppear);
		m_SFXDictionary.Add(Sound.SnailDisappear,m_SnailDisappear);
		m_SFXDictionary.Add(Sound.SnailIdle,m_SnailIdle);
		m_SFXDictionary.Add(Sound.SnailVictory,m_SnailVictory);

		m_SFXDictionary.Add(Sound.SpiderAppear,m_SpiderAppear);
		m_SFXDictionary.Add(Sound.SpiderDisappear,m_SpiderDisappear);
		m_SFXDictionary.Add(Sound.SpiderIdle,m_SpiderIdle);
		m_SFXDictionary.Add(Sound.SpiderVictory,m_SpiderVictory);
	}

	//Sound
	public void PlayMusic(Music music)
	{
		// A key missing from the table only logs a warning and leaves the current music playing.
		if(!m_MusicDictionary.ContainsKey(music))
		{
			Debug.LogWarning("Could not find " + music);
			return;
		}

		// For a different clip, the old one fades out and a fade-in of the new one is scheduled.
		// For the same clip, playback is left alone if it is already running, so repeated calls
		// for the current track do not restart it.
		if(m_MusicSource.clip != m_MusicDictionary[music])
		{
			// Starts a 0.5 s fade-out tween and returns at once, so the clip below is swapped
			// without waiting for the fade to finish.
			StopMusic(true);
			m_MusicSource.clip = m_MusicDictionary[music];
			// The fade-in is scheduled only when the source does not report itself as playing
			// after the swap.
			if(!m_MusicSource.isPlaying)
			{
				// Ramps from 0 to 1 over 0.5 s, linear and not looping, after a 0.5 s delay. The
				// start callback runs when the delay ends and starts playback at volume 0, so the
				// ramp begins silent. Because the delay equals the fade-out length, the ramp
				// starts at t = 0.5 s and reaches full volume at t = 1 s.
				Tween.Value(0f, 1f, value =>
				{
					m_MusicSource.volume = value;
				}, 0.5f, 0.5f, Tween.EaseLinear, Tween.LoopType.None, ()=>
				{
					m_MusicSource.Play();
					m_MusicSource.volume = 0f;
				}, null, true);
			}
		}
		else
		{
			// The same clip is stopped, for example after StopMusic, so it restarts at once at
			// full volume without a fade.
			if(!m_MusicSource.isPlaying)
			{
				m_MusicSource.Play();
				m_MusicSource.volume = 1f;
			}
		}
	}

	public void PlayAmbient(Music music)
	{
		// Ambient requests use the same Music table as PlayMusic but their own source, so music
		// and ambient can sound together. Any Music key is accepted here.
		if(!m_MusicDictionary.ContainsKey(music))
		{
			Debug.LogWarning("Could not find " + music);
			return;
		}

		// The clip is swapped only when it differs, but Play is called on every request, including
		// repeats of the current clip.
		if(m_AmbientSource.clip != m_MusicDictionary[music])
		{
			m_AmbientSource.Stop();
			m_AmbientSource.clip = m_MusicDictionary[music];
		}
		m_AmbientSource.Play();
	}

	public void StopMusic(bool fade = false)
	{
		// With fade, volume ramps from 1 down to 0 over 0.5 s whatever its current level. The
		// complete callback then stops the source and sets volume back to 1, so the next plain
		// Play is audible. Without fade, the source stops at once and its volume is left as it
		// was.
		if(fade)
		{
			Tween.Value(1f, 0f, value =>
			{
				m_MusicSource.volume = value;
			}, 0.5f, 0f, Tween.EaseLinear, Tween.LoopType.None, null, ()=>
			{
				m_MusicSource.Stop();
				m_MusicSource.volume = 1f;
			}, true);
		}
		else
		{
			m_MusicSource.Stop();
		}
	}

	/// <summary>
	/// Works like StopMusic but on the ambient source, and its fade lasts 1 s instead of 0.5 s.
	/// </summary>
	public void StopAmbient(bool fade = false)
	{
		if(fade)
		{
			Tween.Value(1f, 0f, value =>
			{
				m_AmbientSource.volume = value;
			}, 1f, 0f, Tween.EaseLinear, Tween.LoopType.None, null, ()=>
			{
				m_AmbientSource.Stop();
				m_AmbientSource.volume = 1f;
			}, true);
		}
		else
		{
			m_AmbientSource.Stop();
		}
	}

	/// <summary>
	/// Plays one random variation of the sound on the dedicated effect source, stopping whatever
	/// that source was playing. It does not go through CheckForClip, so None is reported as not
	/// found with a warning.
	/// </summary>
	public void StartPlaySFX(Sound sound)
	{
		if(!m_SFXDictionary.ContainsKey(sound))
		{
			Debug.LogWarning("Could not find " + sound);
			return;
		}

		List<AudioClip> temp = m_SFXDictionary[sound];
		if(temp.Count == 0)
		{
			Debug.LogWarning(sound + " list is emptry.");
			return;
		}

		// The flag is raised before playback so that StopPlaySFX will act on this effect.
		m_IsPlayingSFX = true;
		m_SFXSource.Stop();
		// Random.Range with int arguments excludes the upper bound. For a list of 3 clips it
		// returns 0, 1 or 2, never 3.
		m_SFXSource.clip = temp[Random.Range(0,temp.Count)];
		m_SFXSource.Play();
	}

	public void StopPlaySFX()
	{
		// Acts only after StartPlaySFX has raised the flag. It then clears the flag, stops the
		// source and resets pitch and volume to 1 through the default arguments, so a speed or
		// volume set during one effect does not carry over to the next.
		if(m_IsPlayingSFX && m_SFXSource != null)
		{
			m_IsPlayingSFX = false;
			m_SFXSource.Stop();
			SetSFXLoopSpeed();
			SetSFXVolume();
		}
	}

	/// <summary>
	/// Shared guard for the one-shot methods. None is rejected without a warning, while a sound
	/// missing from the table or with an empty list logs one. A true result guarantees the list has
	/// at least one clip to index.
	/// </summary>
	private bool CheckForClip(Sound sound)
	{
		if(sound == Sound.None)
			return false;

		if(!m_SFXDictionary.ContainsKey(sound))
		{
			Debug.LogWarning("Could not find " + sound);
			return false;
		}

		if(m_SFXDictionary[sound].Count == 0)
		{
			Debug.LogWarning(sound + " list is emptry.");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Picks a random clip and plays it on the shared one-shot source without stopping earlier
	/// one-shots. The returned source is shared by all one-shots, and null means nothing was
	/// played.
	/// </summary>
	public AudioSource PlayOneShot(Sound sound)
	{
		if(CheckForClip(sound))
		{
			List<AudioClip> temp = m_SFXDictionary[sound];
			AudioClip clip = temp[Random.Range(0,temp.Count)];
			m_OneShotSFXSource.PlayOneShot(clip);
			return m_OneShotSFXSource;
		}

		return null;
	}

	/// <summary>
	/// A positive delay defers the play through a coroutine, while zero or a negative delay plays
	/// at once. This overload returns nothing, so callers do not get the source back.
	/// </summary>
	public void PlayOneShot(Sound sound, float delay)
	{
		if(delay > 0)
			StartCoroutine(Co_DelayOneShot(sound, delay));
		else
			PlayOneShot(sound);
	}

	/// <summary>
	/// WaitForSeconds counts scaled time. The coroutine runs on this component, so the wait ends
	/// without playing if this GameObject is deactivated first.
	/// </summary>
	IEnumerator Co_DelayOneShot(Sound sound, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlayOneShot(sound);
	}

	/// <summary>
	/// volumeScale multiplies the one-shot source's volume for this clip only, so 0.5 plays it at
	/// half level. The source's own volume setting is not changed.
	/// </summary>
	public AudioSource PlayOneShotQuieter(Sound sound, float volumeScale)
	{
		if(CheckForClip(sound))
		{
			List<AudioClip> temp = m_SFXDictionary[sound];
			AudioClip clip = temp[Random.Range(0,temp.Count)];
			m_OneShotSFXSource.PlayOneShot(clip, volumeScale);
			return m_OneShotSFXSource;
		}

		return null;
	}

	public Sound GetSoundFromString(string s)
	{
		// Enum.Parse is case-sensitive here. It throws ArgumentException for an unknown name and
		// ArgumentNullException for null. Numeric strings are accepted too, so "3" yields
		// NameBonnie and "-1" yields None.
		return (Sound)System.Enum.Parse(typeof(Sound), s);
	}

	/// <summary>
	/// Music and ambient share one mute switch, and Awake applies the saved setting through this
	/// same method.
	/// </summary>
	public void SetMuteMusic(bool mute)
	{
		m_MusicSource.mute = mute;
		m_AmbientSource.mute = mute;
	}

	/// <summary>
	/// Covers both the stoppable effect source and the one-shot source, so one switch silences
	/// every effect path.
	/// </summary>
	public void SetMuteSFX(bool mute)
	{
		m_OneShotSFXSource.mute = mute;
		m_SFXSource.mute = mute;
	}

	/// <summary>
	/// Pitch on the effect source also changes playback speed: 2 plays twice as fast and an octave
	/// higher. One-shots are not affected.
	/// </summary>
	public void SetSFXLoopSpeed(float speed = 1f)
	{
		m_SFXSource.pitch = speed;
	}

	/// <summary>
	/// Changes only the effect source. StopPlaySFX calls this with no argument to return the volume
	/// to 1.
	/// </summary>
	public void SetSFXVolume(float volume = 1f)
	{
		m_SFXSource.volume = volume;
	}
	#endregion

	/// <summary>
	/// Keys for the single-clip table. PlayMusic and PlayAmbient both accept any member, so only
	/// the caller decides which ones are played as ambient loops.
	/// </summary>
	public enum Music 
	{
		Title,
		Ambient,
		WorldmapAmbient,
	 	WorldMapMusic,
	 	CannonMusic,
	 	DressUpMusic,
	 	HideAndSeekMusic,
	 	PuzzleMusic,
	}

	/// <summary>
	/// Unity serializes enum fields as their integer values. Inserting a member in the middle
	/// shifts every later value and changes what saved references in scenes and prefabs point to,
	/// for example Ship_PieceCorrect is 72 today.
	/// </summary>
	public enum Sound 
	{ 
		NameDoody,
		NameFreddy,
		NameKitty,
		NameBonnie,
		DoodyLike,
		DoodyDislike,
		DoodyWave,
		DoodyAmazed,
		DoodyIndecisive,
		DoodyDance,
		FreddyLike,
		FreddyDislike,
		FreddyWave,
		FreddyAmazed,
		FreddyIndecisive,
		FreddyDance,
		KittyLike,
		KittyDislike,
		KittyWave,
		KittyAmazed,
		KittyIndecisive,
		KittyDance,
		BonnieLike,
		BonnieDislike,
		BonnieWave,
		BonnieAmazed,
		BonnieIndecisive,
		BonnieDance,
		ButtonClick,
		ChangeDress,
		ChestOpen,
		ChestClose, 
		TreeTap, 
		LightsTap, 
		Ship_AnchorCorrect,  
		Ship_AnchorCrash,  
		Ship_BuntingCorrect,  
		Ship_FishCorrect,  
		Ship_FlagFlap,  
		Ship_FrogAppear,  
		Ship_FrogVictory,  
		Ship_LadderRip,  
		Ship_LadderRustle,  
		Ship_LanternCorrect,  
		Ship_PieceSlotCorrect,  
		Ship_PieceSlotWrong,  
		Ship_PortholeOpen,  
		Ship_SailFlap,  
		Ship_SailRip,  
		Ship_ShipComplete,  
		Ship_ShipCrash,  
		Ship_HullCorrect,  
		Ship_Sailing,  
		Ship_SteerwheelCorrect,  
		Ship_SteerwheelCrash,  
		Ship_WaterSplash,  
		Ship_WindowCorrect,  
		Ship_WindowCrash,  
		Cannon_Loading,  
		Cannon_Shoot,  
		Cannon_Hit,  
		Hide_BarrelTap,  
		Hide_BoxesClose,  
		Hide_BoxesOpen,  
		Hide_BushRustle,  
		Hide_CaveClose,  
		Hide_CaveOpen,  
		Hide_ChestClose,  
		Hide_ChestOpen,  
		Hide_Monstera,  
		Hide_PalmTap,  
		Hide_RockTap,
		Ship_PieceCorrect,  
		FreddyGreet,
		FreddyHit,  
		FreddyMiss,  
		FreddyVictory,  
		OctopusEating,  
		OctopusHappy,  
		OctopusHungry,  
		OctopusIdle,  
		OctopusUnhappy,  
		OctopusVictory,  
		TomatoEaten,  
		KittyCrash,  
		KittyHappy,  
		KittyVictory,  
		KittyWorried,  
		KittyWrong,  
		PigletCrash,  
		PigletHappy,  
		PigletVictory,
		PigletWrong,  
		ShipComplete,  
		BonnieAstonished,  
		BonnieCounting,  
		BonnieGreet,  
		BonnieHappy,  
		BonnieStartSeek,  
		BonnieVictory,  
		BonnieWondering,  
		PirateAppear,  
		PirateDisappear,  
		PirateGreet,  
		PirateRun,  
		PirateVictory,  
		BatAppear,  
		BatDisappear,  
		BatIdle,  
		BatVictory,  
		BugAppear,  
		BugDisappear,  
		BugIdle,  
		BugVictory,  
		ButterfliesAppear,  
		ButterfliesDisappear,  
		ButterfliesIdle,  
		ButterfliesVictory,  
		CrabAppear,  
		CrabDisappear,  
		CrabIdle,  
		CrabVictory,  
		FlowerAppear,  
		FlowerDisappear,  
		FlowerIdle,  
		FlowerVictory,  
		MouseAppear,  
		MouseDisappear,  
		MouseIdle,  
		MouseVictory,  
		OwlAppear,  
		OwlDisappear,  
		OwlIdle,  
		OwlVictory,  
		ParrotAppear,  
		ParrotDisappear,  
		ParrotIdle,  
		ParrotVictory,  
		OctopusSmallAppear,  
		OctopusSmallDisappear,  
		OctopusSmallIdle,  
		OctopusSmallVictory,  
		SnailAppear,  
		SnailDisappear,  
		SnailIdle,  
		SnailVictory,  
		SpiderAppear,  
		SpiderDisappear,  
		SpiderIdle,  
		SpiderVictory,  
		/// <summary>
		/// The explicit -1 keeps None outside the run of values starting at 0 that the other
		/// members take. It has no clip list.
		/// </summary>
		None = -1,
	}
}
