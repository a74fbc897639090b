using System;
using UnityEngine;

/// <summary>
/// Inspector hint: names the bool field that decides whether the marked field is shown, and
/// whether it is hidden or only greyed out while that field is false. Only the editor reads it,
/// so nothing is kept here.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
    {
    }
}
