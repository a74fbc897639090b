/*
 * Turns a horizontal drag into a steering angle that rotates Helm about z and feeds the steering
 * input. OnBeginDrag records the press point. OnDrag converts the x distance from it into RotateZ,
 * and OnEndDrag resets the angle to zero. Update applies RotateZ every frame and passes it through
 * GyroModule.InputValue into InputManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class Steer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

    [SerializeField]
    Transform Helm;

    /// <summary>
    /// Angle in degrees, kept within -90..90, where negative means the finger is right of the press
    /// point.
    /// </summary>
    float RotateZ = 0;
    private Vector3 TouchPosition;

    public void OnBeginDrag(PointerEventData eventData) {
        TouchPosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData) {

        // Only x counts, scaled by 0.4: a 150 px drag gives 60 degrees, and 300 px gives 120,
        // which is capped to 90 below.
        var dist = Vector3.Distance(new Vector3(TouchPosition.x, 0, 0), new Vector3(eventData.position.x, 0, 0)) * 0.4f;
        _SteeringInput(eventData, dist);
    }
    private void _SteeringInput(PointerEventData eventData, float dist) {
        if (TouchPosition.x < eventData.position.x) {
            if (dist <= 90)
                RotateZ = -dist;
            else
                RotateZ = -90;

        }
        else if (TouchPosition.x > eventData.position.x) {

            if (dist <= 90)
                RotateZ = dist;
            else
                RotateZ = 90;
        }
        else {
            // Back at the press point's x, the helm returns to straight.
            RotateZ = 0;
        }

    }

    public void OnEndDrag(PointerEventData eventData) {
        RotateZ = 0;
    }

    private void Update() {
        Helm.transform.rotation = Quaternion.Euler(0, 0, RotateZ);
        InputManager._steeringInput = GyroModule.InputValue(RotateZ, -0.015f);
    }

}
