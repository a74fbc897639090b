/*
 * Defines a collectible card that moves with its parent DistanceInspector and switches between
 * four lanes. When the player touches it, the count for its type rises, or a time penalty applies
 * if that type is already at its limit. When a type reaches its limit and every configured count
 * is met, the race is completed. Otherwise the card moves ahead.
 */
using UnityEngine;

public class Card : MonoBehaviour
{
    public CardConfig Data;
    DistanceInspector _inspector;

    /// <summary>
    /// Pushes the parent zone forward by a random distance from Data and puts the card in a random
    /// lane.
    /// </summary>
    public void NewPosition()
    {
        _inspector.transform.position += Vector3.forward * RandomZPosition();
        transform.localPosition = Vector3.right * RandomXPosition();
    }

    void Start()
    {
        Init();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            _inspector.IsActive = false;
            var currentCounter = CardMode.Instance.CardCounter[(int)Data.CardType];
            var typeLimitCount = CardMode.Instance.TypeCondition(Data.CardType);

            if (currentCounter >= typeLimitCount)
            {
                ScoreManager.AddRaceTime(-Data.PenaltyTime);
            }
            else
            {
                CardMode.Instance.CardCounter[(int)Data.CardType]++;
                currentCounter = CardMode.Instance.CardCounter[(int)Data.CardType];
                // The finish check runs only on the pickup that brings this type to its limit. The
                // race is then over, so the card is not moved.
                if (currentCounter == typeLimitCount && CheckCondition(CardMode.Instance.CardCounter, RaceManager.CardConfig))
                {
                    Debug.Log("FINISH");
                    RaceManager.CompleteRace();
                    return;
                }
            }

            NewPosition();
        }
    }

    void Init()
    {
        _inspector = GetComponentInParent<DistanceInspector>();
        NewPosition();
    }

    /// <summary>
    /// Counters are indexed by config position, so the counter array must be at least as long as
    /// the config array.
    /// </summary>
    bool CheckCondition(int[] counters, CardConfig[] conditions)
    {
        for (var i = 0; i < conditions.Length; i++)
        {
            if (counters[i] < conditions[i].ConditionValue)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each quarter of the range maps to a lane: -6, -2, 2 or 6. A value of exactly 1 falls through
    /// to 6.
    /// </summary>
    int RandomXPosition()
    {
        var random = Random.value;
        if (random >= 0f && random < 0.25f)
        {
            return -6;
        }
        if (random >= 0.25f && random < 0.5f)
        {
            return -2;
        }
        if (random >= 0.5f && random < 0.75f)
        {
            return 2;
        }

        return 6;
    }

    float RandomZPosition()
    {
        return Random.Range(Data.MinDistance, Data.MaxDistance);
    }
}
