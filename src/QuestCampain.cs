using System;

/// <summary>
/// Класс с значениями Квеста
/// </summary>
[Serializable]
public class QuestCampain
{
	// Строгое имя квеста
	public string ID;
	// Конфиг настройки квеста
	public RaceConfig Config;
	// Конфиг настройки его чек-поинтов
	public CheckPointConfig CheckPointConfig;
	// Конфиг настройки его карточек
	public CardConfig[] CardConfig;

	// Текст заднего фона квеста
	public string Briefing;
	// Номер трассы для запуска
	public int TraceId;

	// Список кубков и их конфиг
	public Cup[] Cups;
}
