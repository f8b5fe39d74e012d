/*
 * Extension helpers for finding a character's nth occurrence and for taking substrings clamped to
 * the string's bounds.
 */
using System;
using System.Linq;

namespace ERP_PrinterCommom.Extensions;

public static class StringExtension
{
    public static int NthOccurence(this string s, char t, int n)
    {
        // Returns the zero-based index of the nth t. For example, "a,b,c" with ',' and 2 gives 3,
        // and with fewer than n matches it returns s.Length.
        return s.TakeWhile(c => (n -= (c == t ? 1 : 0)) > 0).Count();
    }
    
    public static string? SubStr(this string? str, int startIndex, int length)
    {
        // Clamps the bounds: "abcdef" with 4 and 5 gives "ef", a start at or past the end reads
        // from index 0, and a null string stays null.
        return str?.Substring(str.Length <= startIndex ? 0 : startIndex, str.Length < startIndex + length ? str.Length - (str.Length <= startIndex ? 0 : startIndex) : length);
    }
}
