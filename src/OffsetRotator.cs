/*
 * Scrolls the main texture of each listed material every late update, along X or Y. Each entry's
 * running offset is kept in its value field. With auto search, entry i takes this renderer's
 * shared material i, so mats must not outnumber those materials.
 */
using UnityEngine;

public class OffsetRotator : MonoBehaviour
{
	public MaterialR[] mats;

	public bool IsAutoSearchMaterial = false;

	private void Start()
	{
		if (IsAutoSearchMaterial)
		{
			for (int i = 0; i < mats.Length; i++)
			{
				mats[i].mat = GetComponent<Renderer>().sharedMaterials[i];
			}
		}
	}

	private void LateUpdate()
	{
		for (int i = 0; i < mats.Length; i++)
		{
			switch (mats[i].type)
			{
				case TypeRot.X:
					// The offset grows by 0.0001 × speed per second. For example, speed 100 moves
					// it 0.01 per second.
					mats[i].value += 0.0001f * Time.deltaTime * mats[i].speed;
					mats[i].mat.SetTextureOffset("_MainTex", new Vector2(mats[i].value, 0));
					break;
				case TypeRot.Y:
					mats[i].value += 0.0001f * Time.deltaTime * mats[i].speed;
					mats[i].mat.SetTextureOffset("_MainTex", new Vector2(0, mats[i].value));
					break;
			}
		}
	}
}

[System.Serializable]
public class MaterialR
{
	public TypeRot type;
	public Material mat;
	public float speed;
	public float value;
}
