/*
 * Serializable pair of an ID string and a UI Text, with the ID set by the constructor.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GarageCounters
{
	public string ID;
	public Text body;

	public GarageCounters(string id)
	{
		ID = id;
	}
}
