/*
 * Marker holding the value that a numpad button appends to the parent lock input.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class NumpadValueButtonController : MonoBehaviour {
    public int value;
}
