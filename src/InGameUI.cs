/*
 * Drives the in-race HUD: score, speed, distance, race timer, car value, and a set of animated
 * alert panels for combos, overtakes and speed and opposite-lane bonuses. Game code pushes values
 * in through static methods that write to the single live instance. Awake stores that instance,
 * and Start builds the alert panel map, so alert calls only work once Start has run. Update
 * refreshes the score text, counts down the overtake alert, and rebuilds the control layout
 * whenever the static _updateUI flag is raised. The save-me methods hide the HUD while the popup
 * is up, and ShowTimer runs a resume callback after a short countdown.
 */
using UnityEngine.UI;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class InGameUI : GameInterface
{
    /// <summary>
    /// Raised to ask for the control layout to be rebuilt on the next Update, which then clears it.
    /// Start raises it, so each race applies the current input settings once at launch.
    /// </summary>
    public static bool _updateUI = true;

    /// <summary>
    /// Set in Awake. The static setters that check it do nothing when no HUD exists, while the
    /// unchecked ones assume it is set.
    /// </summary>
    private static InGameUI Instance;

    [SerializeField] private Transform LeftPanel, RightPanel;
    [SerializeField] private Transform Steering;

    [SerializeField] private Text carKField;

    [SerializeField] private CanvasGroup GameProcessContainer;

    [SerializeField] Text scoreField;

    [SerializeField] Text speedField;
    [SerializeField] Text distanceField;

    [Space(20f), Header("Alerts")]
    [SerializeField] private CanvasGroup comboNameContainer;
    [SerializeField] private Text comboNameField;
    [SerializeField] SimpleSlider comboSlider;
    [SerializeField] private CanvasGroup comboValueContainer;
    [SerializeField] private Text comboValueField;
    [SerializeField] private CanvasGroup timeSpeedContainer;
    [SerializeField] private Text timeSpeedField;
    [SerializeField] private CanvasGroup timeOppositeContainer;
    [SerializeField] private Text timeOppositeField;

    [SerializeField] private Text raceTimeLeftBottomPanel;
    [SerializeField] private Text raceTimeLeftTopPanel;

    [SerializeField] private Animator timerAnimator;

    [SerializeField] private GameObject containerScore;

    private class PanelStatus
    {
        public CanvasGroup g;
        public bool active;

        public PanelStatus(CanvasGroup g, bool active)
        {
            this.g = g;
            this.active = active;
        }
    }

    /// <summary>
    /// currentUIScore is written by SetScore and shown by Update each frame.
    /// </summary>
    private int currentUIScore, targetUIScore;
    private int uiScoreSpeed;

    /// <summary>
    /// Maps each alert container to its Animator, whose "status" bool shows or hides that panel. It
    /// is filled in hideLeftPanels, so setPanelActive needs Start to have run first.
    /// </summary>
    private Dictionary<CanvasGroup, Animator> leftPanels;


    /// <summary>
    /// Seconds left before the overtake counter hides. Each UpdateOvertakes call resets it to 3, so
    /// the panel stays up until 3 seconds pass with no new overtake.
    /// </summary>
    float overtakesTimer;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        hideLeftPanels();

        // The score box is hidden in checkpoint races, in tournaments, and in campaign time races.
        // Every other race shows it.
        containerScore.SetActive(RaceManager.Config.GameType != GameType.Checkpoint && !TournamentController.Instance.IsActiveTournament &&
                                 !(CampainManager.Instance.IsACampain && RaceManager.Config.GameType == GameType.Time));

        // The race timer is toggled through the parent of the bottom text, so both timer texts
        // under it appear only in Time and Checkpoint races.
        raceTimeLeftBottomPanel.transform.parent.gameObject.SetActive(RaceManager.Config.GameType == GameType.Time || RaceManager.Config.GameType == GameType.Checkpoint);

        _updateUI = true;
    }

    /// <summary>
    /// Shows or hides an alert panel through its animator. Checkpoint races force every request to
    /// false, so no alert panel ever opens in that mode.
    /// </summary>
    private void setPanelActive(CanvasGroup g, bool active)
    {
        if (RaceManager.Config.GameType == GameType.Checkpoint) active = false;
        leftPanels[g].SetBool("status", active);
    }

    /// <summary>
    /// Builds the container-to-animator map and then closes all four panels. The map has to exist
    /// before any setPanelActive call, and Add would throw if two of the serialized containers were
    /// the same object.
    /// </summary>
    private void hideLeftPanels()
    {
        leftPanels = new Dictionary<CanvasGroup, Animator>();
        leftPanels.Add(comboNameContainer, comboNameContainer.GetComponent<Animator>());
        leftPanels.Add(comboValueContainer, comboValueContainer.GetComponent<Animator>());
        leftPanels.Add(timeSpeedContainer, timeSpeedContainer.GetComponent<Animator>());
        leftPanels.Add(timeOppositeContainer, timeOppositeContainer.GetComponent<Animator>());

        setPanelActive(comboNameContainer, false);
        setPanelActive(comboValueContainer, false);
        setPanelActive(timeSpeedContainer, false);
        setPanelActive(timeOppositeContainer, false);
    }

    /// <summary>
    /// Only stores the value. The text is written in Update, so several calls within one frame cost
    /// one text update.
    /// </summary>
    public static void SetScore(int score)
    {
        if (Instance != null)
        {
            Instance.currentUIScore = score;
        }
    }

    public static void SetSpeed(int speed)
    {
        if (Instance != null)
        {
            Instance.speedField.text = PrecashedStrings.getIntString(speed, false);
        }
    }

    public static void SetDistance(int distance)
    {
        if (Instance != null)
        {
            Instance.distanceField.text = distance.ToString();
        }
    }

    /// <summary>
    /// A positive time opens the speed bonus panel and shows whole seconds and hundredths. Zero or
    /// less closes it. For example, 2.35 becomes 2 and (2.35 % 2) * 100 = 35. Times under one
    /// second take their own branch because (int)seconds is 0 there, and the modulo would be by
    /// zero.
    /// </summary>
    public static void SpeedBonus(float seconds)
    {
        if (Instance != null)
        {
            if (seconds > 0f)
            {
                Instance.setPanelActive(Instance.timeSpeedContainer, true);
                if (seconds < 1f)
                {
                    Instance.timeSpeedField.text = string.Format("{0:00}:{1:00}", PrecashedStrings.getIntString((int)seconds, true), PrecashedStrings.getIntString((int)(seconds * 100f), true));
                }
                else
                {
                    Instance.timeSpeedField.text = string.Format("{0:00}:{1:00}", PrecashedStrings.getIntString((int)seconds, true), PrecashedStrings.getIntString((int)((seconds % (int)seconds) * 100), true));
                }
            }
            else
            {
                Instance.setPanelActive(Instance.timeSpeedContainer, false);
            }
        }
    }

    /// <summary>
    /// Same scheme as SpeedBonus, applied to the opposite-lane bonus panel and its text.
    /// </summary>
    public static void OppositeBonus(float seconds)
    {
        if (Instance != null)
        {
            if (seconds > 0f)
            {
                Instance.setPanelActive(Instance.timeOppositeContainer, true);
                if (seconds < 1f)
                {
                    Instance.timeOppositeField.text = string.Format("{0:00}:{1:00}", PrecashedStrings.getIntString((int)seconds, true), PrecashedStrings.getIntString((int)(seconds * 100f), true));
                }
                else
                {
                    Instance.timeOppositeField.text = string.Format("{0:00}:{1:00}", PrecashedStrings.getIntString((int)seconds, true), PrecashedStrings.getIntString((int)((seconds % (int)seconds) * 100), true));
                }
            }
            else
            {
                Instance.setPanelActive(Instance.timeOppositeContainer, false);
            }
        }
    }

    /// <summary>
    /// A running combo of 1 or less is ignored, so the panel opens only from the second combo step.
    /// A normalizedTime of zero or less still closes the panel, whatever the combo number.
    /// </summary>
    public static void UpdateCombo(float normalizedTime, int comboNumber)
    {
        if (comboNumber <= 1 && normalizedTime > 0) return;
        Instance.setPanelActive(Instance.comboNameContainer, normalizedTime > 0);
        if (normalizedTime > 0f)
        {
            if (GameData.Instance != null)
            {
                // The combo number picks a congratulation entry and is clamped to the array
                // bounds. A combo of 9 against a 5-entry array uses entry 4.
                TextStyle textStyle = GameData.Instance.GameDataBase.DriftComboCongratulations[Mathf.Clamp(comboNumber, 0, GameData.Instance.GameDataBase.DriftComboCongratulations.Length - 1)];
                Instance.comboNameField.text = Localizator.Get(textStyle.Text);
            }

            UpdateComboTime(normalizedTime);
        }
    }

    /// <summary>
    /// Opens the overtake counter and restarts its 3-second hide timer, which Update counts down.
    /// </summary>
    public static void UpdateOvertakes(int totalOvertakes)
    {
        Instance.overtakesTimer = 3f;
        Instance.setPanelActive(Instance.comboValueContainer, true);
        Instance.comboValueField.text = PrecashedStrings.getIntString(totalOvertakes, false);
    }

    public static void UpdateComboTime(float normalizedTime)
    {
        Instance.comboSlider.setNormalizedValue(normalizedTime);
    }

    /// <summary>
    /// Integer division drops the milliseconds, so 12750 shows as 12. Both timer texts get the same
    /// string.
    /// </summary>
    public static void SetRaceTimeLeft(int mseconds)
    {
        Instance.raceTimeLeftTopPanel.text = Instance.raceTimeLeftBottomPanel.text = string.Format("{0:00}", PrecashedStrings.getIntString(mseconds / 1000, true));
    }

    /// <summary>
    /// Re-applies the control layout using the current input type and auto-gas setting from
    /// InputManager, with the handedness passed in.
    /// </summary>
    public void UpdateUI(bool IsLeftHand)
    {
        AcceptSetting(InputManager.InputType, IsLeftHand, InputManager.IsAutoGas);
    }

    /// <summary>
    /// Lays out the touch controls by moving each button under one of the six anchor transforms
    /// from GameInterface. The false argument to SetParent keeps each button's local placement, so
    /// it lands at the anchor's spot and not at its old world position. Left-handed play mirrors
    /// the placement onto the other side.
    /// </summary>
    private void AcceptSetting(InputType Type, bool IsLeft, bool IsAutoGas)
    {
        switch (Type)
        {
            case InputType.BUTTONS:
                {
                    Left.gameObject.SetActive(true);
                    Right.gameObject.SetActive(true);
                    Steering.gameObject.SetActive(false);

                    if (IsAutoGas)
                    {
                        // With auto-gas only the steering buttons are needed, so they go to the
                        // outer anchors and the pedals are hidden.
                        Right.transform.SetParent(RightPanel_RightDummy, false);
                        Left.transform.SetParent(LeftPanel_LeftDummy, false);
                        Brake.gameObject.SetActive(false);
                        Gas.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (IsLeft)
                        {
                            Right.transform.SetParent(RightPanel_RightDummy, false);
                            Left.transform.SetParent(RightPanel_LeftDummy, false);

                            Brake.transform.SetParent(LeftPanel_RightDummy, false);
                            Gas.transform.SetParent(LeftPanel_LeftDummy, false);
                        }
                        else
                        {
                            Right.transform.SetParent(LeftPanel_RightDummy, false);
                            Left.transform.SetParent(LeftPanel_LeftDummy, false);

                            Brake.transform.SetParent(RightPanel_LeftDummy, false);
                            Gas.transform.SetParent(RightPanel_RightDummy, false);
                        }

                        Brake.gameObject.SetActive(true);
                        Gas.gameObject.SetActive(true);
                    }
                }
                break;

            case InputType.STEERING:
                {
                    // The wheel goes on the side opposite the pedals. Left-handed play puts the
                    // wheel on the right panel and brake and gas on the left.
                    Steering.SetParent(IsLeft ? RightPanel_CenterDummy : LeftPanel_CenterDummy, false);
                    Brake.transform.SetParent(IsLeft ? LeftPanel_RightDummy : RightPanel_LeftDummy, false);
                    Gas.transform.SetParent(IsLeft ? LeftPanel_LeftDummy : RightPanel_RightDummy, false);

                    if (IsAutoGas)
                    {
                        Brake.gameObject.SetActive(false);
                        Gas.gameObject.SetActive(false);
                    }
                    else
                    {
                        Brake.gameObject.SetActive(true);
                        Gas.gameObject.SetActive(true);
                    }

                    Left.gameObject.SetActive(false);
                    Right.gameObject.SetActive(false);
                    Steering.gameObject.SetActive(true);
                }
                break;

            case InputType.GYRO:
                {
                    Left.gameObject.SetActive(false);
                    Right.gameObject.SetActive(false);
                    Steering.gameObject.SetActive(false);

                    if (IsAutoGas)
                    {
                        Brake.gameObject.SetActive(false);
                        Gas.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (IsLeft)
                        {
                            Brake.transform.SetParent(RightPanel_RightDummy, false);
                            Gas.transform.SetParent(LeftPanel_LeftDummy, false);
                        }
                        else
                        {
                            Brake.transform.SetParent(LeftPanel_LeftDummy, false);
                            Gas.transform.SetParent(RightPanel_RightDummy, false);
                        }

                        Brake.gameObject.SetActive(true);
                        Gas.gameObject.SetActive(true);
                    }
                }
                break;
        }

        // Runs after the switch and overrides whatever it did to brake and gas. Auto-gas replaces
        // both with the full-screen brake button. Manual gas hides that button and clears
        // InputManager.IsGo.
        if (IsAutoGas)
        {
            Brake.gameObject.SetActive(false);
            Gas.gameObject.SetActive(false);
            BrakeFullScreen.gameObject.SetActive(true);
        }
        else
        {
            InputManager.IsGo = false;
            BrakeFullScreen.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Update runs every frame.
    /// </summary>
    private void Update()
    {
        scoreField.text = currentUIScore.ToString();

        // Closes the overtake panel on the frame the countdown crosses zero. The outer check stops
        // setPanelActive from being called again on later frames.
        if (overtakesTimer > 0f)
        {
            overtakesTimer -= Time.deltaTime;
            if (overtakesTimer <= 0f)
            {
                setPanelActive(comboValueContainer, false);
            }
        }

        if (_updateUI)
        {
            UpdateUI(InputManager.IsLeftHand);
            _updateUI = false;
        }
    }

    /// <summary>
    /// Hides the HUD by making it transparent and non-interactable, not by deactivating it, then
    /// opens the save-me popup for the given game-over reason.
    /// </summary>
    public static void ShowSaveMe(GameOverType gameOverType)
    {
        Instance.GameProcessContainer.alpha = 0f;
        Instance.GameProcessContainer.interactable = false;
        SaveMePopup.Show(gameOverType);
    }

    /// <summary>
    /// Reverses ShowSaveMe: restores the HUD's opacity and input, then closes the popup.
    /// </summary>
    public static void HideSaveMe()
    {
        Instance.GameProcessContainer.alpha = 1f;
        Instance.GameProcessContainer.interactable = true;
        SaveMePopup.Hide();
    }

    public static void SetCarK(float carK)
    {
        if (Instance != null)
        {
            Instance.carKField.text = carK.ToString("0.00");
        }
    }

    /// <summary>
    /// Starts the timer animation and calls the callback 1.5 seconds later. Nothing happens when no
    /// HUD exists, and then the callback never runs.
    /// </summary>
    public static void ShowTimer(Action callback)
    {
        if (Instance != null)
        {
            Instance.timerAnimator.SetTrigger("show");
            Instance.StartCoroutine(Instance.callActionAfterTimer(callback));
        }
    }

    /// <summary>
    /// Waits in real time, so the delay passes even while Time.timeScale is 0.
    /// </summary>
    private IEnumerator callActionAfterTimer(Action action)
    {
        yield return new WaitForSecondsRealtime(1.5f);
        action.Invoke();
    }
}

/// <summary>
/// Holds the control buttons and the anchor transforms they are moved between. InGameUI inherits
/// these and reparents the buttons in AcceptSetting.
/// </summary>
[Serializable]
public class GameInterface : MonoBehaviour
{
    [SerializeField] protected Button Gas;
    [SerializeField] protected Button Left, Right, Brake, BrakeFullScreen, Signal;
    /// <summary>
    /// Three anchors on each side panel, named by position within the panel. The left and right
    /// ones take buttons, and the center one takes the steering wheel.
    /// </summary>
    [SerializeField] protected Transform LeftPanel_LeftDummy, LeftPanel_RightDummy, LeftPanel_CenterDummy;
    [SerializeField] protected Transform RightPanel_LeftDummy, RightPanel_RightDummy, RightPanel_CenterDummy;

}
