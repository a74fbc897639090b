/*
 * Creates a floating name label for an AI opponent and keeps it at a fixed offset above the car
 * every frame. SpawnUI loads the prefab from Resources, fills in the name from the opponent's race
 * record and stores the car's transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpponentCarUI : MonoBehaviour
{
    [SerializeField] private Text playerNameField;
    [SerializeField] private Vector3 positionOffset = new Vector3(0, 2f, 0);
    [SerializeField] private Vector3 scale = new Vector3(0.01f, 0.01f, 0.01f);
    private Transform targetTransform;

    public static void SpawnUI(PlayerAI target)
    {
        var prefab = Resources.Load<OpponentCarUI>("Canvas-opponentUI");
        var instance = Instantiate(prefab);
        instance.playerNameField.text = target.Record.playerName;
        instance.transform.localScale = instance.scale;
        instance.transform.localPosition = target.transform.position + instance.positionOffset;
        instance.targetTransform = target.transform;
    }

    private void LateUpdate()
    {
        if (targetTransform != null)
        {
            transform.position = targetTransform.position + positionOffset;
        }
        else
        {
            // A destroyed car's transform compares equal to null in Unity, so the label removes
            // itself along with its car.
            Destroy(gameObject);
        }
    }
}
