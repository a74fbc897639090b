/*
 * Top-level upgrade screen for the current car. It sets the car image once, then refreshes the
 * detail-count panel and every UpgradeItemUI row on Start and whenever
 * UpgrateTimersManager.onCarUpgraded fires. The details panel shows only for cars whose MoneyType
 * is Detail.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI for car upgrades and details.
/// </summary>
public class UpgradeUINew : MonoBehaviour
{
    [SerializeField]
    UpgradeItemUI[] items;
    [SerializeField]
    GameObject detailsPanel;
    [SerializeField]
    Text detailsNumberField;
    [SerializeField]
    Image carIconImage;

    public const int TierDeailsNumber = 5;

    Automobile autoData;

    void Start()
    {
        initialize();
        UpdateUI();
        UpgrateTimersManager.onCarUpgraded += UpdateUI;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static event from calling into a destroyed screen.
        UpgrateTimersManager.onCarUpgraded -= UpdateUI;
    }

    void initialize()
    {
        autoData = GameData.Instance.GameDataBase.GetCarById(GameManager.Instance.CurrentCar.CarId);
        carIconImage.sprite = autoData.GetCarImage();
    }

    public void UpdateUI()
    {
        bool isDetailsUI = autoData.MoneyType == MoneyType.Detail;
        detailsPanel.SetActive(isDetailsUI);
        if (isDetailsUI)
        {
            detailsNumberField.text = ProfileData.Instance.PlayerData.GetDetailByCar(autoData.Id).ToString();
        }
        for (int i = 0; i < items.Length; i++)
        {
            items[i].UpdateUI();
        }
    }

    public void onClick_findDetails()
    {
        if (UIPanelController.Instance != null)
        {
            // Goes back to the main screen first. A tournament car then leads to the events panel
            // if the player is below the league unlock level, or to the tournament panel
            // otherwise. Any other car opens the chests popup.
            UIPanelController.Instance.Back.onClick.Invoke(); //--------go back from upgrade panel to main screen
            if (autoData != null)
            {
                if (autoData.IsTournament == 1)
                {
                    if (ProfileData.Instance.PlayerData.PlayerLevel < MapSelectionUI.leagueLevelLock)
                        UIPanelController.Instance.Changes.onClick.Invoke(); //------------open events panel like a back
                    else
                    {
                        MapSelectionUI.ChooseTournament();
                        UIPanelController.Instance.ShowBack(); //-------------open tournament panel like a back
                    }
                }
                else
                {
                    ChestsPopup.Show();
                }
            }
        }
    }
}
