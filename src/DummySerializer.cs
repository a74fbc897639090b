/*
 * Stores a reference to the sibling UICampainController's Scheme array when SerializeSchemes is
 * called.
 */
using UnityEngine;

public class DummySerializer : MonoBehaviour
{
    Scheme[] currentSchemes;

    public void SerializeSchemes()
    {
        currentSchemes = GetComponent<UICampainController>().Scheme;
    }
}
