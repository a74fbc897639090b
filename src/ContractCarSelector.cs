/*
 * Runs a contract briefing panel: the player picks owned cars to send on a contract, and the panel
 * sends start, switch and skip requests to the server. On enable it collects fully owned cars and
 * their icons, and UpdateSelectors builds one scroll frame per car. UpdateSelectors then restyles
 * every frame as chosen, already on a contract, last free car or selectable, and refreshes the
 * texts through UpdateText. Adding and removing cars fills the slots in order and keeps
 * ChoiseCars, ChoiseRating and CarCapacity in step. The summed star rating against the quest's
 * target gives a chance shown as a percent and a gradient colour. Each server action disables the
 * three action buttons, shows a loading overlay and starts a timeout, and its response handler
 * charges the player and requests fresh contract data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Farm.Code;
using UnityEngine;
using UnityEngine.UI;


public class ContractCarSelector : MonoBehaviour
{

    /// <summary>
    /// Maps the chance fraction, 0 to 1, to the colour of ColorChance in CalculatePercent.
    /// </summary>
    public Gradient gradient;

    /// <summary>
    /// Ids of the selected cars in the order they were added. Index i matches slot i and
    /// ChoiseRating[i], so removal only takes the last one.
    /// </summary>
    public List<int> ChoiseCars;

    /// <summary>
    /// Ids of fully owned cars in AutostoreOrder order, rebuilt on each enable and re-sorted so
    /// cars already on a contract come last.
    /// </summary>
    public List<int> AllCars;

    /// <summary>
    /// One frame per car id. It is not cleared on disable, so frames and their scroll children are
    /// reused across enables.
    /// </summary>
    Dictionary<int, ContractCarFrame> frames;

    /// <summary>
    /// Star rating of each selected car, parallel to ChoiseCars. It is sent with the ids when a
    /// contract starts.
    /// </summary>
    public List<float> ChoiseRating;

    /// <summary>
    /// Changed only by the arrow buttons, within the limits checked in OnClick_Arrow.
    /// </summary>
    public int lengthViewCar = 3;

    public GameObject PanelCarPrefab;

    public ScrollRect AllCarsScroll;

    public ContractQuest contract;

    /// <summary>
    /// Numeric quest Id sent with switch and skip requests. The Controller dictionaries are keyed
    /// by contract._id instead.
    /// </summary>
    public int ContractID;

    /// <summary>
    /// Sum of the selected cars' stars. It is the numerator of the chance in CalculatePercent.
    /// </summary>
    public float ChoiseAllRating;

    public FarmController Controller;

    public Coroutine UIRoutine;

    public Coroutine TimeOutRoutine;

    public Image ColorChance;

    public Selector Selector;

    /// <summary>
    /// Number of cars the quest requires, taken from CarsForContract in UpdateBriefing. It also
    /// limits how many slot buttons are shown.
    /// </summary>
    public int lengthChoiseCar;

    /// <summary>
    /// Count of selected cars, equal to ChoiseCars.Count, and the index of the next free slot.
    /// </summary>
    public int CarCapacity;

    /// <summary>
    /// Whether the player's ContractFuel covers the quest's cost. It is computed only for available
    /// quests.
    /// </summary>
    public bool IsFuelCount;

    [HideInInspector]
    public bool IsSwitch;

    [HideInInspector]
    public bool IsStart;

    [HideInInspector]
    public bool IsSkip;

    [SerializeField]
    private Sprite DefaultSprite;

    /// <summary>
    /// Purchased cars not on a contract, counted during the last UpdateSelectors run.
    /// </summary>
    private int CarCount;

    /// <summary>
    /// Snapshot of the contract list taken before a switch refresh, so SwitchUpdate can tell which
    /// quest is new.
    /// </summary>
    private ContractQuest[] _tempContracts;

    void OnEnable()
    {
        AllCars = new List<int>();
        Selector.CarSprites = new Dictionary<int, Sprite>();

        // Random.Range with int bounds excludes the maximum, so key is 1 to 10 and picks one of
        // ten localized briefing texts.
        int key = UnityEngine.Random.Range(1, 11);
        Selector.BriefingText.text = Localizator.Get(string.Format("contract_briefing{0}", key));
        Selector.Contract_ID.text = Localizator.Get(string.Format("contract_id{0}", key));
        // Keeps only cars the player rents FULL. Ids must be distinct, because Dictionary.Add
        // throws on a repeated key.
        foreach (int id in GameData.Instance.GameDataBase.AutostoreOrder)
        {
            if (ProfileData.Instance.PlayerData.GetCarById(id).RentType == RentType.FULL)
            {
                AllCars.Add(id);
                Selector.CarSprites.Add(id, Resources.Load<Sprite>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(id).NameId));
            }
        }

        // UpdateSelectors ends by calling UpdateText(contract), which reads the contract's fields,
        // so contract must already be set when the panel is enabled.
        UpdateSelectors();
        // Multi-touch is turned off while the panel is open and turned back on in OnDisable.
        Input.multiTouchEnabled = false;
    }

    void OnDisable()
    {
        AllCars = new List<int>();
        contract = null;
        Input.multiTouchEnabled = true;
        Default();
    }

    private void Default()
    {
        // Returns the selection to empty. Every slot image gets the default sprite and a white
        // frame, and every rating badge is hidden.
        ChoiseCars = new List<int>();
        ChoiseRating = new List<float>();
        ChoiseAllRating = 0;

        CarCapacity = 0;

        foreach (Image image in Selector.ChoiseCarImages)
        {
            image.transform.parent.GetComponent<Image>().color = Color.white;
            image.sprite = DefaultSprite;
        }
        foreach (Text rating in Selector.ChooseCarRatings)
        {
            rating.transform.parent.gameObject.SetActive(false);
        }

        // With no selected cars this sets ChoiseAllRating to 0 and shows "0" as the selected
        // rating.
        CalculateRating();
    }

    private void UpdateSelectors()
    {
        int inParkingSelection = Selector.CarSprites.Count;

        // Start needs exactly the required number of cars and enough fuel. For example, with 2 of
        // 3 cars chosen it stays off even when fuel is enough.
        Selector.StartButton.interactable = CarCapacity == lengthChoiseCar && IsFuelCount;
        Selector.StartPrice.color = Selector.StartText.color = !Selector.StartButton.interactable ? Color.gray : Color.white;

        // Only the first lengthChoiseCar slot buttons are shown. For a 2-car quest, slots 0 and 1
        // are active and the rest are hidden.
        for (int i = 0; i < Selector.ChoiseCarButtons.Count; i++)
        {
            if (i < lengthChoiseCar)
            {
                Selector.ChoiseCarButtons[i].gameObject.SetActive(true);
            }
            else
            {
                Selector.ChoiseCarButtons[i].gameObject.SetActive(false);
            }
        }


        AllCars = SortedCars(AllCars);
        // Frames are created when the scroll content is empty or a listed car (one bought since)
        // has none yet. Later calls reuse the same dictionary and only restyle it.
        frames = ConstructFrame(AllCarsScroll.content.childCount == 0 || AllCars.Any(id => !frames.ContainsKey(id)), frames);

        // Each car is checked in order: selected, then on a contract, then last free car, then
        // selectable. Attention ends with the text of the last car styled.
        foreach (int id in AllCars)
        {
            CarCount = 0;

            // Counts purchased cars that are not on a contract. The value is the same for every id
            // in the outer loop.
            foreach (KeyValuePair<string, CarData> c in ProfileData.Instance.PlayerData.CarsFixed)
            {
                if (c.Value.IsPurchased && !c.Value.IsContract)
                {
                    CarCount++;
                }
            }
            Debug.Log(ChoiseCars.Contains(id) + "this is car in choose");
            // Selected cars take the continue path, so the SwitchButton line below runs only for
            // cars that are not selected.
            if (ChoiseCars.Contains(id))
            {
                frames[id].GetComponent<Button>().interactable = false;
                frames[id].StateText.text = Localizator.Get("contract_car_choise");
                Selector.Attention.text = Localizator.Get("contract_attention1");
                frames[id].FrameImage.color = ColorConverter.HexToColor("008FFF");
                continue;
            }
            if (ProfileData.Instance.GetRentData(id).IsContract)
            {
                frames[id].FrameImage.color = Color.red;
                frames[id].GetComponent<Button>().interactable = false;
                frames[id].StateText.text = Localizator.Get("contract_car_in_progress");
                Selector.Attention.text = Localizator.Get("contract_attention1");
            }
            else if (CarCount - this.CarCapacity <= 1)
            {
                frames[id].FrameImage.color = Color.red;
                frames[id].GetComponent<Button>().interactable = false;
                frames[id].StateText.text = Localizator.Get("contract_car_last");
                Selector.Attention.text = Localizator.Get("contract_attention2");
            }
            else
            {
                frames[id].FrameImage.color = Color.white;
                frames[id].GetComponent<Button>().interactable = true;
                int carId = id;
                // Listeners are cleared first so repeated calls don't stack handlers, and the
                // lambda captures this frame's own id.
                frames[id].GetComponent<Button>().onClick.RemoveAllListeners();
                frames[id].GetComponent<Button>().onClick.AddListener(() => OnClickAddCar(carId));
                frames[id].StateText.text = string.Empty;
                Selector.Attention.text = Localizator.Get("contract_attention1");
            }
            // Switching needs at least two free cars beyond the current selection, the same margin
            // used for the "last car" lock.
            Selector.SwitchButton.interactable = CarCount - CarCapacity > 1;
        }

        UpdateText(contract);
    }

    /// <summary>
    /// Splits the list into free cars followed by cars already on a contract and keeps the relative
    /// order within each group. For example, [5, 2, 9] with car 2 on a contract gives [5, 9, 2].
    /// </summary>
    List<int> SortedCars(List<int> Unsorted)
    {
        List<int> inContract = new List<int>();
        List<int> others = new List<int>();
        foreach (int id in Unsorted)
        {
            if (ProfileData.Instance.GetRentData(id).IsContract)
            {
                inContract.Add(id);
            }
            else
            {
                others.Add(id);
            }
        }

        Unsorted = new List<int>();
        Unsorted.AddRange(others);
        Unsorted.AddRange(inContract);

        return Unsorted;
    }

    /// <summary>
    /// trigger true means build a new frame for every car that has none yet. Otherwise the passed
    /// dictionary is returned unchanged.
    /// </summary>
    Dictionary<int, ContractCarFrame> ConstructFrame(bool trigger, Dictionary<int, ContractCarFrame> frames)
    {
        Dictionary<int, ContractCarFrame> result = frames;

        if (trigger)
        {
            result = frames ?? new Dictionary<int, ContractCarFrame>();
            foreach (int id in AllCars)
            {
                // Existing frames are skipped, so only newly listed cars get a panel, appended
                // after the current children of the scroll content.
                if (result.ContainsKey(id)) continue;
                result.Add(id, Instantiate(PanelCarPrefab).GetComponent<ContractCarFrame>());
                // Passing false keeps the prefab's local layout instead of its world position when
                // it is placed under the scroll content.
                result[id].transform.SetParent(AllCarsScroll.content, false);
                result[id].RatingText.text = ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(id)].Stars.ToString();
                result[id].RatingImage.gameObject.SetActive(true);
                // The icon comes from CarSprites, which OnEnable fills for every id in AllCars.
                result[id].ContentImage.sprite = Selector.CarSprites[id];
            }
        }

        return result;
    }

    public void OnClick_Arrow(string type)
    {
        switch (type)
        {
            case "next":
                {
                    // Next stops once lengthViewCar reaches AllCars.Count - 1. With 5 cars and a
                    // value of 3, it moves to 4, then stops.
                    if (AllCars.Count - 1 <= this.lengthViewCar) return;

                    lengthViewCar++;
                    UpdateSelectors();
                    break;
                }
            case "prev":
                {
                    // Prev never takes the value below 2.
                    if (this.lengthViewCar <= 2) return;

                    lengthViewCar--;
                    UpdateSelectors();
                    break;
                }
        }
    }

    public void OnClickAddCar(int carId)
    {
        Debug.Log("OnClickAddCar");
        // A full selection ignores further clicks, which also keeps the slot index below
        // lengthChoiseCar.
        if (this.CarCapacity >= lengthChoiseCar)
        {
            return;
        }
        this.ChoiseCars.Add(carId);
        CalculateRating();
        // The slot used is CarCapacity before the increment. With one car already chosen, the new
        // car fills slot 1 and CarCapacity becomes 2.
        this.Selector.ChoiseCarImages[this.CarCapacity].sprite = this.Selector.CarSprites[carId];
        this.Selector.ChooseCarRatings[CarCapacity].transform.parent.gameObject.SetActive(true);
        this.Selector.ChooseCarRatings[CarCapacity].text = ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(carId)].Stars.ToString();
        this.Selector.ChoiseCarImages[this.CarCapacity].transform.parent.GetComponent<Image>().color = ColorConverter.HexToColor("008FFF");
        // Only filled slots are clickable. OnClick_RemoveCar turns the slot off again once it is
        // emptied.
        this.Selector.ChoiseCarImages[this.CarCapacity].transform.parent.GetComponent<Button>().interactable = true;
        this.CarCapacity++;
        // The rebuild marks the new car's frame as chosen and may lock other cars as "last".
        UpdateSelectors();
    }

    public void OnClick_RemoveCar()
    {
        // The most recently added car is removed, and then CarCapacity is decremented before it is
        // used as an index, so the cleared slot is the one that car filled.
        this.ChoiseCars.RemoveAt(this.ChoiseCars.Count - 1);
        this.CarCapacity--;
        CalculateRating();
        this.Selector.ChoiseCarImages[this.CarCapacity].sprite = this.DefaultSprite;
        this.Selector.ChooseCarRatings[CarCapacity].text = string.Empty;
        this.Selector.ChooseCarRatings[CarCapacity].transform.parent.gameObject.SetActive(false);
        this.Selector.ChoiseCarImages[this.CarCapacity].transform.parent.GetComponent<Image>().color = Color.white;
        this.Selector.ChoiseCarImages[this.CarCapacity].transform.parent.GetComponent<Button>().interactable = false;
        UpdateSelectors();
    }

    private void CalculateRating()
    {
        float Rating = 0;
        this.ChoiseRating = new List<float>();

        foreach (int carId in this.ChoiseCars)
        {
            // Stars are looked up through the car key, so every selected id must have an entry in
            // CarsFixed.
            this.ChoiseRating.Add(ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(carId)].Stars);
            Rating += ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(carId)].Stars;
        }

        this.ChoiseAllRating = Rating;
        // Shows up to two decimals without trailing zeros: 7.5 gives "7.5" and 8 gives "8".
        // UpdateText later overwrites this with ChoiseAllRating.ToString().
        this.Selector.ChoiseRatingText.text = string.Format("{0:0.##}", Rating);
    }

    public string FormattedTime(int seconds)
    {
        TimeSpan result = TimeSpan.FromSeconds(seconds);

        // Hours come from the floored TotalHours, so they can exceed 24. For example, 90061
        // seconds gives "25:01:01".
        return string.Format("{0:00}:{1:00}:{2:00}", Math.Floor(result.TotalHours), result.Minutes, result.Seconds);
    }

    public string FormattedTime(TimeSpan span)
    {
        // For a negative span the hours are shown as 0, while Minutes and Seconds are used as they
        // are.
        double hours = span.TotalHours > 0 ? Math.Floor(span.TotalHours) : 0;
        return string.Format("{0:00}:{1:00}:{2:00}", hours, span.Minutes, span.Seconds);
    }

    public void UpdateText(ContractQuest quest)
    {
        this.Selector.FuelText.text = ProfileData.Instance.PlayerData.ContractFuel.ToString();
        this.Selector.StartPrice.text = quest.ContractFuel.ToString();
        this.Selector.ContractTimeText.text = this.FormattedTime(quest.TimeToComplete);
        this.Selector.ConditionRatingText.text = string.Format("{0:##}", quest.TargetRating.ToString());
        // The first number is the cars chosen and the second is the cars the quest requires.
        this.Selector.CurrentCarsCounterText.text = string.Format(Localizator.Get("contract_cars_to_contract") + " {0}/{1}", this.CarCapacity, quest.CarsForContract);
        // The first number is free cars left after the selection. For example, 5 free cars with 2
        // chosen shows 3 over the number of listed cars.
        this.Selector.AllCarsCounterText.text = string.Format(Localizator.Get("contract_all_cars") + " {0}/{1}", this.CarCount - this.CarCapacity, this.AllCars.Count);
        this.Selector.RewardText.text = quest.Reward.Value.ToString();
        this.Selector.ChoiseRatingText.text = ChoiseAllRating.ToString();
        // CalculatePercent also recolours ColorChance as a side effect.
        this.Selector.ChanceText.text = string.Format(Localizator.Get("contract_chanse") + "%", CalculatePercent(quest));
        this.Selector.SwitchText.text = Localizator.Get("contract_switch");
        this.Selector.SwitchPrice.text = ContractManager.Instance.ContractData.PriceToSwitch.PriceCount.ToString();
        this.Selector.SkipText.text = Localizator.Get("contracts_skip");
        this.Selector.SkipPrice.text = quest.PriceToSkip.PriceCount.ToString();
    }

    public void UpdateBriefing(ContractQuest quest)
    {
        // Setting this first means the UpdateSelectors call below already uses the new quest's
        // slot count and Start condition.
        lengthChoiseCar = quest.CarsForContract;

        Debug.Log("UpdateBriefing");
        ContractID = quest.Id;
        switch (quest._state)
        {
            case ContractState.Available:
                Debug.Log("Available");
                this.Selector.IsProgress = false;
                this.IsFuelCount = ProfileData.Instance.PlayerData.ContractFuel >= quest.ContractFuel;
                this.Selector.StartButton.onClick.RemoveAllListeners();
                // Each button's listeners are cleared before one is added, so reopening a briefing
                // leaves a single handler.
                this.Selector.StartButton.onClick.AddListener(() => OnClick_StartContract());
                this.Selector.SwitchCoin.sprite = ContractManager.Instance.ContractData.PriceToSwitch.MoneyIcon();
                this.Selector.SwitchButton.onClick.RemoveAllListeners();
                // Switching first opens the purchase panel, which is given OnClick_SwitchContract.
                this.Selector.SwitchButton.onClick.AddListener(() => PurchasePanel.Show(OnClick_SwitchContract));
                break;
            case ContractState.InProgress:
                this.Selector.IsProgress = true;
                // The saved ids for this quest, keyed by its Id as a string, become the selection,
                // so the scroll list shows them as chosen.
                this.ChoiseCars = new List<int>();
                var inProgressCars = ProfileData.Instance.PlayerData.ContractInProgressCars;
                if (inProgressCars != null)
                    if (inProgressCars.ContainsKey(quest.Id.ToString()))
                        for (int i = 0; i < inProgressCars[quest.Id.ToString()].Length; i++)
                        {
                            this.ChoiseCars.Add(inProgressCars[quest.Id.ToString()][i]);
                        }
                float totalRating = 0;
                // The slots are filled from the quest's own _carsIds, not from ChoiseCars. Their
                // buttons are disabled so a running contract's cars can't be removed.
                if (quest._carsIds != null)
                {
                    for (int i = 0; i < quest._carsIds.Length; i++)
                    {
                        Debug.Log(quest._carsIds[i] + "loaded_carId");
                        this.Selector.ChoiseCarImages[i].transform.parent.GetComponent<Image>().color = ColorConverter.HexToColor("008FFF");
                        this.Selector.ChoiseCarButtons[i].interactable = false;
                        this.Selector.ChoiseCarImages[i].sprite = Resources.Load<Sprite>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(quest._carsIds[i]).NameId);
                        this.Selector.ChooseCarRatings[i].transform.parent.gameObject.SetActive(true);
                        this.Selector.ChooseCarRatings[i].text = ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(quest._carsIds[i])].Stars.ToString();
                        totalRating += ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(quest._carsIds[i])].Stars;
                    }
                }
                this.ChoiseAllRating = totalRating;

                // Skip is available only if the player can pay the skip price.
                this.Selector.SkipButton.interactable = ProfileData.Instance.PlayerData.CheckMoney(quest.PriceToSkip);
                this.Selector.SkipCoin.sprite = quest.PriceToSkip.MoneyIcon();
                this.Selector.SkipButton.onClick.RemoveAllListeners();
                this.Selector.SkipButton.onClick.AddListener(() => PurchasePanel.Show(OnClick_SkipContract));

                break;
            case ContractState.Completed:
                // Deactivating here runs OnDisable, which resets the selection and clears the
                // contract, so the updates below are skipped.
                gameObject.SetActive(false);
                return;
        }

        // UpdateSelectors ends with UpdateText(contract), and then UpdateText(quest) refreshes the
        // texts for this quest.
        UpdateSelectors();
        UpdateText(quest);

        // The previous timer is stopped so only one briefing coroutine updates the texts.
        if (UIRoutine != null)
            StopCoroutine(UIRoutine);
        UIRoutine = StartCoroutine(BrifiengUpdateTimes(quest));

    }

    public int CalculatePercent(ContractQuest quest)
    {
        // The chance is the selected rating as a percent of the target, clamped to 100. For
        // example, 6 of 8 gives 75 and colour 0.75, and 10 of 8 gives 125, which is clamped to
        // 100.
        int result = Mathf.RoundToInt(100 * ChoiseAllRating / quest.TargetRating);
        float NormalizedResult = (result > 100 ? 100 : result) / 100f;
        this.ColorChance.color = gradient.Evaluate(NormalizedResult);
        return result > 100 ? 100 : result;
    }

    public void OnClick_StartContract()
    {
        LoadingOverlay.Show();
        ContractManager.NoInternetNeeded = true;
        // Ids and ratings are sent as parallel arrays in selection order, which CalculateRating
        // keeps in step.
        FirebaseController.StartContract(onStartContract, contract.Id, ChoiseCars.ToArray(), ChoiseRating.ToArray());
        StartCoroutine(ContractManager.Instance.waitForInternetTimeout());

        // All three buttons stay disabled until StartUpdate, SwitchUpdate, SkipUpdate or a refusal
        // turns them back on.
        this.Selector.SwitchButton.interactable = this.Selector.SkipButton.interactable = this.Selector.StartButton.interactable = false;
    }
    private void onStartContract(BaseResponse response)
    {
        // A null response is ignored, and the loading overlay stays up until the timeout closes
        // the screen. A refusal hides it and gives the buttons back.
        if (response == null) return;

        ContractManager.NoInternetNeeded = false;
        if (response.Success)
        {
            // A destroyed Unity object compares to false here, so a late response after the panel
            // is gone changes nothing.
            if (this)
            {
                AnalyticsManager.SendContract("start");
                IsStart = true;
                Debug.Log("Contract started status: " + response.status + " " + response.Success);
                // The chosen cars are marked as on a contract locally, which matches what the
                // server accepted.
                foreach (KeyValuePair<string, CarData> c in ProfileData.Instance.PlayerData.CarsFixed)
                {
                    if (c.Value.RentType == RentType.FULL)
                    {
                        foreach (int id in ChoiseCars)
                        {
                            if (c.Value.carId == id)
                            {
                                c.Value.IsContract = true;
                            }
                        }
                    }
                }
                // The first fully owned car not on a contract is spawned and switched to, so the
                // car in use is not one sent away.
                foreach (KeyValuePair<string, CarData> c in ProfileData.Instance.PlayerData.CarsFixed)
                {
                    if (c.Value.RentType == RentType.FULL && !c.Value.IsContract)
                    {
                        GameManager.Instance.CurrentSpawnCarPrefab = GameManager.Instance.LoadedCar(c.Value.Id, c.Value.carId);
                        GameManager.Instance.SwitchCar(GameManager.Instance.CurrentCar.CarId, c.Value.carId);
                        break;
                    }
                }
                if (ProfileData.Instance.PlayerData.ContractInProgressCars == null)
                    ProfileData.Instance.PlayerData.ContractInProgressCars = new Dictionary<string, int[]>();

                // The ContainsKey check keeps a repeated success from making Add throw. The first
                // stored selection is kept.
                if (!ProfileData.Instance.PlayerData.ContractInProgressCars.ContainsKey(contract.Id.ToString()))
                    ProfileData.Instance.PlayerData.ContractInProgressCars.Add(contract.Id.ToString(), ChoiseCars.ToArray());

                // The fuel is charged here, after the server accepts. The overlay stays up until
                // StartUpdate hides it.
                GameManager.Instance.Purchase(this.contract.ContractFuel, MoneyType.ContractFuel);
                FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
            }
        }
        else if (this)
        {
            LoadingOverlay.Hide();
            UpdateSelectors();
        }
    }

    public void StartUpdate()
    {
        // The contract list is rebuilt from the refreshed data, and then the briefing is reopened
        // for the same quest so it shows its new state.
        Controller.Initialize(ContractManager.Instance.ContractData);
        LoadingOverlay.Hide();
        foreach (ContractQuest quest in ContractManager.Instance.ContractData.UserData.Contracts)
        {
            if (quest._id == contract._id)
            {
                Controller.OnClick_Contract(quest);
            }
        }
        IsStart = false;
        // The three buttons come back after one second, whatever the current selection or funds.
        StartCoroutine(activeButtons());
    }

    private IEnumerator activeButtons()
    {
        yield return new WaitForSeconds(1f);
        this.Selector.SwitchButton.interactable = this.Selector.SkipButton.interactable = this.Selector.StartButton.interactable = true;
    }

    public void OnClick_SwitchContract()
    {
        // Without enough of the switch currency nothing is sent and the buttons stay as they are.
        if (GameManager.Instance.CheckMoney(ContractManager.Instance.ContractData.PriceToSwitch.PriceCount,
            ContractManager.Instance.ContractData.PriceToSwitch.MoneyType))
        {
            LoadingOverlay.Show();
            ContractManager.NoInternetNeeded = true;
            FirebaseController.SwitchContract(SwitchResponse, ContractID);
            // Any earlier timeout is stopped so only one is running. The handle lets the response
            // stop it on success.
            if (TimeOutRoutine != null)
                StopCoroutine(TimeOutRoutine);
            TimeOutRoutine = StartCoroutine(ContractManager.Instance.waitForInternetTimeout());

            this.Selector.SwitchButton.interactable = this.Selector.SkipButton.interactable = this.Selector.StartButton.interactable = false;
        }
    }

    private void SwitchResponse(SwitchContractResponse response)
    {
        if (response == null) return;

        ContractManager.NoInternetNeeded = false;
        if (response.Success)
        {
            if (TimeOutRoutine != null)
                StopCoroutine(TimeOutRoutine);

            if (this)
            {
                // The old quest's place is stored in Controller.switchValue before its entry is
                // removed from ContractPlaces.
                Controller.switchValue = Controller.ContractPlaces[contract._id];
                // The list is captured before the refresh so SwitchUpdate can compare it with the
                // list that arrives afterwards.
                this._tempContracts = ContractManager.Instance.ContractData.UserData.Contracts;

                // The old quest's UI object, place, dictionary entry and timer are all removed so
                // none of them refers to the replaced contract.
                Destroy(Controller.Quests[contract._id].gameObject);
                Controller.Quests.Remove(contract._id);
                Controller.ContractPlaces.Remove(contract._id);
                Controller.StopTimeRoutine(contract._id);

                AnalyticsManager.SendContract("switch");
                IsSwitch = true;
                Debug.Log(response.status);
                // Default empties the selection, since the cars were picked for the old contract.
                Default();
                GameManager.Instance.Purchase(ContractManager.Instance.ContractData.PriceToSwitch.PriceCount, ContractManager.Instance.ContractData.PriceToSwitch.MoneyType);
                FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
            }
        }
        else if (this)
        {
            LoadingOverlay.Hide();
            UpdateSelectors();
        }
    }

    public void SwitchUpdate()
    {
        LoadingOverlay.Hide();
        foreach (ContractQuest quest in ContractManager.Instance.ContractData.UserData.Contracts)
        {
            bool hasContract = false;
            // A quest is new if its _id is not in the snapshot. For example, old [a, b, c] and new
            // [a, c, d] opens only d.
            foreach (ContractQuest oldQuest in this._tempContracts)
            {
                if (string.Equals(oldQuest._id, quest._id))
                {
                    hasContract = true;
                    break;
                }
            }
            if (hasContract) continue;
            
            // The new quest's time is also set under the old contract's _id, which the open
            // briefing's timer reads until the new briefing replaces it.
            Controller.TimeQuest[contract._id] = Controller.AddTime(quest);
            Controller.OnClick_Contract(quest);
        }

        // The briefing gets a fresh random text, chosen the same way as in OnEnable.
        int key = UnityEngine.Random.Range(1, 11);
        Selector.BriefingText.text = Localizator.Get(string.Format("contract_briefing{0}", key));
        Selector.Contract_ID.text = Localizator.Get(string.Format("contract_id{0}", key));
        IsSwitch = false;
    }

    public void OnClick_SkipContract()
    {
        // Skipping is paid with the quest's own price. Without enough money nothing is sent.
        if (GameManager.Instance.CheckMoney(contract.PriceToSkip.PriceCount,
            contract.PriceToSkip.MoneyType))
        {
            LoadingOverlay.Show();
            FirebaseController.SkipContract(SkipResponse, ContractID);
            if (TimeOutRoutine != null)
                StopCoroutine(TimeOutRoutine);
            TimeOutRoutine = StartCoroutine(ContractManager.Instance.waitForInternetTimeout());

            this.Selector.SwitchButton.interactable = this.Selector.SkipButton.interactable = this.Selector.StartButton.interactable = false;
        }
    }

    private void SkipResponse(BaseResponse response)
    {
        if (response == null) return;

        if (response.Success)
        {
            if (TimeOutRoutine != null)
                StopCoroutine(TimeOutRoutine);

            if (this)
            {
                AnalyticsManager.SendContract("skip");
                IsSkip = true;
                GameManager.Instance.Purchase(contract.PriceToSkip.PriceCount, contract.PriceToSkip.MoneyType);
                FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
            }
        }
        else if (this)
        {
            LoadingOverlay.Hide();
            // On a refusal only the Skip button is re-enabled. Start and Switch stay off.
            this.Selector.SkipButton.interactable = true;
        }
    }
    /// <summary>
    /// Stops the timeout and requests fresh contract data without charging or setting IsSkip.
    /// </summary>
    public void Skip()
    {
        if (TimeOutRoutine != null)
            StopCoroutine(TimeOutRoutine);

        if (this)
        {
            AnalyticsManager.SendContract("Complete");
            FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
        }
    }

    public void SkipUpdate()
    {
        // Deactivating runs OnDisable, which clears the selection and the contract before the
        // overlay is hidden.
        gameObject.SetActive(false);
        LoadingOverlay.Hide();
        IsSkip = false;
        this.Selector.SwitchButton.interactable = this.Selector.SkipButton.interactable = this.Selector.StartButton.interactable = true;
    }

    /// <summary>
    /// Updates the time and chance every 0.3 seconds while the component is enabled, with the first
    /// update after one wait. For other states it ends at once.
    /// </summary>
    private IEnumerator BrifiengUpdateTimes(ContractQuest quest)
    {
        switch (quest._state)
        {
            case ContractState.Available:
                while (enabled)
                {
                    yield return new WaitForSeconds(0.3f);
                    // TimeQuest must hold an entry for this quest's _id, or the lookup throws on
                    // the first update.
                    this.Selector.TimeInAvailable.text = string.Format(Localizator.Get("contract_time_remaining") + " " + FormattedTime(this.Controller.TimeQuest[quest._id]));
                    this.Selector.ChanceText.text = string.Format(Localizator.Get("contract_chanse") + "%", CalculatePercent(quest));
                }
                break;
            case ContractState.InProgress:
                while (enabled)
                {
                    yield return new WaitForSeconds(0.3f);
                    // The available-time label is cleared so only the in-progress timer is shown.
                    this.Selector.TimeInAvailable.text = string.Empty;
                    this.Selector.TimeInProgress.text = this.FormattedTime(this.Controller.TimeQuest[quest._id]);
                    this.Selector.ChanceText.text = string.Format(Localizator.Get("contract_chanse") + "%", CalculatePercent(quest));
                }
                break;
        }

    }
}
