using System;
using UnityEngine;

[Serializable]
public class ContractsGlobalData
{
    public Price PriceToSwitch;
    public long NowTime;
    public ContractsUserData UserData;
}

[Serializable]
public class ContractsUserData
{
    public ContractQuest[] Contracts;
}

/// <summary>
/// The fields with an underscore prefix hold the player's saved progress on a contract. The rest is
/// contract definition data.
/// </summary>
[Serializable]
public class ContractQuest
{
    public int Id; // id квеста
    public int CarsForContract; // количество машин для контракта
    public float TargetRating; // целевой рейтинг выигрыша
    public int ContractFuel; // расход топлива для квеста
    public Price PriceToSkip;
    public int ContractLifeTime; // Время действия квеста
    public int TimeToComplete; // время прохождения контракта
    public ContractCondition ContractCondition; // условие
    public Reward Reward;

    public string _id;
    /// <summary>
    /// Won is true only when _won equals 1; any other value counts as not won.
    /// </summary>
    public bool Won { get { return _won == 1; } }
    public long _launchTime;
    public long _startTime;
    public int _won;
    public ContractState _state;
    /// <summary>
    /// _carsIds and _carsRatings are separate arrays, presumably matched by index.
    /// </summary>
    public int[] _carsIds;
    public float[] _carsRatings;
}

[Serializable]
public class ContractData : ContractQuest
{
    public long InProgressTime; // время запуска квеста
}

[Serializable]
public class ContractCondition
{
    public int minLevel;
    public float minBestCar;
    public int minCountCars;
}
