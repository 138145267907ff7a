/*
 * GoToWorldmap loads the world map scene through the GameManager's scene loader.
 */
using UnityEngine;

public class GoToMainMenu : MonoBehaviour
{
	public void GoToWorldmap(){
        GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, "Sc_Menu_Worldmap");
	}
}
