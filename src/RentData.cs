/*
 * Tracks whether a car is owned (FULL), rented for a number of races (RENT) or unavailable (NONE).
 * CurrentIndexRent counts races used and MaxIndexRent the races granted; ProceedRent counts one
 * race and drops to NONE when they meet. Each state change refreshes the garage counters and
 * arrows.
 */
using System;

[Serializable]
public class RentData
{
    public RentType RentType;
    public int CurrentIndexRent;
    public int MaxIndexRent;

    public bool IsContract;

    public RentData(RentType type, int value = 0)
    {
        UpdateRentData(type, value);
    }

    public bool IsPurchased
    {
        get
        {
            return RentType == RentType.FULL;

        }
    }

    /// <summary>
    /// For RENT, unused races carry over: Max 5 with 2 used and value 3 gives Max 6 and Current 0.
    /// NONE clears Max, and FULL leaves it unchanged.
    /// </summary>
    public void UpdateRentData(RentType type, int value = 0)
    {
        int used = this.CurrentIndexRent;
        this.CurrentIndexRent = 0;

        switch (type)
        {
            case RentType.RENT:
                this.MaxIndexRent += value - used;
                break;
            case RentType.NONE:
                this.MaxIndexRent = 0;
                break;
        }
        this.RentType = type;

        UIPanelController.UpdateGarageCounters();
        UIPanelController.UpdateArrows();
    }

    public void ProceedRent()
    {
        if (RentType == RentType.RENT)
        {
            this.CurrentIndexRent++;

            // Equality test: the rent ends exactly when the used count reaches the granted count.
            if (CurrentIndexRent == MaxIndexRent)
            {
                this.UpdateRentData(RentType.NONE);
            }
        }
    }

    public bool IsEnabled
    {
        get
        {
            // Enabled when owned or when granted races remain.
            return IsPurchased || (MaxIndexRent > 0 && CurrentIndexRent < MaxIndexRent);
        }
    }

}
