/*
 * Group of UI references for the contract briefing panel. Marking it Serializable lets these
 * fields appear nested inside the owning component in the Unity inspector. FarmController opens
 * Panel and sets the three reward images.
 */
using System;
using Farm.Code;
using UnityEngine;
using UnityEngine.UI;

namespace Farm.Code
{
    [Serializable]
    public class PanelBriefing
    {
        public GameObject Panel;
        public Button Back;
        public Text TimeRemaining;
        public Text FuelCount;
        public Text MissionText;
        public Text BriefingText;
        public Text MissionTimeRemaining;
        public Text RatingGoalText;
        public Text CurrentRatingText;
        public Text Text_caurrent_cars_to_contract;
        public Text Text_all_cars;
        public Text Reward_text;
        public Text Reward_chance;
        public Text Switch_Contract;
        public Text OffColdown;
        public Text NeedFuelCount;
        public Image RewardImage;
        public Image DetailImage;
        public Image CarImage;
    }
}
