/*
 * Runs the dress-up scene. Tapping a character in the selection group selects it, fills the three
 * wardrobe selectors with that character's costume list, and zooms the camera and the character
 * in; Back zooms out again. The zoom, swipe and selector paths share three pieces of state: the
 * selected character, the character array found in Awake, and the per-character costume table
 * built by FillCharacterSets. A finger-down on a selector stores it, so the next swipe goes to
 * that selector once. On zoom-out, PlayerPrefs keys ending in _dirty set the spotlights, and when
 * every character's flag is 1 they start a group dance that clears the flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Pixelplacement;
using System;

public class DressUpController : BaseController {

    [Header("Dress Sets")]
    public List<WardrobeSelector.Costumes> m_GeneralSets = new List<WardrobeSelector.Costumes>();
    public List<WardrobeSelector.Costumes> m_FreddieSets = new List<WardrobeSelector.Costumes>();
    public List<WardrobeSelector.Costumes> m_BonnieSets = new List<WardrobeSelector.Costumes>();
    public List<WardrobeSelector.Costumes> m_KittySets = new List<WardrobeSelector.Costumes>();
    public List<WardrobeSelector.Costumes> m_DoodieSets = new List<WardrobeSelector.Costumes>();

    /// <summary>
    /// Built once in Awake by FillCharacterSets. Each character's list holds its own sets followed
    /// by m_GeneralSets. SelectCharacter looks a list up by the character's m_Character value.
    /// </summary>
    public Dictionary<WoodieCharacterController.Character, List<WardrobeSelector.Costumes>>
        m_CharacterSets = new Dictionary<WoodieCharacterController.Character, List<WardrobeSelector.Costumes>>();

    public WardrobeSelector m_HatSelector;
    public WardrobeSelector m_AccessorySelector;
    public WardrobeSelector m_BodySelector;

    [HideInInspector]
	private WoodieCharacterController _SelectedCharacter;

    /// <summary>
    /// Setting a non-null character plays that character's name sound when a GameManager exists.
    /// The field is assigned in every case, so setting null (as Awake and the zoom-out completion
    /// do) makes no sound.
    /// </summary>
    public WoodieCharacterController m_SelectedCharacter
    {
        get
        {
            return _SelectedCharacter;
        }
        private set
        {
            if (GameManager.Instance != null && value != null)
            {

                switch (value.m_Character)
                {
                    case WoodieCharacterController.Character.frd:
                        GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.NameFreddy);
                        break;
                    case WoodieCharacterController.Character.bon:
                        GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.NameBonnie);
                        break;
                    case WoodieCharacterController.Character.kty:
                        GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.NameKitty);
                        break;
                    case WoodieCharacterController.Character.doo:
                        GameManager.Instance.AudioManager.PlayOneShot(AudioManager.Sound.NameDoody);
                        break;
                }

        
            }
            _SelectedCharacter = value;
        }
    }

    public GameObject m_CharacterSelection;
    /// <summary>
    /// Filled in Awake from the children of m_CharacterSelection. Used to toggle spotlights and
    /// colliders for all characters during zooms and to start the group dance.
    /// </summary>
    private WoodieCharacterController[] m_Characters;
    public GameObject m_ClothingRack;
    public GameObject m_BackButton;
    public GameObject m_Vignette;

    [Header("Transition Settings")]
    public float m_ButtonDisableDelay;
    public Transform m_TargetTransform;
    public Transform m_TargetTransform4_3;
    public float m_TargetScale = 1f;
    /// <summary>
    /// The parent the selected character had before ZoomIn moved it under the target; ZoomOut
    /// restores it and tweens the character back to that parent's position.
    /// </summary>
    Transform m_OriginalCharacterTransform;
    public Animator m_CameraAnimator;

    public Animator m_chestMirrorAnimator;

    float m_InitialScale;

    /// <summary>
    /// The selector under the last finger-down. The next swipe uses it and then clears it, so a
    /// swipe only reaches the selector it started on.
    /// </summary>
    private WardrobeSelector m_SwipeSelector;

    //hack passung animation evenst
    [HideInInspector]
    public UnityEvent OnCharacterAnimationFinished = new UnityEvent();


    #region character image and debug settings
    [SerializeField]
    private UnityEngine.UI.RawImage m_CharacterImage;

    [Header("Editor Debug Settings")]
    public bool m_ResetPlayerPrefs;

    #endregion
    #region unity event functions
    /// <summary>
    /// Registers with GameManager first so WardrobeSelector can find this controller through it. It
    /// then resets character materials, starts the music and builds the costume table.
    /// </summary>
    private void Awake()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.m_DressUpController = this;
        }
        m_SelectedCharacter = null;

        m_Characters = m_CharacterSelection.GetComponentsInChildren<WoodieCharacterController>();
        //reset the charactr sharedMaterials shader color channels offset, 
        foreach (var character in m_Characters)
        {
            var renderer = character.GetComponentInChildren<Renderer>();
            var materials = renderer.sharedMaterials;
            foreach (var material in materials)
            {
                // Sets the shader's _Alpha property to 1 on every material of each character's
                // first child Renderer, so characters start fully opaque.
                material.SetFloat("_Alpha", 1);
            }
            renderer.materials = materials;
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.PlayMusic(AudioManager.Music.DressUpMusic);
        }

        FillCharacterSets();

        HandleRenderTextures();
    }

    /// <summary>
    /// On leaving the scene, restores _Alpha to 1 on every character material and stops ambient
    /// audio.
    /// </summary>
    void OnDestroy()
    {
        //reset the charactr sharedMaterials shader color channels offset, 
        foreach (var character in m_Characters)
        {
            var renderer = character.GetComponentInChildren<Renderer>();
            var materials = renderer.sharedMaterials;
            foreach (var material in materials)
            {
                material.SetFloat("_Alpha", 1);
            }
            renderer.materials = materials;
        }


        if (GameManager.Instance != null)
        {
            GameManager.Instance.AudioManager.StopAmbient(true);
        }
    }

    /// <summary>
    /// Each list holds the character's own sets first, then the general ones. For example,
    /// m_FreddieSets [firstmate] and m_GeneralSets [swashbuckler] give frd [firstmate,
    /// swashbuckler], and WardrobeSelector later puts standard in front. Dictionary.Add throws on a
    /// repeated key, so this method runs only once, from Awake.
    /// </summary>
    void FillCharacterSets()
    {
        m_CharacterSets.Add(WoodieCharacterController.Character.frd, new List<WardrobeSelector.Costumes>());
        m_CharacterSets[WoodieCharacterController.Character.frd].AddRange(m_FreddieSets);
        m_CharacterSets[WoodieCharacterController.Character.frd].AddRange(m_GeneralSets);


        m_CharacterSets.Add(WoodieCharacterController.Character.bon, new List<WardrobeSelector.Costumes>());
        m_CharacterSets[WoodieCharacterController.Character.bon].AddRange(m_BonnieSets);
        m_CharacterSets[WoodieCharacterController.Character.bon].AddRange(m_GeneralSets);


        m_CharacterSets.Add(WoodieCharacterController.Character.kty, new List<WardrobeSelector.Costumes>());
        m_CharacterSets[WoodieCharacterController.Character.kty].AddRange(m_KittySets);
        m_CharacterSets[WoodieCharacterController.Character.kty].AddRange(m_GeneralSets);


        m_CharacterSets.Add(WoodieCharacterController.Character.doo, new List<WardrobeSelector.Costumes>());
        m_CharacterSets[WoodieCharacterController.Character.doo].AddRange(m_DoodieSets);
        m_CharacterSets[WoodieCharacterController.Character.doo].AddRange(m_GeneralSets);
    }

    public void Back()
    {
        ZoomOut();
    }

    #endregion

    #region event stuff
    /// <summary>
    /// Casts a 3D ray up to 1000 units from the main camera. A hit on a character selects it and
    /// ends the handling; otherwise the hit object's parent is checked for a WardrobeSelector to
    /// receive the next swipe.
    /// </summary>
    protected override void OnFingerDown(Lean.Touch.LeanFinger finger)
    {
        RaycastHit _Hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(finger.ScreenPosition), out _Hit, 1000))
        {
            var _Character = _Hit.collider.gameObject.GetComponent<WoodieCharacterController>();
            if (_Character != null)
            {
                SelectCharacter(_Character);
                return;
            }

            var _Selector = _Hit.transform.parent.GetComponent<WardrobeSelector>();
            if (_Selector != null)
            {
                m_SwipeSelector = _Selector;
            }
        }
    }

    /// <summary>
    /// Passes the swipe delta to the selector captured on finger-down, then forgets that selector.
    /// </summary>
    protected override void OnFingerSwipe(Lean.Touch.LeanFinger finger)
    {
        if (m_SwipeSelector != null)
        {
            m_SwipeSelector.HandleSwipe(finger.SwipeDelta);
            m_SwipeSelector = null;
        }
    }

    void SelectCharacter(WoodieCharacterController character)
    {
        // Assigned before the selectors are filled, because WardrobeSelector.SetSelection dresses
        // the controller's m_SelectedCharacter; ZoomIn also relies on it.
        m_SelectedCharacter = character;
        m_HatSelector.FillSelection(character, m_CharacterSets[character.m_Character]);
        m_AccessorySelector.FillSelection(character, m_CharacterSets[character.m_Character]);
        m_BodySelector.FillSelection(character, m_CharacterSets[character.m_Character]);
        ZoomIn();
    }

    // Drives the chest mirror animator too.
    public void ZoomIn()
    {
        m_CameraAnimator.SetTrigger("zoomIn");
        m_chestMirrorAnimator.SetTrigger("mirror_zoomIn");
        m_chestMirrorAnimator.GetComponentInChildren<ChestController>().ChangeChestState(true);
        m_SelectedCharacter.StartCoroutine(m_SelectedCharacter.CoStartCharacterAnimationDelayed("WAVE"));

        // Picks the 4:3 target when the aspect ratio is within 0.2 of 4/3. For example, 1024x768
        // gives 1.333, a difference of 0, so m_TargetTransform4_3 is used; 1920x1080 gives 1.778,
        // a difference of 0.444, so m_TargetTransform is used.
        Transform _Target = Math.Abs((float)Screen.width / Screen.height - 4f / 3f) <= 0.2f ? m_TargetTransform4_3 : m_TargetTransform;

        // Reparenting keeps the world position, so the tweens below move the character from where
        // it stood to the target position.
        m_OriginalCharacterTransform = m_SelectedCharacter.transform.parent;
        m_SelectedCharacter.transform.SetParent(_Target, true);
        // The rack is lined up horizontally with the target, keeps its own height and is placed at
        // z = 0.
        m_ClothingRack.transform.position = new Vector3(_Target.position.x, m_ClothingRack.transform.position.y, 0);


        // The first zoom-in activates the vignette object. After that it stays active and is
        // replayed through its Activate trigger, which pairs with ZoomOut's Deactivate trigger.
        if (!m_Vignette.activeSelf)
        {
            m_Vignette.SetActive(true);
        }
        else
        {
            m_Vignette.GetComponent<Animator>().SetTrigger("Activate");
        }

        // The position and scale tweens both last the cam_zoomIn length returned by
        // GetAnimationLength, so the character arrives together with the camera.
        Pixelplacement.Tween.Position(m_SelectedCharacter.transform,
            m_SelectedCharacter.transform.position,
            _Target.position, GetAnimationLength(m_CameraAnimator, "cam_zoomIn"), 0, Pixelplacement.Tween.EaseInOut);
        // The start callback moves the character to the Default layer and turns all spotlights
        // off; the completion callback shows the clothing rack and back button.
        Pixelplacement.Tween.LocalScale(m_SelectedCharacter.transform,
            m_SelectedCharacter.transform.localScale, new Vector3(m_TargetScale, m_TargetScale, m_TargetScale),
            GetAnimationLength(m_CameraAnimator, "cam_zoomIn"), 0, Pixelplacement.Tween.EaseInOut, Pixelplacement.Tween.LoopType.None,
            () =>
            {
                //Set shaders to sorting
                SetLayerRecursively(m_SelectedCharacter.gameObject, "Default");
                foreach (var character in m_Characters)
                {
                    character.SetSpotlight(false);
                }

            },
            () =>
            {
                m_ClothingRack.SetActive(true);
                m_BackButton.SetActive(true);
            });

        Color _Color = Color.white;


        // Fades the overlay image out in half the zoom time; its start callback disables every
        // character collider at once, so no other character can be picked while zooming.
        Pixelplacement.Tween.Value(1, 0, (float value) =>
        {
            _Color.a = value;
            m_CharacterImage.color = _Color;
        }, GetAnimationLength(m_CameraAnimator, "cam_zoomIn") / 2, 0, Pixelplacement.Tween.EaseInOut, Pixelplacement.Tween.LoopType.None, () =>
        {
            //disable buttons
            foreach (var character in m_Characters)
            {
                character.GetComponent<Collider>().enabled = false;
            }
        });
    }

    // Drives the chest mirror animator too.
    public void ZoomOut()
    {

        // Undoes ZoomIn. It reads m_SelectedCharacter throughout, and only the scale tween's
        // completion clears it.
        m_CameraAnimator.SetTrigger("zoomOut");
        m_chestMirrorAnimator.SetTrigger("mirror_zoomOut");
        m_chestMirrorAnimator.GetComponentInChildren<ChestController>().ChangeChestState(false);
        m_CharacterSelection.SetActive(true);
        m_ClothingRack.SetActive(false);
        m_Vignette.GetComponent<Animator>().SetTrigger("Deactivate");

        // Returning to the stored parent before tweening, with world position kept, lets the
        // position tween head for that parent's position.
        m_SelectedCharacter.transform.SetParent(m_OriginalCharacterTransform, true);
        m_SelectedCharacter.StartCoroutine(m_SelectedCharacter.CoStartCharacterAnimationDelayed("BACK"));

        Pixelplacement.Tween.Position(m_SelectedCharacter.transform,
            m_SelectedCharacter.transform.position,
            m_OriginalCharacterTransform.position, GetAnimationLength(m_CameraAnimator, "cam_zoomOut"), 0, Pixelplacement.Tween.EaseInOut);
        Pixelplacement.Tween.LocalScale(m_SelectedCharacter.transform, m_SelectedCharacter.transform.localScale, Vector3.one,
            GetAnimationLength(m_CameraAnimator, "cam_zoomOut"), 0, Pixelplacement.Tween.EaseInOut, onStart:
            () =>
            {
                m_ClothingRack.SetActive(false);
                m_BackButton.SetActive(false);

                foreach (var character in m_Characters)
                {
                    // Spotlights come back on for characters whose PlayerPrefs key
                    // <character>_dirty is 1; a missing key reads as 0.
                    character.SetSpotlight(PlayerPrefs.GetInt(character.m_Character.ToString() + "_dirty") == 1);
                }
            },
            onComplete: () =>
            {
                // Completion puts the character back on the Character layer, clears the selection
                // without a name sound, re-enables every collider and then checks for the dance.
                SetLayerRecursively(m_SelectedCharacter.gameObject, "Character");
                m_SelectedCharacter = null;
                //enable buttons
                foreach (var character in m_Characters)
                {
                    character.GetComponent<Collider>().enabled = true;
                }
                CheckForDance();
            });

        Color _Color = Color.white;


        // Fades the overlay image back to opaque over a third of the cam_zoomIn length.
        Pixelplacement.Tween.Value(0, 1, (float value) =>
        {
            _Color.a = value;
            m_CharacterImage.color = _Color;
        }, GetAnimationLength(m_CameraAnimator, "cam_zoomIn") / 3, 0, Pixelplacement.Tween.EaseInOut, Pixelplacement.Tween.LoopType.None);

    }


    /// <summary>
    /// Does nothing during an initial selection. On user changes it locks every button of all three
    /// selectors for m_ButtonDisableDelay seconds.
    /// </summary>
    public void DisableButtons(bool init = false)
    {
        if (!init)
        {
            StartCoroutine(SetButtons(m_HatSelector));
            StartCoroutine(SetButtons(m_AccessorySelector));
            StartCoroutine(SetButtons(m_BodySelector));
        }
    }

    /// <summary>
    /// Keeps the button array found at the start, so the same buttons are re-enabled after the
    /// wait.
    /// </summary>
    private IEnumerator SetButtons(WardrobeSelector ws)
    {
        var buttons = ws.GetComponentsInChildren<UnityEngine.UI.Button>();
        foreach (var button in buttons)
        {
            button.interactable = false;
        }

        yield return new WaitForSeconds(m_ButtonDisableDelay);

        foreach (var button in buttons)
        {
            button.interactable = true;
        }
    }

    /// <summary>
    /// Works depth-first: assigns the named layer to the object, then recurses into each child.
    /// </summary>
    void SetLayerRecursively(GameObject go, string layer)
    {
        go.layer = LayerMask.NameToLayer(layer);

        if (go.transform.childCount > 0)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                var child = go.transform.GetChild(i);
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }

    /// <summary>
    /// Builds the costume key as character_slot_costume; for example, kty, hat and firstmate give
    /// kty_hat_firstmate. The enum overload below just converts the slot to its name.
    /// </summary>
    public static string GenerateCostumeString(WoodieCharacterController.Character character, string slot, WardrobeSelector.Costumes costumes = WardrobeSelector.Costumes.standard)
    {
        return character.ToString() + "_" + slot + "_" + costumes.ToString();
    }

    public static string GenerateCostumeString(WoodieCharacterController.Character character, WardrobeSelector.Slot slot, WardrobeSelector.Costumes costumes = WardrobeSelector.Costumes.standard)
    {
        return GenerateCostumeString(character, slot.ToString(), costumes);
    }

    private void CheckForDance()
    {


        bool _AllDirty = true;
        // Enum.GetValues covers every Character value, so each one needs a _dirty flag of 1; a
        // single missing or 0 flag stops the dance.
        foreach (WoodieCharacterController.Character character in Enum.GetValues(
            typeof(WoodieCharacterController.Character)))
        {
            var dirty = PlayerPrefs.GetInt(character.ToString() + "_dirty");
            _AllDirty &= (dirty == 1);
        }

        if (_AllDirty)
        {
            // Every character in the scene starts the delayed DANCE animation, has its flag reset
            // to 0 and its spotlight turned off, so the dance fires once for each full set of
            // flags.
            foreach (var character in m_Characters)
            {
                character.StartCoroutine(character.CoStartCharacterAnimationDelayed("DANCE"));
                PlayerPrefs.SetInt(character.m_Character.ToString() + "_dirty", 0);
                character.SetSpotlight(false);
            }
        }
    }

    #endregion

    [SerializeField]
    private Camera _OverlayCamera;
    /// <summary>
    /// Resizes the overlay camera's target texture to the current screen size in pixels; called
    /// once from Awake.
    /// </summary>
    private void HandleRenderTextures()
    {
        _OverlayCamera.targetTexture.width = Screen.width;
        _OverlayCamera.targetTexture.height = Screen.height;
    }
}
