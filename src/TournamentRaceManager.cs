/*
 * Spawns an AI opponent for a race from a stored RaceRecord and reports its score as the race goes
 * on. If RecordForReading is set before this component's Awake, it builds the recorded car,
 * configures it from the record's tuning values, adds a PlayerAI driver and applies paint and
 * disk. GetOpponentScore scales the recorded score by a curve over normalized race time.
 */
using UnityEngine;

public class TournamentRaceManager : MonoBehaviour
{
    public static RaceRecord RecordForReading;
    private static TournamentRaceManager instance;
    private static CarController aiCarController;
    [SerializeField] private AnimationCurve opponentScoreCurve;
    private bool scoreAlreadyTriggered;

    private void Awake()
    {
        if (RecordForReading != null)
        {
            initializePlayer();
        }

        // GetOpponentScore needs this instance and a spawned car, so it depends on Awake having
        // run with a record.
        instance = this;
    }

    private void initializePlayer()
    {
        var carId = RecordForReading.carId;
        var car = GameData.Instance.GameDataBase.GetCarById(carId);
        var prefab = Singleton<GameManager>.Instance.LoadedCar(car.NameId, carId);
        var opponentCar = Instantiate(prefab);
        // The car's transform carries the PlayerAI that is added below, so the AI starts from this
        // fixed spot.
        opponentCar.transform.position = new Vector3(-2, 0, -21);
        aiCarController = opponentCar.GetComponent<CarController>();
        aiCarController.ConfigurateCar(new CarConfig(RecordForReading.ms, RecordForReading.ac, RecordForReading.c,
            RecordForReading.carK));
        var ai = aiCarController.gameObject.AddComponent<PlayerAI>();
        aiCarController.updatePlayerAI();
        ai.Record = RecordForReading;
        var body = aiCarController.GetComponent<Car>();
        body.SetStylingColor(RecordForReading.colorIndex);
        body.SetDisk(RecordForReading.diskIndex);
    }

    public static int GetOpponentScore(float raceTimeNormalized)
    {
        var multi = instance.opponentScoreCurve.Evaluate(raceTimeNormalized);
        // The score stays 0 until the AI car first reaches 60 km/h. After that the latch stays set
        // and the curve applies alone. For example, a score of 1000 at a curve value of 0.25 gives
        // 250.
        if (!instance.scoreAlreadyTriggered)
        {
            if (aiCarController.SpeedKMH < 60)
            {
                multi = 0;
            }
            else
            {
                instance.scoreAlreadyTriggered = true;
            }
        }

        return Mathf.CeilToInt(RecordForReading.score * multi);
    }

    private void OnDestroy()
    {
        // Clearing the static means a later load of this scene without a new record spawns no
        // opponent.
        RecordForReading = null;
    }
}
