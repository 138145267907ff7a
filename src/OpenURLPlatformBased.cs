using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Button))]
public class OpenURLPlatformBased : MonoBehaviour
{
    public string urlLocaKeyAndroid = string.Empty;
    public string urlLocaKeyIOS = string.Empty;

    private Button button;

    void Awake()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        button.onClick.AddListener(OnButtonClicked);

        LocalizationManager.InitializeIfNeeded();
    }

    private void OnDestroy()
    {
        button.onClick.RemoveListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        string url = "http://www.studio.example/";
#if UNITY_IOS
        url = LocalizationManager.GetTermTranslation(urlLocaKeyIOS);
#else
        url = LocalizationManager.GetTermTranslation(urlLocaKeyAndroid);
#endif
        if (url != null && url != "")
        {
            Application.OpenURL(url);
        }
    }
}
