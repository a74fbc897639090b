/*
 * Every frame, after all Update calls, writes the saved quest indexes, quest states and the four
 * season reward flags into four on-screen Text fields. Texts needs at least four entries and
 * IsSeasonQuestComplete at least four flags, or the indexing throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugTour : MonoBehaviour
{
    public Text[] Texts;

    void LateUpdate()
    {
        Texts[0].text = "currentQuest: " + ProfileData.Instance.PlayerData.QuestData.currentQuest;
        Texts[1].text = "subQuest: " + ProfileData.Instance.PlayerData.QuestData.subQuest;
        Texts[2].text = "state: " + ProfileData.Instance.PlayerData.QuestData.currentState +  " : " + TournamentQuestController.Instance.State;
        Texts[3].text = "IsAddRewardSeason" + ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete[0] + ":" + 
            ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete[1] + ":" +
            ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete[2] + ":" +
            ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete[3];
    }
}
