/*
 * Loads the Sc_Menu_Worldmap scene through the GameManager's scene loading manager.
 */
using UnityEngine;

public class PlayButtonScript : MonoBehaviour
{
    public void StartGame()
    {
        GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, "Sc_Menu_Worldmap");
    }
}
