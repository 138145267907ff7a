/*
 * Window that lists other apps from server data. Awake requests translations and applies them to
 * fixed texts by object name. LoadMetaStoreImages clears old previews, drops the current app,
 * sorts by position and starts a coroutine. The coroutine builds one preview per entry,
 * downloading background and icon sprites into per-id dictionaries while a loading screen shows.
 * Hide resets listed objects and destroys the previews.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GUIFrameWindowMetastore : GUIFrameWindow
{
    /// <summary>
    /// On Hide, objects in this list are activated and those in the next list deactivated.
    /// </summary>
    [Header ("Reset Objects")]
    [SerializeField]
    private List<GameObject> m_ActiveObjects = new List<GameObject>();
    [SerializeField]
    private List<GameObject> m_InactiveObjects = new List<GameObject>();
    [SerializeField]
    private MetaStoreDetailView _DetailView;
    [SerializeField]
    private GameObject _PreviewPrefab;
    [SerializeField]
    private Transform _PreviewContainer;
    [SerializeField]
    private GameObject _LoadingScreen;

    private Dictionary<int, Sprite> _BackgroundDict;
    private Dictionary<int, Sprite> _AppIconDict;
    private List<MetaStorePreview> _MetaStorePreviewItems = new List<MetaStorePreview>();

    private Dictionary<string, string> _Translations = new Dictionary<string, string>();

    [SerializeField]
    private List<Text> _FixedTexts = new List<Text>();
    /// <summary>
    /// Entries whose id equals this value are removed before previews are built.
    /// </summary>
    [SerializeField]
    private int _CurrentAppID = -1;

     public override void Awake()
     {
         base.Awake();

        new ServerRequest<Translation[]>("translations")
        {
            positiveAction = delegate (Translation[] translations) {
                foreach (var t in translations)
                {
                    // Dictionary.Add throws on a repeated key, so a duplicate key in the response
                    // stops the loop there.
                    _Translations.Add(t.key, t.value);
                }

                foreach (var t in _FixedTexts)
                {
                    // Each fixed Text is matched by its GameObject name, not by its current text;
                    // unmatched texts keep their content.
                    if (_Translations.ContainsKey(t.name))
                    {
                        t.text = _Translations[t.name];
                    }
                }
            },
            negativeAction = delegate (ServerResponse a) {
                Debug.LogError("The meta store is currently offline :(");
            }
        }.Send();
     }

    public override void Hide()
    {
        foreach (var go in m_ActiveObjects)
        {
            go.SetActive(true);
        }

        foreach (var go in m_InactiveObjects)
        {
            go.SetActive(false);
        }

        ClearMetaStore();

        base.Hide();
    }

    public override void Show()
    {
        base.Show();
    }

    public void LoadMetaStoreImages(MetaStoreData[] msd)
    {
        ClearMetaStore();

        _BackgroundDict = new Dictionary<int, Sprite>();
        _AppIconDict = new Dictionary<int, Sprite>();

        List<MetaStoreData> data = new List<MetaStoreData>(msd);
        // Removing at i and then decrementing i re-checks the element that shifted into slot i, so
        // matches next to each other are all removed. Example: ids [5, 7, 7, 3] with current id 7
        // become [5, 3].
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].id == _CurrentAppID)
            {
                data.RemoveAt(i);
                i--;
            }
        }

        // OrderBy is a stable sort, so entries with equal position keep their server order.
        data = data.OrderBy(x => x.position).ToList();

        StartCoroutine(CoPopulateMetaStore(data));
    }

    private void ClearMetaStore()
    {
        foreach (var item in _MetaStorePreviewItems)
        {
            Destroy(item.gameObject);
        }
        _MetaStorePreviewItems.Clear();
    }

    IEnumerator CoPopulateMetaStore(List<MetaStoreData> metaStoreList)
    {
        _LoadingScreen.SetActive(true);
        foreach (var msd in metaStoreList)
        {
            // Waiting on each nested coroutine loads the entries one after another. Previews
            // therefore appear in sorted order, and the loading screen stays up until the last
            // icon is done.
            yield return StartCoroutine(CoLoadMetaStoreImages(msd));
        }
        _LoadingScreen.SetActive(false);
    }

    IEnumerator CoLoadMetaStoreImages(MetaStoreData m)
    {
        // If the prefab has no MetaStorePreview, the images are still downloaded, but no preview
        // gets them.
        MetaStorePreview preview = GameObject.Instantiate(_PreviewPrefab, _PreviewContainer).GetComponent<MetaStorePreview>();
        if (preview != null)
        {
            _MetaStorePreviewItems.Add(preview);
            preview.m_TitleText = m.title;
            preview.SetMetaStoreData(m, _DetailView);
            preview.m_StoreURL = m.url_google;

            foreach (var t in preview._ButtonTexts)
            {
                if (_Translations.ContainsKey(t.name))
                {
                    t.text = _Translations[t.name];
                }
            }
        }
        
        WWW www = new WWW(m.bg_image);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // The sprite covers the whole texture with its pivot at the bottom-left corner, (0,
            // 0).
            // Each read of www.texture makes a new texture, so it is read once.
            var texture = www.texture;
            var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0));

            if (sprite != null)
            {
                // When two entries share an id, the later sprite replaces the earlier one, keeping
                // one sprite per id.
                if (!_BackgroundDict.ContainsKey(m.id))
                {
                    _BackgroundDict.Add(m.id, sprite);
                }
                else
                {
                    _BackgroundDict[m.id] = sprite;
                }
            }
            else
            {
                Debug.LogError("Couldn't load " + m.title + " background image.");
            }
        }
        else
        {
            Debug.LogError(www.error);
        }
        www.Dispose();

        WWW www2 = new WWW(m.icon);
        yield return www2;
        if (string.IsNullOrEmpty(www2.error))
        {
            var texture = www2.texture;
            var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0));

            if (sprite != null)
            {
                if (!_AppIconDict.ContainsKey(m.id))
                {
                    _AppIconDict.Add(m.id, sprite);
                }
                else
                {
                    _AppIconDict[m.id] = sprite;
                }
            }
            else
            {
                Debug.LogError("Couldn't load " + m.title + " background image.");
            }
        }
        else
        {
            Debug.LogError(www2.error);
        }
        www2.Dispose();

        // Only the icon is handed to the preview, after its download finishes; the background
        // sprite stays in its dictionary.
        if (preview != null && _AppIconDict.ContainsKey(m.id))
        {
            preview.m_IconSprite = _AppIconDict[m.id];
        }
    }
}
