/*
 * Modal window frame. Show makes it the current frame and shows the shared dim frame behind it,
 * and Hide hides the dim frame after the window. Both skip the controller when no instance exists.
 */
using UnityEngine;

public class GUIFrameWindow : GUIFrame {

    public override void Show ()
    {
		if(Singleton<GUIController>.Instance != null){
			Singleton<GUIController>.Instance.SetCurrentFrame( this );
			Singleton<GUIController>.Instance.frames.dimFrame.Show();
		}

		base.Show();
	}

	public override void Hide(){
		base.Hide();

		if(Singleton<GUIController>.Instance != null){
			Singleton<GUIController>.Instance.frames.dimFrame.Hide();
		}
	}

	public override void HideInstant(){
		base.HideInstant();
	}
}
