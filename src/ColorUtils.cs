/*
 * Parses a hexadecimal string into a Color through NGUI's packed-integer color conversion.
 */
using UnityEngine;

public static class ColorUtils
{
    public static Color Hex2Color(string colorHex)
    {
        uint color = uint.Parse(colorHex, System.Globalization.NumberStyles.HexNumber);
        return NGUIMath.HexToColor(color);
    }
}
