/*
 * Patrols back and forth between dummyLeft and dummyRight. Each frame it faces its current target
 * and moves forward at speed per second. It switches target once it is within 1 unit.
 */
using UnityEngine;

public class NavMesh : MonoBehaviour
{
	public Transform dummyLeft;
	public Transform dummyRight;
	private bool IsRight=false;
	[Range(0.1f,50)] public float speed=0.1f;
	
	void Update ()
	{
		if (IsRight)
		{			
			gameObject.transform.LookAt(dummyRight);
			if (Vector3.Distance(transform.position, dummyRight.position) < 1f)
			{
				IsRight = false;
			}
		}
		else
		{			
			gameObject.transform.LookAt(dummyLeft);
			if (Vector3.Distance(transform.position, dummyLeft.position) < 1f)
			{
				IsRight = true;
			}
		}
		gameObject.transform.Translate(Vector3.forward * speed * Time.deltaTime);
	}
}
