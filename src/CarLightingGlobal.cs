/*
 * Keeps a static list of CarLighting components and drives all of their per-frame updates from one
 * Update. Lights therefore animate only while an instance of this component is running.
 */
using System.Collections.Generic;

using UnityEngine;

public class CarLightingGlobal : MonoBehaviour
{
	static List<CarLighting> allLightings = new List<CarLighting>();

	public static void AddLighting(CarLighting l)
	{
		allLightings.Add(l);
	}

	public static void RemoveLighting(CarLighting l)
	{
		allLightings.Remove(l);
	}

	private void Update()
	{
		for (int i = 0; i < allLightings.Count; i++)
		{
			// Entries destroyed without being removed compare equal to null under Unity's
			// overloaded operator, so they are skipped.
			if (allLightings[i] != null)
			{
				allLightings[i].customUpdate();
			}
		}
	}
}
