/*
 * Copies inspector-configured values into Animator parameters each time the owning animator state
 * is entered. Floats, integers and booleans are written first, then triggers, each list in
 * inspector order. Entries with an empty name are skipped, so blank rows left in the lists do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script to set different animator controller variables from different states
/// </summary>
public class AnimatorParameterBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private List<MyFloatParameter> m_Float;

    [SerializeField]
    private List<MyIntegerParameter> m_Integer;

    [SerializeField]
    private List<MyBooleanParameter> m_Boolean;

    [SerializeField]
    private List<string> m_Trigger;

    /// <summary>
    /// Runs on every entry into the state, so re-entering the state writes the same values again
    /// and re-fires the triggers.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (MyFloatParameter floatParam in m_Float)
        {
            // An empty string is treated as an unused slot and never reaches the Animator.
            if (floatParam.name != "")
            {
                animator.SetFloat(floatParam.name, floatParam.value);
            }
        }

        foreach (MyIntegerParameter intParam in m_Integer)
        {
            if (intParam.name != "")
            {
                animator.SetInteger(intParam.name, intParam.value);
            }
        }

        foreach (MyBooleanParameter boolParam in m_Boolean)
        {
            if (boolParam.name != "")
            {
                animator.SetBool(boolParam.name, boolParam.value);
            }
        }

        foreach (string trigger in m_Trigger)
        {
            if (trigger != "")
            {
                animator.SetTrigger(trigger);
            }
        }
    }
}

public class MyParameter<T>
{
    public string name;
    public T value;
}

/// <summary>
/// Closed subclasses give each list a concrete, non-generic element type that can be marked
/// serializable.
/// </summary>
[System.Serializable]
public class MyFloatParameter : MyParameter<float>
{ }

[System.Serializable]
public class MyIntegerParameter : MyParameter<int>
{ }

[System.Serializable]
public class MyBooleanParameter : MyParameter<bool>
{ }
