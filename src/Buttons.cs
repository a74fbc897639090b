/*
 * Button handlers that select a car by id or step forward or back through the player's rented,
 * non-contract cars, wrapping around at either end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Хранит функции кнопок UI
/// </summary>
public class Buttons : MonoBehaviour {

	/// <summary>
	/// Выбрать мащину
	/// </summary>
	/// <param name="carId">Car id.</param>
	public static void ChoiseItem(int carId)
	{
		Singleton<GameManager>.Instance.SwitchCar(ProfileData.Instance.PlayerData.IdCurrentCar, carId);
	}

	public void ChoiseCar(string type)
	{
		// Keeps only cars with a rent type other than NONE that are not contracts. Their order is
		// the enumeration order of CarsFixed.
		Dictionary<string, CarData> _possessionAutoDict = ProfileData.Instance.PlayerData.CarsFixed.Where(n => n.Value.RentType != RentType.NONE && !n.Value.IsContract).ToDictionary(o => o.Key, o => o.Value);

		int countCarsRent = _possessionAutoDict.Count();
        List<string> oldKeysCarsRent = new List<string>();
        foreach (var item in _possessionAutoDict)
        {
            oldKeysCarsRent.Add(item.Key);
        }
		int i = 0;
		int _whatNumMyCar = 0;
		Automobile myCar = ProfileData.CurrentAuto;
		// Finds the position of the current car in that order; if the car is not in the list, the
		// position stays 0.
		foreach (var item in oldKeysCarsRent)
		{
			if (myCar.Id == _possessionAutoDict[item].carId)
			{
				_whatNumMyCar = i;
				break;
			}
			i++;
		}
		// With no such car there is nothing to switch to.
		if (countCarsRent == 0)
			return;
		switch (type)
		{
			case "FORWARD":
				// With three cars, FORWARD from position 2 wraps to 0 and PREV from 0 goes to 2.
				// Any other type string does nothing.
				if (_whatNumMyCar < countCarsRent - 1)
					ChoiseItem(_possessionAutoDict[oldKeysCarsRent[_whatNumMyCar + 1]].carId);
				else
					ChoiseItem(_possessionAutoDict[oldKeysCarsRent[0]].carId);
				break;
			case "PREV":
				if (_whatNumMyCar > 0)
					ChoiseItem(_possessionAutoDict[oldKeysCarsRent[_whatNumMyCar - 1]].carId);
				else
					ChoiseItem(_possessionAutoDict[oldKeysCarsRent[countCarsRent - 1]].carId);
				break;
		}
	}
}
