using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldMapElement : MonoBehaviour
{
    [SerializeField]
    private WorldMapController.Minigames _SceneToLoad;
    private WorldMapController _WorldMapController;

    [SerializeField]
    private float _LoadingDelay;

    List<Animator> _Animators = new List<Animator>();
    [SerializeField]
    private bool _AllowInBuild = true;
    private bool _Loading;

    private void Awake()
    {
        // Cached once and includes this object's own Animator. Children added later get no LOAD
        // trigger.
        _Animators.AddRange(GetComponentsInChildren<Animator>());
    }

    /// <summary>
    /// The public interface to start loading the next scene
    /// </summary>
    public void LoadScene()
    {
        // Ignore the tap if this element is not allowed in the build, or is already loading
        if (!_AllowInBuild || _Loading)
        {
            return;
        }
        _Loading = true;

        // Starts the actual loading process
        StartCoroutine(CoLoadScene());
    }

    /// <summary>
    /// Actual loading process in the GameManager instance
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoLoadScene()
    {
        // Play loading animation
        foreach (Animator animator in _Animators)
        {
            animator.SetTrigger("LOAD");
        }

        // Just to wait until the animation should be done
        yield return new WaitForSeconds(_LoadingDelay);

        // Load the correlating minigame scene, but with the GameManager instance, in case it was not there already
        // If so, just load the minigame scene as we want it to be
        if(GameManager.Instance != null)
        {
            // Scene names come from the enum name, e.g. Minigames.Cannon gives "Sc_Game_Cannon".
            // Renaming either side breaks loading.
            GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, "Sc_Game_" + _SceneToLoad.ToString());
        }
        else
        {
            SceneManager.LoadScene("Sc_Game_" + _SceneToLoad.ToString());
        }
    }
}
