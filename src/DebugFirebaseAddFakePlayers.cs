/*
 * On Awake, a coroutine waits one second and then parses the "fakerecords" TextAsset from
 * Resources with JsonUtility into FakeRecords. Each record becomes a RaceRecord that copies its
 * numeric fields and gets a random test player id, a random name from playerNames, and a color and
 * disk index chosen within that car's arrays. Every record uses the same fixed game type, track
 * and traffic settings. Records are posted one at a time through
 * FirebaseController.SaveFakeTrackDataPost, with a 0.25 second pause between posts.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;
using DataBase;

public class DebugFirebaseAddFakePlayers : MonoBehaviour
{
    /// <summary>
    /// Pool of 100 names that getRandomPlayerName draws from, so the same name can appear on
    /// several records.
    /// </summary>
    string[] playerNames = new string[]
    {
         "Racer001",
         "Racer002",
         "Racer003",
         "Racer004",
         "Racer005",
         "Racer006",
         "Racer007",
         "Racer008",
         "Racer009",
         "Racer010",
         "Racer011",
         "Racer012",
         "Racer013",
         "Racer014",
         "Racer015",
         "Racer016",
         "Racer017",
         "Racer018",
         "Racer019",
         "Racer020",
         "Racer021",
         "Racer022",
         "Racer023",
         "Racer024",
         "Racer025",
         "Racer026",
         "Racer027",
         "Racer028",
         "Racer029",
         "Racer030",
         "Racer031",
         "Racer032",
         "Racer033",
         "Racer034",
         "Racer035",
         "Racer036",
         "Racer037",
         "Racer038",
         "Racer039",
         "Racer040",
         "Racer041",
         "Racer042",
         "Racer043",
         "Racer044",
         "Racer045",
         "Racer046",
         "Racer047",
         "Racer048",
         "Racer049",
         "Racer050",
         "Racer051",
         "Racer052",
         "Racer053",
         "Racer054",
         "Racer055",
         "Racer056",
         "Racer057",
         "Racer058",
         "Racer059",
         "Racer060",
         "Racer061",
         "Racer062",
         "Racer063",
         "Racer064",
         "Racer065",
         "Racer066",
         "Racer067",
         "Racer068",
         "Racer069",
         "Racer070",
         "Racer071",
         "Racer072",
         "Racer073",
         "Racer074",
         "Racer075",
         "Racer076",
         "Racer077",
         "Racer078",
         "Racer079",
         "Racer080",
         "Racer081",
         "Racer082",
         "Racer083",
         "Racer084",
         "Racer085",
         "Racer086",
         "Racer087",
         "Racer088",
         "Racer089",
         "Racer090",
         "Racer091",
         "Racer092",
         "Racer093",
         "Racer094",
         "Racer095",
         "Racer096",
         "Racer097",
         "Racer098",
         "Racer099",
         "Racer100"
    };


    void Awake()
    {
        StartCoroutine(run());
    }

    /// <summary>
    /// The one-second delay runs before the resource is loaded, so loading and posting start after
    /// Awake has finished.
    /// </summary>
    IEnumerator run()
    {
        yield return new WaitForSeconds(1);

        FakeRecords fakeRecords = JsonUtility.FromJson<FakeRecords>(Resources.Load<TextAsset>("fakerecords").text);



        foreach (FakeRecord r in fakeRecords.records)
        {
            RaceRecord raceRecord = new RaceRecord();
            raceRecord.carK = r.carK;
            raceRecord.ac = r.ac;
            raceRecord.c = r.c;
            raceRecord.ms = r.ms;
            raceRecord.score = r.score;
            raceRecord.carId = r.carId;


            // The car's Colors and Disks arrays set the bounds for the random color and disk
            // indices below.
            Automobile auto = GameData.Instance.GameDataBase.GetCarById(r.carId);

            // Unity's integer Random.Range excludes its upper bound, and ids can repeat across
            // records.
            raceRecord.playerId = "test_player_" + UnityEngine.Random.Range(9999, 99999999);
            raceRecord.playerName = getRandomPlayerName();
            raceRecord.colorIndex = UnityEngine.Random.Range(0, auto.Colors.Length);
            raceRecord.diskIndex = UnityEngine.Random.Range(0, auto.Disks.Length);

            raceRecord.gameType = GameType.Time;
            raceRecord.trackId = 1;
            raceRecord.trackType = TrackType.Noonday;
            raceRecord.trafficMode = TrafficMode.OneDirection;

            FirebaseController.SaveFakeTrackDataPost(raceRecord);

            // Posts one record per 0.25 seconds, so 100 records take about 25 seconds.
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Picks uniformly over the whole array, because the integer Random.Range excludes
    /// playerNames.Length.
    /// </summary>
    string getRandomPlayerName()
    {
        return playerNames[UnityEngine.Random.Range(0, playerNames.Length)];
    }

    /// <summary>
    /// Quadratic up to 2000 and linear above it; both pieces give 4.8 at 2000. For example, 1000
    /// gives 0.000001 × 1000000 + 0.8 = 1.8, and 3000 gives 6.8.
    /// </summary>
    float tournamentRatingToCarStars(float tr)
    {

        if (tr <= 2000)
        {
            return 0.000001f * (tr * tr) + 0.8f;
        }
        else
        {
            return 0.002f * tr + 0.8f;
        }

    }
}

/// <summary>
/// JsonUtility needs a top-level object whose "records" field holds the array.
/// </summary>
[System.Serializable]
public class FakeRecords
{
    public FakeRecord[] records;
}

/// <summary>
/// Field names must match the JSON keys for JsonUtility to fill them. The values are copied
/// unchanged into RaceRecord.
/// </summary>
[System.Serializable]
public class FakeRecord
{

    public float ms;
    public float c;
    public float ac;
    public float carK;
    public int carId;
    public int score;
}
