/*
 * Plays a character's reactions to puzzle events, where each Reaction pairs an animator trigger
 * with a sound. Right, Wrong and Victory set CAN_EXIT_IDLE before the reaction so the animator can
 * leave idle; Crash does not. The animator is looked up among the children in Awake, so reactions
 * can only run after Awake.
 */
using UnityEngine;

public class PuzzleCharacterController : MonoBehaviour, IPuzzleCharacter
{
	private Animator _Animator;
	[SerializeField]
	private Reaction crashReaction;
	[SerializeField]
	private Reaction rightGuessReaction;
	[SerializeField]
	private Reaction wrongGuessReaction;
	[SerializeField]
	private Reaction victoryReaction;

	private void Awake()
	{
		_Animator = GetComponentInChildren<Animator>();
	}

	public void Crash()
	{
		crashReaction.Show(_Animator);
	}

	public void Right()
	{
		_Animator.SetTrigger("CAN_EXIT_IDLE");
		rightGuessReaction.Show(_Animator);
	}

	public void Wrong()
	{
		_Animator.SetTrigger("CAN_EXIT_IDLE");
		wrongGuessReaction.Show(_Animator);
	}

	public void Victory()
	{
		_Animator.SetTrigger("CAN_EXIT_IDLE");
		victoryReaction.Show(_Animator);
	}

	[System.Serializable]
	private class Reaction
	{
		[SerializeField]
		private AudioManager.Sound sound = AudioManager.Sound.None;
		[SerializeField]
		private string trigger;

		public void Show(Animator animator)
		{
			// The trigger is set only when the name is non-empty; the sound still plays whenever a
			// GameManager exists.
			if (trigger != string.Empty)
			{
				animator.SetTrigger(trigger);
			}
			if (GameManager.Instance != null)
			{
				GameManager.Instance.AudioManager.PlayOneShot(sound);
			}
		}
	}
}
