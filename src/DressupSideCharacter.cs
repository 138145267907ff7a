/*
 * Adapts a side character to IAccessoire. Awake caches the first child MeshRenderer and Animator,
 * and the setters use those fields, so the setters must not be called before Awake.
 * SetSortingLayer assigns the GameObject layer, by number or by name, to this object and every
 * descendant. SetSortingOrder sets the mesh's sorting order.
 */
using UnityEngine;

public class DressupSideCharacter : MonoBehaviour, IAccessoire
{
    MeshRenderer mesh;
    Animator animator;

    private void Awake()
    {
        mesh = GetComponentInChildren<MeshRenderer>();
        animator = GetComponentInChildren<Animator>();
    }

    public void SetAnimator(RuntimeAnimatorController controller)
    {
        animator.runtimeAnimatorController = controller;
    }

    public void SetSortingLayer(int layer)
    {
        SetLayerRecursively(gameObject, layer);
    }

    public void SetSortingOrder(int order)
    {
        mesh.sortingOrder = order;
    }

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

    void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;

        if (go.transform.childCount > 0)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                var child = go.transform.GetChild(i);
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }

    public void SetSortingLayer(string layer)
    {
        SetLayerRecursively(gameObject, layer);
    }
}
