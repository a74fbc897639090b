/*
 * Draws a debug grid of GUI buttons, 200 by 100 each, arranged in columns at x 200, 400, 600 and
 * 800. Each button toggles a group of scene objects, the car, or particles. Because of
 * ExecuteInEditMode, the buttons also appear in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class sf_debbug : MonoBehaviour {

	[SerializeField] GameObject[] bushes;
	[SerializeField] GameObject[] trees;
	[SerializeField] GameObject[] buildings;
	[SerializeField] GameObject[] lighting;
	[SerializeField] GameObject[] tram;
	[SerializeField] GameObject[] props;
	[SerializeField] GameObject[] track;
	[SerializeField] GameObject[] road;
	[SerializeField] GameObject[] reflec;
	[SerializeField] GameObject[] canv;
	[SerializeField] GameObject[] cams;
    [SerializeField] GameObject[] parts;    
    [SerializeField] GameObject car;

    /// <summary>
    /// Every object's own activeSelf is inverted. In a group with mixed states, each object flips,
    /// so the group stays mixed.
    /// </summary>
    void OnGUI() {
		if (GUI.Button (new Rect (200, 100, 200, 100), "Bushes")) {
			foreach (GameObject obj in bushes)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (200, 200, 200, 100), "Trees")) {
			foreach (GameObject obj in trees)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (200, 300, 200, 100), "Buildings")) {
			foreach (GameObject obj in buildings)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (200, 400, 200, 100), "Lighting")) {
			foreach (GameObject obj in lighting)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (400, 100, 200, 100), "Tram")) {
			foreach (GameObject obj in tram)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (400, 200, 200, 100), "Props")) {
			foreach (GameObject obj in props)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (400, 300, 200, 100), "Track")) {
			foreach (GameObject obj in track)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
        // car is set in the scene like the groups above.
        if (GUI.Button (new Rect (400, 400, 200, 100), "Car")) {  
            // Toggles a single object instead of a group.
            car.SetActive(!car.activeSelf);
        }

        if (GUI.Button (new Rect (600, 100, 200, 100), "Road")) {
			foreach (GameObject obj in road)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (600, 200, 200, 100), "Reflection")) {
			foreach (GameObject obj in reflec)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (600, 300, 200, 100), "Canvas")) {
			foreach (GameObject obj in canv)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		if (GUI.Button (new Rect (600, 400, 200, 100), "Camera")) {
			foreach (GameObject obj in cams)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
		// The only button in the fourth column.
		if (GUI.Button (new Rect (800, 100, 200, 100), "Particles")) {
			foreach (GameObject obj in parts)
			{
				obj.SetActive(!obj.activeSelf);
			}
		}
	}
}
