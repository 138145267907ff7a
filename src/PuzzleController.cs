/*
 * Runs the ship puzzle scene, where the player drags pieces floating in the water onto matching
 * slots on the ship. Awake gathers the part controllers, picks the pieces and starts the intro,
 * which keeps the pieces hidden while the ship animates and then calls StartGame. OnFingerDown and
 * OnFingerUp keep a finger-to-piece map, and Update moves each grabbed piece with its finger. A
 * wrong drop sinks the piece, which then resurfaces at its floating spot. Correct placements are
 * counted toward the victory outro. Puzzle timing events are broadcast for right and wrong pieces,
 * the crash and victory, and an ExitGame event returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lean.Touch;
using TimingEvents;

public class PuzzleController : BaseController, ITimingEventListener<PuzzleTimingEvent>
{
	[SerializeField]
	private Transform _PuzzlePieceContainer;
	[SerializeField]
	private Transform _FloatingLocationContainer;
	[SerializeField]
	private Transform _ShipContainer;
	[SerializeField]
	private Transform _ObjectPool;
	/// <summary>
	/// Filled in Awake; _FloatingLocations shrinks as GetEmptyFloatingTransform hands out spots.
	/// </summary>
	private List<PuzzleAnimationController> _PuzzleAnimations = new List<PuzzleAnimationController>();
	private List<PuzzlePieceController> _PuzzlePieces = new List<PuzzlePieceController>();
	private List<Transform> _FloatingLocations = new List<Transform>();
	[SerializeField]
	private List<PuzzlePieceController> _ExclusivePieces = new List<PuzzlePieceController>();
	[SerializeField]
	private List<PuzzlePieceController> _SelectedPuzzlePieces = new List<PuzzlePieceController>();
	[SerializeField]
	private float _MaxDropVelocity = 5f;
	/// <summary>
	/// Holds at most one running fall per piece, so a new grab or drop can stop the old one.
	/// </summary>
	private Dictionary<Transform, Coroutine> _DropCoroutines = new Dictionary<Transform, Coroutine>();
	/// <summary>
	/// Counts correct placements; CheckPiece compares it with the number of floating locations.
	/// </summary>
	private int _CompletedPieces;
	private int _TargetPiece;

	[Header("Dropping Pieces")]
	[SerializeField]
	private Transform _ResetHeight;
	private const float _Gravity = 8.91f;

	[SerializeField]
	private float _UnderwaterTime = 1f;

	[SerializeField]
	private float _SurfaceFadeInDuration = 1f;

	[Space, SerializeField]
	private float _CompletionDelay = 2f;

	[SerializeField]
	private Animator _ShipAnimator;

	[SerializeField]
	private List<GameObject> _DisableOnOutro = new List<GameObject>();

	private Dictionary<LeanFinger, Transform> _FingerPiecePair = new Dictionary<LeanFinger, Transform>();

	private bool hintsEnabled;
	[Header("Hints")]
	[SerializeField]
	private float TimeUntilHints = 10f;
	/// <summary>
	/// Reset after each correct placement and after each hint.
	/// </summary>
	private float timeSinceLastMatchingPiece;

	[Header("Water")]
	[SerializeField]
	private GameObject _SplashPrefab;
	/// <summary>
	/// Filled by each part's Break through ref, then deactivated in StartGame.
	/// </summary>
	private List<Animator> _CrashAnimator = new List<Animator>();

	private void Awake()
	{
		// Because the list is cleared here, PreSelectPieces always finds it empty and draws a
		// random selection.
		_SelectedPuzzlePieces.Clear();
		// Without includeInactive, only parts that are active at Awake are collected.
		_PuzzleAnimations.AddRange(_ShipContainer.GetComponentsInChildren<PuzzleAnimationController>());
		PreSelectPieces();
		StartCoroutine(CoPlayIntro());
		this.RegisterToAll<PuzzleTimingEvent>();
		if (GameManager.Instance != null)
		{
			GameManager.Instance.AudioManager.PlayMusic(AudioManager.Music.PuzzleMusic);
		}
	}

	private void OnDestroy()
	{
		this.UnregisterFromAll<PuzzleTimingEvent>();
	}

	private IEnumerator CoPlayIntro()
	{
		if (GameManager.Instance != null)
		{
			GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.Ship_Sailing);
		}
		SetPuzzleActive(false);
		// Pieces stay hidden for as long as GetAnimationLength reports for the ship animator.
		yield return new WaitForSeconds(GetAnimationLength(_ShipAnimator, ""));
		SetPuzzleActive(true);
		StartGame();
		// Hints are enabled only now, so the hint timer does not run during the intro.
		hintsEnabled = true;
	}
	private void SetPuzzleActive(bool active)
	{
		for (int i = 0; i < _PuzzlePieceContainer.childCount; i++)
		{
			_PuzzlePieceContainer.GetChild(i).gameObject.SetActive(active);
		}
	}

	private void PreSelectPieces()
	{
		for (int i = 0; i < _FloatingLocationContainer.childCount; i++)
		{
			_FloatingLocations.Add(_FloatingLocationContainer.GetChild(i));
		}
		for (int i = 0; i < _PuzzlePieceContainer.childCount; i++)
		{
			// Each child of the piece container is expected to carry a PuzzlePieceController.
			_PuzzlePieces.Add(_PuzzlePieceContainer.GetChild(i).GetComponent<PuzzlePieceController>());
		}
		if (_SelectedPuzzlePieces.Count == 0)
		{
			_SelectedPuzzlePieces = GetRandomPuzzlePieces();
		}
		else
		{
			InitPuzzlePieces();
		}
	}

	public void StartGame()
	{
		for (int i = 0; i < _SelectedPuzzlePieces.Count; i++)
		{
			_SelectedPuzzlePieces[i].UpdatePuzzlePiece(false);
			// Only a piece still parented directly to its controller gets floated, after a random
			// delay of 0 to 3.25 seconds.
			if (_SelectedPuzzlePieces[i].m_Piece.transform.parent == _SelectedPuzzlePieces[i].transform)
			{
				StartCoroutine(CoSetFloatingParentDelayed(_SelectedPuzzlePieces[i]));
			}
		}
		foreach (Animator animator in _CrashAnimator)
		{
			animator.gameObject.SetActive(false);
		}
		// Pieces that were not selected lose their colliders and slots, so they cannot be grabbed
		// or matched.
		foreach (PuzzlePieceController pzc in _PuzzlePieces)
		{
			if (!_SelectedPuzzlePieces.Contains(pzc))
			{
				foreach (PolygonCollider2D collider in pzc.m_Piece.GetComponentsInChildren<PolygonCollider2D>())
				{
					Destroy(collider);
				}
				Destroy(pzc.m_Slot.gameObject);
			}
		}
		// Parts are initialised only after the unused slots are gone.
		foreach (PuzzleAnimationController pzc in _PuzzleAnimations)
		{
			pzc.Init();
		}
	}

	private IEnumerator CoSetFloatingParentDelayed(PuzzlePieceController controller)
	{
		controller.m_Piece.SetActive(false);
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 3.25f));
		Transform target = GetEmptyFloatingTransform();
		controller.StartFloating(target, _SurfaceFadeInDuration);
	}

	/// <summary>
	/// Draws one piece per floating location without replacement and marks each one to break. Once
	/// an exclusive piece is drawn, the other exclusive pieces leave the pool. For example, with
	/// exclusives A, B and C, drawing A removes B and C, so at most one exclusive piece is used.
	/// The pool must keep at least one piece for each remaining location.
	/// </summary>
	private List<PuzzlePieceController> GetRandomPuzzlePieces()
	{
		List<PuzzlePieceController> ret = new List<PuzzlePieceController>();
		List<PuzzlePieceController> PuzzlePiecesCopy = new List<PuzzlePieceController>(_PuzzlePieces);
		for (int i = 0; i < _FloatingLocations.Count; i++)
		{
			int selector = UnityEngine.Random.Range(0, PuzzlePiecesCopy.Count);
			PuzzlePieceController target = PuzzlePiecesCopy[selector];
			PuzzlePiecesCopy.Remove(target);
			ret.Add(target);
			target.m_ShouldBreak = true;
			if (_ExclusivePieces.Contains(target))
			{
				_ExclusivePieces.Remove(target);
				foreach (PuzzlePieceController remover in _ExclusivePieces)
				{
					PuzzlePiecesCopy.Remove(remover);
				}
			}
		}
		return ret;
	}

	private void InitPuzzlePieces()
	{
		foreach (PuzzlePieceController pc in _SelectedPuzzlePieces)
		{
			pc.m_ShouldBreak = true;
		}
	}

	private void Update()
	{
		if (_FingerPiecePair.Count > 0)
		{
			foreach (KeyValuePair<LeanFinger, Transform> pair in _FingerPiecePair)
			{
				// The z value of 10 places the piece 10 units in front of the camera.
				pair.Value.position = Camera.main.ScreenToWorldPoint(new Vector3(pair.Key.ScreenPosition.x, pair.Key.ScreenPosition.y, 10f));
			}
		}
		CheckForHints();
	}

	protected override void OnFingerDown(LeanFinger finger)
	{
		if (PerspectiveRayCast2D(finger.ScreenPosition, out RaycastHit2D pieceHit, 1 << LayerMask.NameToLayer("PuzzlePiece")))
		{
			// The collider sits on a child, so its parent is the piece transform that gets
			// dragged.
			_FingerPiecePair.Add(finger, pieceHit.collider.transform.parent);
			// The piece is unparented while keeping its world pose and is straightened, and any
			// fall already running on it is stopped so the grab takes over.
			pieceHit.collider.transform.parent.SetParent(null, true);
			pieceHit.collider.transform.parent.rotation = Quaternion.identity;
			if (_DropCoroutines.ContainsKey(_FingerPiecePair[finger]))
			{
				StopCoroutine(_DropCoroutines[_FingerPiecePair[finger]]);
				_DropCoroutines.Remove(_FingerPiecePair[finger]);
			}
		}
		else
		{
			_FingerPiecePair.Remove(finger);
		}
	}

	protected override void OnFingerUp(LeanFinger finger)
	{
		if (_FingerPiecePair.ContainsKey(finger))
		{
			// When no slot is hit or the slot does not match, a wrong-piece event is sent and the
			// piece falls. On a match, CheckPiece has already attached it.
			if (!PerspectiveRayCast2D(finger.ScreenPosition, out RaycastHit2D slot, 1 << LayerMask.NameToLayer("PuzzleSlot")) || !CheckPiece(slot.collider.transform, _FingerPiecePair[finger]))
			{
				TimingEventManager<PuzzleTimingEvent>.Instance.Broadcast(PuzzleTimingEvent.WrongPuzzlePiece);
				DropPiece(_FingerPiecePair[finger]);
			}
			_FingerPiecePair.Remove(finger);
		}
	}

	/// <summary>
	/// Restarts the fall from the piece's current position if it was already falling.
	/// </summary>
	public void DropPiece(Transform piece)
	{
		if (_DropCoroutines.ContainsKey(piece))
		{
			StopCoroutine(_DropCoroutines[piece]);
			_DropCoroutines.Remove(piece);
		}
		_DropCoroutines.Add(piece, StartCoroutine(CoDropPiece(piece)));
	}

	private bool CheckPiece(Transform slot, Transform selectedPiece)
	{
		PuzzlePieceController pieceController = slot.parent.GetComponent<PuzzlePieceController>();
		// A match needs the slot's parent controller to own both this piece and this slot.
		if (pieceController != null && pieceController.m_Piece == selectedPiece.gameObject && pieceController.m_Slot == slot.gameObject)
		{
			selectedPiece.SetParent(slot.parent, false);
			selectedPiece.localPosition = Vector3.zero;
			pieceController.UpdatePuzzlePiece(true);
			TimingEventManager<PuzzleTimingEvent>.Instance.Broadcast(PuzzleTimingEvent.RightPuzzlePiece);

			if (GameManager.Instance != null)
			{
				GameManager.Instance.AudioManager.PlayOneShot(pieceController.m_CorrectSound);
			}

			_CompletedPieces++;
			// For example, with four floating locations, the fourth correct placement starts the
			// victory.
			if (_CompletedPieces == _FloatingLocationContainer.childCount)
			{
				StartCoroutine(Victory());
			}
			// Removing the placed piece keeps hints aimed at pieces not yet placed.
			_SelectedPuzzlePieces.Remove(pieceController);
			timeSinceLastMatchingPiece = 0f;
			return true;
		}
		return false;
	}

	private IEnumerator Victory()
	{
		// Hints stop at once, while the outro waits for _CompletionDelay.
		hintsEnabled = false;
		yield return new WaitForSeconds(_CompletionDelay);
		foreach (PuzzleAnimationController p in _PuzzleAnimations)
		{
			if (p.m_IntroAnimationPart != null)
			{
				p.m_IntroAnimationPart.SetActive(false);
			}
		}
		_ShipAnimator.SetTrigger("OUTRO");
		TimingEventManager<PuzzleTimingEvent>.Instance.Broadcast(PuzzleTimingEvent.Victory);
		foreach (GameObject go in _DisableOnOutro)
		{
			go.SetActive(false);
		}
	}

	public void Notify(PuzzleTimingEvent timing)
	{
		if (timing == PuzzleTimingEvent.ExitGame)
		{
			this.GoToMainMenu();
		}
	}

	public void BreakParts()
	{
		TimingEventManager<PuzzleTimingEvent>.Instance.Broadcast(PuzzleTimingEvent.ShipCrash);
		// A part owning several pieces would match more than once, so the set makes each part's
		// Break run a single time. Each part then decides from its pieces' m_ShouldBreak flags.
		HashSet<PuzzleAnimationController> crashedParts = new HashSet<PuzzleAnimationController>();
		foreach (PuzzlePieceController pc in _PuzzlePieces)
		{
			foreach (PuzzleAnimationController p in _PuzzleAnimations)
			{
				if (p._PuzzlePieceControllers.Contains(pc))
				{
					crashedParts.Add(p);
				}
			}
		}
		foreach (PuzzleAnimationController p in crashedParts)
		{
			p.Break(ref _CrashAnimator, this);
		}
	}

	private IEnumerator CoDropPiece(Transform selectedPiece)
	{
		float velocity = 0f;
		selectedPiece.SetParent(null, true);
		while (selectedPiece.position.y > _ResetHeight.position.y)
		{
			// Each fixed step adds _Gravity times fixedDeltaTime squared, clamped to between 0 and
			// _MaxDropVelocity. With a step of 0.02 that adds 8.91 × 0.0004 = 0.003564 per step.
			// Because the piece is unparented, localPosition is its world position.
			velocity = Mathf.Clamp(velocity + _Gravity * (Time.fixedDeltaTime * Time.fixedDeltaTime), 0f, _MaxDropVelocity);
			selectedPiece.localPosition -= new Vector3(0f, velocity, 0f);
			yield return new WaitForFixedUpdate();
		}
		// The piece is hidden under the water until it resurfaces at its own floating location.
		foreach (Renderer rend in selectedPiece.GetComponentsInChildren<Renderer>()) {
			rend.enabled = false;
		}
		PlaySplash(selectedPiece.position);
		yield return new WaitForSeconds(_UnderwaterTime);
		PuzzlePieceController controller = GetPuzzleControllerByPiece(selectedPiece);
		if (controller != null)
		{
			selectedPiece.SetParent(controller.m_FloatingLocation, false);
		}
		selectedPiece.localPosition = Vector3.zero;
		Animator fltAnimator = controller.m_FloatingLocation.GetComponent<Animator>();
		if (fltAnimator != null)
		{
			fltAnimator.SetTrigger("SURFACE");
			SpriteRenderer sr = selectedPiece.GetComponentInChildren<SpriteRenderer>();
			if (sr != null)
			{
				Color mainColor = sr.color;
				mainColor.a = 0f;
				// The sprite starts fully transparent and tweens back to full alpha over
				// _SurfaceFadeInDuration.
				sr.color = mainColor;
				mainColor.a = 1f; 
				Pixelplacement.Tween.Color(sr, mainColor, _SurfaceFadeInDuration, 0);
			}
		}
		foreach (Renderer rend in selectedPiece.GetComponentsInChildren<Renderer>()) {
			rend.enabled = true;
		}
		// The entry is removed here so the dictionary only lists falls that are still running.
		_DropCoroutines.Remove(selectedPiece);
	}

	private void PlaySplash(Vector3 spawnLocation)
	{
		Transform splash = Instantiate(_SplashPrefab).transform;
		if (GameManager.Instance != null)
		{
			GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.Ship_WaterSplash);
		}
		splash.position = spawnLocation;
		// The splash object is destroyed after half a second.
		Destroy(splash.gameObject, .5f);
	}

	/// <summary>
	/// Each location is handed out only once, and its first child is the spot returned. Null means
	/// every location has been used.
	/// </summary>
	public Transform GetEmptyFloatingTransform()
	{
		if (_FloatingLocations.Count > 0)
		{
			int selector = UnityEngine.Random.Range(0, _FloatingLocations.Count);
			Transform ret = _FloatingLocations[selector];
			_FloatingLocations.RemoveAt(selector);
			return ret.GetChild(0);
		}
		return null;
	}

	/// <summary>
	/// Linear search over all pieces; returns null when no controller owns the transform.
	/// </summary>
	public PuzzlePieceController GetPuzzleControllerByPiece(Transform piece)
	{
		foreach (PuzzlePieceController pc in _PuzzlePieces)
		{
			if (pc.m_Piece.transform == piece)
			{
				return pc;
			}
		}
		return null;
	}


	private void CheckForHints()
	{
		if (hintsEnabled)
		{
			timeSinceLastMatchingPiece += Time.deltaTime;
			// Once the time since the last correct piece exceeds TimeUntilHints, a random unplaced
			// selected piece shows its hint and the timer restarts.
			if (timeSinceLastMatchingPiece > TimeUntilHints)
			{
				int selector = UnityEngine.Random.Range(0, _SelectedPuzzlePieces.Count);
				_SelectedPuzzlePieces[selector].ShowHint();
				timeSinceLastMatchingPiece = 0f;
			}
		}
	}
}
