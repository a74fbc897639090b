using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The campaign quest briefing. The reward arrays are paired by index with Cups.
/// </summary>
[Serializable]
public class QuestPopUp
{
    public GameObject Background;
    public Text NameQuest;
    public Text Chapter;
    public Text TextTrace;
    public Text Briefing;
    public Image BriefingImage;
    public Image ImageTrace;
    public Image ImageMap;
    public Slider RewardSlider;
    public CupsPanel[] Cups;
    public Image[] RewardImage;
    public RawImage[] RewardRawImage;
    public Text[] RewardText;
    public Text[] RewardExpText;
    public Image[] BackgroundRewardImage;
    public CanvasGroup[] ContentRewardCanvas;
    public Button Ok;
    public Button Back;
}
