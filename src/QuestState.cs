/// <summary>
/// The state of the tournament quest chain; saved with the player's quest data.
/// </summary>
public enum QuestState
{
    NONE = 0,
    NOT_TRIGGERED,
    QUEST_IN_PROGRESS,
    QUEST_COMPLETED,
    QUEST_IN_DELAY,
    QUESTS_IS_REFRESH,
    QUESTS_IS_FINISHED
}
