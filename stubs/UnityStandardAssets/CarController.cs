// Stands in for Unity Standard Assets' car (UnityStandardAssets.Vehicles.Car.CarController), used
// by the game's copies of CarUserControl and Mudguard: Move turns the front wheels and drives the
// transform plainly (no wheel colliders): accel speeds up, footbrake or reverse slows down or
// backs up, handbrake stops; the car turns with its steer angle as it moves.
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class CarController : MonoBehaviour
    {
        [SerializeField] private float m_MaximumSteerAngle = 25f;
        [SerializeField] private float m_Topspeed = 200f;
        [SerializeField] private float m_Acceleration = 10f;
        [SerializeField] private float m_WheelBase = 2.5f;

        public float CurrentSteerAngle { get; private set; }

        private float speed;

        public void Move(float steering, float accel, float footbrake, float handbrake)
        {
            steering = Mathf.Clamp(steering, -1f, 1f);
            accel = Mathf.Clamp(accel, 0f, 1f);
            footbrake = -1f * Mathf.Clamp(footbrake, -1f, 0f);
            handbrake = Mathf.Clamp(handbrake, 0f, 1f);
            CurrentSteerAngle = steering * m_MaximumSteerAngle;

            float dt = Time.fixedDeltaTime;
            float top = m_Topspeed / 3.6f;
            speed += (accel - footbrake) * m_Acceleration * dt;
            if (handbrake > 0f)
                speed = Mathf.MoveTowards(speed, 0f, handbrake * m_Acceleration * 2f * dt);
            speed = Mathf.Clamp(speed, -top * 0.5f, top);

            float distance = speed * dt;
            transform.rotation = transform.rotation * Quaternion.Euler(0f, distance / m_WheelBase * Mathf.Tan(CurrentSteerAngle * Mathf.Deg2Rad) * Mathf.Rad2Deg, 0f);
            transform.position += transform.forward * distance;
        }
    }
}
