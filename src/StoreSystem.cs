/*
 * Holds two public integer store indexes, one for colour and one for car.
 */
using UnityEngine;

public class StoreSystem : MonoBehaviour
{
    public int storeIndexColor;
    public int storeIndexCar;
}
