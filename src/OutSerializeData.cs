/*
 * Holds one Inspector-serialized integer list, LevelsMaxXp, with no behaviour.
 */
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json;

#pragma warning disable 0168
#pragma warning disable 0219

public class OutSerializeData : MonoBehaviour
{
    public List<int> LevelsMaxXp;
}
