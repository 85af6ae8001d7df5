using System;
using Microsoft.FSharp.Core;

namespace Shared.RTC
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class RTCSdpType : FSharpShape
    {
        public static class Tags
        {
            public const int Offer = 0;
            public const int Answer = 1;
        }

        internal RTCSdpType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public bool IsOffer => Tag == Tags.Offer;

        public bool IsAnswer => Tag == Tags.Answer;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static RTCSdpType Offer { get; } = new RTCSdpType(Tags.Offer);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static RTCSdpType Answer { get; } = new RTCSdpType(Tags.Answer);
    }

    /// <summary>An offer or answer and its SDP text, as it crosses the signalling hub.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RTCSessionDescription : FSharpShape
    {
        public RTCSessionDescription(RTCSdpType type, string sdp)
        {
            Type = type;
            SDP = sdp;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public RTCSdpType Type { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string SDP { get; }
    }
}
