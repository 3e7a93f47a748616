/*
 * Filters typed characters one at a time. Each filter gets the text built so far and the next
 * char, and returns either that char or '\0' in its place. EmojiFilter checks code points against
 * a set that is loaded once from a hex list resource. SymbolsFilter checks hard-coded code-point
 * ranges instead. A surrogate pair arrives as two calls: the high half is passed through, and the
 * low half is joined with the last char of the builder, so the builder must already hold that high
 * half.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class UIInputFilter
{
	/// <summary>
	/// Shared across all calls. It is set after an emoji is rejected, so that a char in
	/// 65024..65039 right after it is dropped too. A high surrogate or that drop clears it.
	/// </summary>
	private static bool wasEmoji = false;
	#region  Misc
	private static HashSet<int> emoji = null;
    public static void InitFilter()
    {
		if (emoji != null)
		{
			return;
		}
		// Misc/emoji.txt contains a list of 4 bytes utf-32 code of possible emoji!
		emoji = new HashSet<int>();
        TextAsset text = Resources.Load<TextAsset>("Misc/emoji");
		string all = text.text;
		// Each line is read as lowercase hex digits, four bits per digit: the line "a9" gives 10,
		// then (10 << 4) | 9 = 169. The inner loop stops on '\n', and the outer ++i steps past it.
		for (int i = 0; i < all.Length; ++i)
		{
			int number = 0;
			for (; i < all.Length && all[i] != '\n'; ++i)
			{
				number <<= 4;
				char c = all[i];
				if (Char.IsDigit(c))
				{
					number |= ((int)c - (int)'0');
				}
				else
				{
					number |= ((int)c - (int)'a') + 10;//abcdefg
				}
			}
			emoji.Add(number);
		}
    }

    public static char EmojiFilter(StringBuilder builder, char ch)
    {
		if (emoji == null)
		{
			InitFilter();//lazy load
		}
		if (Char.IsHighSurrogate(ch))
		{
			wasEmoji = false;
			return ch;// promise that low fswarogate is comming
		}
        else if (Char.IsLowSurrogate(ch))
		{
			// Needs a non-empty builder that ends in a high surrogate; otherwise the index or the
			// conversion throws.
			int value = Char.ConvertToUtf32(builder[builder.Length - 1], ch);
			if (emoji.Contains(value))
			{
				wasEmoji = true;
				// Removes the stored high half as well, so neither half of the emoji stays in the
				// text.
				builder.Length -= 1;
				return '\0';
			}
		}
		else
        {
			if (emoji.Contains(ch))
			{
				wasEmoji = true;
				return '\0';
			}
			if (ch >= 65024 && ch <= 65039 && wasEmoji)
			{
				wasEmoji = false;
				//it seems emojis contain some hidden symbols 0xFE0E???
				return '\0';
			}
        }
        return ch;
    }
    #endregion
    #region SYMBOLS
    public static char SymbolsFilter(StringBuilder current, char ch)
    {
        if (Char.IsHighSurrogate(ch))
        {
            return ch;// promise that low fswarogate is comming
        }
        else if (Char.IsLowSurrogate(ch))
        {
			// Same rule as in EmojiFilter: the char before this low half must be its high
			// surrogate.
			char highSurrogate = current[current.Length - 1];
			int value = Char.ConvertToUtf32(highSurrogate, ch);
			if (IsSymbol(value)) 
			{ 
				current.Length -= 1;
                return '\0';
			}
            return ch;
        }
        else
        {
            if (IsSymbol(ch))
            {
                return '\0';
            }
        }
        return ch;
    }
    #region Symbol Range
    private static bool IsSymbol(int ch)
    {
        // The split at 12288 means each value runs through only one group of range checks.
        if (ch < 12288)
        {
            if (ch >= 8192 && ch <= 8303)
            {
                return true;
            }
            if (ch >= 8400 && ch <= 8447)
            {
                return true;
            }
            if (ch >= 11776 && ch <= 11903)
            {
                return true;
            }
            if (ch >= 9312 && ch <= 9471)
            {
                return true;
            }
            if (ch >= 9632 && ch <= 9727)
            {
                return true;
            }
            if (ch >= 9728 && ch <= 10175)
            {
                return true;
            }
            if (ch >= 10224 && ch <= 10239)
            {
                return true;
            }
            if (ch >= 10496 && ch <= 10623)
            {
                return true;
            }
            if (ch >= 8592 && ch <= 8703)
            {
                return true;
            }
            if (ch >= 11008 && ch <= 11263)
            {
                return true;
            }
        }
        else
        {
            if (ch >= 12288 && ch <= 12351)
            {
                return true;
            }
            if (ch >= 12800 && ch <= 13055)
            {
                return true;
            }
		    if (ch >= 119808 && ch <= 120831)
		    {
			    return true;
		    }	
		    if (ch >= 127232 && ch <= 127487)
		    {
			    return true;
		    }
		    if (ch >= 127488 && ch <= 127743)
		    {
			    return true;
		    }
		    if (ch >= 127136 && ch <= 67327)
		    {
			    return true;
		    }
		    if (ch >= 129024 && ch <= 129279)
		    {
			    return true;
		    }
        }
        return false;
    }
    #endregion
    #endregion
}
