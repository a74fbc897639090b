/*
 * Spins the object around its Y axis at a random 70 to 199 degrees per second.
 */
using UnityEngine;

public class RotateVent : MonoBehaviour {
    
    private int speed;
	
	void Start () {
        speed = Random.Range(70, 200);
	}
	
	void FixedUpdate () {
        transform.Rotate(0,speed*Time.deltaTime, 0);
	}
}
