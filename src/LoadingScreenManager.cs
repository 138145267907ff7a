/*
 * Fades every Image under this object in or out by changing only its alpha. The images are
 * collected once in Awake, so any added later are not affected. Show and Hide either set alpha at
 * once or tween it over 0.5 seconds through HandleImage. Only Show takes a completion action,
 * which runs immediately when instant or when the tween ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Pixelplacement;
using System.Collections.Generic;

public class LoadingScreenManager : MonoBehaviour
{
    [SerializeField]
    private Canvas m_LoadingScreen;

    private List<Image> m_Images;

    private void Awake()
    {
        m_Images = new List<Image>(GetComponentsInChildren<Image>());
    }

    public void ShowLoadingScreen(bool instant = false, System.Action action = null)
    {
        if (instant)
        {
            foreach (Image img in m_Images)
            {
                Color color = img.color;
                color.a = 1.0f;
                img.color = color;
            }

            action?.Invoke();
        }
        else
        {
            // The tween runs from 0 to 1 with no delay and no loop, and action is passed as its
            // completion callback.
            Tween.Value(0, 1, HandleImage, 0.5f, 0, Tween.EaseInOut, Tween.LoopType.None, null, action);
        }
    }

    public void HideLoadingScreen(bool instant = false)
    {
        if (instant)
        {
            foreach (Image img in m_Images)
            {
                Color color = img.color;
                color.a = 0.0f;
                img.color = color;
            }
		}
        else
        {
            Tween.Value(1, 0, HandleImage, 0.5f, 0, Tween.EaseInOut);
        }
	}

    private void HandleImage(float value)
    {
        foreach (Image img in m_Images)
        {
            Color color = img.color;
            color.a = value;
            img.color = color;
        }
    }
}
