/*
 * Creates a screen-sized render texture with a 24-bit depth buffer at start, shows it in this
 * object's RawImage, and makes the character camera draw into it.
 */
using UnityEngine;
using UnityEngine.UI;


public class CharacterRenderTextureHandler : MonoBehaviour
{

    [SerializeField]
    private Camera m_CharacterCamera;

    // Use this for initialization
    private void Start()
    {
        RawImage renderImage = GetComponent<RawImage>();
        RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        renderImage.texture = renderTexture;
        m_CharacterCamera.targetTexture = renderTexture;
    }
}
