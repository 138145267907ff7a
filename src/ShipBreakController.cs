/*
 * Exposes BreakParts on this object by forwarding it to a serialized PuzzleController.
 */
using UnityEngine;

public class ShipBreakController : MonoBehaviour
{
    [SerializeField]
    private PuzzleController _PuzzleController;

    public void BreakParts()
    {
        _PuzzleController.BreakParts();
    }
}
