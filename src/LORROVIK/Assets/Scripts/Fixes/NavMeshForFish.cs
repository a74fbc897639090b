/*
 * Moves FishObject around a closed loop of waypoint transforms. The fish turns part of the way
 * toward the current point each frame, aiming 1.5 units above it. It then moves forward at speed.
 * Within 2 units of the point, it moves on to the next one.
 */
using UnityEngine;

namespace LORROVIK.Assets.Scripts.Fixes
{
	[ExecuteInEditMode]
	public class NavMeshForFish : MonoBehaviour
	{
		private void OnEnable()
		{
			// Twelve box-collider children are generated only when there are no children, in edit
			// mode too. Otherwise the serialized points array is used as it is.
			if (transform.childCount <= 0)
			{
				points = new Transform[12];
				for (int i = 0; i < points.Length; i++)
				{
					points[i] = new GameObject("point_" + i, typeof(BoxCollider)).transform;
					points[i].SetParent(transform, false);
					points[i].localScale = Vector3.one;
				}
			}
		}

		private void OnDrawGizmos()
		{
			// Starts at 1 so each segment joins a point to the one before it. Spheres mark every
			// point except the last.
			for (int i = 1; i < points.Length; i++)
			{
				Gizmos.DrawLine(points[i - 1].position, points[i].position);
				Gizmos.DrawSphere(points[i - 1].position, 3f);
			}
		}

		private void Update()
		{
			if (FishObject)
			{
				var dir = points[counter].position + new Vector3(0, 1.5f, 0) - FishObject.transform.position;
				var rot = Quaternion.LookRotation(dir);
				var start = FishObject.transform.rotation;
				FishObject.transform.localRotation = Quaternion.Lerp(start, rot, Time.deltaTime);
				Debug.Log(Quaternion.Lerp(FishObject.transform.rotation, points[counter].rotation,
					Time.deltaTime * speed));
				FishObject.transform.Translate(Vector3.forward * Time.deltaTime * speed);
				if (Vector3.Distance(FishObject.transform.position, points[counter].position) < 2f)
				{
					// After the last point, counter goes back to 0, so the fish keeps circling the
					// loop.
					if (counter == points.Length - 1)
					{
						counter = 0;
					}
					else
					{
						counter++;
					}
				}
			}
		}

		public GameObject FishObject;
		public int counter = 0;
		public float speed = 0;
		public Transform[] points;
	}
}
