/*
 * Serializable per-track record holding an id, a level and a best place.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class TrackUpgrade
{
    public int id;
    public int level;
    public int bestPlace;
}
