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
		transform.LookAt(m_Camera.transform);
	}
}
