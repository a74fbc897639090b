/*
 * Sets the button's minimum anchor to bottom-left and its pivot to bottom-right.
 */
using UnityEngine;

public class GameUIButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
		var t = GetComponent<RectTransform> ();
		t.anchorMin = Vector2.zero;
		t.pivot = new Vector2 (1,0);
	}

}
