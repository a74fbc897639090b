/*
 * A serializable reward whose Type decides how Value, Value2 and SubIndex are read. For Money,
 * SubIndex is a MoneyType and Value is the amount. For Car, SubIndex is a car id and Value selects
 * ownership or rent. For CarUpgrade, Value2 is the car id and Value is a TypeDetail. TakeReward
 * applies the reward to ProfileData, GetTranslation gives a display label, and the icon methods
 * load sprites from Resources or BuyManager. Most lookups go through ProfileData or GameData
 * singletons, so those must exist before the methods are called.
 */
using Core;
using System;
using UnityEngine;

[Serializable]
public class Reward
{
    public GiftType Type;
    public int Value2;
    public int SubIndex;
    public int Value;

    public void TakeReward(MoneySource source = MoneySource.Unknown)
    {
        Debug.Log("TAKE_REWARD INFO=" + Value + " " + Value2 + " " + SubIndex + " " + Type);

        // Without a loaded profile the reward is silently dropped. Any exception later in the
        // switch is caught and logged, so a bad reward never propagates to the caller.
        if (ProfileData.Instance == null || ProfileData.Instance.PlayerData == null)
        {
            Debug.Log("TAKE_REWARD Profile data is null");
            return;
        }

        try
        {
            switch (Type)
            {
                case GiftType.Money:
                    Debug.Log("TAKE_REWARD: MONEY");
                    // SubIndex is matched against MoneyType values, so any other value grants
                    // nothing.
                    switch (SubIndex)
                    {
                        case (int)MoneyType.InGame: ProfileData.Instance.PlayerData.AddMoney(Value, MoneyType.InGame, source); break;
                        case (int)MoneyType.Gold: ProfileData.Instance.PlayerData.AddMoney(Value, MoneyType.Gold, source); break;
                        case (int)MoneyType.ContractFuel: ProfileData.Instance.PlayerData.AddMoney(Value, MoneyType.ContractFuel, source); break;
                        case (int)MoneyType.Key: ProfileData.Instance.PlayerData.AddMoney(Value, MoneyType.Key, source); break;
                    }

                    break;
                case GiftType.Car:
                {
                    Debug.Log("TAKE_REWARD: CAR");

                    var car = ProfileData.Instance.PlayerData.GetCarById(SubIndex);

                    if (car == null)
                    {
                        Debug.Log("TAKE_REWARD Car is null");
                        return;
                    }

                    // Value 0 grants full ownership and sets the unlock flag. Any other Value is
                    // passed to UpdateRentData as a rental, so Value 3 becomes RENT with 3.
                    switch (Value)
                    {
                        case 0: ProfileData.Instance.PlayerData.GetCarById(SubIndex).UpdateRentData(RentType.FULL, 0);
                            ProfileData.Instance.PlayerData
                                .UnlockedCars[ProfileData.Instance.PlayerData.GetCarById(SubIndex).Id] = true;
                            break;
                        default: ProfileData.Instance.PlayerData.GetCarById(SubIndex).UpdateRentData(RentType.RENT, Value); break;
                    }

                    break;
                }
                case GiftType.Exp:
                    Debug.Log("TAKE_REWARD: EXP");
                    ProfileData.Instance.PlayerData.AddExp(Value);
                    break;
                case GiftType.Track:
                    Debug.Log("TAKE_REWARD: TRACK");
                    if (ProfileData.Instance.PlayerData.purchasedTraces == null)
                    {
                        Debug.Log("TAKE_REWARD Tracks is null");
                        return;
                    }

                    // A track id already in the list is not added a second time.
                    if (!ProfileData.Instance.PlayerData.purchasedTraces.Contains(Value))
                    {
                        ProfileData.Instance.PlayerData.purchasedTraces.Add(Value);
                    }
                    break;
                case GiftType.CarUpgrade:
                {
                    Debug.Log("TAKE_REWARD: CAR_UPGRADE");
                    var car = ProfileData.Instance.PlayerData.GetCarById(Value2);

                    if (car == null)
                    {
                        Debug.Log("TAKE_REWARD Car is null for car upgrade");
                        return;
                    }

                    // Value is cast to TypeDetail, and SubIndex is passed as the second
                    // ForceUpgrade argument.
                    ProfileData.Instance.PlayerData.GetCarById(Value2).ForceUpgrade((TypeDetail) Value, SubIndex);
                    break;
                }
                case GiftType.Unlockcar:
                    Debug.Log("TAKE_REWARD: UNLOCKCAR");
                    if (ProfileData.Instance.PlayerData.UnlockedCars == null)
                    {
                        Debug.Log("TAKE_REWARD UNLOCKCAR is null");
                        return;
                    }

                    // If no car matches SubIndex, the null dereference is caught by the catch
                    // block below and only logged.
                    ProfileData.Instance.PlayerData.UnlockedCars[ProfileData.Instance.PlayerData.GetCarById(SubIndex).Id] = true;
                    break;
                case GiftType.Fuel:
                    Debug.Log("TAKE_REWARD: FUEL");

                    // Value is ignored here, and fuel is topped up to MaxCount. With MaxCount 10
                    // and FuelCount 7, 3 is added, and at or above the maximum nothing is added.
                    if (ProfileData.Instance.PlayerData.FuelCount < GameData.Instance.GameDataBase.FuelData.MaxCount)
                    {
                        ProfileData.Instance.PlayerData.AddFuel(
                            GameData.Instance.GameDataBase.FuelData.MaxCount - ProfileData.Instance.PlayerData.FuelCount, DateTime.UtcNow);
                    }
                    break;

                case GiftType.Premium:
                    Debug.Log("TAKE_REWARD: PREMIUM");
                    PremiumController.SetPremium(SubIndex);
                    break;

                case GiftType.Detail:
                    Debug.Log("TAKE_REWARD: DETAILS");
                    ProfileData.Instance.PlayerData.AddCarDetails(SubIndex, Value);
                    break;

                case GiftType.Chest:
                    Debug.Log("TAKE_REWARD: CHEST");
                    // SubIndex is cast to ChestType, and Value is passed as the second argument.
                    ProfileData.Instance.PlayerData.AddChests((ChestType)SubIndex, Value);
                    break;
                case GiftType.NoAds:
                    Debug.Log("TAKE_REWARD: NO ADS");
                    ProfileData.Instance.PlayerData.IsNoAds = true;
                    break;
            }
        }
        catch (Exception exc)
        {
            if (exc != null)
            {
                Debug.LogError($"Error while taking reward value={Value}, value2={Value2}, subindex={SubIndex}, message={exc.Message}");
            }
        }
    }

    public string GetTranslation()
    {
        // Money labels are localized per currency, and any other currency falls through to an
        // empty string. Car, Exp, Track, CarUpgrade and Unlockcar return the bare enum name. Types
        // with no case, such as Chest or NoAds, return an empty string.
        switch (Type)
        {
            case GiftType.Money:
                if (SubIndex == (int)MoneyType.InGame)
                    return Localizator.Get("money");
                if (SubIndex == (int)MoneyType.Gold)
                    return Localizator.Get("gold");
                if (SubIndex == (int)MoneyType.ContractFuel)
                    return Localizator.Get("contract_fuel");
                break;

            case GiftType.Car:
                return Type.ToString();

            case GiftType.Exp:
                return Type.ToString();

            case GiftType.Track:
                return Type.ToString();

            case GiftType.CarUpgrade:
                return Type.ToString();

            case GiftType.Unlockcar:
                return Type.ToString();

            case GiftType.Fuel:
                return Localizator.Get("fuel");

            case GiftType.Premium:
                return Localizator.Get("premium");

            case GiftType.Detail:
                return Localizator.Get("car_detail");
        }

        return String.Empty;
    }

    public Sprite GetHighQualityIcon()
    {
        // Returns null when the profile is missing, when no case matches, or when any exception
        // occurs, which is swallowed.
        if (ProfileData.Instance == null || ProfileData.Instance.PlayerData == null)
        {
            return null;
        }

        try
        {
            switch (Type)
            {
                case GiftType.Money:
                    switch (SubIndex)
                    {
                        case (int)MoneyType.InGame:
                            return Resources.Load<Sprite>("UI/MoneyReward/Silver");
                        case (int)MoneyType.Gold:
                            return Resources.Load<Sprite>("UI/MoneyReward/Gold");
                        case (int)MoneyType.ContractFuel:
                            return Resources.Load<Sprite>("UI/MoneyReward/contract_fuel");
                    }

                    break;
                case GiftType.Car:
                case GiftType.Unlockcar:
                    var car = GameData.Instance.GameDataBase.GetCarById(SubIndex);
                    if (car != null)
                    {
                        return Resources.Load<Sprite>("Cars/Icons/" + car.NameId);
                    }

                    break;

                case GiftType.Detail:

                    return Resources.Load<Sprite>("UI/Icons/DetailIcon");

                case GiftType.Premium:
                    return Resources.Load<Sprite>("UI/Icons/Premium");
                case GiftType.Chest:
                    // The path is built from SubIndex, so SubIndex 2 loads "UI/Chests/Chest2".
                    return Resources.Load<Sprite>("UI/Chests/Chest" + SubIndex);
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    public Sprite GetDetailCarIcon()
    {
        // SubIndex is read as a car id whatever Type is, and null is returned when no car matches.
        var car = GameData.Instance.GameDataBase.GetCarById(SubIndex);
        if (car != null)
        {
            return Resources.Load<Sprite>("Cars/Icons/" + car.NameId);
        }
        return null;
    }

    public Sprite[] GetFullDetailIcons()
    {
        if (this.Type != GiftType.Detail)
        {
            Debug.LogError("this type is not GiftType.Detail");
            return null;
        }

        var car = GameData.Instance.GameDataBase.GetCarById(SubIndex);
        if (car == null)
        {
            Debug.LogError("GameData.Instance.GameDataBase.GetCarById(SubIndex) is null");
            return null;
        }

        // Index 0 holds the generic detail icon and index 1 holds the car's icon. Callers rely on
        // that order.
        Sprite[] result = new Sprite[2];
        result[0] = Resources.Load<Sprite>("UI/Icons/DetailIcon");
        result[1] = Resources.Load<Sprite>("Cars/Icons/" + car.NameId);
        return result;
    }

    public Sprite GetIcon()
    {
        Debug.Log("TAKE_REWARD INFO=" + Value + " " + Value2 + " " + SubIndex + " " + Type);

        if (ProfileData.Instance == null || ProfileData.Instance.PlayerData == null)
        {
            Debug.Log("TAKE_REWARD Profile data is null");
            return null;
        }

        try
        {
            // Money icons come from the BuyManager instance's sprites rather than Resources. An
            // unknown car id makes carInfo null, and the resulting exception is caught and logged,
            // giving null.
            switch (Type)
            {
                case GiftType.Money:
                    Debug.Log("TAKE_REWARD: MONEY");

                        switch (SubIndex)
                        {
                            case (int)MoneyType.InGame:
                                return BuyManager.Instance.ButtonMoneyIcon; 
                            case (int)MoneyType.Gold:
                                return BuyManager.Instance.ButtonPriceIcon; 
                            case (int)MoneyType.ContractFuel:
                                return BuyManager.Instance.ContractFuelIcon; 
                        }


                    break;
                case GiftType.Car:
                case GiftType.Unlockcar:
                {
                    Debug.Log("TAKE_REWARD: CAR");
                    var carInfo = GameData.Instance.GameDataBase.GetCarById(SubIndex);
                    return Resources.Load<Sprite>("Cars/Icons/" + carInfo.NameId);
                }
                case GiftType.Exp:
                    Debug.Log("TAKE_REWARD: EXP");
                    return null;
                case GiftType.Track:
                    Debug.Log("TAKE_REWARD: TRACK");
                    return null;
                case GiftType.CarUpgrade:
                    Debug.Log("TAKE_REWARD: EXP");
                    return null;
                case GiftType.Fuel:
                    Debug.Log("TAKE_REWARD: FUEL");
                    return null;
                case GiftType.Premium:
                    return null;

                case GiftType.Detail:
                    return Resources.Load<Sprite>("UI/Icons/DetailIcon");
            }
        }
        catch (Exception exc)
        {
            if (exc != null)
            {
                Debug.LogError($"Error while getting reward icon value={Value}, value2={Value2}, subindex={SubIndex}, message={exc.Message}");
            }
        }
        return null;
    }
}
