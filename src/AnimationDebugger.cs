/*
 * Sends one of four serialized parameter settings (trigger, bool, int or float) to every Animator
 * in the list, looking the parameter up by its name. Each public method handles one parameter
 * kind. If the list is empty, the method does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationDebugger : MonoBehaviour
{
    [SerializeField]
    private List<Animator> _Animators = new List<Animator>();


    [SerializeField]
    private TriggerAnim _Trigger;
    [SerializeField]
    private BoolAnim _Bool;
    [SerializeField]
    private IntAnim _Int;
    [SerializeField]
    private FloatAnim _Float;


    public void Trigger()
    {
        foreach (Animator anim in _Animators)
        {
            // Every animator gets the same parameter name, so each controller in the list should
            // define a parameter with that name.
            anim.SetTrigger(_Trigger.m_AnimHandle);
        }
    }

    public void Bool()
    {
        foreach (Animator anim in _Animators)
        {
            anim.SetBool(_Bool.m_AnimHandle, _Bool.m_Value);
        }
    }

    public void Int()
    {
        foreach (Animator anim in _Animators)
        {
            anim.SetInteger(_Int.m_AnimHandle, _Int.m_Value);
        }
    }

    public void Float()
    {
        foreach (Animator anim in _Animators)
        {
            anim.SetFloat(_Float.m_AnimHandle, _Float.m_Value);
        }
    }
}

[System.Serializable]
public class TriggerAnim : Anim
{

}
[System.Serializable]
public class BoolAnim : Anim
{
    /// <summary>
    /// The value that Bool() writes to every animator.
    /// </summary>
    public bool m_Value;
}
[System.Serializable]
public class IntAnim : Anim
{
    public int m_Value;
}
[System.Serializable]
public class FloatAnim : Anim
{
    public float m_Value;
}

/// <summary>
/// The shared base holds only the parameter name; each subclass adds the value to send.
/// </summary>
public class Anim
{
    public string m_AnimHandle;
}
