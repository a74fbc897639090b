/*
 * Exposes transform slots for a silver panel and a gold panel.
 */
using UnityEngine;

public class RightMoneyBar : MonoBehaviour
{
    public Transform SilverPanel;
    public Transform GoldPanel;


    void OnEnable()
    {
    }

    void Update()
    {
    }
}
