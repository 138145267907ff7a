/*
 * Cycles one costume slot of the selected character through a list of costume keys.
 * DressUpController calls FillSelection with a character and its costume list; the keys are built
 * with standard first, the saved choice is restored from PlayerPrefs, and Init applies it without
 * effects. Buttons call IncreaseSelection and DecreaseSelection, and DressUpController routes
 * swipes to HandleSwipe. Both paths wrap around the list and apply the result through
 * SetSelection, which dresses the controller's selected character, briefly locks the selector
 * buttons and spawns that character's pixie dust effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WardrobeSelector : MonoBehaviour
{
    public enum Slot
    {
        hat,
        acc,
        body
    }

    public enum Costumes
    {
        standard,
        naked,
        firstmate,
        swashbuckler,
        grandadmiral,
        raggamuffin
    }

    [SerializeField]
    private int m_CurrentSelection;

    /// <summary>
    /// Costume keys built by DressUpController.GenerateCostumeString; m_CurrentSelection indexes
    /// into this list.
    /// </summary>
    List<string> m_Selection = new List<string>();

    [SerializeField]
    private Slot m_Slot;

    WoodieCharacterController m_Character;

    [SerializeField]
    private float m_SwipeThreshold = 100;


    public GameObject m_FreddiePixxyDust;
    public GameObject m_BonniePixxyDust;
    public GameObject m_KittyPixxyDust;
    public GameObject m_DoodiePixxyDust;

    private Costumes _CurrentCostume;

    public Costumes m_CurrentCostume
    {
        get { return _CurrentCostume; }
        private set
        {
            _CurrentCostume = value;
        }
    }

    [SerializeField] private Collider2D m_SwipeArea;

    /// <summary>
    /// Rebuilds the key list for the given character. For frd in the hat slot with [firstmate,
    /// swashbuckler], the list becomes frd_hat_standard, frd_hat_firstmate, frd_hat_swashbuckler.
    /// </summary>
    public void FillSelection(WoodieCharacterController character, List<Costumes> selection)
    {
        m_Selection.Clear();
        m_Character = character;

        var _BatchString = new List<string>();
        for (int i = 0; i < selection.Count; i++)
        {
            _BatchString.Add(DressUpController.GenerateCostumeString(character.m_Character, m_Slot, selection[i]));
        }

        m_Selection.Add(DressUpController.GenerateCostumeString(m_Character.m_Character, m_Slot, Costumes.standard));
        m_Selection.AddRange(_BatchString);
        m_CurrentSelection = 0;
        // Compares the PlayerPrefs string under <character>_<slot> with every key. The last match
        // wins, and with no match the index stays 0, the standard costume.
        for (int i = 0; i < m_Selection.Count; i++)
        {
            if (m_Selection[i] == PlayerPrefs.GetString(m_Character.m_Character.ToString() + "_" + m_Slot.ToString()))
            {
                m_CurrentSelection = i;
            }
        }

        Init();
    }

    /// <summary>
    /// Both branches apply the current key with init set, so filling a selection neither spawns
    /// pixie dust nor locks buttons.
    /// </summary>
    public void Init()
    {
        // With only standard available the buttons are hidden; with more they are shown again.
        if (m_Selection.Count <= 1)
        {
            var buttons = GetComponentsInChildren<Button>();
            foreach (var button in buttons)
            {
                button.gameObject.SetActive(false);
            }
            SetSelection(true);
        }
        else
        {
            // The true argument includes inactive buttons, so buttons hidden by an earlier fill
            // are found and activated.
            foreach (var button in GetComponentsInChildren<Button>(true))
            {
                button.gameObject.SetActive(true);
            }
            SetSelection(true);
        }
    }

    /// <summary>
    /// With 3 keys, index 2 wraps to 0; DecreaseSelection likewise wraps 0 to 2.
    /// </summary>
    public void IncreaseSelection()
    {
        if (m_CurrentSelection + 1 < m_Selection.Count)
        {
            m_CurrentSelection = m_CurrentSelection + 1;
        }
        else
        {
            m_CurrentSelection = 0;
        }

        SetSelection(false);
    }

    public void DecreaseSelection()
    {
        if (m_CurrentSelection - 1 < 0)
        {
            m_CurrentSelection = m_Selection.Count - 1;
        }
        else
        {
            m_CurrentSelection = m_CurrentSelection - 1;
        }
        SetSelection(false);
    }


    void SetSelection(bool init = false)
    {
        // An empty list returns before any indexing; this also covers DecreaseSelection setting
        // the index to -1 on an empty list.
        if (m_Selection.Count == 0)
            return;

        string _Selection = m_Selection[m_CurrentSelection];

        // Prefers the controller registered on GameManager and falls back to the nearest
        // DressUpController among the parents when no GameManager exists.
        DressUpController _DressUpController = null;
        if (GameManager.Instance != null)
        {
            _DressUpController = GameManager.Instance.m_DressUpController;
        }
        else
        {
            _DressUpController = transform.GetComponentInParent<DressUpController>();
        }

        _DressUpController.m_SelectedCharacter.SetDressable(_Selection, m_Slot, init);

        _DressUpController.DisableButtons(init);

        // Spawns the selected character's pixie dust prefab under this selector and destroys it
        // after 2 seconds; a character without a case gets no effect.
        if (!init)
        {
            GameObject _PixxyDust = null;
            switch (_DressUpController.m_SelectedCharacter.m_Character)
            {
                case WoodieCharacterController.Character.frd:
                    _PixxyDust = m_FreddiePixxyDust;
                    break;
                case WoodieCharacterController.Character.bon:
                    _PixxyDust = m_BonniePixxyDust;
                    break;
                case WoodieCharacterController.Character.kty:
                    _PixxyDust = m_KittyPixxyDust;
                    break;
                case WoodieCharacterController.Character.doo:
                    _PixxyDust = m_DoodiePixxyDust;
                    break;
                default:
                    break;
            }

            if (_PixxyDust != null)
                Destroy(Instantiate(_PixxyDust, transform), 2f);
        }

    }

    /// <summary>
    /// The two checks are separate. With a threshold of 100, a delta x of 150 advances, -120 goes
    /// back, and 50 does nothing.
    /// </summary>
    internal void HandleSwipe(Vector2 swipeDelta)
    {
        if (swipeDelta.x >= m_SwipeThreshold)
        {
            IncreaseSelection();
        }
        if (swipeDelta.x <= -m_SwipeThreshold)
        {
            DecreaseSelection();
        }
    }
}
