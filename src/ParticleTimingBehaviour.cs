/*
 * Plays a particle effect at the moment TimingBehaviour picks. On the first state entry it
 * instantiates the prefab under a scene object found by name and caches the ParticleSystem. Later
 * executions replay that cached system instead of spawning a new one.
 */
using UnityEngine;

class ParticleTimingBehaviour : TimingBehaviour
{
	[SerializeField]
	[Tooltip("Prefab gameobject with a particle effect")]
	private GameObject particleEffect;

	[SerializeField]
	private string anchorName;
	
	private ParticleSystem particle;
	private GameObject anchor;

	/// <summary>
	/// If first time, spawn particle object.
	/// </summary>
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The base call resets the timer and the play flag, so it must run before the early
		// return. Without it, Execute would not fire again on re-entry.
		base.OnStateEnter(animator, stateInfo, layerIndex);

		if (particle) return;

		GameObject particleObject = Instantiate(particleEffect);
		
		anchor = GameObject.Find(anchorName);
		particleObject.transform.parent = anchor.transform;
		particleObject.transform.position = anchor.transform.position;
	
		particle = particleObject.GetComponentInChildren<ParticleSystem>();
	}

	/// <summary>
	/// Play particle effect.
	/// </summary>
	protected override void Execute()
	{
		// Does nothing when the prefab has no ParticleSystem in its hierarchy.
		if (particle) particle.Play();
	}
}
