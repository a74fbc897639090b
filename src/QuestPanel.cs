using System;
using UnityEngine;

/// <summary>
/// A campaign chapter's map panel: its quest-button slots (dummy) and the panel itself. The
/// tutorial's briefing panel is one too.
/// </summary>
[Serializable]
public class QuestPanel
{
    public RectTransform[] dummy;
    public GameObject Panel;
}
