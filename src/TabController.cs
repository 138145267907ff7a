/*
 * One settings tab. SetActive sets whether its content CanvasGroup takes input and raycasts, tints
 * the tab image, and sets the ACTIVE bool on all three animators. The content object itself is
 * never deactivated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TabController
{
    public Button tabButton;
    public Image tabImage;
    public GameObject contents;

    public Animator circleAnimator;
    public Animator tabAnimator;
    public Animator contentAreaAnimator;

    public void SetActive(bool flag, Color color)
    {
        var canvasGroup = contents.GetComponent<CanvasGroup>();
        canvasGroup.interactable = flag;
        canvasGroup.blocksRaycasts = flag;
        tabImage.color = color;
        contentAreaAnimator.SetBool("ACTIVE", flag);
        circleAnimator.SetBool("ACTIVE", flag);
        tabAnimator.SetBool("ACTIVE", flag);
    }
}
