/*
 * Models the status of a file download as a closed set of six cases, shaped as an F# union type:
 * Local with a stream, Remote, Downloading, DownloadStopped, ToBeZipped and Zipping. Each case
 * object carries a fixed integer tag from 0 to 5, and the Is* properties and Tag read that tag.
 * Code outside the assembly gets values only through the New* factory methods and the static
 * Remote and ToBeZipped properties, because every constructor is internal. A consumer switches on
 * Tag, then casts to the matching nested class to read that case's fields. Debugger display and
 * ToString both render the value with F# structured formatting, and the nested debug view classes
 * decide what the debugger shows for each case that carries data.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        //  Downloads
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class FileDownloadStatus
        {
            /// <summary>
            /// Case discriminator, set once by the base constructor: Local 0, Remote 1, Downloading
            /// 2, DownloadStopped 3, ToBeZipped 4, Zipping 5. Tag and every Is* property read this
            /// value rather than checking the runtime type, so a subclass must pass the number that
            /// matches its case.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Case 0, which carries a single stream value exposed as Item.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(LocalDebugView))]
            public class Local : FileDownloadStatus
            {
                [DebuggerNonUserCode]
                internal Local(Streams.IStream item) : base(0)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public Streams.IStream Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
                /// <summary>
                /// Hidden from the debugger; LocalDebugView reads it directly to show Item instead.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Streams.IStream item;
            }
            /// <summary>
            /// Case 2, which carries four values: bps, percent, a notification Guid and a cancel
            /// function.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(DownloadingDebugView))]
            public class Downloading : FileDownloadStatus
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly long _bps;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double _percent;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid _notification;
                /// <summary>
                /// The function takes F# unit, which .NET represents as null, so C# callers run it
                /// with cancel.Invoke(null). Only the function reference is held here; what
                /// cancelling does is up to whoever created it.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpFunc<Unit, Unit> _cancel;
                [DebuggerNonUserCode]
                internal Downloading(long _bps, double _percent, Guid _notification, FSharpFunc<Unit, Unit> _cancel) : base(2)
                {
                    this._bps = _bps;
                    this._percent = _percent;
                    this._notification = _notification;
                    this._cancel = _cancel;
                }
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode]
                public long bps
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._bps;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
                [DebuggerNonUserCode]
                public double percent
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._percent;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
                [DebuggerNonUserCode]
                public Guid notification
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._notification;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 2, 3)]
                [DebuggerNonUserCode]
                public FSharpFunc<Unit, Unit> cancel
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._cancel;
                    }
                }
            }
            /// <summary>
            /// Case 3, which carries a timestamp, an array of optional byte chunks, a
            /// DownloadStoppedType value and a notification Guid.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(DownloadStoppedDebugView))]
            public class DownloadStopped : FileDownloadStatus
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly DateTime _failedAt;
                /// <summary>
                /// Each array slot is either Some byte array or None, so slots can be filled
                /// independently. The constructor stores the caller's array reference as is, so
                /// later changes to that array through another reference show up here.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpOption<byte[]>[] _existingChunks;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly DownloadStoppedType _stopType;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid _notification;
                [DebuggerNonUserCode]
                internal DownloadStopped(DateTime _failedAt, FSharpOption<byte[]>[] _existingChunks, DownloadStoppedType _stopType, Guid _notification) : base(3)
                {
                    this._failedAt = _failedAt;
                    this._existingChunks = _existingChunks;
                    this._stopType = _stopType;
                    this._notification = _notification;
                }
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                [DebuggerNonUserCode]
                public DateTime failedAt
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._failedAt;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                [DebuggerNonUserCode]
                public FSharpOption<byte[]>[] existingChunks
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._existingChunks;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 3, 2)]
                [DebuggerNonUserCode]
                public DownloadStoppedType stopType
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._stopType;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 3, 3)]
                [DebuggerNonUserCode]
                public Guid notification
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._notification;
                    }
                }
            }
            /// <summary>
            /// Case 5, which carries a file string, a percent and a Guid. Unlike the other cases,
            /// its Guid member is spelled notifcation, so code reading it by name must use that
            /// spelling.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ZippingDebugView))]
            public class Zipping : FileDownloadStatus
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _file;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double _percent;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid _notifcation;
                [DebuggerNonUserCode]
                internal Zipping(string _file, double _percent, Guid _notifcation) : base(5)
                {
                    this._file = _file;
                    this._percent = _percent;
                    this._notifcation = _notifcation;
                }
                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                [DebuggerNonUserCode]
                public string @file
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._file;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
                [DebuggerNonUserCode]
                public double percent
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._percent;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 5, 2)]
                [DebuggerNonUserCode]
                public Guid notifcation
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._notifcation;
                    }
                }
            }
            /// <summary>
            /// Remote carries no data, so one instance with tag 1 is created when the type is
            /// initialised and shared. The Remote property returns this same object on every call.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly FileDownloadStatus _unique_Remote = new FileDownloadStatus(1);
            /// <summary>
            /// Shared instance for the data-free ToBeZipped case, tag 4, returned on every read of
            /// ToBeZipped.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly FileDownloadStatus _unique_ToBeZipped = new FileDownloadStatus(4);
            /// <summary>
            /// Internal, so new cases cannot be added outside the assembly. Subclasses call it with
            /// their own tag, and it is also used directly for the two shared data-free instances.
            /// </summary>
            [DebuggerNonUserCode]
            internal FileDownloadStatus(int _tag)
            {
                this._tag = _tag;
            }
            /// <summary>
            /// Factory for case 0. Local values come from here, since the Local constructor is
            /// internal.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static FileDownloadStatus NewLocal(Streams.IStream item)
            {
                return new Local(item);
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsLocal
            {
                [DebuggerNonUserCode]
                get
                {
                    // Compares the stored tag, so for example NewLocal(s).IsLocal is true and
                    // Remote.IsLocal is false.
                    return this.Tag == 0;
                }
            }
            /// <summary>
            /// Returns the shared tag-1 instance rather than allocating a new one, so two Remote
            /// values obtained here are the same reference.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static FileDownloadStatus Remote
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return _unique_Remote;
                }
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRemote
            {
                [DebuggerNonUserCode]
                get
                {
                    // True only for objects whose tag is 1, which includes the shared
                    // _unique_Remote instance.
                    return this.Tag == 1;
                }
            }
            /// <summary>
            /// Example: NewDownloading(2048, 37.5, id, f) gives an object whose Tag is 2, whose
            /// IsDownloading is true, and whose bps, percent, notification and cancel return 2048,
            /// 37.5, id and f after a cast to Downloading.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static FileDownloadStatus NewDownloading(long _bps, double _percent, Guid _notification, FSharpFunc<Unit, Unit> _cancel)
            {
                return new Downloading(_bps, _percent, _notification, _cancel);
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsDownloading
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 2;
                }
            }
            /// <summary>
            /// Builds case 3 with the four values in constructor order. The chunk array is passed
            /// through by reference, not copied.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static FileDownloadStatus NewDownloadStopped(DateTime _failedAt, FSharpOption<byte[]>[] _existingChunks, DownloadStoppedType _stopType, Guid _notification)
            {
                return new DownloadStopped(_failedAt, _existingChunks, _stopType, _notification);
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsDownloadStopped
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 3;
                }
            }
            /// <summary>
            /// Returns the shared tag-4 instance, in the same way as Remote.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static FileDownloadStatus ToBeZipped
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
                get
                {
                    return _unique_ToBeZipped;
                }
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsToBeZipped
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 4;
                }
            }
            /// <summary>
            /// Builds case 5. The third argument becomes the notifcation member of the result.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static FileDownloadStatus NewZipping(string _file, double _percent, Guid _notifcation)
            {
                return new Zipping(_file, _percent, _notifcation);
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsZipping
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 5;
                }
            }
            /// <summary>
            /// Typical use: switch on Tag, or test one Is* property, then cast. For example, Tag 3
            /// means the object is a DownloadStopped and the cast to that class succeeds; Tag 1 or
            /// 4 means a plain FileDownloadStatus with no fields to read.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }
            /// <summary>
            /// Called by the DebuggerDisplay attribute on this type and its cases. It builds an F#
            /// printf formatter from the format string, then applies it to this value to get a
            /// single string; the nq in the attribute stops the debugger from quoting that string.
            /// </summary>
            [CompilerGenerated]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return PrintFormatToString<FSharpFunc<FileDownloadStatus, string>>(
                    new PrintfFormat<FSharpFunc<FileDownloadStatus, string>, Unit, string, string, string>("%+0.8A")
                ).Invoke(this);
            }
            /// <summary>
            /// Uses the same F# formatting path as __DebugDisplay but with the plain "%+A" format,
            /// so the text names the case and lists that case's field values.
            /// </summary>
            public override string ToString()
            {
                return PrintFormatToString<FSharpFunc<FileDownloadStatus, string>>(
                    new PrintfFormat<FSharpFunc<FileDownloadStatus, string>, Unit, String, String, FileDownloadStatus>("%+A")
                ).Invoke(this);
            }
            /// <summary>
            /// Debugger proxy named by DebuggerTypeProxy on Local. Because the raw field is marked
            /// never browsable, the debugger shows this view's Item property in its place.
            /// </summary>
            [Serializable]
            [CompilerGenerated]
            internal class LocalDebugView
            {
                [DebuggerNonUserCode]
                public LocalDebugView(FileDownloadStatus.Local obj)
                {
                    this._obj = obj;
                }
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FileDownloadStatus.Local _obj;
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public Streams.IStream Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        // Reads the internal field directly rather than through the public Item
                        // property; both return the same reference.
                        return this._obj.item;
                    }
                }
            }
            /// <summary>
            /// Debugger proxy for Downloading. It shows bps, percent, notification and cancel read
            /// straight from the hidden fields of the wrapped object.
            /// </summary>
            [Serializable]
            [CompilerGenerated]
            internal class DownloadingDebugView
            {
                [DebuggerNonUserCode]
                public DownloadingDebugView(FileDownloadStatus.Downloading obj)
                {
                    this._obj = obj;
                }
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FileDownloadStatus.Downloading _obj;
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public long bps
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._bps;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
                public double percent
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._percent;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
                public Guid notification
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._notification;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 3)]
                public FSharpFunc<Unit, Unit> cancel
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        // Shows the function object itself; viewing it in the debugger does not
                        // run the cancel action.
                        return this._obj._cancel;
                    }
                }
            }
            /// <summary>
            /// Debugger proxy for DownloadStopped. It shows the four hidden fields under their
            /// public names.
            /// </summary>
            [Serializable]
            [CompilerGenerated]
            internal class DownloadStoppedDebugView
            {
                [DebuggerNonUserCode]
                public DownloadStoppedDebugView(FileDownloadStatus.DownloadStopped obj)
                {
                    this._obj = obj;
                }
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FileDownloadStatus.DownloadStopped _obj;
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public DateTime failedAt
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._failedAt;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                public FSharpOption<byte[]>[] existingChunks
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        // Returns the same array the case holds, so editing it in the debugger
                        // changes the stored chunks.
                        return this._obj._existingChunks;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 2)]
                public DownloadStoppedType stopType
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._stopType;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 3)]
                public Guid notification
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._notification;
                    }
                }
            }
            /// <summary>
            /// Debugger proxy for Zipping. It shows file, percent and the notifcation Guid from the
            /// hidden fields.
            /// </summary>
            [Serializable]
            [CompilerGenerated]
            internal class ZippingDebugView
            {
                [DebuggerNonUserCode]
                public ZippingDebugView(FileDownloadStatus.Zipping obj)
                {
                    this._obj = obj;
                }
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FileDownloadStatus.Zipping _obj;
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                public string @file
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._file;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
                public double percent
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj._percent;
                    }
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 5, 2)]
                public Guid notifcation
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        // Reads the Zipping case's Guid field, which keeps the notifcation
                        // spelling of the case itself.
                        return this._obj._notifcation;
                    }
                }
            }
        }
    }
}
