/*
 * Exposes two GameObject fields, a showcase label and a price-list label.
 */
using UnityEngine;

public class PurchaseSystem : MonoBehaviour
{
    public GameObject LabelShowCase;
    public GameObject LabelPriceList;

    private void Init()
    {

    }
}
