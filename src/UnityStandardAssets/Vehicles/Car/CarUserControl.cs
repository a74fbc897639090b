using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.Vehicles.Car
{
    [RequireComponent(typeof (CarController))]
    public class CarUserControl : MonoBehaviour
    {
        private CarController m_Car; // the car controller we want to use

        private void Awake()
        {
            // get the car controller
            m_Car = GetComponent<CarController>();
        }

        /// <summary>
        /// Runs on the physics step, so input is read at the same rate as the car is simulated.
        /// </summary>
        private void FixedUpdate()
        {
            // pass the input to the car!
            float h = CrossPlatformInputManager.GetAxis("Horizontal");
            float v = CrossPlatformInputManager.GetAxis("Vertical");
            float footbrake = CrossPlatformInputManager.GetAxis("Jump");
            // The vertical axis fills both the second and third arguments, so one axis drives
            // both.
            m_Car.Move(h, v, v, footbrake);
        }
    }
}
