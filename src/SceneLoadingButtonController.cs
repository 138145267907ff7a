/*
 * When the Button on the same object is clicked, shows the loading screen and then loads the named
 * scene; an empty name only logs a warning. OnDestroy removes all listeners from the button,
 * including any that other components added.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SceneLoadingButtonController : MonoBehaviour
{
    [Tooltip("Name of the scene to load, but without prefix")]
    public string sceneToLoad = string.Empty;


	private void Awake()
	{
        GetComponent<Button>().onClick.AddListener(() =>{
            if(!string.IsNullOrEmpty(sceneToLoad)){
                GameManager.Instance.LoadingScreenManager.ShowLoadingScreen(false, null);
                GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, sceneToLoad);
            } else {
                Debug.LogWarning("Scene name is empty in " + gameObject.name);
            }
        });
	}

	private void OnDestroy()
	{
        GetComponent<Button>().onClick.RemoveAllListeners();
	}
}
