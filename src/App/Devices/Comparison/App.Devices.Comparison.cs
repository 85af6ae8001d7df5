using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Shared;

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

        /// <summary>
        /// Finishes TokenResult ordering once Token, SharingWith and DeviceId gave num (zero or
        /// more): a positive num decides; otherwise IsEnabled, MyPermissions, BillingProfileAdded
        /// and TrialDaysLeft decide in that order.
        /// </summary>
        internal static int CompareTokenResult(TokenResult a, TokenResult b, int num, IComparer comp)
        {
            return CompareTokenResultWith(a, b, num, comp);
        }

        internal static int CompareTokenResultWith(TokenResult a, TokenResult b, int num, IComparer comp)
        {
            if (num > 0)
            {
                return num;
            }
            num = a.IsEnabled.CompareTo(b.IsEnabled);
            if (num == 0)
            {
                num = a.MyPermissions.CompareTo(b.MyPermissions);
            }
            if (num == 0)
            {
                num = a.BillingProfileAdded.CompareTo(b.BillingProfileAdded);
            }
            return num != 0 ? num : a.TrialDaysLeft.CompareTo(b.TrialDaysLeft);
        }

        /// <summary>Hashes all seven fields, so records that Equals calls equal hash alike.</summary>
        internal static int GetTokenResultHash(IEqualityComparer comp, TokenResult tr, object unused)
        {
            return LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp,
                new object[] { tr.Token, tr.SharingWith, tr.DeviceId, tr.IsEnabled, tr.MyPermissions, tr.BillingProfileAdded, tr.TrialDaysLeft });
        }
    }
}
