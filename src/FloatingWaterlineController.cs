/*
 * Exposes the waterline sprite's sorting order and fires the HINT trigger on the first Animator
 * found on this object or its children.
 */
using UnityEngine;
using TimingEvents;

public class FloatingWaterlineController : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer waterline;

    private Animator hintAnimator;

    public int SortingOrder => waterline.sortingOrder;

    private void Awake()
    {
        hintAnimator = GetComponentInChildren<Animator>();
    }

    public void ShowHint() 
    {
		hintAnimator.SetTrigger("HINT");
	}

    public void StopHint()
    {
    }

}
