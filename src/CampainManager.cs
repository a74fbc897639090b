using UnityEngine;

/// <summary>
/// Менеджер Режима Карьеры игрока
/// </summary>
public class CampainManager : MonoBehaviour
{
	/// <summary>
	/// Поле, что данная гонка - Карьера
	/// </summary>
	public bool IsACampain;

	public bool IsNextBool;

	public static CampainManager Instance;
	/// <summary>
	/// Номер эпизода
	/// </summary>
	private int _currentChapter;
	/// <summary>
	/// Номер квеста
	/// </summary>
	private int _currentQuest;

	/// <summary>
	/// Перезапуск выполнения задания в quest выполнен ли
	/// </summary>
	public bool IsRestartCompleteQuest = false;

	public bool IsShowReward = false;

	public Reward TempChapterReward;
	public int TempChapterNumber;

	/// <summary>
	/// Get, Set the current chapter of Campain
	/// </summary>
	public int CurrentChapter
	{
		get { return _currentChapter; }
		set { _currentChapter = value; }
	}

	/// <summary>
	/// Get, Set the current quest of Campain
	/// </summary>
	public int CurrentQuest
	{
		get { return _currentQuest; }
		set 
		{
			// Setting the value to the chapter's quest count moves on to quest 0 of the next
			// chapter. On the last chapter that value is not stored and the quest stays.
			if(GameData.Instance.GameDataBase.ChaptersCampain[CurrentChapter].QuestCampain.Length==value && GameData.Instance.GameDataBase.ChaptersCampain.Length - 1>CurrentChapter)
			{
				CurrentChapter++;
				_currentQuest = 0;
			}
			else if(GameData.Instance.GameDataBase.ChaptersCampain[CurrentChapter].QuestCampain.Length==value && GameData.Instance.GameDataBase.ChaptersCampain.Length - 1 == CurrentChapter)
			{
				Debug.Log("TheEnd");
			}
			else
			{
				_currentQuest = value;
			}
		}
	}

	public bool CheckConditionCups(int chapter)
	{
		// CupsCount is the player's total cups, compared against this chapter's threshold.
		if(ProfileData.Instance.PlayerData.CarrerProgress.CupsCount>=GameData.Instance.GameDataBase.ChaptersCampain[chapter].CupsToNextChapter)
			return true;
		else
			return false;
	}

	private void Awake()
	{
		Instance = this;
		IsNextBool = false;
	}

	public static int GetCurrentChapter()
	{
		int passedChapters = 0;
		// Counts leading chapters that are rewarded and meet the cup threshold, stopping at the
		// first one that fails. The last chapter is never checked, so with 3 chapters where the
		// first two pass the result is 2. Needs Instance set in Awake.
		for(int i = 0; i < ProfileData.Instance.PlayerData.CarrerProgress.Chapters.Length - 1; i++)
		{
			if(  ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].ApplyRewarded && Instance.CheckConditionCups(i))
			{
				passedChapters++;
			}
			else
			{
				break;
			}
		}
		return passedChapters;
	}
}
