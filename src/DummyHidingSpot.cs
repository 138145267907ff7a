/*
 * Holds one sound choice for a hiding spot, defaulting to None.
 */
using UnityEngine;

public class DummyHidingSpot : MonoBehaviour
{
    public AudioManager.Sound m_DummySound = AudioManager.Sound.None;
}
