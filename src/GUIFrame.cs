/*
 * Base class for UI frames whose content lives under a child CanvasGroup. Show activates that
 * content and sets SHOW on each animator. Hide clears SHOW and, when animators exist, waits in a
 * coroutine for a CLOSING state to end before deactivating; HideInstant deactivates at once.
 * IsShown guards Show and Hide, so repeated calls do nothing and the events fire once per change.
 * Start stretches the content and applies showAtStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class GUIFrame : MonoBehaviour{
    public CanvasGroup CanvasGroup { get; private set; }

    public List<Animator> animators;

	public bool showAtStart;
    private bool _isShown;

    public event Action OnFrameShow;
    public event Action OnFrameHide;

    public bool IsShown {
        get { return _isShown; }
        private set { _isShown = value; }
    }

    public virtual void Awake()
    {
        // The true argument also finds a CanvasGroup on inactive children, which hidden frames
        // have.
        CanvasGroup = GetComponentInChildren<CanvasGroup>(true);
    }

    public bool IsAnimationPlaying(){
        if (animators != null && animators.Count > 0){
            foreach (var animator in animators)
            {
                // Returns true as soon as one layer-0 animator is not in a transition and its
                // current state has not reached its end (normalizedTime below 1). With no
                // animators it returns false.
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f && !animator.IsInTransition(0))
                {
                    // animator is still active
                    return true;
                }
            }
        }

		return false;
    }

	public virtual void Start(){
		if(CanvasGroup != null){
			var rect = CanvasGroup.GetComponent<RectTransform>();
			// Zeroing both offsets sizes the content to exactly its anchor area.
			rect.offsetMin = rect.offsetMax = Vector2.zero;
		} else {
			Debug.LogError("No Canvas Group found in children of " + gameObject.name);
		}

		if(showAtStart){
			Show();
		} else {
			HideInstant();
		}
	}

    public virtual void Show(){
		if(!IsShown){
			IsShown = true;
            // Listeners run before the content is activated and before any animator gets SHOW.
            if (OnFrameShow != null)
            {
                OnFrameShow();
            }

            CanvasGroup.gameObject.SetActive(true);
			CanvasGroup.interactable = true;
            foreach (var animator in animators)
            {
                if (animator.isInitialized)
                {
                    animator.SetBool("SHOW", true);
                }
                else
                {
                    Debug.LogWarning("Animator is not initialized");
                }
            }
        }
	}

	public virtual void ToggleShowHide(){
		if(IsShown){
			Hide();
		} else {
			Show();
		}
	}

	/// <summary>
	/// Deactivates right away without waiting for a closing animation, which is what Start uses for
	/// frames hidden at start; the content is deactivated even when the frame was never shown.
	/// </summary>
	public virtual void HideInstant(){
		if(IsShown){
			IsShown = false;
            if (OnFrameHide != null)
            {
                OnFrameHide();
            }
            if (animators != null)
            {
                foreach (var animator in animators)
                {
                    if (animator != null)
                    {
                        animator.SetBool("SHOW", false);
                    }
                }
            }
        }

        if (CanvasGroup != null)
            CanvasGroup.gameObject.SetActive(false);            
    }

    public virtual void Hide(){
		if(IsShown){
			IsShown = false;
            if (OnFrameHide != null)
            {
                OnFrameHide();
            }

            if (animators != null && animators.Count > 0){
                // Only the first initialized animator drives the delayed deactivation; the others
                // only have SHOW cleared. If no animator is initialized, the content stays active.
                bool started = false;

                foreach(Animator a in animators){
                    if (a.isInitialized)
                    {
                        a.SetBool("SHOW", false);
                        if (!started)
                        {
                            StartCoroutine(DisableCanvasGroupDelayed(a));
                            started = true;
                        }
                    }
                }
            }
            else if (CanvasGroup != null)
            {
                CanvasGroup.gameObject.SetActive(false);
            }			
		}
	}

    /// <summary>
    /// Makes the content non-interactive at once, then checks once per frame. The loop ends when
    /// the animator, out of transition, is past the end of a state named CLOSING, or when a later
    /// Show sets SHOW again. Only the first case deactivates the content. While the content is
    /// inactive neither check runs, so the loop keeps waiting.
    /// </summary>
    private IEnumerator DisableCanvasGroupDelayed(Animator a)
    {
        CanvasGroup.interactable = false;

        bool closedStateReached = false;
        bool stillWantToClose = true;
        while (!closedStateReached && stillWantToClose)
        {
            if (CanvasGroup.gameObject.activeSelf)
            {
                if (!a.IsInTransition(0))
                {
                    closedStateReached = (a.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f ) 
                        ? a.GetCurrentAnimatorStateInfo(0).IsName("CLOSING") : false;
                }

                stillWantToClose = !a.GetBool("SHOW");
            }

            yield return new WaitForEndOfFrame();
        }

        if (stillWantToClose)
        {
            CanvasGroup.gameObject.SetActive(false);
        }
    }
}
