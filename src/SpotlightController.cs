/*
 * Turns a spotlight on or off through the LIGHTSWITCH bool on its own Animator.
 */
using UnityEngine;

public class SpotlightController : MonoBehaviour
{
    private Animator _Animator;

    private void Awake()
    {
        _Animator = GetComponent<Animator>();
    }

    public void SwitchLight(bool on)
    {
        _Animator.SetBool("LIGHTSWITCH", on);
    }
}
