using UnityEngine;

/// <summary>
/// Currently does nothing, so mode buttons wired here have no effect.
/// </summary>
public class MapSelectionMultiplayerViewUI : MonoBehaviour
{
    private MapSelectionUI mapSelection;

    private void Awake()
    {
        mapSelection = GetComponentInParent<MapSelectionUI>();
    }

    public void onClick_selectMode(int id)
    {
    }
}
