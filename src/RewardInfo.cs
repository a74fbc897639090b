/*
 * Fills a reward card only for car-unlock rewards, showing the high-quality icon, the unlocked
 * car's K value and localized info; other reward types change nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardInfo : MonoBehaviour {

    public Image Reward;
    public Text Info;
    public Text Rating;
    public void SetInfo(Reward reward)
    {
        if (reward.Type == GiftType.Unlockcar)
        {
            Reward.sprite = reward.GetHighQualityIcon();
            Rating.text = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex).K.ToString();
            Info.text = Localizator.Get("campain_chapter_reward_info");
        }
    }
}
