/*
 * Base class for touch-driven MonoBehaviours. While enabled, it forwards Lean Touch's global
 * finger events to empty virtual hooks that subclasses override. It also provides shared helpers
 * for clip lengths, returning to the world-map scene, and raycasting 2D colliders through a
 * perspective camera. Subclasses that override OnEnable or OnDisable must call the base versions,
 * or the hooks never fire or stay subscribed after disable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Lean.Touch;

public class BaseController : MonoBehaviour
{
    protected virtual void OnEnable()
    {
        LeanTouch.OnFingerDown += OnFingerDown;
        LeanTouch.OnFingerDrag += OnFingerDrag;
        LeanTouch.OnFingerUp += OnFingerUp;
        LeanTouch.OnFingerTap += OnFingerTap;
        LeanTouch.OnFingerSwipe += OnFingerSwipe;
    }

    protected virtual void OnDisable()
    {
        // Unsubscribing here stops a disabled or destroyed controller from still receiving the
        // static Lean Touch events.
        LeanTouch.OnFingerDown -= OnFingerDown;
        LeanTouch.OnFingerDrag -= OnFingerDrag;
        LeanTouch.OnFingerUp -= OnFingerUp;
        LeanTouch.OnFingerTap -= OnFingerTap;
        LeanTouch.OnFingerSwipe -= OnFingerSwipe;
    }

    protected virtual void OnFingerDrag(LeanFinger finger)
    {

    }

    protected virtual void OnFingerDown(LeanFinger finger)
    {
    }

    protected virtual void OnFingerUp(LeanFinger finger)
    {

    }

    protected virtual void OnFingerTap(LeanFinger finger)
    {

    }

    protected virtual void OnFingerSwipe(LeanFinger finger)
    {

    }

    // Utility

    public static float GetAnimationLength(Animator anim, string name = "")
    {
        // Returns 0 for a null Animator. With no name, it reads the first clip playing on layer 0.
        // With a name, it prefers clips whose name matches exactly and, only if that yields 0,
        // falls back to names containing the text. Neither loop breaks, so when several clips
        // match, the last one in the controller's clip list wins.
        if (anim == null)
            return 0;

        AnimationClip[] clips = anim.runtimeAnimatorController.animationClips;
        float animLength = 0;

        if (String.IsNullOrEmpty(name))
        {
            if (anim.GetCurrentAnimatorClipInfo(0).Length == 0)
                return 0;
            AnimationClip clip = anim.GetCurrentAnimatorClipInfo(0)[0].clip;

            if (clip != null)
            {
                animLength = clip.length;
                Debug.Log("Animation:" + clip.name + ":" + animLength);
            }
        }
        else
        {
            for (int i = 0; i < clips.Length; i++)
            {
                if (clips[i].name == name)
                {
                    AnimationClip clip = clips[i];
                    if (clip != null)
                    {
                        animLength = clip.length;
                        Debug.Log("Animation:" + clip.name + ":" + animLength);
                    }
                }
            }
            // A matching clip of zero length also triggers this substring pass.
            if (animLength == 0)
            {
                for (int i = 0; i < clips.Length; i++)
                {
                    if (clips[i].name.Contains(name))
                    {
                        AnimationClip clip = clips[i];
                        if (clip != null)
                        {
                            animLength = clip.length;
                            Debug.Log("Animation:" + clip.name + ":" + animLength);
                        }
                    }
                }
            }
        }

        return animLength;
    }

    public void GoToMainMenu()
    {
        if (GameManager.Instance != null)
            GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, "Sc_Menu_Worldmap");
        else
            SceneManager.LoadScene("Sc_Menu_Worldmap");
    }

    public static bool PerspectiveRayCast2D(Vector2 screenPos, out RaycastHit2D hit, int layerMask = -1)
    {
        var ray = Camera.main.ScreenPointToRay(screenPos);
        var hit2d = Physics2D.GetRayIntersection(ray, Mathf.Infinity, layerMask);
        // A hit is discarded when the screen point is over GUI, and the default mask of -1 tests
        // every layer.
        hit = hit2d.collider != null && !LeanTouch.PointOverGui(screenPos)
            ? hit2d
            : new RaycastHit2D();
        return hit.collider != null;
    }
}
