/*
 * Checks offer time windows, with endpoints inclusive. The tick overload opens at the UTC start
 * and stays active for SecDuration seconds. The firstLaunch overload waits SecWait seconds, then
 * stays active for SecDuration. With SecWait 3600 and SecDuration 600, the offer is active from
 * one hour to one hour ten minutes after first launch. WillBeActive is true only before the wait
 * ends.
 */
using System;
using UnityEngine;

[Serializable]
public class Offer
{
	public int Id;
	public long SecDuration, SecWait, PlayerLevel;
	public Price Price;
	public string imageName;

	public bool IsActive(long startOfferTicks)
	{
        var offerTime = new DateTime(startOfferTicks, DateTimeKind.Utc);

        // Despite its name, startTime here is the end of the window.
        var startTime = offerTime.AddSeconds(SecDuration);

		Debug.Log("OFFER start time 2: " + offerTime.ToShortDateString() + " " + offerTime.ToShortTimeString());
		return DateTime.Compare(offerTime, DateTime.UtcNow) <= 0 && !(DateTime.Compare(DateTime.UtcNow, startTime) > 0);
	}

    public bool IsActive(DateTime firstLaunch)
    {
        var startTime = firstLaunch.AddSeconds(SecWait);
        var endTime = firstLaunch.AddSeconds(SecWait).AddSeconds(SecDuration);

        Debug.Log("OFFER start time: " + startTime.ToShortDateString() + " " + startTime.ToShortTimeString());

        return DateTime.Compare(startTime, DateTime.UtcNow) <= 0 && !(DateTime.Compare(DateTime.UtcNow, endTime) > 0);
    }

    public bool WillBeActive(DateTime firstLaunch)
    {
        var startTime = firstLaunch.AddSeconds(SecWait);
        return DateTime.Compare(startTime, DateTime.UtcNow) > 0;
    }
}
