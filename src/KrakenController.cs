/*
 * Drives a kraken's animator through an intro, an idle loop that switches between closed and open
 * mouth, and eating, angry or victory reactions. Awake registers the controller for cannon timing
 * events, which arrive through Notify and start or resume the idle coroutine. TryFeeding stops
 * that coroutine and picks EATING if the mouth was open, ANGRY otherwise. A second coroutine fires
 * blink triggers at random intervals, but only while the mouth is closed. KrakenTimings supplies
 * the random wait lengths.
 */
using System;
using System.Collections;
using TimingEvents;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public partial class KrakenTimings
{
	[SerializeField]
	private Vector2 blinkVariance, openMouthVariance, closedMouthVariant;
	[SerializeField]
	private float blinkConstant = 3.5f;
	/// <summary>
	/// Example with the defaults: 3.5 plus a value between -0.5 and 0.5 gives a wait of 3 to 4
	/// seconds, drawn anew on each read.
	/// </summary>
	public float BlinkDuration { get { return blinkConstant + Random.Range(blinkVariance.x, blinkVariance.y); } }
	[SerializeField, Space]
	private float openMouthDuration = 2f;
	/// <summary>
	/// With the defaults, an open mouth lasts 1 to 3 seconds and a closed mouth 2 to 4 seconds.
	/// </summary>
	public float OpenMouthDuration {get {return openMouthDuration + Random.Range(openMouthVariance.x, openMouthVariance.y); } }
	[SerializeField, Space]
	private float closedMouthDuration = 3f;
	public float CloseMouthDuration { get { return closedMouthDuration + Random.Range(closedMouthVariant.x, closedMouthVariant.y); } }
	[Space]
	public float eatingDuration = 2f;
	public float angryDuration = 2f;

	/// <summary>
	/// Sets the default variance ranges; values saved in the inspector replace them when Unity
	/// deserializes the component.
	/// </summary>
	public KrakenTimings()
	{
		blinkVariance = new Vector2(-0.5f, 0.5f);
		openMouthVariance = new Vector2(-1f, 1f);
		closedMouthVariant = new Vector2(-1f, 1f);
	}
}

public class KrakenController : MonoBehaviour, ITimingEventListener<CannonTimingEvent>
{
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private CannonHits cannonHits;

	[SerializeField, Space]
	private KrakenTimings krakenTimings;

	private bool gameRunning = false;

	private Coroutine idleKrakenBehaviour;

	public enum Krakenstate
	{
		MOUTH_OPEN,
		MOUTH_CLOSED,
		EATING,
		ANGRY
	}

	/// <summary>
	/// MOUTH_CLOSED is the only listed state, so the kraken blinks only with a closed mouth.
	/// </summary>
	readonly Krakenstate[] allowBlinking = new Krakenstate[] { Krakenstate.MOUTH_CLOSED };

	bool IsAllowedToBlink { get { return Array.IndexOf(allowBlinking, _CurrentKrakenstate) > -1; } }

	private Krakenstate _CurrentKrakenstate;
	public Krakenstate CurrentKrakenstate
	{
		get
		{
			return _CurrentKrakenstate;
		}
		// Every state change also updates BLINK_ALLOW, so the animator's blink permission follows
		// the new state.
		set
		{
			_CurrentKrakenstate = value;
			if (IsAllowedToBlink)
			{
				animator.SetBool("BLINK_ALLOW", true);
			}
			else
			{
				animator.SetBool("BLINK_ALLOW", false);
			}
		}
	}

	public HitZone HitZone {
		get {
			if (CurrentKrakenstate == Krakenstate.EATING)
			{
				return cannonHits.mouth;
			}
			else
			{
				// Outside EATING, reading this property has a side effect: it draws a body index
				// from 0 to BodyCount minus 1 and writes it to HIT_RND, so the animator plays the
				// matching hit.
				int hitIndex = UnityEngine.Random.Range(0, cannonHits.BodyCount);
				animator.SetInteger("HIT_RND", hitIndex);
				return cannonHits.body[hitIndex];
			}
		}
	}

	void Awake()
	{
		TimingEventExtensions.RegisterToAll<CannonTimingEvent>(this);
	}

	void OnDestroy()
	{
		TimingEventExtensions.UnregisterFromAll<CannonTimingEvent>(this);
	}

	void Start()
	{
		gameRunning = true;
		animator.SetTrigger("INTRO");
		// The blink coroutine runs from here on and this class never stops it; the idle loop waits
		// for IntroFinished.
		StartCoroutine(Co_HandleBlinking());
	}
	
	public void Notify(CannonTimingEvent timing)
	{
		switch (timing)
		{
			case CannonTimingEvent.StartAngry:
				animator.SetTrigger("ANGRY");
				break;
			case CannonTimingEvent.StartEating:
				animator.SetTrigger("EATING");
				break;
			case CannonTimingEvent.AngryFinished:
			// Both finished events resume idling; ResumeIdleAnimation uses the current state to
			// choose how the mouth closes.
			case CannonTimingEvent.EatingFinished:
				ResumeIdleAnimation();
				break;
			case CannonTimingEvent.IntroFinished:
				StartIdleBehaviour();
				break;
			case CannonTimingEvent.Victory:
				Victory();
				break;
			default:
				break;
		}
	}

	private void StartIdleBehaviour()
	{
		animator.SetBool("INTRO_FINISHED", true);
		// Passing true makes the first close use the MOUTH_CLOSED trigger rather than
		// MOUTH_DO_CLOSE; the handle is kept so TryFeeding and Victory can stop the loop.
		idleKrakenBehaviour = StartCoroutine(Co_IdleBehaviour(true));
	}

	IEnumerator Co_HandleBlinking()
	{
		while (true)
		{
			yield return new WaitForSeconds(krakenTimings.BlinkDuration);
			if (IsAllowedToBlink)
			{
				animator.SetTrigger("BLINK");
			}
		}
	}

	private void ResumeIdleAnimation()
	{
		if (gameRunning)
		{
			// An angry kraken returns with the direct MOUTH_CLOSED trigger, while an eating one
			// plays MOUTH_DO_CLOSE.
			var skipIntro = CurrentKrakenstate == Krakenstate.ANGRY;
			idleKrakenBehaviour = StartCoroutine(Co_IdleBehaviour(skipIntro));
		}
	}

	IEnumerator Co_IdleBehaviour(bool skipIntroAnimation)
	{
		// OpenMouth and CloseMouth set the new state before returning their wait, so each pass
		// flips the state and then waits: closed, open, closed and so on, until the coroutine is
		// stopped.
		yield return CloseMouth(skipIntroAnimation);
		while (CurrentKrakenstate == Krakenstate.MOUTH_OPEN || CurrentKrakenstate == Krakenstate.MOUTH_CLOSED)
		{
			switch (CurrentKrakenstate)
			{
				case Krakenstate.MOUTH_OPEN:
					yield return CloseMouth();
					break;
				case Krakenstate.MOUTH_CLOSED:
					yield return OpenMouth();
					break;
				default:
					break;
			}
		}
	}

	public void TryFeeding()
	{
		// The handle is set only once the intro has finished, so feeding before that changes
		// nothing.
		if (idleKrakenBehaviour != null)
		{
			StopCoroutine(idleKrakenBehaviour);
			// Feeding while the mouth is open counts as eating; in any other state the kraken gets
			// angry.
			CurrentKrakenstate = CurrentKrakenstate == Krakenstate.MOUTH_OPEN ? Krakenstate.EATING : Krakenstate.ANGRY;
		}
	}

	private WaitForSeconds OpenMouth(bool skipIntroAnimation = false)
	{
		CurrentKrakenstate = Krakenstate.MOUTH_OPEN;
		string triggerName = skipIntroAnimation ? "MOUTH_OPEN" : "MOUTH_DO_OPEN";
		animator.SetTrigger(triggerName);
		// The wait is returned rather than yielded, so the calling coroutine does the waiting.
		return new WaitForSeconds(krakenTimings.OpenMouthDuration);
	}

	private WaitForSeconds CloseMouth(bool skipIntroAnimation = false)
	{
		CurrentKrakenstate = Krakenstate.MOUTH_CLOSED;
		string triggerName = skipIntroAnimation ? "MOUTH_CLOSED" : "MOUTH_DO_CLOSE";
		animator.SetTrigger(triggerName);
		return new WaitForSeconds(krakenTimings.CloseMouthDuration);
	}

	public void Victory()
	{
		if (idleKrakenBehaviour != null)
		{
			StopCoroutine(idleKrakenBehaviour);
		}
		animator.SetTrigger("VICTORY");
		// With gameRunning cleared, later finished events no longer restart the idle loop.
		gameRunning = false;
	}
}
