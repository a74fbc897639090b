/*
 * Returns decimal strings for integers, reusing strings built once on first use for 0–299 and
 * two-digit padded strings for 0–9. Any other value is formatted on every call. GetRomanNumber
 * separately maps 1–7 to Roman numerals.
 */
using UnityEngine;

public class PrecashedStrings
{
    private static string[] intNumbers;
    private static string[] intNumbersWithZero;

    public static string getIntString(int number, bool withZero = false)
    {
        if (intNumbers == null)
        {
            // Both tables are built together, so checking intNumbers alone is enough.
            initializeIntNumbers();
        }

        if (withZero)
        {
            if (number < intNumbers.Length && number >= 0)
            {
                // Two-digit numbers need no padding, so 7 gives "07" while 42 gives the cached
                // "42".
                if (number < 10)
                {
                    return intNumbersWithZero[number];
                }
                return intNumbers[number];
            }
        }
        else
        {
            if (number < intNumbers.Length && number >= 0)
            {
                return intNumbers[number];
            }
        }
        // Out-of-range values are formatted on each call: 300 gives "300", and -5 with padding
        // gives "-05".
        return withZero ? number.ToString("00") : number.ToString() ;
    }

    private static void initializeIntNumbers()
    {
        intNumbers = new string[300];
        for(int i = 0; i < intNumbers.Length; i++)
        {
            intNumbers[i] = i.ToString();
        }

        intNumbersWithZero = new string[10];
        for (int i = 0; i < intNumbersWithZero.Length; i++)
        {
            intNumbersWithZero[i] = i.ToString("00");
        }
    }

    public static string GetRomanNumber(int number)
    {
        switch (number)
        {
            case 1:
                return "I";
            case 2:
                return "II";
            case 3:
                return "III";
            case 4:
                return "IV";
            case 5:
                return "V";
            case 6:
                return "VI";
            case 7:
                return "VII";
        }
        // 0, negatives and anything above 7 give an empty string.
        return string.Empty;
    }
}
