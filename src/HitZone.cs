/*
 * Marks a target point with success and particle flags; position and rotation follow its transform
 * live.
 */
using UnityEngine;

public class HitZone : MonoBehaviour
{
    public bool success;
    public bool ignoreParticles;
    [HideInInspector] public Vector3 position { get { return transform.position; } }
    [HideInInspector] public Quaternion rotation { get { return transform.rotation; } }
}
