/*
 * Runs one tappable hiding spot that holds either a spawned side animal or the pig main character.
 * SetSideCharacter or SetMainCharacter fills the spot before play. Open starts CoOpen, which
 * triggers the open animation, waits, shows the occupant and, for a side animal outside a won
 * game, chains into Close. CoClose waits, lets the occupant disappear, closes the spot and
 * re-enables input, so _AllowInput blocks overlapping cycles. Open reports whether the pig is
 * inside.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
public class HidingSpot : MonoBehaviour
{
    [SerializeField]
    private AudioManager.Sound _OpenSound = AudioManager.Sound.None;
    [SerializeField]
    private AudioManager.Sound _CloseSound = AudioManager.Sound.None;

    [SerializeField]
    private Transform _GeneralSpawnLocation;

    //Manually fuer pig aus Pig-animator-different-level referenzieren
    [SerializeField, Header("Pig Interaction")]
    private Transform m_PigSpawnLocation;
    [SerializeField]
    private bool m_pigShouldDisappear = true;
    public int m_PigLayer;
    public int m_LocationAnimationID;
    [SerializeField]
    private float m_pigDisappearDuration;

    [Space]
    public List<AnimalSpawnLocation> m_Animals = new List<AnimalSpawnLocation>();

    [SerializeField, Header("Hiding Spot Timings")]
    private float _AnimalAppearDelay;
    [SerializeField]
    private float _OpenIdleTime;

    [Space]
    [SerializeField]
    private HidingSpotDebugOptions debugOptions;

    private Animator _SpotAnimator;
    private HidingSideCharacter _hidingSideCharacter;
    private HidingMainCharacter _hidingMainCharacter;
    /// <summary>
    /// True once SetMainCharacter has stored a pig, whatever side character was set before it.
    /// </summary>
    public bool m_IsPig
    {
        get
        {
            return (_hidingMainCharacter != null);
        }
    }
    /// <summary>
    /// The side character is preferred. Once SetMainCharacter's Destroy has completed, Unity's
    /// overloaded null check treats the destroyed side character as null, so the pig is returned
    /// instead.
    /// </summary>
    public IHidingCharacter m_HidingCharacter
    {
        get
        {
            return _hidingSideCharacter != null ?
                (IHidingCharacter)_hidingSideCharacter :
                _hidingMainCharacter;
        }
    }

    private bool _AllowInput = true;
    private Coroutine _OpenCoroutine;
    private Pixelplacement.TweenSystem.TweenBase _MovementTween;

    /// <summary>
    /// Stays true until the first appearance of an occupant, and CoOpen uses it for a one-time,
    /// one-frame relocation.
    /// </summary>
    private bool _Init = true;

    private void Awake()
    {
        // Resets the forced animal id unless debug options are enabled, so SetSideCharacter falls
        // back to the normal type lookup.
        debugOptions.Disable();

        _SpotAnimator = GetComponent<Animator>();
    }

    public void PlayOpenSound()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayOneShotQuieter(_OpenSound, 0.5f);
        }
    }

    // returns true if pig is in there
    public bool Open(bool gameWon = false)
    {
        // In a won game the running open cycle is cancelled first. A side character is then
        // stopped, moved to its end location unless the pig is here, and set to victory.
        if (gameWon)
        {
            // clean up, because pig is going to do whatever it should be doing
            if (_OpenCoroutine != null)
            {
                StopCoroutine(_OpenCoroutine);
                _OpenCoroutine = null;
            }
            if (_hidingSideCharacter != null)
            {
                _hidingSideCharacter.StopTween();
                if (!m_IsPig)
                {
                    _hidingSideCharacter.TweenToEndLocation();
                }
                _hidingSideCharacter.Victory();
            }
        }

        // A cycle starts only when input is allowed; otherwise Open just reports m_IsPig.
        if (_AllowInput)
        {
            _OpenCoroutine = StartCoroutine(CoOpen(gameWon));
            PlayOpenSound();
        }

        return m_IsPig;
    }

    IEnumerator CoOpen(bool gameWon)
    {
        // Blocks further open cycles until CoClose, or the pig and won-game branch below, sets it
        // back.
        _AllowInput = false;

        if (_SpotAnimator)
        {
            _SpotAnimator.SetTrigger("Open");
        }

        if (m_HidingCharacter != null)
        {
            yield return new WaitForSeconds(_AnimalAppearDelay);

            m_HidingCharacter.gameObject.SetActive(true);

            // On the first appearance the character is moved far above the scene for one frame and
            // then put back at its spot.
            if (_Init)
            {
                var tempPos = m_HidingCharacter.transform.position;
                m_HidingCharacter.transform.position = new Vector3(0, 10000f, 0);
                yield return null;
                m_HidingCharacter.transform.position = tempPos;
                _Init = false;
            }

            // The pig's spot has no side character once SetMainCharacter destroyed it.
            if (gameWon && _hidingSideCharacter != null)
                _hidingSideCharacter.Victory();

            m_HidingCharacter.Appear();

            // this is a pig, so he wait for next thing to happen (see m_HidingSpotController)
            if (!m_IsPig && !gameWon)
                Close();
            else
                _AllowInput = true;
        }
        else
        {
            // don't know whether this is ever getting executed
            _AllowInput = true;
        }
    }

    public void Close()
    {
        StartCoroutine(CoClose());
    }

    IEnumerator CoClose()
    {
        yield return new WaitForSeconds(_OpenIdleTime);

        // call disappear function of whoever is yet in there
        if (m_HidingCharacter != null && m_HidingCharacter.Disappear(out float disappearDuration))
        {
            // The wait happens only when the occupant returns true, that is, when it plays its
            // disappear animation. Otherwise the door closes while the occupant is still tweening
            // back.
            yield return new WaitForSeconds(disappearDuration);
        }

        // animator closes door when character left hiding spot
        if (_SpotAnimator)
        {
            _SpotAnimator.SetTrigger("Close");
        }

        // Waits for the length GetAnimationLength reports for the spot animator with an empty
        // name, then plays the close sound and frees input.
        yield return new WaitForSeconds(BaseController.GetAnimationLength(_SpotAnimator, ""));
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayOneShotQuieter(_CloseSound, 0.5f);
        }

        _AllowInput = true;
    }

    public void SetSideCharacter(GlobalAttributes.Animals animalType)
    {
        // A negative forceSpawnAnimalId takes the first entry for animalType; if there is none,
        // the result is null and no animal spawns. Otherwise the entry at that index is used, or
        // the last entry when the index is out of range, so id 7 with 3 entries picks entry 2.
        var animalData =
            (debugOptions.forceSpawnAnimalId < 0) ?
            m_Animals.FirstOrDefault(n => n.m_Animal == animalType) :
            ((debugOptions.forceSpawnAnimalId < m_Animals.Count) ?
                m_Animals[debugOptions.forceSpawnAnimalId] :
                m_Animals.Last());
        if (animalData != null)
        {
            // The prefab is parented under the start location's parent, or under the general spawn
            // location's parent when there is no start location.
            Transform spawnLocation = animalData.m_SpawnLocationStart != null ? animalData.m_SpawnLocationStart : _GeneralSpawnLocation;
            GameObject animal = Instantiate(animalData.m_AnimalPrefab, spawnLocation.parent);
            _hidingSideCharacter = animal.GetComponent<HidingSideCharacter>();
            _hidingSideCharacter.SetHidingSpot(this, spawnLocation);
            _hidingSideCharacter.SetTimings(animalData.m_ShouldDisappear, animalData.m_DisappearDuration, animalData.m_DeactivationDelay);
            _hidingSideCharacter.SortingOrder = animalData.m_OrderInLayer;
            _hidingSideCharacter.GeneralSpawnLocation = _GeneralSpawnLocation;
            // Start and end may be null, in which case TweenTo uses GeneralSpawnLocation instead.
            _hidingSideCharacter.StartSpawnLocation = animalData.m_SpawnLocationStart;
            _hidingSideCharacter.EndSpawnLocation = animalData.m_SpawnLocationEnd;
        }
    }

    public void SetMainCharacter(HidingMainCharacter pig)
    {
        _hidingMainCharacter = pig;

        Transform spawnLocation = m_PigSpawnLocation != null ? m_PigSpawnLocation : _GeneralSpawnLocation;
        pig.SetHidingSpot(this, spawnLocation);
        pig.SetTimings(m_pigShouldDisappear, m_pigDisappearDuration);

        // Any side character already spawned here is destroyed, so the pig becomes the only
        // occupant.
        if (_hidingSideCharacter != null && _hidingSideCharacter.gameObject != null)
        {
            Destroy(_hidingSideCharacter.gameObject);
        }
    }

    public void ShowHint()
    {
        if (_SpotAnimator)
        {
            _SpotAnimator.SetTrigger("Hint");
        }

        PlayOpenSound();
    }
}

/// <summary>
/// forceSpawnAnimalId takes effect only while enabled is set, because HidingSpot.Awake calls
/// Disable.
/// </summary>
[System.Serializable]
public class HidingSpotDebugOptions
{
    public bool enabled;
    [ConditionalHide("enabled", false)]
    public int forceSpawnAnimalId = -1;

    public void Disable()
    {
        if (!enabled)
        {
            forceSpawnAnimalId = -1;
        }
    }
}
