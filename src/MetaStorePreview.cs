/*
 * A preview card for one store entry. Its property setters push each value straight into its UI
 * element, and the download button opens the stored URL. SetMetaStoreData must run before either
 * more-info button is used: it stores the shared detail view and wires both buttons to open it
 * with this card's data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MetaStorePreview : MonoBehaviour {
    [SerializeField]
    private Image _AppIcon;
    private Sprite _IconSprite;
    public Sprite m_IconSprite
    {
        get
        {
            return _IconSprite;
        }
        set
        {
            _IconSprite = value;
            // The sprite is shown as soon as it is set; no other code refreshes the image.
            _AppIcon.sprite = _IconSprite;
        }
    }

    [SerializeField]
    private Text _Title;
    private string _TitleText;
    public string m_TitleText
    {
        get
        {
            return _TitleText;
        }
        set
        {
            _TitleText = value;
            _Title.text = _TitleText;
        }
    }

    public List<Text> _ButtonTexts = new List<Text>();

    [SerializeField]
    private Button _MoreInfoButton;

    [SerializeField]
    private Button _MoreInfoImageButton;

    private MetaStoreData _MetaStoreData;
    private MetaStoreDetailView _MetaStoreDetailView;

    /// <summary>
    /// Both more-info buttons are rebound on each call, so calling this again replaces the earlier
    /// wiring rather than adding to it.
    /// </summary>
    public void SetMetaStoreData(MetaStoreData msd, MetaStoreDetailView msdv)
    {
        _MetaStoreData = msd;
        _MetaStoreDetailView = msdv;
        _MoreInfoButton.onClick.RemoveAllListeners();
        // The lambda captures the msd parameter, so each button keeps the data it was given when
        // this method was called.
        _MoreInfoButton.onClick.AddListener(() => OpenDetailPage(msd));

        _MoreInfoImageButton.onClick.RemoveAllListeners();
        _MoreInfoImageButton.onClick.AddListener(() => OpenDetailPage(msd));
    }

    [SerializeField]
    private Button _DownloadButton;

    private string _StoreURL;
    public string m_StoreURL
    {
        get
        {
            return _StoreURL;
        }
        set
        {
            _StoreURL = value;     
            _DownloadButton.onClick.RemoveAllListeners();
            // The URL is read when the button is clicked, so a later assignment changes the target
            // even with this listener left in place.
            _DownloadButton.onClick.AddListener(() => OpenStorePage(_StoreURL));
        }
    }

    public void OpenDetailPage(MetaStoreData msd)
    {
        // The view is activated before its data is set, because the data setter starts a
        // coroutine, and Unity cannot start coroutines on an inactive GameObject.
        _MetaStoreDetailView.gameObject.SetActive(true);
        _MetaStoreDetailView.m_MetaStoreData = msd;
    }

    public void OpenStorePage(string url)
    {
        // A null or empty URL is ignored.
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
}
