/*
 * Singleton that tracks which GUI frame is current and shows the background close button while one
 * is set. Frames call SetCurrentFrame when they show, which hides the previous frame.
 * HideCurrentFrame hides the current frame and the close button. SetVisible shows or hides the
 * whole canvas through its CanvasGroup alpha and interactability.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIController : Singleton<GUIController>{
	public Frames frames;

	public Camera debugCamera;

	public GUIFrame CurrentFrame {get; private set;}
	public Canvas Canvas { get; private set; }

	public Button backgroundCloseButton;

	public Transform anchorCloseButtonBackground;
	public Transform anchorCloseButtonForeground;
	public Transform anchorWindows;
	public Transform anchorDimFrame;

	void Awake(){
		Canvas = GetComponent<Canvas>();
        backgroundCloseButton.gameObject.SetActive(false);

		SetVisible(true);
	}

    public void HideCurrentFrame(){
        if(CurrentFrame != null)
            CurrentFrame.Hide();
        CurrentFrame = null;

        backgroundCloseButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the current frame. The current frame will be hidden completely.
    /// </summary>
    /// <param name="newFrame">New frame.</param>
	internal void SetCurrentFrame(GUIFrame newFrame){
		// A null newFrame leaves the old frame shown, but it still replaces CurrentFrame and
		// enables the close button.
		if(newFrame != null){
            if(CurrentFrame != null){
                CurrentFrame.Hide();
            }
		}


        backgroundCloseButton.gameObject.SetActive(true);

        CurrentFrame = newFrame;
	}

	public void SetVisible(bool v){

		GetComponent<CanvasGroup>().alpha = v ? 1 : 0;
		GetComponent<CanvasGroup>().interactable = v;
	}
}

[System.Serializable]
public class Frames
{
	public GUIFrame dimFrame;
}
