/*
 * Counts active cortege bots in a static field, and IsCortegeActive reports whether that count is
 * above zero. Activating a bot adds one and deactivating subtracts one.
 */
using UnityEngine;

public class CortegeBotController : BotController
{
	private static int activeCortegeBotsNumber;
	[SerializeField]
	public int cortegeIndex;
	public static bool IsCortegeActive
	{
		get
		{
			return activeCortegeBotsNumber > 0;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		IsCortegeBot = true;
		// The shared count goes back to zero whenever any cortege bot's Awake runs.
		activeCortegeBotsNumber = 0;
	}

	public override void SetBotActive(bool active)
	{
		base.SetBotActive(active);
		if (active)
		{
			activeCortegeBotsNumber++;
		}
		else
		{
			activeCortegeBotsNumber--;
		}
		// The clamp keeps the count from going negative when deactivations outnumber activations.
		activeCortegeBotsNumber = Mathf.Clamp(activeCortegeBotsNumber, 0, int.MaxValue);
	}
}
