/*
 * Raises onBillboardUpdate once per frame so every enabled Billboard faces the camera.
 */
using UnityEngine;

public class BillboardGlobalUpdater : MonoBehaviour
{
	public static event System.Action onBillboardUpdate;

	private void Update()
	{
		if (onBillboardUpdate != null)
		{
			onBillboardUpdate();
		}
	}
}
