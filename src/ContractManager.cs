/*
 * Holds the latest contract data for the whole game and connects the data fetch to the contracts
 * screen. GlobalData is the fetch callback: it stores the data, rebuilds FarmController and
 * recomputes which profile cars are busy. waitForInternetTimeout works with the static
 * NoInternetNeeded flag. If no non-null data has cleared the flag within 10 seconds, it shows an
 * internet error and closes the screen.
 */
using System.Collections;
using Farm.Code;
using UnityEngine;

public class ContractManager : MonoBehaviour
{
    public static ContractManager Instance;
    public ContractsGlobalData ContractData;

    /// <summary>
    /// FarmController sets this on enable; only GlobalData clears it.
    /// </summary>
    public static bool NoInternetNeeded = false;

    private void Awake()
    {
        Instance = this;
    }

    #region WaitForInternet
    
    public IEnumerator waitForInternetTimeout()
    {
        Debug.Log("wait start");
        yield return new WaitForSeconds(10f);
        Debug.Log("yield return new WaitForSeconds(10f);");
        
        // Still true means no usable data arrived in time, so the overlay is hidden, the error is
        // shown, navigation goes back and the screen object is destroyed.
        if (NoInternetNeeded)
        {
            Debug.Log("wait close");
            LoadingOverlay.Hide();
            ErrorPanel.Show(ErrorType.InternetIsRequired);
            UIPanelController.Instance.Back.onClick.Invoke();
            Destroy(FarmController.Instance.gameObject);
        }
        
        Debug.Log("waitForInternetTimeout() done");
    }
    
    #endregion
    
    #region Data

    public void GlobalData(ContractsGlobalData data)
    {
        // Null data leaves NoInternetNeeded set, so the timeout still fires.
        if (data == null) return;
        Debug.Log("if (data == null) return;");
        
        NoInternetNeeded = false;
        Debug.Log("NoInternetNeeded = false;");
        
        ContractData = new ContractsGlobalData();
        Debug.Log("ContractData = new ContractsGlobalData();");

        
        ContractData = data;
        Debug.Log("ContractData = data;");
        LoadingOverlay.Hide();
        Debug.Log("LoadingOverlay.Hide();");

        if (FarmController.Instance != null)
        {
            Debug.Log("if (FarmController.Instance)");
            FarmController.Instance.Initialize(data);
            Debug.Log(" FarmController.Instance.Initialize(data);");

            // At most one follow-up runs, checked in the order Switch, Skip, Start.
            if (FarmController.Instance.CarSelector.IsSwitch)
            {
                Debug.Log("if (FarmController.Instance.CarSelector.IsSwitch)");
                FarmController.Instance.CarSelector.SwitchUpdate();
                Debug.Log("FarmController.Instance.CarSelector.SwitchUpdate();");
            }
            else if (FarmController.Instance.CarSelector.IsSkip)
            {
                Debug.Log("else if (FarmController.Instance.CarSelector.IsSkip)");
                FarmController.Instance.CarSelector.SkipUpdate();
                Debug.Log("FarmController.Instance.CarSelector.SkipUpdate();");
            }
            else if (FarmController.Instance.CarSelector.IsStart)
            {
                Debug.Log("else if (FarmController.Instance.CarSelector.IsStart)");
                FarmController.Instance.CarSelector.StartUpdate();
                Debug.Log("FarmController.Instance.CarSelector.StartUpdate();");
            }
        }

        // A car is marked busy when any in-progress contract lists its carId. For example, car 7
        // in an in-progress contract's _carsIds becomes IsContract true, and every other car
        // becomes false.
        foreach (var playerCars in ProfileData.Instance.PlayerData.CarsFixed)
        {
            var isFixed = false;
            
            if (Instance.ContractData.UserData.Contracts != null)
                foreach (var contract in Instance.ContractData.UserData.Contracts)
                {
                    if (contract._carsIds == null) continue;
                    foreach (var contractCarId in contract._carsIds)
                    {
                        if(contract._state == ContractState.InProgress && playerCars.Value.carId == contractCarId)
                        {
                            isFixed = true;
                            break;
                        }
                    }
                }

            playerCars.Value.IsContract = isFixed;
        }
    }
    #endregion
}
