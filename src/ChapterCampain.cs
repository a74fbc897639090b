using System;

/// <summary>
/// Класс с значениями Эпизода и набором его квестов
/// </summary>
[Serializable]
public class ChapterCampain
{
	// Имя эпизоде в стронговой типизации
	public string NameID;
	// Имя эпизоде в численной типизации
	public int NumberID;
	
	// Необходимое количество кубков в эпизоде для перехода на следующий
	public int CupsToNextChapter;

	// Награда в конце цепочки квестов
	public Reward Reward;

	// Коллекция квестов
	public QuestCampain[] QuestCampain;
}
