/*
 * Waits one frame, then links the scene's CheckPoint to this data and copies the race's checkpoint
 * distances and times. It places the first checkpoint Distances[0] ahead of the distance traveled
 * and adds a trigger collider to the car.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CheckpointMode : MonoBehaviour
{
    public float[] Distances;
    public CheckPoint checkPoint;

    public Transform Checker;
    public float[] Times;

    public void Init()
    {
        Checker = FindObjectOfType<Car>().transform;
        checkPoint = FindObjectOfType<CheckPoint>();
        Checker.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        checkPoint.checkPointData = this;
        Distances = RaceManager.CheckPointData.CheckPointDistance;
        Times = RaceManager.CheckPointData.CheckPointTime;
        checkPoint.transform.position = new Vector3(0, 0, ScoreManager.DistanceTraveled + Distances[0]);

    }

    IEnumerator Start()
    {
        yield return null;
        Init();
    }
}
