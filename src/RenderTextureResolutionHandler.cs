/*
 * Resizes the overlay render texture to the current screen size once, on Awake.
 */
using UnityEngine;

public class RenderTextureResolutionHandler : MonoBehaviour {

    [SerializeField]
    private RenderTexture _OverlayTexture;

    void Awake()
    {
        _OverlayTexture.width = Screen.width;
        _OverlayTexture.height = Screen.height;
    }

}
