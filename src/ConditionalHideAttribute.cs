using System;
using UnityEngine;

/// <summary>
/// ConditionalHide used for Inspector.
/// If the True/False sibling boolean variable is set and the expected value is true, it will hide the property in the inspector otherwise it will show it.
/// Editor script with same name and code convention must be used.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    //The name of the bool field that will be in control
    public string mainCondition = "";
    //The name of the bool secondary field that will be in control
    public string secondaryCondition = "";
    //TRUE = Hide in inspector / FALSE = Disable in inspector 
    public bool hideInInspector = false;

    /// <summary>
    /// Stays at its default when the first constructor is used.
    /// </summary>
    public AnimationParameter expectedValue;

    public bool invert;
    /// <summary>
    /// Every constructor sets hideInInspector to true, so fields are hidden rather than disabled
    /// unless it is changed afterwards.
    /// </summary>
    public ConditionalHideAttribute(string mainCondition, bool invert = false)
    {
        this.mainCondition = mainCondition;
        this.hideInInspector = true;
        this.invert = invert;
    }

    /// <summary>
    /// Each overload sets its own field and chains to the shorter one for the rest.
    /// </summary>
    public ConditionalHideAttribute(string mainCondition, AnimationParameter expect, bool invert = false)
        : this(mainCondition, invert)
    {
        this.expectedValue = expect;
    }

    /// <summary>
    /// secondaryCondition stays empty unless this overload is used.
    /// </summary>
    public ConditionalHideAttribute(string mainCondition, string secondaryCondition, AnimationParameter expect, bool invert = false)
     : this(mainCondition, expect, invert)
    {
        this.secondaryCondition = secondaryCondition;
    }
}
