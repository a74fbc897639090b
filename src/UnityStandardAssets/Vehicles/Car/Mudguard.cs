/*
 * Turns the mudguard with the steered wheel by applying the controller's current steer angle as a
 * yaw on top of the local rotation captured at start.
 */
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class Mudguard : MonoBehaviour
    {
        public CarController carController;

        private Quaternion m_OriginalRotation;

        private void Start()
        {
            m_OriginalRotation = transform.localRotation;
        }


        private void Update()
        {
            transform.localRotation = m_OriginalRotation*Quaternion.Euler(0, carController.CurrentSteerAngle, 0);
        }
    }
}
