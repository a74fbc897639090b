/*
 * Every frame, in edit mode too, it faces the main camera, tilting only about the x axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConfigurableBillboard : MonoBehaviour {

	private Transform cam;

	void Awake(){
		cam = Camera.main != null ? Camera.main.transform : null;
	}

	void Update() {
		if (cam != null)
        {
			Vector3 pos = cam.position;
			pos.x = transform.position.x;
			transform.LookAt(pos);
		}
	}
}
