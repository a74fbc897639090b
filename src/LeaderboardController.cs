/*
 * Drives the leaderboard screen. A mode button picks a race configuration, the choice requests
 * that table through FirebaseController, and the reply fills the table only if it still matches
 * the current choice. The static Instance, set in Awake, lets table rows fetch the highlight
 * sprite.
 */
using UnityEngine;

public class LeaderboardController : MonoBehaviour {

    public static LeaderboardController Instance;

    [SerializeField]
    public Sprite activeStrip;

    [SerializeField]
    private LeaderboardTable table;
    [SerializeField]
    private CanvasGroup[] modeButtons;

    private RaceConfigUI chosenConfig;

    void Awake() {
        Instance = this;
    }


    void Start () {
        // The third button is the default. chosenConfig starts null, so this call already requests
        // data and updates the buttons.
        onChooseMode(modeButtons[2].GetComponent<RaceConfigUI>());
        requestNewTableData();
        updateButtons();
    }
	
	public void onChooseMode(RaceConfigUI config) {
		if (chosenConfig != config) {
			chosenConfig = config;
			requestNewTableData();
			updateButtons();
		}
	}

    private void updateButtons() {
        for (int i = 0; i < modeButtons.Length; i++) {
            modeButtons[i].alpha = modeButtons[i].GetComponent<RaceConfigUI>() == chosenConfig ? 1f : 0.3f;
        }
    }

	private void requestNewTableData() {
        FirebaseController.RequestLeaderboard((int) chosenConfig.trafficMode, (int) chosenConfig.gameType, onTableLoaded);
	}

    private void onTableLoaded(LeaderboardData data) {
        // A null reply is dropped, and so is a reply whose mode or game type differs from the
        // current choice, for example one that arrives after the user switched modes.
        if (data != null && data.mode == (int) chosenConfig.trafficMode && data.gameType == (int) chosenConfig.gameType) {
            this.table.Initialize(data);
        }
    }

    public void HideLeaderboard()
    {
        UIPanelController.Instance.HideLeaderboard();
    }
}
