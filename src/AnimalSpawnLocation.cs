/*
 * Serializable per-animal entry that HidingSpot.SetSideCharacter looks up by animal type to spawn,
 * place, time and layer a hiding side character.
 */
using UnityEngine;

[System.Serializable]
public class AnimalSpawnLocation
{
    public GlobalAttributes.Animals m_Animal;
    public GameObject m_AnimalPrefab;
    public Transform m_SpawnLocationStart;
    public Transform m_SpawnLocationEnd;
    public int m_OrderInLayer;
    /// <summary>
    /// Passed to SetTimings as waitBeforeDisappear, the pause used before the return tween when
    /// m_ShouldDisappear is false.
    /// </summary>
    public float m_DeactivationDelay;
    public bool m_ShouldDisappear;
    [ConditionalHide("m_ShouldDisappear", false)]
    public float m_DisappearDuration;
}
