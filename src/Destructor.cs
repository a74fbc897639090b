/*
 * Gathers every active ReflectionProbe in the loaded scenes into the public probes array at start.
 */
using UnityEngine;

public class Destructor : MonoBehaviour
{
	
	public ReflectionProbe[] probes;
	
	// Use this for initialization
	void Start ()
	{
		probes = FindObjectsOfType (typeof(ReflectionProbe)) as ReflectionProbe[];
	}
}
