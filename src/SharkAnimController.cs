/*
 * At start, sets the attached Animator's playback speed from the serialized Speed value.
 */
using UnityEngine;

public class SharkAnimController : MonoBehaviour
{
    [SerializeField]
    private float Speed;
    // Use this for initialization
    void Start()
    {
        GetComponent<Animator>().speed = Speed;
    }
}
