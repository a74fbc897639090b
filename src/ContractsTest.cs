/*
 * Test UI behaviour that either loads contract data or starts a contract through
 * FirebaseController, showing the loading overlay while a request is pending and hiding it in that
 * request's callback. Loaded contracts are logged one by one: the remaining time for those in
 * progress or available, from millisecond timestamps against the server's current time, or the
 * reward for completed ones.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ContractsTest : MonoBehaviour
{
    [SerializeField] private GameObject loadingOverlay;
    [SerializeField] private InputField contractIdField;

    void Awake()
    {
        loadingOverlay.SetActive(false);
    }


    public void onClick_requestContracts()
    {
        loadingOverlay.SetActive(true);
        FirebaseController.GetContractsData(onLoadContracts);
    }


    public void onClick_startContract()
    {
        // int.Parse throws on empty or non-numeric text, so then neither the overlay nor the
        // request happens.
        var contractId = int.Parse(contractIdField.text);

        loadingOverlay.SetActive(true);
        FirebaseController.StartContract(onStartContract, contractId, new [] {14, 6, 9}, new float [] {2.3f, 5.0f, 17.0f});
    }


    private void onStartContract(BaseResponse response)
    {
        Debug.Log($"Contract started status: {response.status} {response.Success}");
        loadingOverlay.SetActive(false);
    }

    private void onLoadContracts(ContractsGlobalData data)
    {
        loadingOverlay.SetActive(false);
        Debug.Log($"Current server time is: {data.NowTime}");
        Debug.Log("Our contracts: ");

        for (int i = 0; i < data.UserData.Contracts.Length; i++)
        {
            Debug.Log("==========");
            var contract = data.UserData.Contracts[i];
            Debug.Log($"Contract id={contract.Id}");

            if (contract._state == ContractState.InProgress)
            {
                Debug.Log($"Contract in progress");
                // Launch time is in milliseconds and TimeToComplete in seconds: launch 1000000
                // plus 60 seconds gives 1060000, and with NowTime 1030000 the next line gives 30
                // seconds left.
                var expireTime = contract._launchTime + contract.TimeToComplete * 1000;
                var secondsLeft = (expireTime - data.NowTime) / 1000;
                // An expiry already in the past gives a negative span here.
                var timeLeft = new TimeSpan(0, 0, (int) secondsLeft);
                Debug.Log($"Time left before complete={timeLeft.ToString()}");
            }
            else if (contract._state == ContractState.Available)
            {
                Debug.Log($"Contract available");
                // Same arithmetic as above, but from the contract's start time and its lifetime.
                var expireTime = contract._startTime + contract.ContractLifeTime * 1000;
                var secondsLeft = (expireTime - data.NowTime) / 1000;
                var timeLeft = new TimeSpan(0, 0, (int) secondsLeft);
                Debug.Log($"Time left before death={timeLeft.ToString()}");
            }
            else if (contract._state == ContractState.Completed)
            {
                Debug.Log($"Contract complteted!");
                Debug.Log($"Your reward is {UnityEngine.JsonUtility.ToJson(contract.Reward)}");
            }

            Debug.Log("==========");
        }
    }
}
