/*
 * Sets up the world map scene and routes taps on it. On wake it registers itself with the game
 * manager and starts the map music if a manager exists. It then enables whichever of two cameras
 * fits the screen and keeps that camera's animator. Taps from the base controller are ray cast
 * against the Worldmap layer and passed to the hit element, which loads its minigame.
 */
using System;
using UnityEngine;

public class WorldMapController : BaseController
{
    public enum Minigames { Cannon, DressUp, HideAndSeek, Puzzle, Soundboard };

    /// <summary>
    /// Camera
    /// </summary>
    [SerializeField, Header("Camera")]
    GameObject _WideScreenCamera;
    [SerializeField]
    GameObject _4_3_Camera;

    private Animator _CameraAnimator;
    private WoodieCharacterController[] characters;

    private void Awake()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.m_WorldMapController = this;

            GameManager.Instance.AudioManager.PlayMusic(AudioManager.Music.WorldMapMusic);
        }

        // ratio 4:3 = 1.3333...
        Boolean isWideScreen = Math.Abs((float)Screen.width / Screen.height - 4f / 3f) >= 0.1f;

        // Wide means the aspect ratio is at least 0.1 from 4:3: 1920x1080 gives 1.78 and picks the
        // wide camera, and 1024x768 gives 1.33 and picks the 4:3 one.
        _WideScreenCamera.SetActive(isWideScreen);
        _4_3_Camera.SetActive(!isWideScreen);

        _CameraAnimator = isWideScreen ?  _WideScreenCamera.GetComponentInChildren<Animator>() : _4_3_Camera.GetComponentInChildren<Animator>();

        characters = FindObjectsOfType<WoodieCharacterController>();
    }

    /// <summary>
    /// Ray cast to find worldmap element at clicked position and load the correlating scene
    /// </summary>
    /// <param name="finger"></param>
    protected override void OnFingerTap(Lean.Touch.LeanFinger finger)
    {
        if (PerspectiveRayCast2D(finger.ScreenPosition, out RaycastHit2D rayHit, 1 << LayerMask.NameToLayer("Worldmap")))
        {
            WorldMapElement element = rayHit.collider.GetComponent<WorldMapElement>();
            if(element != null)
            {
                element.LoadScene();
            }
        }
    }

    public void LoadScene(string scene)
    {
        GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, scene);
    }

    public void BackToStartScreen()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SceneLoadingManager.LoadSceneByName(false, "Sc_Menu_Main");
        }
    }
}
