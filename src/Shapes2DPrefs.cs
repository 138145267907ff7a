/*
 * Asset holding a single pixels-per-unit setting, which defaults to 100.
 */
using UnityEngine;

public class Shapes2DPrefs : ScriptableObject
{
    public float pixelsPerUnit = 100f;
}
