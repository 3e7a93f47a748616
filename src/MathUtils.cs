/*
 * Integer division rounded up when the remainder is positive, then raised to at least min.
 */
using System;

public static class MathUtils
{
    /// <summary>
    /// For example, (7, 2, 0) gives 3 remainder 1, so 4. (6, 2, 5) gives 3, raised to 5.
    /// </summary>
    public static int CeilIntDiv(int num, int div, int min)
    {
        int mod;
        int newNum = Math.DivRem(num, div, out mod);
        if (mod > 0)
        {
            newNum++;
        }
        
        if (newNum < min)
        {
            newNum = min;
        }
        
        return newNum;
    }
}
