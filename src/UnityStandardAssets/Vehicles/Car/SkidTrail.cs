/*
 * Checks every frame whether the trail's grandparent is gone and, once it is, schedules the
 * trail's destruction after m_PersistTime seconds.
 */
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class SkidTrail : MonoBehaviour
    {
        [SerializeField] private float m_PersistTime;


        private IEnumerator Start()
        {
            while (true)
            {
                yield return null;
                if (transform.parent.parent == null)
                {
                    Destroy(gameObject, m_PersistTime);
                }
            }
        }
    }
}
