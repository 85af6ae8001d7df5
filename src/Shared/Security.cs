using System;
using System.Linq;
using App.Devices.Comparison;
using Microsoft.FSharp.Core;

namespace Shared
{
    /// <summary>
    /// Keys and signatures travel as URL-safe Base64: the standard alphabet with the three
    /// characters of ModelComparers.UrlSafeCharMap swapped, so they fit in a URL unescaped.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Security
    {
        /// <summary>A message with the sender's signature over it, in URL-safe Base64.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class SignedMessage<T> : FSharpShape
        {
            public SignedMessage(T message, string peerSignature)
            {
                Message = message;
                PeerSignature = peerSignature;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public T Message { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string PeerSignature { get; }
        }

        public static string ToURIBase64(byte[] bytes)
        {
            return ModelComparers.UrlSafeCharMap.Aggregate(Convert.ToBase64String(bytes), (text, map) => text.Replace(map.Item1, map.Item2));
        }

        /// <summary>None when the text is not URL-safe Base64.</summary>
        public static FSharpOption<byte[]> FromURIBase64(string text)
        {
            if (text == null)
            {
                return null;
            }
            string standard = ModelComparers.UrlSafeCharMap.Aggregate(text, (t, map) => t.Replace(map.Item2, map.Item1));
            byte[] bytes = new byte[standard.Length];
            return Convert.TryFromBase64String(standard, bytes, out int written) ? FSharpOption<byte[]>.Some(bytes[..written]) : null;
        }
    }
}
