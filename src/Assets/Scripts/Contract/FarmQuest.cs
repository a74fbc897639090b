/*
 * Card component for one contract slot, holding its state and its UI references in _quest.
 * UpdateState fills in the localized state label, the reward price, an hours:minutes:seconds time
 * and the reward icon. It throws for any state other than Available, InProgress or Completed.
 * Initialize ignores its arguments and only resets the state to Available.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Farm.Code
{
    public class FarmQuest : MonoBehaviour
    {
        
        public ContractState State;
        public UiQuest _quest;

        public void Initialize(params object[] initializeObjects)
        {
            State = ContractState.Available;
        }

        public void UpdateState(ContractState state, Reward reward, TimeSpan time)
        {   
            switch (state)
            {
                case ContractState.Available:
                    _quest.StateText.text = Localizator.Get("Contract_state_available");
                    break;
                case ContractState.InProgress:
                    _quest.StateText.text = Localizator.Get("Contract_state_inprogress");
                    break;
                case ContractState.Completed:
                    _quest.StateText.text = Localizator.Get("Contract_state_complete");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
            _quest.PriceText.text = reward.Value.ToString();
            // Each part is padded to two digits, so 5 seconds is shown as 05.
            _quest.TimeText.text = $"{time.Hours:00} : {time.Minutes:00} : {time.Seconds:00}";
            _quest.RewardImage.sprite = reward.GetHighQualityIcon();
        }
    }
}
