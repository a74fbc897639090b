/*
 * Pins the X Euler rotation to its Awake value and reapplies it after each frame's updates.
 */
using UnityEngine;

public class FixDummyBreak : MonoBehaviour
{
    float xRot;

    void Awake()
    {
        xRot = transform.rotation.eulerAngles.x;
    }

    void LateUpdate()
    {
        var rot = transform.rotation.eulerAngles;
        rot.x = xRot;
        transform.rotation = Quaternion.Euler(rot);
    }
}
