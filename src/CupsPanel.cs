using System;
using UnityEngine.UI;

/// <summary>
/// One cup of a campaign quest: its icon and the score it needs.
/// </summary>
[Serializable]
public class CupsPanel
{
    public Image cupsImage;
    public Text cupsText;
}
