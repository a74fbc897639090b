using System;

/// <summary>
/// Класс с значениями прогресса квеста для профиля игрока
/// </summary>
[Serializable]
public class ProfileQuestData
{
	/// <summary>
	/// массив типа: true - выдавалась ли награда за кубок, true - выдавалась ли награда за переход к следующему задании
	/// </summary>
	public bool[] ApplyRewarded;
}
