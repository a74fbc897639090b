using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class Suspension : MonoBehaviour
    {
        // wheel mounts are the objects suspension to the body of the car with springs (not necessary on a ray caster)
        public GameObject wheel;
        private Vector3 m_TargetOriginalPosition;


        private Vector3 m_Origin;


        /// <summary>
        /// Both starting positions are captured once, so later wheel movement is measured against
        /// them.
        /// </summary>
        private void Start()
        {
            m_TargetOriginalPosition = wheel.transform.localPosition;
            m_Origin = transform.localPosition;
        }


        private void Update()
        {
            // get the position of the wheel (in relation to the gameobject this is attached to)     
            transform.localPosition = m_Origin + (wheel.transform.localPosition - m_TargetOriginalPosition);
        }
    }
}
