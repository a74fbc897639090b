using UnityEngine;

public class Billboard : MonoBehaviour
{
	private Transform m_Camera;

	private void Start ()
	{
		m_Camera = Camera.main.transform;
	}

	/// <summary>
	/// Signs subscribe only while enabled, so disabled or destroyed signs are not called.
	/// </summary>
	private void OnEnable()
	{
		BillboardGlobalUpdater.onBillboardUpdate += customUpdate;
	}

	private void OnDisable()
	{
		BillboardGlobalUpdater.onBillboardUpdate -= customUpdate;
	}

	public void customUpdate()
	{
		// A sign enabled during a frame is called before its Start has found the camera.
		if (m_Camera != null)
			transform.LookAt(m_Camera.transform);
	}
}
