/*
 * Builds the contracts screen from server data and keeps it running. OnEnable asks for contract
 * data and hands ContractManager.GlobalData as the callback, which then calls Initialize.
 * Initialize gives each contract a slot under DummyQuests, spawns a card there and starts a
 * once-per-second countdown for it. Completed contracts get no card: their numeric Ids go to the
 * server, and TakeContractReward pays out and frees cars. Slot assignments live in the player
 * profile as a map keyed by each contract's string _id, so a contract keeps its slot between
 * visits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Farm.Code
{
    public class FarmController : MonoBehaviour
    {
        #region State

        /// <summary>
        /// Set in OnEnable; ContractManager reaches this screen through it once data arrives.
        /// </summary>
        public static FarmController Instance;
        
        #endregion
        /// <summary>
        /// One-shot slot index for the next contract that has no slot yet; ConstructPlace uses it
        /// once and then resets it to -1.
        /// </summary>
        public int switchValue = -1;
        public Transform DummyQuests;
        public Dictionary<string, FarmQuest> Quests;
        public MenuMaskTransformer MaskTransformer;
        public PanelBriefing PanelBriefing;
        
        /// <summary>
        /// Running countdown coroutines keyed by contract _id; UpdateCoroutine rebuilds it on every
        /// Initialize.
        /// </summary>
        private Dictionary<string, Coroutine> timeRoutine;
        public Dictionary<string, int[]> AutoInProgress;
        private bool isBriefingOpen;
        public ContractCarSelector CarSelector;
        public int[] Ids;
        /// <summary>
        /// Remaining time per contract _id, which TimeCoroutine lowers by one second per tick.
        /// </summary>
        public Dictionary<string, TimeSpan> TimeQuest;
        private List<ContractQuest> completedQuests;
        private DataFromFirebase tempData;
        /// <summary>
        /// Reads and writes the profile's map directly, so assigning here replaces the stored slot
        /// map.
        /// </summary>
        public Dictionary<string, int> ContractPlaces
        {
            get
            {
                return ProfileData.Instance.PlayerData.ContractPlaces;
            }
            set
            {
                ProfileData.Instance.PlayerData.ContractPlaces = value;
            }
        }

        private void OnEnable()
        {
            UIPanelController.flagAlreadyShown = true;
            LoadingOverlay.Show();

            Instance = this;
            // The flag stays true until GlobalData receives non-null data. If it is still true
            // after the 10-second timeout, the timeout closes this screen and destroys it.
            ContractManager.NoInternetNeeded = true;
            FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
            Debug.Log("FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);");
            StartCoroutine(ContractManager.Instance.waitForInternetTimeout());
            Debug.Log("StartCoroutine(ContractManager.Instance.waitForInternetTimeout());");
        }

        #region Places
        
        private Dictionary<string,int> ConstructPlace(ContractQuest[] Contracts)
        {   
            // When the profile already has a map, new entries go into that same dictionary rather
            // than a copy.
            var currentPlace = ProfileData.Instance.PlayerData.ContractPlaces;
            if (currentPlace == null)
            {
                currentPlace = new Dictionary<string, int>();
            }
            
            foreach (var contract in Contracts)
            {
                // Contracts that already hold a slot keep it; only unseen _ids are placed.
                if (!currentPlace.ContainsKey(contract._id))
                {
                    if (switchValue >= 0)
                    {
                        currentPlace.Add(contract._id, switchValue);
                        switchValue = -1;
                    }
                    else
                    {
                        currentPlace.Add(contract._id, RandomDummyId(currentPlace));
                        Debug.Log(contract._id + " Этот id добавлен");
                    }
                }
            }
            
            return currentPlace;
        }

        /// <summary>
        /// Draws a random child index of DummyQuests and redraws until no other contract holds it.
        /// With 4 slots and slots 0 and 2 taken, only 1 or 3 is returned.
        /// </summary>
        private int RandomDummyId(Dictionary<string,int> currentPlace)
        {
            var result = UnityEngine.Random.Range(0, DummyQuests.childCount);
            if (currentPlace.Count > 0)
            {
                while (currentPlace.ContainsValue(result))
                {
                    result = UnityEngine.Random.Range(0, DummyQuests.childCount);
                }
            }
            
            return result;
        }
        #endregion

        public void OnClick_Contract(ContractQuest contract)
        {
            StartCoroutine(BriefingInitialize(contract));
            // The overlay is hidden as soon as the briefing coroutine starts, before its 0.3 s
            // wait ends.
            LoadingOverlay.Hide();
        }

        private void OnDisable()
        {
            // Asks for data again on disable and stops every countdown so no timer touches cards
            // that are gone.
            FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
            if (timeRoutine != null)
            {
                foreach (var routine in timeRoutine)
                {
                    if (routine.Value != null)
                    {
                        StopCoroutine(routine.Value);
                    }
                }
            }
        }

        private bool ApproveCondition(ContractCondition condition)
        {
            return true;
        }

        /// <summary>
        /// Runs as the server callback after completed contracts are removed, and does nothing
        /// unless the response reports success. For each completed contract, a win pays the reward
        /// and queues it for display; a loss only queues it. The cars recorded under the contract's
        /// numeric Id get IsContract cleared, and both the slot and in-progress entries are
        /// dropped.
        /// </summary>
        private void TakeContractReward(BaseResponse response)
        {
            if (response != null && response.Success)
            {
                List<Reward> outRewards = new List<Reward>();
                List<Reward> outRewardsLose = new List<Reward>();
                Debug.Log("NaxtForeach");
                foreach (ContractQuest contract in completedQuests)
                {
                    if (contract.Won)
                    {
                        contract.Reward.TakeReward();
                        outRewards.Add(contract.Reward);
                    }
                    else
                    {
                        outRewardsLose.Add(contract.Reward);
                    }
                    
                    if (ProfileData.Instance.PlayerData.ContractInProgressCars.ContainsKey(contract.Id.ToString()))
                    {
                        foreach (int id in ProfileData.Instance.PlayerData.ContractInProgressCars[contract.Id.ToString()])
                        {
                            ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(id)].IsContract = false;
                        }
                    }

                    if (ProfileData.Instance.PlayerData.ContractPlaces.ContainsKey(contract._id))
                    {
                        ProfileData.Instance.PlayerData.ContractPlaces.Remove(contract._id);
                    }
                    
                    ProfileData.Instance.PlayerData.ContractInProgressCars.Remove(contract.Id.ToString());
                }

                StartCoroutine(Queue(outRewards.ToArray(),outRewardsLose.ToArray()));
                // Cleared here; Initialize creates a new list before the next use.
                completedQuests = null;
            }
        }

        /// <summary>
        /// Shows rewards one at a time, waiting while the panel is open, wins before losses. It
        /// then fetches contract data again, which rebuilds the screen.
        /// </summary>
        public IEnumerator Queue(Reward[] winRewards, Reward[] loseRewards)
        {
            for (int i = 0; i < winRewards.Length; i++)
            {
                RewardPanel.Show(winRewards[i],true);
                while (RewardPanel.Instance.IsShow)
                {
                    yield return null;
                }
            }
            for (int i = 0; i < loseRewards.Length; i++)
            {
                RewardPanel.Show(loseRewards[i],false);
                while (RewardPanel.Instance.IsShow)
                {
                    yield return null;
                }
            }
            FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
        }

        /// <summary>
        /// Start time is in milliseconds and lifetime in seconds. For example, start 1,000,000 ms,
        /// lifetime 60 s and now 1,030,000 ms give an end of 1,060,000 and 30 s left. Integer
        /// division truncates any part second.
        /// </summary>
        public TimeSpan AddTime(ContractQuest contract)
        {
            long endTimeValue = contract._startTime + contract.ContractLifeTime*1000;
            long secondsLeft = (endTimeValue - ContractManager.Instance.ContractData.NowTime) / 1000;
            
            return TimeSpan.FromSeconds(secondsLeft);
        }

        /// <summary>
        /// Only the first child of each slot is destroyed; Initialize also destroys every child of
        /// the assigned slots.
        /// </summary>
        public void ClearDummys()
        {
            foreach (Transform dummy in DummyQuests.transform)
            {
                if (dummy.childCount > 0)
                {
                    Destroy(dummy.GetChild(0).gameObject);
                }
            }
        }

        /// <summary>
        /// Stops every running countdown, then replaces the dictionary so InitAvailable and
        /// InitInProgress can Add keys without clashing with old entries.
        /// </summary>
        private void UpdateCoroutine()
        {
            if (timeRoutine != null)
            {
                var stoppedIds = new List<string>();
                foreach (var routine in timeRoutine)
                {
                    if (routine.Value != null)
                    {
                        Debug.Log(routine.Key + " = Stopped Routine");
                        StopCoroutine(routine.Value);
                        stoppedIds.Add(routine.Key);
                    }
                }

                foreach( var id in stoppedIds)
                {
                    timeRoutine.Remove(id);
                }
            }
            timeRoutine = new Dictionary<string, Coroutine>();

        }

        /// <summary>
        /// The slot is freed right away so a new contract can use it, and the contract is queued
        /// for CalculateComplete.
        /// </summary>
        private void InitComplete(ContractQuest contract)
        {   
            var ids = new List<int>();
            ContractPlaces.Remove(contract._id);
            ids.Add(contract.Id);
            completedQuests.Add(contract);

        }
        
        private void InitOther(ContractQuest contract, int placeValue)
        {   
            // The card is parented to the slot this contract was assigned in ConstructPlace.
            var card = Instantiate(Resources.Load<GameObject>("UI/Quest[Farm]"), DummyQuests.GetChild(placeValue), false);
            FarmQuest farmQuest = card.GetComponent<FarmQuest>();
            // Dictionary.Add throws if the same _id appears twice in one Initialize.
            Quests.Add(contract._id, farmQuest);
            Quests[contract._id]._quest.PriceText.text = contract.Reward.Value.ToString();
            
            // Detail rewards show two icons, the detail at index 0 and the car at index 1; other
            // rewards show a single icon.
            if (CheckTypeReward(Quests[contract._id]._quest.RewardImage, Quests[contract._id]._quest.DetailImage.gameObject, contract.Reward))
            {
                Quests[contract._id]._quest.DetailImage.sprite = contract.Reward.GetFullDetailIcons()[0];
                Quests[contract._id]._quest.CarImage.sprite = contract.Reward.GetFullDetailIcons()[1];
            }
            else
            {
                Quests[contract._id]._quest.RewardImage.sprite = contract.Reward.GetHighQualityIcon();
            }
            // The lambda keeps its own local copy of the contract, so each button opens its own
            // contract.
            var capture = contract;
            Action action = () =>
            {   
                LoadingOverlay.Show();
                OnClick_Contract(capture);
            };
            Quests[contract._id]._quest.ContractButton.onClick.AddListener(() => action());

            // Only Available and InProgress contracts get a state text and a countdown; other
            // states get neither.
            switch (contract._state)
            {
                case ContractState.Available:
                    InitAvailable(contract);
                    break;
                case ContractState.InProgress:
                    InitInProgress(contract);
                    break;
            }
            
            ColorCorrector(contract);
            Quests[contract._id].State = contract._state;
        }

        private void ColorCorrector(ContractQuest contract)
        {
            var point = Quests[contract._id]._quest.PointImage;
            // In-progress cards use the given hex colour for time, state and point; all others use
            // white.
            var color = contract._state == ContractState.InProgress ? ColorConverter.HexToColor("FF981EFF") : Color.white;
            
            Quests[contract._id]._quest.TimeText.color = color;
            Quests[contract._id]._quest.StateText.color = color;
            point.color = color;
        }

        private void InitAvailable(ContractQuest contract)
        {
            Quests[contract._id]._quest.StateText.text = Localizator.Get("contract_available");
            Debug.Log(contract._startTime + "start");
            TimeQuest.Add(contract._id,AddTime(contract));
            Debug.Log(TimeQuest[contract._id] + "Life Quest");
            timeRoutine.Add(contract._id,StartCoroutine(TimeCoroutine(contract._id)));
        }

        private void InitInProgress(ContractQuest contract)
        {   
            Quests[contract._id]._quest.StateText.text = Localizator.Get("contract_in_progress");
            
            // Launch time is in milliseconds and duration in seconds. For example, launch 0,
            // duration 120 and now 30,000 give 90 s left.
            long endTimeValue = contract._launchTime + contract.TimeToComplete*1000;
            long secondsLeft = (endTimeValue - ContractManager.Instance.ContractData.NowTime) / 1000;
            
            TimeQuest[contract._id] = new TimeSpan(0, 0, (int)secondsLeft);
            Quests[contract._id]._quest.TimeText.text = TimeQuest[contract._id].ToString();
                
            timeRoutine.Add(contract._id, StartCoroutine(TimeCoroutine(contract._id)));
        }

        private void CalculateComplete()
        {
            // The server is called only when at least one contract is completed, and it gets
            // numeric Ids rather than string _ids.
            if (completedQuests.Count > 0)
            {
                int[] completeIds = new int[completedQuests.Count];
                for (int i = 0; i < completedQuests.Count; i++)
                {
                    completeIds[i] = completedQuests[i].Id;
                }
                FirebaseController.RemoveCompletedContracts(TakeContractReward, completeIds);
            }
        }

        /// <summary>
        /// Order matters here. Slots must be built before cards are spawned, and Quests and
        /// TimeQuest must be empty and the timers stopped before Init* adds keys. Completed
        /// contracts must be collected before CalculateComplete sends them.
        /// </summary>
        public void Initialize(ContractsGlobalData data)
        {
            ClearDummys();
            if (data != null)
            {
                ContractManager.Instance.ContractData = data;

                Ids = new int[data.UserData.Contracts.Length];

                completedQuests = new List<ContractQuest>();

                
                if (ContractPlaces == null)
                {
                    ContractPlaces = new Dictionary<string, int>();
                }
                else
                {
                    // If more slots are stored than contracts exist, the whole map is cleared. For
                    // example, 5 stored and 3 contracts means all 3 are placed afresh.
                    CheckPlaces(ContractManager.Instance.ContractData.UserData.Contracts.Length);
                }
                ContractPlaces = ConstructPlace(ContractManager.Instance.ContractData.UserData.Contracts);
                StartCoroutine(MaskTransformer.AnimEnable());
                
                Quests = new Dictionary<string, FarmQuest>();
                TimeQuest = new Dictionary<string, TimeSpan>();
                UpdateCoroutine();
                
                foreach (KeyValuePair<string, int> place in ContractPlaces)
                {
                    for (var j = 0; j < DummyQuests.GetChild(place.Value).childCount; j++)
                    {
                        Destroy(DummyQuests.GetChild(place.Value).GetChild(j).gameObject);
                    }
                }

                // Init contracts
                foreach (var contract in data.UserData.Contracts)
                {
                    switch (contract._state)
                    {
                        case ContractState.Completed:
                            InitComplete(contract);
                            break;
                        default:
                            // Finds this contract's slot by _id; a contract with no slot gets no
                            // card.
                            foreach (KeyValuePair<string,int> place in ContractPlaces)
                            {
                                if (string.Equals(place.Key, contract._id))
                                {
                                    InitOther(contract,place.Value);
                                }
                            }
                            break;
                    }
                }
                
                CalculateComplete();
                JsonManager.Serialize(true);
            }
        }

        private void CheckPlaces(int Length)
        {
            if (ContractPlaces.Count > 0)
            {
                if (ContractPlaces.Count > Length)
                {
                    ContractPlaces = new Dictionary<string, int>();
                }
            }
        }

        #region BannedButWork

        private void response(BaseResponse resp)
        {
            if (resp.status=="success")
            {
            }
        }

        #endregion

        /// <summary>
        /// Ticks once per second, lowering the stored time and updating the card text. When time
        /// reaches zero it hides the car selector, shows the overlay and asks for data again.
        /// GlobalData then runs Initialize, which rebuilds every card.
        /// </summary>
        public IEnumerator TimeCoroutine(string id)
        {
            TimeSpan ts = TimeSpan.FromSeconds(1);
            Debug.Log("TimeQuest[id] = " + id);
            if (TimeQuest.ContainsKey(id))
            {
                while (TimeQuest[id].TotalSeconds > 0 && TimeQuest.ContainsKey(id))
                {
                   yield return new WaitForSeconds(1f);
                   Debug.Log(TimeQuest[id].TotalSeconds + "seconds");
                   TimeQuest[id] -= ts;
                   Debug.Log("Quests[id] = " + Quests[id].name);
                   Quests[id]._quest.TimeText.text = CarSelector.FormattedTime(TimeQuest[id]);
                }

               if (TimeQuest[id].TotalSeconds <= 0)
               {
                   CarSelector.gameObject.SetActive(false);
                   LoadingOverlay.Show();
                   FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
               }
            }
        }

        /// <summary>
        /// The id must be a key in timeRoutine, or the indexer throws.
        /// </summary>
        public void StopTimeRoutine( string id)
        {
          if (timeRoutine[id] != null)
          {
              StopCoroutine(timeRoutine[id]);
              timeRoutine.Remove(id);
          }   
        }

        /// <summary>
        /// Toggles the two image groups to match the reward type and returns true for detail
        /// rewards.
        /// </summary>
        private bool CheckTypeReward(Image rewardImage, GameObject detailObject,Reward reward)
        {
            if (reward.Type == GiftType.Detail)
            {
                rewardImage.enabled = false;
                detailObject.SetActive(true);
                return true;
            }
            rewardImage.enabled = true;
            detailObject.SetActive(false);
            return false;
        }

        /// <summary>
        /// Returns the selected rating as a rounded percent of the matching contract's target; for
        /// example, 150 of 200 gives 75. It returns 0 when no contract has that _id.
        /// </summary>
        public int CalculatePercent(ContractQuest[] quests, string contractId)
        {
            foreach (var quest in quests)
            {
                if (string.Equals(quest._id, contractId))
                {
                    return Mathf.RoundToInt((100f * CarSelector.ChoiseAllRating / quest.TargetRating));
                }
            }

            return 0;
        }

        /// <summary>
        /// Waits 0.3 s, points the car selector at the contract, fills in the reward images, opens
        /// the panel and then updates the briefing.
        /// </summary>
        public IEnumerator BriefingInitialize(ContractQuest contract)
        {
            yield return new WaitForSeconds(.3f);

            CarSelector.lengthChoiseCar = contract.CarsForContract;
            CarSelector.contract = contract;
            CarSelector.ContractID = contract.Id;
            if (CheckTypeReward(PanelBriefing.RewardImage, PanelBriefing.DetailImage.gameObject, contract.Reward))
            {
                PanelBriefing.DetailImage.sprite = contract.Reward.GetFullDetailIcons()[0];
                PanelBriefing.CarImage.sprite = contract.Reward.GetFullDetailIcons()[1];
            }
            else
            {
                PanelBriefing.RewardImage.sprite = contract.Reward.GetHighQualityIcon();
            }


            PanelBriefing.Panel.SetActive(true);
            CarSelector.UpdateBriefing(contract);
        }

        public void OnClick_Back()
        {
            UIPanelController.Instance.Back.onClick.Invoke();
        }
    }
}
