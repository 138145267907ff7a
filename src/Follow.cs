/*
 * After other updates in each frame, including in edit mode, places this object at the target's
 * position plus the offset.
 */
using UnityEngine;


[ExecuteInEditMode]
public partial class Follow : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    private void LateUpdate()
    {
        if (target)
        {
            transform.position = target.position + offset;
        }
    }
}
