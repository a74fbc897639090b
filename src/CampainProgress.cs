using System;

/// <summary>
/// Класс со значениями профиля игрока в Режиме Карьере
/// </summary>
[Serializable]
public class CampainProgress
{
	/// <summary>
	/// Прогресс всех эпизодов
	/// </summary>
	public ProfileChapterData[] Chapters;
	// Кол-во кубков в игре
	public int CupsCount;
}

/// <summary>
/// Класс прогресса эпизода для профиля игрока
/// </summary>
[Serializable]
public class ProfileChapterData
{
	/// <summary>
	/// Была ли выдана награда за перехода на следующий эпизод (собрал все кубки)
	/// </summary>
	public bool ApplyRewarded;
	/// <summary>
	/// Содержит переменные, что выдавалась ли награда за перехода квеста и кубка
	/// </summary>
	public ProfileQuestData[] QuestData;
}
