/*
 * Serializable offer record holding its id, start time in ticks and taken flag.
 */
using System;

[Serializable]
public class TakenOffer
{
    public int id;
    public long dateTicks;
    public bool taken;
}
