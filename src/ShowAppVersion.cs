/*
 * Writes the application version, prefixed "v ", into this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowAppVersion : MonoBehaviour
{
	private void Awake()
	{
		Text field = GetComponent<Text>();
		if(field != null)
		{
			field.text = string.Format("v {0}", Application.version);
		}
	}
}
