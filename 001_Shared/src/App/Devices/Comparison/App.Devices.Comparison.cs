using System;
using System.Diagnostics;

namespace App.Devices.Comparison
{
    internal static class ModelComparers
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Tuple<char, char>[] UrlSafeCharMap;
        static ModelComparers()
        {
            // Item1 is the standard Base64 character, Item2 its replacement; replacements are
            // outside the Base64 alphabet, so swapping back is unambiguous.
            UrlSafeCharMap = new Tuple<char, char>[]
            {
                new Tuple<char, char>('+', '.'),
                new Tuple<char, char>('/', '_'),
                new Tuple<char, char>('=', '-')
            };
        }
    }
}
