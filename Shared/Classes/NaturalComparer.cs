/*
 * Orders strings the way people sort them: a run of digits is compared by its numeric value, and
 * any other character is compared case-insensitively; the object overload compares the ToString
 * texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Shared.Classes
{
    /// <summary>
    /// Compares texts the way people sort them: digit runs by their number, so "file2" comes
    /// before "file10"; otherwise case-insensitive.
    /// </summary>
    public class NaturalComparer : IComparer<string>, IComparer
    {
        public int Compare(string x, string y)
        {
            // The same reference, including two nulls, is equal, and null sorts before any string.
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are dropped, so the shorter run is the smaller number and runs
                    // of any length work without parsing. For example, "007" against "10" compares
                    // "7" with "10" and gives -1, while "007" and "7" tie here and comparison goes
                    // on.
                    string nx = x.Substring(si, i - si).TrimStart('0');
                    string ny = y.Substring(sj, j - sj).TrimStart('0');
                    if (nx.Length != ny.Length)
                        return nx.Length.CompareTo(ny.Length);
                    int c = string.CompareOrdinal(nx, ny);
                    if (c != 0)
                        return c;
                }
                else
                {
                    int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            // When one text runs out, the one with more left sorts later, so "a" against "ab"
            // gives -1.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        public int Compare(object x, object y)
        {
            return Compare(x == null ? null : x.ToString(), y == null ? null : y.ToString());
        }
    }

}
