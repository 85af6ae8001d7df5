/*
 * Lists browser, web engine and operating system kinds, with Unknown as the fallback member.
 */
using System;

namespace Shared
{
    [Serializable]
    public enum DeviceType
    {
        /// <summary>
        /// No values are assigned, so Chrome is zero and reordering members changes every member's
        /// number.
        /// </summary>
        Chrome,
        Firefox,
        Safari,
        Webkit,
        WebOther,
        Android,
        IOS,
        Windows,
        Linux,
        MacOS,
        Unknown
    }
}
