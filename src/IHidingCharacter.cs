using UnityEngine;

/// <summary>
/// A character that can hide in a HidingSpot: the pig or a side animal.
/// </summary>
public interface IHidingCharacter
{
    GameObject gameObject { get; }
    Transform transform { get; }
    void Appear();
    bool Disappear(out float duration);
}
