/*
 * Drives the animators of one ship part from the completion state of its puzzle pieces. Init
 * subscribes to each piece's completion event and then runs the check with init set to true. That
 * first check skips the complete sound and the first COMPLETE trigger, so parts that are already
 * whole just show their end state. Ship parts fire CORRECT on the main and wave animators and hide
 * their subanimators. Other parts turn on the main animator, fire COMPLETE or FINISHED, and
 * briefly move their characters away. Break is called by the puzzle controller to play crash
 * animations, and it adds the main animator to a list the caller owns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleAnimationController : MonoBehaviour
{
	[SerializeField]
	public List<PuzzlePieceController> _PuzzlePieceControllers = new List<PuzzlePieceController>();
	public Animator m_Animator;
	public bool m_isPartCompleted = true;
	public GameObject m_IntroAnimationPart;
	[SerializeField]
	private bool _UseBreakAnimation = true;
	[SerializeField]
	private List<Animator> _CharacterAnimators = new List<Animator>();
	[SerializeField]
	private Animator _WaveAnimator;
	[SerializeField]
	private List<Animator> _Subanimators = new List<Animator>();
	[SerializeField]
	private AudioManager.Sound _CompleteSound = AudioManager.Sound.None;
	[SerializeField]
	private AudioManager.Sound _CrashSound = AudioManager.Sound.None;
	[SerializeField]
	private bool _SkipCompleteAnimation;
	public bool m_IsShip;

	/// <summary>
	/// Each call subscribes again, so calling Init twice would run CheckCompletion twice for every
	/// piece completion.
	/// </summary>
	public void Init()
	{
		foreach (PuzzlePieceController pc in _PuzzlePieceControllers)
		{
			pc.OnPieceCompleted += CheckCompletion;
			pc.m_Decoration.SetActive(true);
		}
		CheckCompletion(true);
	}

	/// <summary>
	/// Handles a completion during play, as opposed to the initial check Init makes.
	/// </summary>
	private void CheckCompletion()
	{
		CheckCompletion(false);
	}

	private void CheckCompletion(bool init = false)
	{
		// The flag starts true and is ANDed with each piece, so a part with no pieces counts as
		// complete.
		bool allCompleted = true;
		foreach (PuzzlePieceController pc in _PuzzlePieceControllers)
		{
			allCompleted = allCompleted && pc.m_IsCompleted;
		}
		if (allCompleted)
		{
			if (!init && GameManager.Instance != null)
			{
				GameManager.Instance.AudioManager.PlayOneShot(_CompleteSound);
			}
			if (m_Animator != null)
			{
				if (!init && !m_IsShip)
				{
					m_Animator.gameObject.SetActive(true);
					m_Animator.SetTrigger("COMPLETE");
				}
				if (m_IsShip)
				{
					m_Animator.SetTrigger("CORRECT");
					if (m_IsShip && _WaveAnimator != null)
					{
						_WaveAnimator.SetTrigger("CORRECT");
					}
					if (_Subanimators.Count >= 0)
					{
						foreach (Animator a in _Subanimators)
						{
							a.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					m_Animator.gameObject.SetActive(true);
					if (m_IntroAnimationPart != null)
						m_IntroAnimationPart.SetActive(false);
					if (_SkipCompleteAnimation)
					{
						m_Animator.SetTrigger("FINISHED");
					}
					else
					{
						m_Animator.SetTrigger("COMPLETE");
					}
					foreach (Animator ca in _CharacterAnimators)
					{
						// The character's parent is moved for one frame so it is out of view on
						// the frame its part's animator is switched on.
						StartCoroutine(InitCharacter(ca.transform.parent));
					}
				}
			}
			foreach (PuzzlePieceController pc2 in _PuzzlePieceControllers)
			{
				pc2.CompletePuzzle();
			}
			foreach (Animator a2 in _CharacterAnimators)
			{
				a2.SetTrigger("APPEAR");
			}
		}
	}

	private IEnumerator InitCharacter(Transform t)
	{
		Vector3 oldPos = t.position;
		// The transform is parked far above the scene for a single frame and then restored to its
		// old position.
		t.position = new Vector3(0f, 10000f, 0f);
		yield return null;
		t.position = oldPos;
	}

	/// <summary>
	/// Bit i of crashCombination is set for piece i when that piece should break and break
	/// animations are off. For example, pieces 0 and 2 breaking give 1 | 4 = 5. A mask of 0 leaves
	/// CRASHCOMBINATION unset.
	/// </summary>
	public void Break(ref List<Animator> crashAnimators, PuzzleController controller)
	{
		bool isCrashed = false;
		int crashCombination = 0;
		for (int i = 0; i < _PuzzlePieceControllers.Count; i++)
		{
			isCrashed = isCrashed || _PuzzlePieceControllers[i].m_ShouldBreak;
			if (!_UseBreakAnimation && _PuzzlePieceControllers[i].m_ShouldBreak)
			{
				crashCombination |= 1 << i;
			}
		}
		if (_Subanimators.Count >= 0 & isCrashed)
		{
			foreach (Animator a in _Subanimators)
			{
				a.SetTrigger("CRASH");
				if (crashCombination > 0)
				{
					a.SetInteger("CRASHCOMBINATION", crashCombination);
				}
			}
		}
		if (m_Animator != null && !m_IsShip)
		{
			// The object is only shown when a piece broke, but it is listed and triggered either
			// way; StartGame later deactivates every animator in crashAnimators.
			m_Animator.gameObject.SetActive(isCrashed);
			crashAnimators.Add(m_Animator);
			m_Animator.SetTrigger("CRASH");
			if (crashCombination > 0)
			{
				m_Animator.SetInteger("CRASHCOMBINATION", crashCombination);
			}
		}
		if (GameManager.Instance != null)
		{
			GameManager.Instance.AudioManager.PlayOneShot(_CrashSound);
		}
		// The intro part stays visible only for a part that did not crash.
		if (m_IntroAnimationPart != null)
		{
			m_IntroAnimationPart.SetActive(!isCrashed);
		}
	}
}
