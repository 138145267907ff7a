/*
 * Starts every child Animator on the same swim state at a random offset, so the copies do not play
 * in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatingLocationController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        _Animators.AddRange(GetComponentsInChildren<Animator>());
        foreach (var a in _Animators)
        {
            // The third argument is normalized time, so the offsets range from 0 to 3.25 lengths
            // of the state.
            a.Play("anim_puzzle_floatLoc_swim01", 0, Random.Range(0f, 3.25f));
        }
    }

    private List<Animator> _Animators = new List<Animator>();
}
