using System;
using UnityEngine.UI;

/// <summary>
/// The texts, icons and button of one contract on the contracts board. A detail reward shows the
/// detail and its car in place of the reward icon.
/// </summary>
[Serializable]
public class UiQuest
{
    public Text StateText;
    public Text PriceText;
    public Text TimeText;
    public Image RewardImage;
    public Image DetailImage;
    public Image CarImage;
    public Image PointImage;
    public Button ContractButton;
}
