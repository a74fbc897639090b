/*
 * Replaces Rigidbody gravity with its own. Built-in gravity is turned off on enable, and each
 * physics step adds globalGravity times gravityScale along world up as an acceleration.
 */
using UnityEngine;

[RequireComponent(typeof (Rigidbody))]
public class CustomGravity : MonoBehaviour
{
    public static float globalGravity = -9.81f;
    public float gravityScale = 1.0f;
    
    private Rigidbody m_rb;

    void OnEnable()
    {
        m_rb = GetComponent<Rigidbody>();
        m_rb.useGravity = false;
    }

    void FixedUpdate()
    {
        // With the defaults, -9.81 times 1 gives the usual downward pull. A scale of 2 doubles it,
        // and a negative scale pushes the body up.
        Vector3 gravity = globalGravity * gravityScale * Vector3.up;
        m_rb.AddForce(gravity, ForceMode.Acceleration);
    }
}
