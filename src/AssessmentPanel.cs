/*
 * Runs a two-step rating prompt whose state lives in the PlayerPrefs keys "Rated" and "Delay". The
 * static _rate check decides from those keys whether to raise IsShowing, and the static Show
 * methods display the single registered instance. When enabled, the panel first asks a yes/no
 * question, and Yes swaps in the star row with Rate and Close buttons. No, Close or a rating below
 * five stores Rated 0 and Delay 10 and dismisses the panel. Five stars followed by Rate opens the
 * store page and stores Rated 1, after which enabling the panel destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class AssessmentPanel : PopUp
{
    public static bool IsShowing;

    [SerializeField] private Button[]  Star;
    [SerializeField] private GameObject  StarsPanel;
    [SerializeField] private Sprite    HideStar;
    [SerializeField] private Sprite    ActiveStar;
    [SerializeField] private SoftMaskScript Mask;

    [SerializeField] private int RateIndex;
    [SerializeField] private Text  HeaderText;
    [SerializeField] private Button Yes;
    [SerializeField] private Button No;
    [SerializeField] private Button Rate;
    [SerializeField] private Button Close;

    /// <summary>
    /// Set by Awake. ShowRateFast calls show on it without a null check, so that path needs the
    /// panel to have woken first.
    /// </summary>
    public static AssessmentPanel Instance=null;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Coroutine: after a one-second wait it only updates IsShowing through _rate; showing the
    /// panel is left to the caller.
    /// </summary>
    public static IEnumerator ShowRate() {

        yield return new WaitForSeconds(1.0f);

        _rate();

    }

    public static void ShowRateFast()
    {
        _rate();
        Instance.show();
    }

    public static void Show()
    {
        if (Instance != null)
        {
            Instance.show();
            IsShowing = false;
        }
    }

    /// <summary>
    /// Countdown example: after No, Rated is 0 and Delay is 10. Ten calls lower Delay to 0, and the
    /// eleventh finds Delay equal to Rated and sets IsShowing. After a five-star rating, Rated is 1
    /// and Delay is 0, so the equality never holds. With no Rated key at all, it shows at once.
    /// </summary>
    static void _rate()
    {
        if (!PlayerPrefs.HasKey("Rated"))
        {
            IsShowing = true;
        }
        else
        {
            if (PlayerPrefs.GetInt("Delay") > 0)
            {
                PlayerPrefs.SetInt("Delay", PlayerPrefs.GetInt("Delay") - 1);
            }
            else
            {
                if (PlayerPrefs.GetInt("Delay") == PlayerPrefs.GetInt("Rated"))
                {
                    IsShowing = true;
                }
            }
        }
    }

    void OnEnable()
    {
        if (PlayerPrefs.GetInt("Rated") == 1)
        {
            Destroy(gameObject);
        }
        else
        {
            StarsPanel.SetActive(false);
            Close.gameObject.SetActive(false);
            Rate.gameObject.SetActive(false);
            Yes.gameObject.SetActive(true);
            No.gameObject.SetActive(true);

            HeaderText.text = Localizator.Get("rate_funthisgame");

            Yes.onClick.AddListener(() =>
            {
                StarsPanel.SetActive(true);
                Yes.gameObject.SetActive(false);
                No.gameObject.SetActive(false);
                Close.gameObject.SetActive(true);
                Rate.gameObject.SetActive(true);

                HeaderText.text = Localizator.Get("rate_ratethisgame");
            });

            No.onClick.AddListener(() =>
            {
                Destroy(gameObject);
                PlayerPrefs.SetInt("Rated", 0);
                PlayerPrefs.SetInt("Delay", 10);
            });

            Close.onClick.AddListener(() =>
            {
                // Runs No's listeners, so Close also destroys the panel and stores the same
                // postponement values.
                No.onClick.Invoke();
                PlayerPrefs.SetInt("Rated", 0);
                PlayerPrefs.SetInt("Delay", 10);
            });

            // Added again on each showing, so the earlier showing's Rate listener is dropped first.
            Rate.onClick.RemoveListener(OnClick_Rate);
            Rate.onClick.AddListener(OnClick_Rate);

            Rate.interactable = false;

            for (int i = 0; i < Star.Length; i++)
            {
                int index = i;
                Star[i].onClick.AddListener(() => 
                {
                    RateStar(index + 1);
                });
            }

            StartCoroutine(ActiveMask());
        }
    }

    /// <summary>
    /// Keeps the first mask target disabled until the mask has been enabled for one frame plus half
    /// a second.
    /// </summary>
    IEnumerator ActiveMask()
    {
        Mask.target[0].enabled = false;

        yield return null;

        Mask.enabled = true;

        yield return new WaitForSeconds(0.5f);

        Mask.target[0].enabled = true;
    }

    /// <summary>
    /// index is 1-based: with five stars, RateStar(3) lights stars 0 to 2 and dims 3 and 4. Rate
    /// stays non-interactable until some star sets RateIndex.
    /// </summary>
    void RateStar(int index)
    {
        for (int i = 0; i < Star.Length; i++)
        {
            if (i < index)
            {
                Star[i].image.sprite = ActiveStar;
            }
            else
            {
                Star[i].image.sprite = HideStar;
            }
        }
        RateIndex = index;
        Rate.interactable = true;
    }

    void OnClick_Rate()
    {
        // Any rating under five is handled like No: the prompt is postponed by ten checks instead
        // of opening the store page.
        if (RateIndex == 5)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.zalrarel.gtrtrafficrivals");
            PlayerPrefs.SetInt("Rated", 1);
            PlayerPrefs.SetInt("Delay", 0);
            hide();
        }
        else
        {
            PlayerPrefs.SetInt("Rated", 0);
            PlayerPrefs.SetInt("Delay", 10);
            hide();
        }
    }
}
