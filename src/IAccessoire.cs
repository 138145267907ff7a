using UnityEngine;

/// <summary>
/// An accessory that AdditionalAccessoirs shows beside a dressed-up character.
/// </summary>
public interface IAccessoire
{
    void SetAnimator(RuntimeAnimatorController controller);
    void SetSortingLayer(int layer);
    void SetSortingOrder(int order);
}
