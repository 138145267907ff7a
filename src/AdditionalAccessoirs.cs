using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using static WardrobeSelector;

/// <summary>
/// This class is used to manage accessories that are separate from the body of the character.
/// </summary>
public class AdditionalAccessoirs : MonoBehaviour
{
    [SerializeField]
    private WoodieCharacterController character;
    [SerializeField]
    private GameObject accessoirePrefab;
    [SerializeField]
    private Transform accessoireAnchor;
    [SerializeField]
    private RuntimeAnimatorController accessoireAnimator;
    [SerializeField]
    private Slot slot;
    [SerializeField]
    private Costumes costume;

    private GameObject instance;
    private IAccessoire accessoire;

    private void Awake()
    {
        // Any property change on the character re-checks visibility; this handler is never
        // removed.
        character.PropertyChanged += CheckAccessoire;
    }

    // Use this for initialization
    void Start ()
    {
        CheckAccessoire();
    }

    /// <summary>
    /// The accessory shows only while this exact costume sits in the configured slot.
    /// </summary>
    private void CheckAccessoire()
    {
        if(character.m_CurrentlyEquippedCostumes.ContainsKey(slot) && character.m_CurrentlyEquippedCostumes[slot] == costume)
        {
            ShowAccessoire();
        }
        else
        {
            HideAccessoire();
        }
    }

    private void CheckAccessoire(object sender, PropertyChangedEventArgs e)
    {
        CheckAccessoire();
    }

    /// <summary>
    /// Activates the instance of the accessoire that is being used by this controller.
    /// </summary>
    private void ShowAccessoire()
    {
        // The instance is created lazily on first show and then only toggled, never destroyed
        // here.
        if(instance == null)
        {
            InstantiateAccessory();
        }
        else
        {
            instance.SetActive(true);
        }
    }

    /// <summary>
    /// Disables the instance of the accessoire that is being used by this controller.
    /// </summary>
    private void HideAccessoire()
    {
        if(instance != null)
        {
            instance.SetActive(false);
        }
    }

    /// <summary>
    /// Instantiates the assigned accessoire prefab and set values.
    /// </summary>
    private void InstantiateAccessory()
    {
        instance = Instantiate(accessoirePrefab, accessoireAnchor);
        instance.SetActive(true);

        accessoire = instance.GetComponent<IAccessoire>();
        if (accessoire != null)
        {
            accessoire.SetAnimator(accessoireAnimator);
            // The character's layer number goes into SetSortingLayer.
            accessoire.SetSortingLayer(character.gameObject.layer);
            // The fixed order of 100 is meant to draw the accessory above the character's parts on
            // that layer.
            accessoire.SetSortingOrder(100);
        }
        else
        {
            Debug.LogError("Prefab does not implement the IAccessoire interface.");
        }
    }

    /// <summary>
    /// An unknown layer name makes NameToLayer return -1, and assigning that to go.layer fails.
    /// </summary>
    private void SetLayerRecursively(GameObject go, string layer)
    {
        go.layer = LayerMask.NameToLayer(layer);

        if (go.transform.childCount > 0)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Transform child = go.transform.GetChild(i);
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }
}
