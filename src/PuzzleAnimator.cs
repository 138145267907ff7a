/*
 * Deactivates its own GameObject when HitWater is called.
 */
using UnityEngine;

public class PuzzleAnimator : MonoBehaviour
{
	[SerializeField]
	private PuzzleAnimationController _PuzzleAnimationController;
	
	public void HitWater()
	{
		gameObject.SetActive(false);
	}
}
