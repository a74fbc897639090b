/*
 * Shows a pop-up saying the player lacks a currency and routes them to where more can be obtained.
 * Static Show calls reach the scene instance stored in Awake. They pick which of three containers
 * to display from the money type and from whether the relevant car is a tournament car, and keep
 * both values for the open-bank button. While enabled, the panel makes its close button the custom
 * back target on UIPanelController. A callback passed to Show runs only when the panel closes
 * through hide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NotEnoughMoneyUI : PopUp
{
    static NotEnoughMoneyUI Instance;
    MoneyType moneyType;
    [SerializeField] private Button closeButton;

    void Awake()
    {
        Instance = this;
    }

    [SerializeField] private GameObject detailsContainer;
    [SerializeField] private GameObject moneyContainer;
    
    [SerializeField] private GameObject detailsContainerTournament;
    static bool isTournamentDetail;
    
    private void OnEnable()
    {
        if (UIPanelController.Instance != null)
        {
            UIPanelController.Instance.CustomBack = closeButton;
        }
    }

    private void OnDisable()
    {
        if (UIPanelController.Instance != null)
        {
            UIPanelController.Instance.CustomBack = null;
        }

        // Clearing here means the callback fires at most once and never carries into a later Show
        // that passes none. Because onClick_openBank deactivates the panel before anything else,
        // that path never runs the callback.
        onPressedNo = null;
    }

    public void hide()
    {
        if (onPressedNo != null)
        {
            // Runs before base.hide because deactivation triggers OnDisable, which clears the
            // callback.
            onPressedNo();
        }
        base.hide();
    }

    static Action onPressedNo;

    public static void Show(MoneyType type, Action onPressedNo)
    {
        if (Instance == null) return;
        NotEnoughMoneyUI.onPressedNo = onPressedNo;
        Show(type);
    }

    public static void Show(MoneyType type = MoneyType.Gold)
    {
        if (Instance == null) return;

        Instance.moneyType = type;
        Instance.show();

        // Reset on every call so an earlier car's flag does not survive when no car is found. The
        // car is the auto store's current selection when that controller exists, otherwise
        // GameManager's current car.
        isTournamentDetail = false;
        if (AutoStoreUIController.Instance != null)
        {
            int newCarId = AutoStoreUIController.Instance.GetCurrentCarId();
            Automobile car = GameData.Instance.GameDataBase.GetCarById(newCarId);
            if (car != null)
            {
                isTournamentDetail = car.IsTournament == 1;
            }
        }
        else
        {
            int carId = Singleton<GameManager>.Instance.CurrentCar.CarId;
            Automobile car = GameData.Instance.GameDataBase.GetCarById(carId);
            if (car != null)
            {
                isTournamentDetail = car.IsTournament == 1;
            }
        }
        
        // Exactly one container ends up active. For example, Detail with a tournament car shows
        // only the tournament container, while Gold or InGame show only the money container.
        Instance.detailsContainer.SetActive(type == MoneyType.Detail && !isTournamentDetail);
        Instance.moneyContainer.SetActive(type != MoneyType.Detail);
        Instance.detailsContainerTournament.SetActive(type == MoneyType.Detail && isTournamentDetail);
    }

    public void onClick_openBank()
    {
        gameObject.SetActive(false);
        if (SceneManager.GetActiveScene().name != "showroom_test")
        {
            InGameBank.ShowBankGold();
            
            return;
        }
        {
            if (UIPanelController.Instance != null)
            {
                UIPanelController.Instance.Back.onClick.Invoke();
                switch (moneyType)
                {
                    case MoneyType.Gold:
                        UIPanelController.Instance.Gold.onClick.Invoke();
                        break;
                    case MoneyType.InGame :
                        UIPanelController.Instance.Silver.onClick.Invoke();
                        break;
                    case MoneyType.Detail:
                        // Detail presses Back a second time. Tournament-car players below
                        // leagueLevelLock are then sent to the Changes panel and the rest to
                        // tournament selection; non-tournament cars get the chests pop-up.
                        UIPanelController.Instance.Back.onClick.Invoke();
                        
                        if (isTournamentDetail)
                        {
                            if (ProfileData.Instance.PlayerData.PlayerLevel < MapSelectionUI.leagueLevelLock)
                            {
                                UIPanelController.Instance.Changes.onClick.Invoke();
                            }
                            else
                            {
                                MapSelectionUI.ChooseTournament();
                                UIPanelController.Instance.ShowBack();
                            }
                        }
                        else
                        {
                            ChestsPopup.Show();
                        }
                        break;
                    default:
                        UIPanelController.Instance.Gold.onClick.Invoke();
                        break;
                }
            }
            else
            {
                // Without a panel controller the bank opens directly, and Detail, having no case
                // here, falls through to gold.
                switch (moneyType)
                {
                    case MoneyType.Gold:
                        BankUI.ShowGold();
                        break;
                    case MoneyType.InGame :
                        BankUI.ShowSilver();
                        break;
                    default:
                        BankUI.ShowGold();
                        break;
                }
            }
        }   
    }
}
