/*
 * A serializable quest description holding an id, briefing lines, restart and completion messages,
 * a scene name and a car id.
 */
using System;

[Serializable]
public class Quests
{
	public int QuestId;
	public string[] Briefing;
	public string RestartMessage;
	public string CompleteMessage;
	public string SceneName;
	public int CarId;
}
