/*
 * Opens a chosen window frame when the Button on the same object is clicked; Awake adds the
 * listener and OnDestroy removes it again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonShowFrameController : MonoBehaviour
{
    public GUIFrameWindow frameToOpen;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }

    void OnButtonClicked()
    {
        frameToOpen.Show();
    }

    void OnDestroy()
    {
        GetComponent<Button>().onClick.RemoveListener(OnButtonClicked);
    }
}
