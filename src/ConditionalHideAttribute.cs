using System;
using UnityEngine;

/// <summary>
/// Inspector hint: names the bool field that decides whether the marked field is shown, and
/// whether it is hidden or only greyed out while that field is false.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public string ConditionalSourceField;
    public bool HideInInspector;

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
    {
        ConditionalSourceField = conditionalSourceField;
        HideInInspector = hideInInspector;
    }
}
