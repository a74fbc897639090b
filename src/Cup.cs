using System;

/// <summary>
/// Класс Кубка
/// </summary>
[Serializable]
public class Cup
{
	public int ScoreToWin;

	public Reward[] Reward;
}
