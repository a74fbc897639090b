/*
 * Saves the player profile as JSON in PlayerPrefs and loads it back, converting an older save
 * format on the way, and loads the game and tournament databases from Resources text assets.
 * Serialize raises the profile version, writes the JSON under the V2 key and can pass the profile
 * to FirebaseController for a server save. Deserialize first converts a V1 save into V2 and writes
 * it through Serialize(false), then puts any V2 save into ProfileData.Instance, and finally always
 * hands the callback to FirebaseController.LoadProfileData. DeserializeGameData fills
 * GameData.Instance and then sets LoadedData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Random = System.Random;

public class JsonManager : MonoBehaviour
{
    /// <summary>
    /// Set to true only by DeserializeGameData; nothing in this class sets it back to false.
    /// </summary>
    public static bool LoadedData = false;

    // Сохранение данных в файл
    public static void Serialize(bool saveToServer = true)
    {
        Debug.LogWarning("Serialize");
        // A profile with no fixed cars is not written at all: there is no local save, no server
        // save and no version bump.
        if (ProfileData.Instance.PlayerData.CarsFixed == null ||
            ProfileData.Instance.PlayerData.CarsFixed.Count == 0)
        {
            Debug.LogWarning("данные не готовы");
            return;
        }

        // The version goes up before serializing, so the stored JSON already carries the new
        // number.
        ProfileData.Instance.PlayerData.version++;
        
        var data = JsonConvert.SerializeObject(ProfileData.Instance.PlayerData);
        Debug.Log(data);
        PlayerPrefs.SetString("ProfileDataV2", data);
        

        if (saveToServer)
        {
            FirebaseController.WaitAndSaveProfileData(ProfileData.Instance.PlayerData);
        }
    }

    // Загрузка данных из файла
    public static void Deserialize(Action<DataBase.PlayerData> onLoadProfileData)
    {
        Debug.Log("JSON MANAGER: deserialize");

        // The V1 migration runs only when the old key exists and no V2 save does, so it happens
        // once; the V1 key is deleted when the V2 save is written, and the V2 branch below reads
        // the freshly written result.
        if (PlayerPrefs.HasKey("ProfileData") && !PlayerPrefs.HasKey("ProfileDataV2"))
        {
            Debug.LogWarning("Start with Profile data V1");
            var dataV1 = PlayerPrefs.GetString("ProfileData");
            Debug.Log(dataV1);
            var tempData = JsonConvert.DeserializeObject<DataBase.PlayerData>(dataV1);

            // A current car id of 0 is moved to 1.
            if (tempData != null && tempData.IdCurrentCar == 0)
            {
                tempData.IdCurrentCar = 1;
            }

            if (tempData.Cars.Count == 0)
            {
                Debug.Log("tempData.Cars.Count == 0");
            }

            var cars = new Dictionary<string, CarData>();
            // Each non-null car is migrated with its 1-based list position, so the third car in
            // the list gets 3. Cars are keyed by GetCarKey(carId), and when two cars share a key
            // the first one wins and the later ones are dropped.
            for (var index = 0; index < tempData.Cars.Count; index++)
            {
                CarData carData = tempData.Cars[index];
                if (carData != null)
                {
                    carData.MigrateFromIndexes(index + 1);

                    if (!cars.ContainsKey(DataBase.PlayerData.GetCarKey(carData.carId)))
                    {
                        cars.Add(DataBase.PlayerData.GetCarKey(carData.carId), carData);
                    }

                    // Every car with a FULL or Default rent type sets the current car, so the last
                    // such car in the list ends up current.
                    if (carData.RentType == RentType.FULL || carData.RentType == RentType.Default)
                    {
                        tempData.SetCurrentCarID(carData.carId);
                        Debug.Log("Migration: current car id = " + tempData.IdCurrentCar.ToString());
                    }
                }
                else
                {
                    Debug.LogError("Migration: car is null");
                }
            }

            // The list is cleared and the keyed dictionary becomes CarsFixed, which is the
            // collection Serialize checks before it will write.
            tempData.Cars = null;
            tempData.CarsFixed = cars;
            // The bonus is 2000 × (level + 1)² + 3000. Level 2 gives 2000 × 9 + 3000 = 21000, and
            // level 0 gives 5000.
            tempData.PlayerSilver += 2000 * ((int) Mathf.Pow((tempData.PlayerLevel + 1), 2)) + 3000;

            Debug.LogWarning("YOUR PROFILE DATA IS UPDATED FROM V1 TO V2");

            ProfileData.Instance.PlayerData = tempData;

            // Saved locally only; the migrated profile is not pushed to the server here. The V1
            // key goes only once the V2 save is written (none is written without cars).
            Serialize(false);
            if (PlayerPrefs.HasKey("ProfileDataV2"))
                PlayerPrefs.DeleteKey("ProfileData");
        }

        if (PlayerPrefs.HasKey("ProfileDataV2"))
        {
            Debug.LogWarning("Start with Profile data V2");
            var dataV2 = PlayerPrefs.GetString("ProfileDataV2");
            Debug.Log(dataV2);
            var tempData = JsonConvert.DeserializeObject<DataBase.PlayerData>(dataV2);

            if (tempData.CarsFixed.Count == 0)
            {
                Debug.Log("tempData.Cars.Count == 0");
            }

            // The loaded V2 profile replaces the current PlayerData completely.
            ProfileData.Instance.PlayerData = tempData;
        }

        // Reached on every path, including when there is no local save, so the callback is always
        // handled through FirebaseController.
        FirebaseController.LoadProfileData(onLoadProfileData);
    }


    // Загрузка данных из файла
    public static void DeserializeGameData()
    {
        var loadData = (Resources.Load("DB/GameData") as TextAsset).text;
        Debug.Log("GameData: " + loadData);
        var tempData = JsonConvert.DeserializeObject<GameDataBase>(loadData);
        // This only logs. An empty database is still assigned and LoadedData is still set.
        if (tempData.AutomobileNumber() == 0)
        {
            Debug.Log("Automobile == 0 /JsonManager");
        }

        GameData.Instance.GameDataBase = tempData;
        LoadedData = true;
    }

    public static void DeserializeTournamentData()
    {
        // Uses the same load-and-assign pattern as the game data, but sets no flag.
        var loadData = (Resources.Load("DB/tourData") as TextAsset).text;
        Debug.Log("GameData: " + loadData);
        var tempData = JsonConvert.DeserializeObject<TempTournamentDB>(loadData);

        TournamentManager.Instance.DB = tempData;
    }

}
