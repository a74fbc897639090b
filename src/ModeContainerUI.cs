/*
 * Shows one game type and traffic mode as a tile that stays locked until the player has unlocked
 * that mode or reached its level. The lock state is recomputed on enable and again after an
 * unlock. A click opens the unlock prompt when locked; otherwise it passes the mode and game type
 * to map selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeContainerUI : MonoBehaviour
{
	[SerializeField] private TrafficMode trafficMode;
	[SerializeField] private GameType gameType;
	[SerializeField] private Text levelLockField;
	[SerializeField] private GameObject levelLock;
	[SerializeField] private Button goButton;
	[SerializeField] private CanvasGroup parentCnvGroup;
	[SerializeField] private GameObject modeIconObject;

	private ModeData modeData;
	private bool isLocked;

	private void OnEnable ()
	{
		updateUI();
	}

	private void updateUI ()
	{
		modeData = GameData.Instance.GameDataBase.GetModeData(gameType, trafficMode);
		// Locked only when both checks fail, so levelLock 4 at PlayerLevel 4 shows unlocked.
		isLocked = (ProfileData.Instance.PlayerData.IsModeUnlocked(gameType, trafficMode) == false &&
					ProfileData.Instance.PlayerData.PlayerLevel < modeData.levelLock);
		parentCnvGroup.alpha = isLocked == true ? 0.6f : 1f;
		// Displays levelLock + 1, so a levelLock of 4 reads as level 5.
		levelLockField.text = string.Format(Localizator.Get("level_is_required"), modeData.levelLock + 1);
		levelLock.SetActive(isLocked);
		modeIconObject.SetActive(!isLocked);
	}

	public void onClick ()
	{
		if (isLocked == true)
			UnlockManager.ShowUnlockUI(UnlockManager.LockedContentType.mode, unlockMode, null);
		else
		{
			MapSelectionUI.Instance.onClick_selectMode(trafficMode);
			MapSelectionUI.Instance.onClick_selectGameType(gameType);
		}
	}

	private void unlockMode ()
	{
		ProfileData.Instance.PlayerData.UnlockMode(gameType, trafficMode);
		updateUI();
	}
}
