/*
 * Reward popup that keeps the most recently awakened instance in a static field. On the first
 * Awake of the session it asks FirebaseController.CheckDynamicData for pending rewards and shows
 * any that arrive. Show opens the popup before initialize fills one slot per reward. Money shows
 * its value and icon. Cars show a "forever" or rent label and an icon when the car exists in the
 * database. Any other reward type closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;



public class TournamentRewardsPanel : PopUp
{
    public static TournamentRewardsPanel Instance;

    [SerializeField]
    private Text[] textValueField;
    [SerializeField]
    private Image[] imageValueField;

    /// <summary>
    /// Static, so later instances created in the same run skip the request. It is set right after
    /// the request is sent, before the callback returns.
    /// </summary>
    private static bool alreadyChecked;

    void Awake()
    {
        Instance = this;
        if (!alreadyChecked)
        {
            FirebaseController.CheckDynamicData(onChecked);
            alreadyChecked = true;
        }
    }

    private void onChecked(UserDynamicData data)
    {
        if (data != null && data.Rewards != null)
        {
            Show(data.Rewards);
        }
    }

    private void initialize(Reward[] rewards)
    {
        if (rewards == null)
        {
            hide();
            return;
        }

        for (int i = 0; i < textValueField.Length; i++)
        {
            // With 3 slots and 2 rewards, slot 2 is hidden; rewards beyond the slot count are not
            // shown.
            Reward r = i < rewards.Length ? rewards[i] : null;
            if (r == null)
            {
                textValueField[i].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                textValueField[i].transform.parent.gameObject.SetActive(true);
                switch (r.Type)
                {
                    case GiftType.Money:
                        textValueField[i].text = r.Value.ToString();
                        imageValueField[i].sprite =  r.GetHighQualityIcon();
                        break;
                    case GiftType.Car:
                        // A value of 0 shows the "daily_forever" label; any other value, such as
                        // 3, fills {0} of rent_current.
                        if (r.Value == 0)
                        {
                            textValueField[i].text = Localizator.Get("daily_forever");
                        }
                        else
                        {
                            textValueField[i].text = string.Format(Localizator.Get("rent_current"), r.Value);
                        }

                        Automobile car = GameData.Instance.GameDataBase.GetCarById(r.SubIndex);
                        if(car != null)
                        {
                            imageValueField[i].sprite = r.GetHighQualityIcon();
                        }
                        else
                        {
                            // hide only closes the popup; the loop still goes on to fill the
                            // remaining slots.
                            hide();
                        }
                        break;

                    default:
                        hide(); 
                        break;
                }
            }
        }

    }

    public static void Show(Reward[] rewards)
    {
        if (Instance != null)
        {
            // Shown first, so that initialize can close it again.
            Instance.show();
            Instance.initialize(rewards);
        }
    }

    public static void Hide()
    {
        if (Instance != null)
        {
            Instance.hide();
        }
    }

    public void onClick_yes()
    {
        hide();
    }

    private void OnDestroy()
    {
        // Clears the static reference so Show and Hide do nothing once the popup is gone.
        Instance = null;
    }
}
