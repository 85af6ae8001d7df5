using System;
using Microsoft.FSharp.Core;

namespace Shared
{
    /// <summary>A step of a file transfer, as the event log records it.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class TransferFileEventType : FSharpShape
    {
        public static class Tags
        {
            public const int Begin = 0;
            public const int Paused = 1;
            public const int Failed = 2;
            public const int Success = 3;
        }

        internal TransferFileEventType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TransferFileEventType NewBegin(DateTime item) => new Begin(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TransferFileEventType NewPaused(DateTime item) => new Paused(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static TransferFileEventType NewFailed(string message, string stackTrace) => new Failed(message, stackTrace);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static TransferFileEventType NewSuccess(DateTime endOn, long bytesPerSecond) => new Success(endOn, bytesPerSecond);

        [Serializable]
        public sealed class Begin : TransferFileEventType
        {
            internal Begin(DateTime item) : base(Tags.Begin) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public DateTime Item { get; }
        }

        [Serializable]
        public sealed class Paused : TransferFileEventType
        {
            internal Paused(DateTime item) : base(Tags.Paused) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public DateTime Item { get; }
        }

        [Serializable]
        public sealed class Failed : TransferFileEventType
        {
            internal Failed(string message, string stackTrace) : base(Tags.Failed)
            {
                Message = message;
                StackTrace = stackTrace;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public string Message { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public string StackTrace { get; }
        }

        [Serializable]
        public sealed class Success : TransferFileEventType
        {
            internal Success(DateTime endOn, long bytesPerSecond) : base(Tags.Success)
            {
                EndOn = endOn;
                BytesPerSecond = bytesPerSecond;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public DateTime EndOn { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
            public long BytesPerSecond { get; }
        }
    }

    /// <summary>What the client reports to the server's event log.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class EventType : FSharpShape
    {
        public static class Tags
        {
            public const int Error = 0;
            public const int Transfer = 1;
            public const int ConnectToDevice = 2;
        }

        internal EventType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static EventType NewError(string message, string stackTrace) => new Error(message, stackTrace);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static EventType NewTransfer(string mimeType, long size, bool isNative, Guid[] ids, TransferFileEventType transfer) =>
            new Transfer(mimeType, size, isNative, ids, transfer);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static EventType NewConnectToDevice(Device device, DateTime beginOn, FSharpOption<DateTime> endOn) =>
            new ConnectToDevice(device, beginOn, endOn);

        [Serializable]
        public sealed class Error : EventType
        {
            internal Error(string message, string stackTrace) : base(Tags.Error)
            {
                Message = message;
                StackTrace = stackTrace;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Message { get; }

            [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
            public string StackTrace { get; }
        }

        [Serializable]
        public sealed class Transfer : EventType
        {
            internal Transfer(string mimeType, long size, bool isNative, Guid[] ids, TransferFileEventType type) : base(Tags.Transfer)
            {
                MimeType = mimeType;
                Size = size;
                IsNative = isNative;
                Ids = ids;
                Type = type;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public string MimeType { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            public long Size { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
            public bool IsNative { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 3)]
            public Guid[] Ids { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 4)]
            public TransferFileEventType Type { get; }
        }

        [Serializable]
        public sealed class ConnectToDevice : EventType
        {
            internal ConnectToDevice(Device device, DateTime beginOn, FSharpOption<DateTime> endOn) : base(Tags.ConnectToDevice)
            {
                Device = device;
                BeginOn = beginOn;
                EndOn = endOn;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public Device Device { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public DateTime BeginOn { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
            public FSharpOption<DateTime> EndOn { get; }
        }
    }
}
