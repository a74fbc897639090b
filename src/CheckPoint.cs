using UnityEngine;

public class CheckPoint : MonoBehaviour
{
    public static CheckPoint Instance;
    public CheckpointMode checkPointData;
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            Debug.Log("CHECKPOINT TRIGGER: " + other.name + " " + gameObject.name);
            ScoreManager.Instance.updateCheckPoint();
            // The index is read after updateCheckPoint, so reaching Distances.Length means the
            // last checkpoint was passed.
            if (ScoreManager.CurrentCheckpointIndex == checkPointData.Distances.Length)
            {
                // win!!
                Debug.Log("FINISH");
                RaceManager.CompleteRace();
            }
            else
            {
                // Bonus time comes from the checkpoint just passed, and the trigger then moves on
                // along z by the gap to the next distance, keeping the first one's offset.
                ScoreManager.AddRaceTime(checkPointData.Times[ScoreManager.CurrentCheckpointIndex - 1]);
                transform.position = new Vector3(0, 0, transform.position.z + checkPointData.Distances[ScoreManager.CurrentCheckpointIndex] - checkPointData.Distances[ScoreManager.CurrentCheckpointIndex - 1]);
            }
        }
    }
}
