/*
 * Runs one round of hide-and-seek. Start collects the hiding spots, gives each spot at most one
 * side animal with no animal used twice, and plays a timed intro that hides the pig and then
 * enables taps. The first tap on a spot places the pig and empties some spots, and every tap opens
 * the tapped spot. A successful open starts the victory sequence, which disables the spot
 * colliders, opens the rest, celebrates and sends the pig forward. Update counts idle time to
 * trigger the pig's hint, and an ExitGame timing event returns to the main menu after a delay.
 */
using Lean.Touch;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TimingEvents;
using UnityEngine;

public class HideAndSeekController : BaseController, ITimingEventListener<GameTimingEvent>
{
    [SerializeField]
    private GameObject _HidingSpotContainer;

    private List<HidingSpot> _HidingSpots = new List<HidingSpot>();
    private bool _FirstInteraction = true;

    [SerializeField]
    private float _VictoryCelebrationDuration = 2f;

    private Dictionary<GlobalAttributes.Animals, List<HidingSpot>> _AnimalsToHidingSpot = new Dictionary<GlobalAttributes.Animals, List<HidingSpot>>();

    /// <summary>
    /// Spot to candidate animals, filled in RollAnimals; the lists are emptied as animals are
    /// assigned during the roll.
    /// </summary>
    private Dictionary<HidingSpot, List<GlobalAttributes.Animals>> _HidingSpotsToAnimal = new Dictionary<HidingSpot, List<GlobalAttributes.Animals>>();

    [SerializeField]
    [Header("Animation Timings")]
    private float _WaitingTimeBeforeWave;
    [SerializeField]
    private float _WaitingTimeAfterWave;
    [SerializeField]
    private float _WaitingTimeBeforeCountdown;
    [SerializeField]
    private float _WaitingTimeAfterIntro;
    [SerializeField]
    private float _WaitingTimeAfterVictory;
    /// <summary>
    /// Set when the victory sequence starts and not reset here; ShowHint stops counting idle time
    /// once it is true.
    /// </summary>
    bool victory;
    
    [Header("Character")]
    public HideAndSeekCharacterController m_BonnieController;
    public HidingMainCharacter m_PigController;
    /// <summary>
    /// Becomes true only at the end of the intro, so taps before then only reset the hint timer.
    /// </summary>
    private bool _AllowInput;

    [SerializeField]
    [Header("Camera")]
    private GameObject _WideScreenCamera;
    [SerializeField]
    private GameObject _4_3_Camera;
    private Animator _CameraAnimator;
    
    [Header("Hiding Spots")]
    [SerializeField]
    private int _InitialHintAnimations = 5;
    [SerializeField]
    private float _WaitingTimeBetweenHints = 0.2f;
    [SerializeField]
    private int _TimeUntilHints = 10; //how long the player should be "idle" before giving a hint
    [SerializeField]
    private int _TimeBetweenHints = 5; //how long to wait between hints once the timer hits the amount of time until hints
    private float _HintDelta;

    [SerializeField]
    [Header("Game Over")]
    private float _TimeBeforeExit = 5f;
	/// <summary>
	/// Number of spots whose hiding character is destroyed on the first tap.
	/// </summary>
	[SerializeField]
	private int _EmptySpots = 0;

	[SerializeField][Space]
	private HideAndSeekDebugOptions debugOptions;

    private void Awake()
    {
		// Clears the debug flags unless the master switch is on, so they have no effect otherwise.
		debugOptions.Disable();
        if (GameManager.Instance != null)
        {
			GameManager.Instance.m_HideAndSeekController = this;
		}

        // Widescreen unless the aspect ratio is within 0.1 of 4:3 (1.333): 1024x768 gives 1.333
        // and picks the 4:3 camera, 1920x1080 gives 1.778 and picks widescreen.
        var isWidescreen = (Mathf.Abs((float)Screen.width / Screen.height - 4f / 3f) < 0.1f) == false;

        _WideScreenCamera.SetActive(isWidescreen);
        _4_3_Camera.SetActive(!isWidescreen);

        _CameraAnimator = isWidescreen ? _WideScreenCamera.GetComponentInChildren<Animator>() : _4_3_Camera.GetComponentInChildren<Animator>();

        // Paired with the unregister call in OnDestroy.
        TimingEventExtensions.RegisterToAll<GameTimingEvent>(this);

        if(GameManager.Instance != null) {
            GameManager.Instance.AudioManager.PlayMusic(AudioManager.Music.HideAndSeekMusic);
        }
    }

    private void Start()
    {
        // The default GetComponentsInChildren call skips inactive objects, so only active spots
        // take part.
        _HidingSpots.AddRange(_HidingSpotContainer.GetComponentsInChildren<HidingSpot>());

        // Needs _HidingSpots filled first.
        RollAnimals();
        StartCoroutine(CoPlayIntro());
	}

    private void Update() {
        ShowHint();
    }
    
    IEnumerator CoPlayIntro() {
        _CameraAnimator.SetTrigger("INTRO");

        yield return new WaitForSeconds(_WaitingTimeBeforeWave);
        
        m_PigController.Wave();
        m_BonnieController.Wave();
        
        yield return new WaitForSeconds(_WaitingTimeAfterWave);  

        m_PigController.RunAway();
        
        yield return new WaitForSeconds(_WaitingTimeBeforeCountdown);  
        
        m_BonnieController.Intro();
        
        yield return new WaitForSeconds(_WaitingTimeAfterIntro);  

        m_PigController.Hide();

        // Input is enabled only after the pig is hidden and the first hints have started.
        StartCoroutine(TriggerHintsAtStart());
	    _AllowInput = true;
    }
    
    protected override void OnFingerTap(LeanFinger finger)
    {
        RaycastHit2D hitResults;
        // A tap ends the idle time that hints wait for.
        _HintDelta = 0;

        // The mask is one bit at the layer's index: for layer 8 it is 256, so only colliders on
        // that layer are hit.
        if(_AllowInput && PerspectiveRayCast2D(finger.ScreenPosition, out hitResults, 1 << LayerMask.NameToLayer("HidingSpot"))) {
            HidingSpot hidingSpot = hitResults.collider.gameObject.GetComponent<HidingSpot>();
            if (hidingSpot != null)
            {
				// The pig is placed on the first tap and excluded from the tapped spot, so the
				// first tap cannot find it unless the debug option is set.
				if (_FirstInteraction)
				{
					RollPig(hidingSpot);
				}
				// A true result starts victory; a false one on a spot holding a side character
				// that is not the pig makes Bonnie react.
				bool success = hidingSpot.Open();
                if (success)
                {
                    StartCoroutine(Victory(hidingSpot));
                }
                else if(hidingSpot.m_HidingCharacter != null && !hidingSpot.m_IsPig)
				{
					m_BonnieController.Amazed();
				}
            }
            else
            {
                // Colliders on the layer without a HidingSpot act as decorations that may animate
                // and play a sound.
                var animator = hitResults.collider.gameObject.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger("Open");
                }
                DummyHidingSpot dummySpot = hitResults.collider.gameObject.GetComponent<DummyHidingSpot>();

                if(dummySpot != null && GameManager.Instance != null) {
                    GameManager.Instance.AudioManager.PlayOneShot(dummySpot.m_DummySound);
                }
            }
        }
    }

    IEnumerator Victory(HidingSpot correctSpot)
    {
        victory = true;
        // With the colliders disabled, further taps cannot hit any spot during the celebration.
        foreach(HidingSpot hidingSpot in _HidingSpots) {
            foreach(PolygonCollider2D collider in hidingSpot.GetComponentsInChildren<PolygonCollider2D>())
                collider.enabled = false;
        }

        yield return new WaitForSeconds(_WaitingTimeAfterVictory);

        foreach (HidingSpot hidingSpot in _HidingSpots)
        {
            // The correct spot was already opened by the tap.
            if (hidingSpot != correctSpot)
                hidingSpot.Open(true);
        }

        m_PigController.Victory();
        m_BonnieController.Outro();
        TimingEventManager<GameTimingEvent>.Instance.Broadcast(GameTimingEvent.VictoryShowGui);
        
        yield return new WaitForSeconds(_VictoryCelebrationDuration);
		
		foreach(var hidingSpot in _HidingSpots) {
			hidingSpot.Close();
		}

        m_BonnieController.Idle();
		yield return new WaitForSeconds(3f);
        
		// Three seconds after the spots close, the pig runs back to where it started.
		m_PigController.RunForward();
	}

	private void RollPig(HidingSpot spot)
	{
		_FirstInteraction = false;
		// Works on a copy so _HidingSpots is untouched; removing the tapped spot keeps it from
		// holding the pig or being emptied. With 6 spots, 5 remain as candidates, the pig takes
		// one and 4 stay in the pool for RollEmptySpots.
		List<HidingSpot> availableSpots = new List<HidingSpot>(_HidingSpots);
		availableSpots.Remove(spot);
		// With the debug option, spot stays the tapped one, which is already out of the pool.
		if (!debugOptions.spawnPigImmediately)
		{
			spot = availableSpots[UnityEngine.Random.Range(0, availableSpots.Count)];
			availableSpots.Remove(spot);
		}

		spot.SetMainCharacter(m_PigController);
		RollEmptySpots(availableSpots);
	}

	private void RollEmptySpots(List<HidingSpot> hidingSpots)
	{
		// Each pass removes the picked spot from the pool, so no spot is emptied twice and the
		// pig's spot is never emptied.
		for (int i = 0; i < _EmptySpots; i++)
		{
			var spot = hidingSpots[UnityEngine.Random.Range(0, hidingSpots.Count)];
			hidingSpots.Remove(spot);
			Destroy(spot.m_HidingCharacter.gameObject);
		}
	}
    
    /// <summary>
    /// Spots with fewer candidate animals are filled first, because they have the least room to
    /// choose; each pick is then removed from every other spot's candidates.
    /// </summary>
    private void RollAnimals() {
        foreach (var spot in _HidingSpots)
        {
            foreach (var animal in spot.m_Animals)
            {
                if (!_AnimalsToHidingSpot.ContainsKey(animal.m_Animal))
                {
                    _AnimalsToHidingSpot.Add(animal.m_Animal, new List<HidingSpot>());
                }
                _AnimalsToHidingSpot[animal.m_Animal].Add(spot);

                if (!_HidingSpotsToAnimal.ContainsKey(spot))
                {
                    _HidingSpotsToAnimal.Add(spot, new List<GlobalAttributes.Animals>());
                }
                _HidingSpotsToAnimal[spot].Add(animal.m_Animal);
            }
        }

        //All Hidding Spot mapped to its animals
        var sortedList = _HidingSpotsToAnimal.ToList();
        //Sort from the smallest to biggest list of animals
        sortedList.Sort((pair1, pair2) => pair1.Value.Count.CompareTo(pair2.Value.Count));
        
        for (int i = 0; i < sortedList.Count; i++)
        {
            
            GetRandomAnimal(i, sortedList);
        }
    }

    /// <summary>
    /// Scans later spots in sorted order and, for each two-candidate spot containing the chosen
    /// animal, records its other candidate. If any animal is recorded twice, two spots would be
    /// left with that same single animal, so the choice fails. Example: choosing Fox while later
    /// spots are {Fox, Owl} and {Fox, Owl} records Owl twice and returns false.
    /// </summary>
    private bool CheckHidingSpotValidity(int startIndex, List<KeyValuePair<HidingSpot, List<GlobalAttributes.Animals>>> sortedList, GlobalAttributes.Animals animal)
    {
        //For each animal in a hiding spot
        List<GlobalAttributes.Animals> animalsRemoveList = new List<GlobalAttributes.Animals>();
        for (int i = startIndex; i < sortedList.Count; i++)
        {
            //If the currently analyzed hiding spot has more 2 animals in the list , it's not necessary
            if (sortedList[i].Value.Count > 2)
            {
                // Lists are sorted by size, so every later spot also has more than two candidates.
                break;
            }
            else if (sortedList[i].Value.Count == sortedList.Count - startIndex)
            {
                // Also stops when a spot's count equals the number of spots from startIndex on:
                // with 5 spots and startIndex 3, a two-candidate spot ends the scan.
                break;
            }

            if (sortedList[i].Value.Count == 2)
            {
                if (sortedList[i].Value.Contains(animal))
                {
                    //Add the other
                    foreach(var a in sortedList[i].Value)
                    {
                        if(a != animal)
                        {
                            animalsRemoveList.Add(a);
                        }
                    }                    
                }
            }
        }

        // Valid only when no recorded animal appears more than once.
        return animalsRemoveList.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList().Count == 0;
    }

    /// <summary>
    /// Picks a random candidate. If CheckHidingSpotValidity rejects it, the animal is dropped from
    /// this spot's list and the pick is retried, so the recursion ends either with an assignment or
    /// with an empty list and no side animal for this spot.
    /// </summary>
    private void GetRandomAnimal(int index, List<KeyValuePair<HidingSpot, List<GlobalAttributes.Animals>>> sortedList)
    {
        

        //The hiding spot has no animals, skip
        if (sortedList[index].Value.Count == 0)
        {
            return;
        }


        //Get random animal from hiding spot
        var randomAnimalIndex = Random.Range(0, sortedList[index].Value.Count);
        var animal = sortedList[index].Value[randomAnimalIndex];



        //If the algorithm reaches a dead end, force the execution again
        if (CheckHidingSpotValidity(index + 1, sortedList, animal))
        {
            //Animal could be valid
            //Set the animal on this hiding spot
            sortedList[index].Key.SetSideCharacter(animal);

            //Remove the animal from all other animal lists
            RemoveAnimalFromList(index, sortedList, animal);
        }
        else
        {
            //Animal not valid for this hiding spot, remove it from this list
            sortedList[index].Value.Remove(animal);

            //Try again
            GetRandomAnimal(index, sortedList);
        }
    }

    private void RemoveAnimalFromList(int index, List<KeyValuePair<HidingSpot, List<GlobalAttributes.Animals>>> sortedList, GlobalAttributes.Animals animal)
    {
        //Go throught other hiding sopts lists
        foreach (var element in sortedList)
        {
            // Removes the animal from every spot's list, this one included, so it cannot be
            // assigned twice.
            element.Value.Remove(animal);
        }

        //Clear the hiding spot list
        sortedList[index].Value.Clear();
    }

    private IEnumerator TriggerHintsAtStart()
    {
        //we mix the hiding spots so that at each level it is not always the same that hints start to move.
        List<HidingSpot> shuffledSpots = new List<HidingSpot>();
        foreach(HidingSpot spot in _HidingSpots) {
            shuffledSpots.Add(spot);
        }

        // Swaps each position with a random position anywhere in the list.
        for(int i = 0; i < shuffledSpots.Count; i++) {
            int randomIndex = Random.Range(0, shuffledSpots.Count);
            HidingSpot temp = shuffledSpots[randomIndex];
            shuffledSpots[randomIndex] = shuffledSpots[i];
            shuffledSpots[i] = temp;
        }

        // The smaller of the setting and the spot count: with 5 and 8 spots, 5 spots hint, 0.2 s
        // apart.
        int numberOfSpots = _InitialHintAnimations < shuffledSpots.Count ? _InitialHintAnimations : shuffledSpots.Count;
        for(int i = 0; i < numberOfSpots; i++) {
            shuffledSpots[i].ShowHint();
            yield return new WaitForSeconds(_WaitingTimeBetweenHints);
        }
    }

    private void ShowHint()
    {
        // Idle time counts only while the pig sits in a spot and before victory.
        if(!victory && m_PigController.IsHidden) {
            _HintDelta += Time.deltaTime;
            if(_HintDelta > _TimeUntilHints) {
                // Subtracting _TimeBetweenHints keeps the timer above the threshold minus that
                // amount: with 10 and 5 the first hint comes at 10 s idle, then every 5 s. Idle
                // time counts from the last tap.
                _HintDelta -= _TimeBetweenHints;
                m_PigController.ShowHint();
            }
        }
    }

    public void Notify(GameTimingEvent timing)
    {
        // Other timing events are ignored.
        if (timing == GameTimingEvent.ExitGame)
        {
            StartCoroutine(CoBackToWorldMap());
        }
    }

    private void OnDestroy()
    {
        TimingEventExtensions.UnregisterFromAll<GameTimingEvent>(this);
    }

    private IEnumerator CoBackToWorldMap()
    {
        yield return new WaitForSeconds(_TimeBeforeExit);

        // The debug option keeps the scene open after the delay.
        if (!debugOptions.preventExitGame)
        {
            this.GoToMainMenu();
        }
    }
}

[System.Serializable]
public class HideAndSeekDebugOptions
{
	public bool enabled;
	[ConditionalHide("enabled", false)]
	public bool spawnPigImmediately;
	[ConditionalHide("enabled", false)]
	public bool preventExitGame;

	public void Disable()
	{
		if (!enabled)
		{
			spawnPigImmediately = false;
			preventExitGame = false;
		}
	}
}
