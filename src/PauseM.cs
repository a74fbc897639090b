/*
 * Pause panel. When enabled, it hides restart and garage in the trace tutorial (Menu type only)
 * and restart during an active tournament. It also stops the car signal sound and the engine,
 * freezes time, and registers itself with TraceManager as the current pause.
 */
using UnityEngine;
using QuestSystem; 

public class PauseM : MonoBehaviour
{

    [SerializeField]
    private GameObject settings;
    [SerializeField]
    private GameObject pause;
    [SerializeField]
    private GameObject button_restart;
    [SerializeField]
    private GameObject button_garage;
    [SerializeField]
    private PauseType type;

    public enum PauseType
    {
        Settings,
        Menu
    }

    void OnEnable()
    {
        if (QuestManager.Instance.IsTraceTutorial && type == PauseType.Menu)
        {
            if(button_restart != null)
                button_restart.SetActive(false);
            if (button_garage != null)
                button_garage.SetActive(false);
        }

        if (TournamentController.Instance.IsActiveTournament)
        {
            if(button_restart != null)
                button_restart.SetActive(false);           
        }

        AudioController.CarSignalSoundStop();
        Singleton<GameManager>.Instance.CurrentCar.engineRunning = false;
        // Time stays frozen until a handler restores it. goToGarage and restartLvl set it to 1
        // before loading, and ClosePanel leaves that to the timer callback.
        Time.timeScale = 0;
        TraceManager.Instance.Pause = this;
        TraceManager.Instance.InTraceMode = InTraceMode.PAUSE;
    }

    void OnDisable()
    {
        // Runs when the panel is disabled or destroyed, so showSettings and ClosePanel both
        // restart the engine as they destroy the panel.
        Singleton<GameManager>.Instance.CurrentCar.engineRunning= true;
    }
    private float vol = 0;

	public void showSettings ()
	{
		// The panel destroys itself, and a settings copy is created under the same parent in its
		// place.
		DestroyObject (this.gameObject);
		GameObject go = Instantiate (settings, transform.parent);
		go.SetActive (true);
	}

	public void goToGarage ()
    {
		Time.timeScale = 1;
        Loader.Instance.LoadGarage();
        Loader.Instance.SetMenuType();
    }

    public void restartLvl()
    {
		Time.timeScale = 1;
		Loader.Instance.RestartScene();
    }

	public void ClosePanel ()
	{
		DestroyObject (this.gameObject);
		TraceManager.Instance.InTraceMode = InTraceMode.DONT_PAUSE;
		// Trace mode is marked as not paused at once, but time resumes only when the in-game timer
		// calls back.
		InGameUI.ShowTimer (() => Time.timeScale = 1);
	}
}
