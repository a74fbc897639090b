using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dims a partnership quest frame (done or not yet open) or shows it in full colour (the current
/// quest).
/// </summary>
[Serializable]
public class ColorParthnershipFade
{
    public Graphic[] Targets;
    public Color FadeColor = new Color(1f, 1f, 1f, 0.5f);

    public void Fade()
    {
        setColor(FadeColor);
    }

    public void White()
    {
        setColor(Color.white);
    }

    private void setColor(Color color)
    {
        foreach (var target in Targets)
            target.color = color;
    }
}
