/*
 * T_UpgradePanel groups upgrade UI references. EditorUpdate sets CustomPanel's ID to its panel
 * object's name, and does nothing when there is no panel object or the names already match.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class T_UpgradePanel
{
    public Image MSImage;
    public Image AcImage;
    public Image CImage;

    public Text T_CarRating;
    public Text MSValue;
    public Text AcValue;
    public Text CValue;
    public Image[] MSStars;
    public Image[] AcStars;
    public Image[] CStars;
}

[Serializable]
public class CustomPanel
{
    public string ID;
    public GameObject ObjectPanel;

    public void EditorUpdate()
    {
        if (!ObjectPanel)
            return;
        if (ID == ObjectPanel.name)
            return;
        ID = ObjectPanel.name;
    }
}
