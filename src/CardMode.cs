/*
 * Holds the singleton of per-type card counters. Start waits one frame, then finds the Car, gives
 * it a trigger BoxCollider and sizes the counters to match Cards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardMode : MonoBehaviour
{
    public static CardMode Instance;
    public int[] CardCounter;
    public Card[] Cards;

    public Transform Checker;

    public void Init()
    {
        Checker = FindObjectOfType<Car>().transform;
        Checker.gameObject.AddComponent<BoxCollider>().isTrigger = true;

        CardCounter = new int[Cards.Length];
    }

    public int TypeCondition(TrafficCardType type)
    {
        return RaceManager.CardConfig[(int)type].ConditionValue;
    }

    void Awake()
    {
        Instance = this;
    }

    IEnumerator Start()
    {
        yield return null;
        Init();
    }
}
