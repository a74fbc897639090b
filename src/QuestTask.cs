using System;

/// <summary>
/// Базовый класс задачи
/// </summary>
[Serializable]
public abstract class QuestTask
{
	/// <summary>
	/// Строгое имя задачи 
	/// </summary>
	public string ID;

	// Сколько кругов проехать для выполнения задания
	public int Laps;

	// Награда за выполнения данной задачи
	public Reward[] Reward;
}
