using System;
using UnityEngine;

/// <summary>
/// The campaign quest button sprites: playable and not yet playable.
/// </summary>
[Serializable]
public class ImageForQuest
{
    public Sprite ActiveOverImage;
    public Sprite DefaultImage;
}
