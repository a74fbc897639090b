/*
 * Fuel indicator that opens the fuel panel on tap, copies the fuel timer into its own text and
 * into FuelPanel, and switches its own object off once the player has any fuel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FuelUI : MonoBehaviour
{
    private static FuelUI Instance;

    [SerializeField] private Text timer;
    [SerializeField] private Text titleField;

    private void Awake()
    {
        // Subscriptions last from Awake to OnDestroy, so they remain active and keep forwarding
        // the timer after checkFuel deactivates the object.
        FuelController.OnChangedFuelTimer += updateTimer;
        ProfileData.Instance.PlayerData.OnChangeFuelCount += onChangeFuelCount;
    }

    private void OnDestroy()
    {
        FuelController.OnChangedFuelTimer -= updateTimer;
        ProfileData.Instance.PlayerData.OnChangeFuelCount -= onChangeFuelCount;
    }

    private void onChangeFuelCount(int count)
    {
        checkFuel();
    }

    private void updateTimer(string timerString)
    {
        timer.text = timerString;
        FuelPanel.UpdateTimer(timerString);
    }

    private void checkFuel()
    {
        if (ProfileData.Instance.PlayerData.FuelCount > 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void onClick_get()
    {
        FuelPanel.Show();
    }
}
