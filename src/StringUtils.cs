/*
 * Truncates a float downward to a set number of decimals, so 3.149 at 2 gives 3.14.
 */
using UnityEngine;


public static class StringUtils
{

	public static string FormatWithPrecision(float number, int precision)
	{
		float prec = Mathf.Pow (10, precision);
		return (Mathf.Floor (number * prec) / prec).ToString ();
	}
}
