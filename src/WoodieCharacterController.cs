/*
 * Drives one dressable Spine character. Start restores the saved hat, accessory and body skins
 * from PlayerPrefs, combines them into one skin, and fills the rating table from the inspector
 * lists. SetDressable saves a newly chosen skin and rebuilds the combined skin. For a player's
 * choice it also fires a delayed rating animation with its sound. Keys are the character name plus
 * the slot, such as "frd_hat", and a "_dirty" key marks that the player has changed something,
 * which switches the spotlight on. Two endless coroutines fire blink and secondary idle triggers
 * at jittered intervals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TimingEvents;
using UnityEngine;
using Spine;
using System.ComponentModel;
using Spine.Unity;

/// <summary>
/// One inspector entry naming a costume for a slot; Start turns these into skin names for the
/// rating table.
/// </summary>
[Serializable]
public class SlotCostumePair
{
    public WardrobeSelector.Slot m_CostumeSlot;
    public WardrobeSelector.Costumes m_CostumeName;
}

public class WoodieCharacterController : MonoBehaviour, INotifyPropertyChanged
{
    public enum Character { frd, bon, kty, doo };
    /// <summary>
    /// Each rating's name is also the animator trigger fired for it, and RateCostume checks all
    /// three for a chosen skin.
    /// </summary>
    public enum Rating { LIKE, DISLIKE, INDECISIVE };

    public Character m_Character;
    public float m_SelectionDelay;
    public float m_AnimationDelay;
    private string m_Item = "item";
    /// <summary>
    /// Range for the normalized start time of the idle clip; with (0, 1) the clip may begin
    /// anywhere.
    /// </summary>
    public Vector2 m_StartDelayRange = new Vector2(0, 1);

    /// <summary>
    /// Holds the costume last set for each slot. CheckCompleteCostume reads the hat, acc and body
    /// entries, so all three must be present, and the three SetDressable calls in Start add them.
    /// </summary>
    public Dictionary<WardrobeSelector.Slot, WardrobeSelector.Costumes> m_CurrentlyEquippedCostumes { get; private set; }
    /// <summary>
    /// These three give the standard skin name per slot, the default whenever nothing is saved for
    /// that slot.
    /// </summary>
    [HideInInspector]
    public string m_StandardHat { get { return DressUpController.GenerateCostumeString(m_Character, WardrobeSelector.Slot.hat, WardrobeSelector.Costumes.standard); } }
    [HideInInspector]
    public string m_StandardAcc { get { return DressUpController.GenerateCostumeString(m_Character, WardrobeSelector.Slot.acc, WardrobeSelector.Costumes.standard); } }
    [HideInInspector]
    public string m_StandardBody { get { return DressUpController.GenerateCostumeString(m_Character, WardrobeSelector.Slot.body, WardrobeSelector.Costumes.standard); } }

    public SkeletonMecanim m_SkeletonMecanim;
    private Animator m_Animator;

    //// Rating System
    [Header("Like System")]
    [Range(1, 10)]
    public int m_NumberOfLikeAnimations = 1;
    [Range(1, 10)]
    public int m_NumberOfDislikeAnimations = 1;
    [Range(1, 10)]
    public int m_NumberOfIndecisiveAnimations = 1;

    /// <summary>
    /// Likes, dislikes and undecided costumes, converted to skin names in Start.
    /// </summary>
    public List<SlotCostumePair> m_LikeList = new List<SlotCostumePair>();
    public List<SlotCostumePair> m_DisikeList = new List<SlotCostumePair>();
    public List<SlotCostumePair> m_IndecisiveList = new List<SlotCostumePair>();
    /// <summary>
    /// Filled once in Start with one list per rating; PopulateDictionary uses Add, so filling the
    /// same rating twice would throw.
    /// </summary>
    private Dictionary<Rating, List<string>> m_RatingDictionary = new Dictionary<Rating, List<string>>();

    public AudioManager.Sound m_LikeSFX;
    public AudioManager.Sound m_DislikeSFX;
    public AudioManager.Sound m_AmazedSFX;
    public AudioManager.Sound m_IndecisiveSFX;
    public AudioManager.Sound m_WaveSFX;
    public AudioManager.Sound m_DanceSFX;

    //// Blink System
    [SerializeField]
    [Header("Blink System")]
    private float m_BlinkConstant = 3.5f;
    /// <summary>
    /// Added to m_BlinkConstant each cycle; with the defaults a blink comes every 3 to 4 seconds.
    /// </summary>
    public Vector2 m_BlinkVariance = new Vector2(-0.5f, 0.5f);

    //// RANDOM IDLE SYSTEM
    [Header("Random Idle System")]
    [SerializeField]
    private float m_IdleConstant = 8.5f;
    /// <summary>
    /// With 8.5 and (-0.5, 0.5), IDLE_02 fires every 8 to 9 seconds.
    /// </summary>
    [SerializeField]
    public Vector2 m_IdleVariance = new Vector2(-0.5f, 0.5f);

    /// <summary>
    /// Optional; SetSpotlight does nothing when it is unset.
    /// </summary>
    [SerializeField]
    private SpotlightController _Spotlight = null;
    /// <summary>
    /// When false, Start does not jump the idle clip to a random point.
    /// </summary>
    [SerializeField]
    private bool _UseIdleOffset = true;

    /// <summary>
    /// Raised with the name "m_CurrentCostumes" after every SetDressable, including the three made
    /// during Start.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    private void Awake()
    {
        // Made in Awake so it exists before Start restores the saved costumes.
        m_CurrentlyEquippedCostumes = new Dictionary<WardrobeSelector.Slot, WardrobeSelector.Costumes>();
    }

    private void Start()
    {
        // The animator sits on the Spine object, so all triggers in this class go to it; it must
        // be set before RateCostume or the coroutines run.
        m_Animator = m_SkeletonMecanim.GetComponent<Animator>();

        if (_UseIdleOffset)
        {
            m_Animator.Play("anim_idle_01", 0, UnityEngine.Random.Range(m_StartDelayRange.x, m_StartDelayRange.y));
        }

        ///// *** Rating System *** /////
        PopulateDictionary(Rating.LIKE, m_LikeList);
        PopulateDictionary(Rating.DISLIKE, m_DisikeList);
        PopulateDictionary(Rating.INDECISIVE, m_IndecisiveList);

        // Saved skin names, or the standard ones when nothing has been saved yet.
        string hat = GetPlayerPrefsCostume(WardrobeSelector.Slot.hat, m_StandardHat);
        string acc = GetPlayerPrefsCostume(WardrobeSelector.Slot.acc, m_StandardAcc);
        string body = GetPlayerPrefsCostume(WardrobeSelector.Slot.body, m_StandardBody);

        // With init true each call saves and equips a skin but skips rating, the dirty flag and
        // the change sound. Each call rebuilds the whole skin from PlayerPrefs, so after the third
        // the full outfit is equipped.
        SetDressable(hat, WardrobeSelector.Slot.hat, true);
        SetDressable(acc, WardrobeSelector.Slot.acc, true);
        SetDressable(body, WardrobeSelector.Slot.body, true);

        // The spotlight is on only once SetDressable has recorded a player's change for this
        // character.
        SetSpotlight(PlayerPrefs.GetInt(m_Character.ToString() + "_dirty", 0) == 1);

        // Both loops run until the coroutines are stopped, for example when the object is disabled
        // or destroyed.
        StartCoroutine(CoHandleBlinking());
        StartCoroutine(CoHandleRandomIdle());
    }

    private string GetPlayerPrefsCostume(WardrobeSelector.Slot slot, string defaultValue)
    {
        // Returns defaultValue when the key, such as "frd_hat", has never been saved.
        return PlayerPrefs.GetString
        (
            m_Character.ToString() + "_" + slot.ToString(),
            defaultValue
        );
    }

    /// <summary>
    /// Assign a different dressable to the given slot
    /// </summary>
    /// <param name="skin">The name of the costume skin to equip</param>
    /// <param name="slot">The slot for the dressable, eg. hat, acc, body</param>
    /// <param name="init">True while restoring the saved costumes, which skips rating and sound</param>
    public void SetDressable(String skin, WardrobeSelector.Slot slot, bool init = false)
    {
        // Saved first because the rebuild loop below reads every slot, including this one, back
        // from PlayerPrefs.
        PlayerPrefs.SetString(m_Character.ToString() + "_" + slot.ToString(), skin);

        // The third underscore-separated part is parsed as the costume, so a name like a_b_c gives
        // c. A name with fewer than three parts fails at the index, and a part that is not a
        // Costumes value makes Enum.Parse throw.
        String[] split = skin.Split("_"[0]);
        if (m_CurrentlyEquippedCostumes.ContainsKey(slot))
        {
            m_CurrentlyEquippedCostumes[slot] = (WardrobeSelector.Costumes)Enum.Parse(typeof(WardrobeSelector.Costumes), split[2]);
        }
        else
        {
            m_CurrentlyEquippedCostumes.Add(slot, (WardrobeSelector.Costumes)Enum.Parse(typeof(WardrobeSelector.Costumes), split[2]));
        }

        // construct new skin 
        Skin newSkin = new Skin(m_Character.ToString() + "Skin");
        // The new skin takes the default skin's attachments, then each slot's saved skin in enum
        // order, and later entries replace earlier ones with the same key.
        SkeletonData skeletonData = m_SkeletonMecanim.SkeletonDataAsset.GetSkeletonData(false);

        // Add initial skin items
        AddSkinEntries(skeletonData.FindSkin("default"), newSkin);

        // Add slot skin items
        foreach (WardrobeSelector.Slot _slot in Enum.GetValues(typeof(WardrobeSelector.Slot)))
        {
            // Slots never saved fall back to the standard costume, and a name with no matching
            // skin is skipped.
            var costume = skeletonData.FindSkin(PlayerPrefs.GetString(m_Character.ToString() + "_" + _slot.ToString(), 
                DressUpController.GenerateCostumeString(m_Character, _slot, WardrobeSelector.Costumes.standard)));
            if (costume != null)
            {
                AddSkinEntries(costume, newSkin);
            }
        }

        // If not init, then rate costume that was selected
        if (!init)
        {
            // Only player choices are rated and mark the character as changed.
            RateCostume(skin);

            PlayerPrefs.SetInt(m_Character.ToString() + "_dirty", 1);
        }

        // The handler is copied to a local before the null check, the usual way to raise the
        // event.
        PropertyChangedEventHandler handler = PropertyChanged;

        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs("m_CurrentCostumes"));
        }

        // The skin is built now but only applied after m_SelectionDelay.
        StartCoroutine(CoSetDressable(newSkin, init));
    }

    public void SetSpotlight(bool active)
    {
        if (_Spotlight != null)
        {
            _Spotlight.SwitchLight(active);
        }
    }

    private void RateCostume(String skin)
    {
        // Rate - perfect
        WardrobeSelector.Costumes costume = WardrobeSelector.Costumes.standard;
        // If all three slots hold the same costume, AMAZED plays with no variant index; the ref
        // receives that costume.
        if (CheckCompleteCostume(ref costume))
        {
            StartCoroutine(CoStartCharacterAnimationDelayed("AMAZED", -1));
        }
        else
        {
            // reset special costume
            m_Animator.SetInteger("SPECIAL_COSTUME", 0);

            // Rate - probabilities
            foreach (Rating type in Enum.GetValues(typeof(Rating)))
            {
                // A skin listed under more than one rating starts one delayed animation for each
                // of them.
                if (m_RatingDictionary[type].Contains(skin))
                {
                    if (type == Rating.LIKE)
                    {
                        // With several variants, Random.Range over ints picks 0 to count-1, so 3
                        // variants give 0, 1 or 2; with one variant, -1 leaves LIKE_RND unchanged.
                        StartCoroutine(CoStartCharacterAnimationDelayed(type.ToString(), m_NumberOfLikeAnimations > 1 ? UnityEngine.Random.Range(0, m_NumberOfLikeAnimations) : -1));
                    }
                    else if (type == Rating.DISLIKE)
                    {
                        StartCoroutine(CoStartCharacterAnimationDelayed(type.ToString(), m_NumberOfDislikeAnimations > 1 ? UnityEngine.Random.Range(0, m_NumberOfDislikeAnimations) : -1));
                    }
                    else if (type == Rating.INDECISIVE)
                    {
                        StartCoroutine(CoStartCharacterAnimationDelayed(type.ToString(), m_NumberOfIndecisiveAnimations > 1 ? UnityEngine.Random.Range(0, m_NumberOfIndecisiveAnimations) : -1));
                    }
                    else
                    {
                        StartCoroutine(CoStartCharacterAnimationDelayed(type.ToString()));
                    }
                }
            }
        }
    }

    /// <summary>
    /// The hat, acc and body entries must all exist, or the dictionary indexer throws.
    /// </summary>
    private Boolean CheckCompleteCostume(ref WardrobeSelector.Costumes completecostume)
    {
        WardrobeSelector.Costumes hatCostume = m_CurrentlyEquippedCostumes[WardrobeSelector.Slot.hat];
        WardrobeSelector.Costumes accCostume = m_CurrentlyEquippedCostumes[WardrobeSelector.Slot.acc];
        WardrobeSelector.Costumes bodyCostume = m_CurrentlyEquippedCostumes[WardrobeSelector.Slot.body];

        bool result = hatCostume == accCostume && accCostume == bodyCostume;
        if (result)
            completecostume = hatCostume;

        return result;
    }

    /// <summary>
    /// Copies every attachment by key, replacing any entry the destination already has.
    /// </summary>
    private static void AddSkinEntries(Skin source, Skin destination)
    {
        var sourceDict = source.Attachments;
        var destinationDict = destination.Attachments;
        foreach (var sourcePair in sourceDict)
        {
            destinationDict[sourcePair.Key] = sourcePair.Value;
        }
    }

    IEnumerator CoSetDressable(Skin newSkin, Boolean init = false)
    {
        // Delays the visible change by m_SelectionDelay seconds.
        yield return new WaitForSeconds(m_SelectionDelay);

        // Play sound only after first pression
        if (!init && GameManager.Instance != null)
            GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.ChangeDress);

        // set new skin
        Skeleton skel = m_SkeletonMecanim.skeleton;
        skel.SetSkin(newSkin);
        // Needed after SetSkin so the slots show the new skin's attachments rather than keeping
        // the current ones.
        skel.SetSlotsToSetupPose();
    }
    /// <summary>
    /// Waits m_AnimationDelay, plays the matching sound, and sets the optional variant integer,
    /// such as LIKE_RND = 2. It then fires the named trigger together with CAN_EXIT_IDLE.
    /// </summary>
    public IEnumerator CoStartCharacterAnimationDelayed(string anim, int rand = -1)
    {
        yield return new WaitForSeconds(m_AnimationDelay);

        PlaySFXOnAnimation(anim);

        if (rand >= 0)
        {
            m_Animator.SetInteger(anim + "_RND", rand);
        }

        m_Animator.SetTrigger(anim);
        m_Animator.SetTrigger("CAN_EXIT_IDLE");
    }

    private void PopulateDictionary(Rating rating, List<SlotCostumePair> slotCostumePair)
    {
        // Add throws if the rating already has a list.
        m_RatingDictionary.Add(rating, new List<string>());
        foreach (SlotCostumePair pair in slotCostumePair)
        {
            m_RatingDictionary[rating].Add(DressUpController.GenerateCostumeString(m_Character, pair.m_CostumeSlot, pair.m_CostumeName));
        }
    }

    /// <summary>
    /// Plays the assigned SFX corresponding to the parameter animation trigger
    /// </summary>    
    public void PlaySFXOnAnimation(string anim)
    {
        // Without a game manager nothing plays and nothing is logged.
        if (GameManager.Instance != null)
        {
            switch (anim)
            {
                // WAVE plays no sound here; any trigger not listed logs a warning.
                case "WAVE":
                    break;
                case "AMAZED":
                    GameManager.Instance.AudioManager.PlayOneShot(m_AmazedSFX);
                    break;
                case "LIKE":
                    GameManager.Instance.AudioManager.PlayOneShot(m_LikeSFX);
                    break;
                case "DISLIKE":
                    GameManager.Instance.AudioManager.PlayOneShot(m_DislikeSFX);
                    break;
                case "INDECISIVE":
                    GameManager.Instance.AudioManager.PlayOneShot(m_IndecisiveSFX);
                    break;
                case "DANCE":
                    GameManager.Instance.AudioManager.PlayOneShot(m_DanceSFX);
                    break;
                default:
                    Debug.LogWarning("No SFX for animation with trigger: " + anim);
                    break;
            }
        }
    }

    /// <summary>
    /// Fires BLINK at once, then waits the constant plus a random offset before the next.
    /// </summary>
    IEnumerator CoHandleBlinking()
    {
        while (true)
        {
            m_Animator.SetTrigger("BLINK");
            yield return new WaitForSeconds(m_BlinkConstant + UnityEngine.Random.Range(m_BlinkVariance.x, m_BlinkVariance.y));
        }
    }

    IEnumerator CoHandleRandomIdle()
    {
        while (true)
        {
            // Fires the secondary idle at once, then waits the constant plus a random offset
            // before the next.
            m_Animator.SetTrigger("IDLE_02");
            yield return new WaitForSeconds(m_IdleConstant + UnityEngine.Random.Range(m_IdleVariance.x, m_IdleVariance.y));
        }
    }
}
