/*
 * An empty component whose Start and Update do nothing.
 */
using UnityEngine;

public class CheckPermissions : MonoBehaviour
{
	void Start () {
		
	
	}
	
	void Update () {
		
	}
}
