/*
 * Fills a store detail panel from one MetaStoreData entry. Assigning the data property writes the
 * title and description at once and rebinds the download button to the entry's Google URL. It also
 * starts a coroutine that downloads the background image, then the icon image, one after the
 * other. The container stays hidden until both requests finish, whether they succeed or fail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MetaStoreDetailView : MonoBehaviour {

    [SerializeField]
    private Image _BackgroundImage;
    [SerializeField]
    private Image _IconImage;
    [SerializeField]
    private Text _TitleText;
    [SerializeField]
    private Text _DescriptionText;
    [SerializeField]
    private Button _DownloadButton;

    private MetaStoreData _MetaStoreData;

    public MetaStoreData m_MetaStoreData
    {
        get
        {
            return _MetaStoreData;
        }
        set
        {
            _MetaStoreData = value;
            // The coroutine starts before the texts are set, so the texts appear right away while
            // the images are still loading.
            StartCoroutine(CoLoadMetaStoreImages(_MetaStoreData));
            _TitleText.text = _MetaStoreData.title;
            _DescriptionText.text = _MetaStoreData.description;
            // Clearing the listeners first means that assigning new data again leaves one
            // listener, not a growing stack of them.
            _DownloadButton.onClick.RemoveAllListeners();
            // The lambda reads the field when the button is clicked, so it opens the URL of the
            // most recently assigned entry.
            _DownloadButton.onClick.AddListener(() => OpenStorePage(_MetaStoreData.url_google));
        }
    }

    [SerializeField]
    private GameObject _Container;

    IEnumerator CoLoadMetaStoreImages(MetaStoreData m)
    {
        // The container is hidden here and shown again only at the end, after both downloads, so
        // the panel never appears half loaded.
        _Container.SetActive(false);
        WWW www = new WWW(m.bg_image);
        // The coroutine pauses here until the request completes; a non-empty error string marks a
        // failure.
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // Pivot (0,0) is the bottom-left corner.
            // Each read of www.texture makes a new texture, so it is read once.
            Texture2D texture = www.texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            if (sprite != null)
            {
                _BackgroundImage.sprite = sprite;
            }
            else
                Debug.LogError("Couldn't load " + m.title + " background image.");
        }
        else
            Debug.LogError(www.error);
        // Disposing releases the finished request before the second download begins.
        www.Dispose();

        WWW www2 = new WWW(m.icon);
        yield return www2;
        if (string.IsNullOrEmpty(www2.error))
        {
            Texture2D texture2 = www2.texture;
            // Uses the same full-texture rectangle and bottom-left pivot as the background image.
            Sprite sprite2 = Sprite.Create(texture2, new Rect(0, 0, texture2.width, texture2.height), new Vector2(0, 0));
            if (sprite2 != null)
            {
                _IconImage.sprite = sprite2;
            }
            else
                Debug.LogError("Couldn't load " + m.title + " background image.");
        }
        else
            Debug.LogError(www2.error);
        www2.Dispose();

        // This runs even when one or both downloads failed, so the panel can appear with whatever
        // sprites it had before.
        _Container.SetActive(true);

    }

    public void OpenStorePage(string url)
    {
        // A null or empty URL is ignored, so an entry without a store link does nothing when
        // clicked.
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

}
