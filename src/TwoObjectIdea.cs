/*
 * Edit-mode tool that lays path points along the road when IsCreate is ticked. Each run destroys
 * the earlier points. With IsRight, it steps up to count times from the Spawn object's position
 * along this object's forward, casting a ray onto the Road layer each time. A point is created at
 * every hit. The flag clears after one run, and gizmos draw the pairs listed in AnglesRight.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TwoObjectIdea : MonoBehaviour
{
    public int count;
    public bool IsRight;
    public bool IsCreate;
    bool IsStartPoint;
    List<GameObject> Ls;
    List<GameObject> Rs;
    List<GameObject> Centers;
    public List<Angle> AnglesRight;
    public TwoObjectIdea()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (IsCreate)
        {
            if (Ls != null)
            {
                for (int i = 0; i < Ls.Count; i++)
                {
                    DestroyImmediate(Ls[i]);
                }
            }
            if (Rs != null)
            {
                for (int i = 0; i < Rs.Count; i++)
                {
                    DestroyImmediate(Rs[i]);
                }
            }
            if (IsRight)
            {
                Rs = new List<GameObject>();
                Vector3 v = (FindObjectOfType(typeof(Spawn)) as Spawn).transform.position;
                Quaternion q = (FindObjectOfType(typeof(Spawn)) as Spawn).transform.localRotation;
                RaycastHit hit;
                // AnglesRight is emptied on every run, so gizmo pairs must be entered again
                // afterwards.
                AnglesRight = new List<Angle>();
                for (int i = 0; i < count; i++)
                {
                    // Only X and Z follow the step position, and the height is fixed at 1. This
                    // object's rotation is never changed, so every ray points the same way.
                    transform.localPosition = new Vector3(v.x, 1, v.z);
                    // The point where the road is hit becomes the path point; the path ends where
                    // the road does.
                    if (!Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), out hit, Mathf.Infinity, LayerMask.GetMask("Road")))
                        break;
                    var p = new GameObject("rightPoint" + i);
                    Rs.Add(p);
                    p.transform.position = hit.point;

                    if (Rs.Count > 1)
                    {
                        // Each new point makes the previous one face it. The newest point copies
                        // that rotation, so the last point keeps its predecessor's heading. The
                        // first point takes the Spawn rotation instead.
                        Rs[i - 1].transform.LookAt(Rs[i].transform);
                        q = Rs[i - 1].transform.rotation;
                        if (i == Rs.Count - 1)
                        {
                            Rs[i].transform.rotation = Rs[i - 1].transform.rotation;
                        }
                    }
                    else
                    {
                        Rs[i].transform.rotation = q;
                    }

                    // Forward has unit length, so a count of 3 tests Spawn, Spawn + forward and
                    // Spawn + 2 × forward.
                    v += transform.forward;
                }
            }
            IsCreate = false;
        }
    }

    private void OnDrawGizmos()
    {
        if (IsRight && Rs != null)
        {
            foreach (var r in AnglesRight)
            {
                // StartID and EndID index the created points, so both must be below the number of
                // points made.
                Gizmos.DrawLine(Rs[r.StartID].transform.position, Rs[r.EndID].transform.position);
            }
        }
    }
}

[System.Serializable]
public class Angle
{
    public int StartID;
    public int EndID;
    public int startPoint;
    public int endPoint;
}
