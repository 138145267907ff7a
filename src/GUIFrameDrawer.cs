/*
 * Frame that makes itself the GUIController's current frame before showing; its other overrides
 * only call the base versions.
 */
using UnityEngine;

public class GUIFrameDrawer: GUIFrame {

	public override void Awake ()
	{
        base.Awake();
    }

    public override void Show ()
    {
		Singleton<GUIController>.Instance.SetCurrentFrame( this );
		base.Show();
	}

    public override void Hide(){
		base.Hide();
	}

	public override void HideInstant(){
		base.HideInstant();
	}
}
