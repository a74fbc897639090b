/*
 * Holds one TypeScreen reference for the inspector and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class FarmBriefingUiFix : MonoBehaviour
{
	public TypeScreen TypeScreen;
}
