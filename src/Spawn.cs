using UnityEngine;

/// <summary>
/// The place of the player's car: the garage podium or the start of a track. The scene opens with
/// the current car; a later spawn replaces the car shown.
/// </summary>
public class Spawn : MonoBehaviour
{
    private GameObject spawnedCar;

    private void Start()
    {
        GameManager gameManager = Singleton<GameManager>.Instance;
        if (gameManager.CurrentSpawnCarPrefab == null)
            gameManager.SetInitCar(ProfileData.Instance.PlayerData.IdCurrentCar);

        SpawnCurrentCar(gameManager.CurrentSpawnCarPrefab);
        gameManager.CurrentCar.SetCurrentColor();
    }

    /// <summary>
    /// A carId below zero keeps the id the prefab carries.
    /// </summary>
    public void SpawnCurrentCar(GameObject prefab, int carId = -1)
    {
        if (spawnedCar != null)
            Destroy(spawnedCar);

        spawnedCar = Instantiate(prefab, transform.position, transform.rotation);
        Car car = spawnedCar.GetComponent<Car>();
        if (carId >= 0)
            car.CarId = carId;

        Singleton<GameManager>.Instance.CurrentCar = car;
    }
}
