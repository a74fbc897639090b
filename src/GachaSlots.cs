/*
 * Serializable chest definitions: a price, per-card prices, a chest type, and reward lists whose
 * ChestReward entries extend Reward with a card type and weights.
 */
using System;

[Serializable]
public class ChestData
{
    public Price Price;
    public Price[] CardsPrices;
    public ChestType Type;
    public ChestReward[] Rewards;
    public ChestReward[] TakenRewards;
}

[Serializable]
public class ChestReward:Reward
{
    public CardType CardType;
    public float Weight;
    public float Culmitive;
}
