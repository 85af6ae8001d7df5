/*
 * Defines the messages sent each way over an IPC channel as F#-style union cases, each a nested
 * subclass whose readonly fields are set once by an internal constructor. IPCServerMessage cases
 * carry an initial CoreModelIPCData, a model paired with a CoreMsg, or one of three outcomes of a
 * function call. IPCClientMessage cases carry a dispatched CoreMsg, a request to call a named
 * function, or a field-less Ping. Code outside the assembly builds client messages only through
 * the static New… factories and the Ping property. The CompilationMapping attributes give each
 * case's number and each field's position for F# reflection, and the callBackId Guid appears on
 * CallFunc as well as on FuncSuccess, FuncSuccessStream and FuncError.
 */
#pragma warning disable 1591
#nullable enable
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public static partial class IPCTypes
        {
            public abstract partial class IPCServerMessage
            {
                /// <summary>
                /// Case 0 of the server union, holding only a CoreModelIPCData; the number passed
                /// to base matches the first number in its field's CompilationMapping.
                /// </summary>
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class InitialModel : IPCServerMessage
                {
                    internal readonly CoreModelIPCData item;

                    /// <summary>
                    /// base(0) hands the case number to IPCServerMessage; changing it without
                    /// changing the attribute's case number would make the stored tag and the
                    /// reflected case disagree.
                    /// </summary>
                    internal InitialModel(CoreModelIPCData item) : base(0)
                    {
                        this.item = item;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                    public CoreModelIPCData Item
                    {
                        get
                        {
                            return item;
                        }
                    }
                }
                /// <summary>
                /// Case 1 pairs a CoreModelIPCData with a CoreMsg; Item1 and Item2 are mapped to
                /// field positions 0 and 1, so swapping their order changes which value reflection
                /// reads as which field.
                /// </summary>
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class Events : IPCServerMessage
                {
                    internal readonly CoreModelIPCData item1;
                    internal readonly CoreMsg item2;

                    internal Events(CoreModelIPCData item1, CoreMsg item2) : base(1)
                    {
                        this.item1 = item1;
                        this.item2 = item2;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                    public CoreModelIPCData Item1
                    {
                        get
                        {
                            return item1;
                        }
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                    public CoreMsg Item2
                    {
                        get
                        {
                            return item2;
                        }
                    }
                }
                /// <summary>
                /// Case 2, a success outcome whose result is a nullable string; a null res is
                /// stored as given, with no check.
                /// </summary>
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class FuncSuccess : IPCServerMessage
                {
                    internal readonly Guid _callBackId;
                    internal readonly string? _res;

                    internal FuncSuccess(Guid _callBackId, string? _res) : base(2)
                    {
                        this._callBackId = _callBackId;
                        this._res = _res;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                    public Guid callBackId
                    {
                        get
                        {
                            return _callBackId;
                        }
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
                    public string? res
                    {
                        get
                        {
                            return _res;
                        }
                    }
                }
                /// <summary>
                /// Case 3, a success outcome that carries a second Guid, streamId, where
                /// FuncSuccess carries a string result.
                /// </summary>
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class FuncSuccessStream : IPCServerMessage
                {
                    internal readonly Guid _callBackId;
                    internal readonly Guid _streamId;

                    internal FuncSuccessStream(Guid _callBackId, Guid _streamId) : base(3)
                    {
                        this._callBackId = _callBackId;
                        this._streamId = _streamId;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                    public Guid callBackId
                    {
                        get
                        {
                            return _callBackId;
                        }
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                    public Guid streamId
                    {
                        get
                        {
                            return _streamId;
                        }
                    }
                }
                /// <summary>
                /// Case 4, the error outcome, with a nullable err text beside the same callBackId
                /// field that cases 2 and 3 have.
                /// </summary>
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class FuncError : IPCServerMessage
                {
                    internal readonly Guid _callBackId;
                    internal readonly string? _err;

                    internal FuncError(Guid _callBackId, string? _err) : base(4)
                    {
                        this._callBackId = _callBackId;
                        this._err = _err;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                    public Guid callBackId
                    {
                        get
                        {
                            return _callBackId;
                        }
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                    public string? err
                    {
                        get
                        {
                            return _err;
                        }
                    }
                }
            }
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [CompilationMapping(SourceConstructFlags.SumType)]
            public abstract partial class IPCClientMessage
            {
                #pragma warning disable 1591
                
                /// <summary>
                /// One shared instance for the field-less Ping case, created when the type
                /// initializes; the Ping property returns this same object on every read.
                /// </summary>
                internal static readonly IPCClientMessage _unique_Ping = new _Ping();

                /// <summary>The Ping case: no fields, so one shared instance.</summary>
                [Serializable]
                internal class _Ping : IPCClientMessage
                {
                }

                /// <summary>The case numbers by name (the union's cases for F# reflection, as Thoth reads them).</summary>
                public static class Tags
                {
                    public const int Dispatch = 0;
                    public const int CallFunc = 1;
                    public const int Ping = 2;
                }
                
                /// <summary>
                /// Internal, so code outside the assembly cannot add cases; an added subclass would
                /// fall through Tag's type tests and report 0.
                /// </summary>
                internal IPCClientMessage() { }
                
                /// <summary>
                /// Wraps the CoreMsg in a new Dispatch; each call allocates a fresh object, unlike
                /// Ping.
                /// </summary>
                public static IPCClientMessage NewDispatch(CoreMsg item)
                {
                    return new Dispatch(item);
                }
                
                public bool IsDispatch
                {
                    get
                    {
                        return this is Dispatch;
                    }
                }
                
                /// <summary>
                /// Builds a CallFunc with its four values in field order; args may be null and the
                /// other strings are stored unchecked.
                /// </summary>
                public static IPCClientMessage NewCallFunc(string _propertyName, string _funcName, string? _args, Guid _callBackId)
                {
                    return new CallFunc(_propertyName, _funcName, _args, _callBackId);
                }
                
                public bool IsCallFunc
                {
                    get
                    {
                        return this is CallFunc;
                    }
                }
                
                public static IPCClientMessage Ping
                {
                    get
                    {
                        return _unique_Ping;
                    }
                }
                
                /// <summary>
                /// Tests the runtime type rather than comparing with _unique_Ping, so any _Ping
                /// instance counts as Ping.
                /// </summary>
                public bool IsPing
                {
                    get
                    {
                        return this is _Ping;
                    }
                }
                
                /// <summary>
                /// Derives the case number from the runtime type instead of a stored field, so it
                /// must stay in step with the Tags constants.
                /// </summary>
                public int Tag
                {
                    get
                    {
                        // Tests run Ping first, then CallFunc, with everything else as 0: a
                        // CallFunc fails the first test and passes the second, giving 1, while a
                        // Dispatch fails both and gets 0.
                        return this is _Ping ? 2 : this is CallFunc ? 1 : 0;
                    }
                }
                
                /// <summary>
                /// Used by the DebuggerDisplay attributes; formats the value through F# structured
                /// printing with the "%+0.8A" format, so the debugger shows the case name and
                /// fields.
                /// </summary>
                internal object __DebugDisplay()
                {
                    return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IPCClientMessage, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
                }
                
                /// <summary>
                /// Formats with F# "%+A" structured printing rather than the default type name, so
                /// logs show the case and its field values.
                /// </summary>
                public override string ToString()
                {
                    return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IPCClientMessage, string>, Unit, string, string, IPCClientMessage>("%+A")).Invoke(this);
                }
                
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class Dispatch : IPCClientMessage
                {
                    /// <summary>
                    /// The dispatched message, exposed through Item as field 0 of case 0.
                    /// </summary>
                    internal readonly CoreMsg item;

                    internal Dispatch(CoreMsg item)
                    {
                        this.item = item;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                    public CoreMsg Item
                    {
                        get
                        {
                            return item;
                        }
                    }
                }
                
                /// <summary>
                /// Case 1 of the client union: a call naming a property and a function on it, with
                /// optional serialized arguments and a Guid for matching the outcome.
                /// </summary>
                [Serializable]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public class CallFunc : IPCClientMessage
                {
                    /// <summary>
                    /// The four fields map to positions 0 to 3 in the order declared here and in
                    /// the constructor; keep the attribute numbers in that order when adding or
                    /// moving a field.
                    /// </summary>
                    internal readonly string _propertyName;
                    internal readonly string _funcName;
                    internal readonly string? _args;
                    internal readonly Guid _callBackId;

                    internal CallFunc(string _propertyName, string _funcName, string? _args, Guid _callBackId)
                    {
                        this._propertyName = _propertyName;
                        this._funcName = _funcName;
                        this._args = _args;
                        this._callBackId = _callBackId;
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                    public string propertyName
                    {
                        get
                        {
                            return _propertyName;
                        }
                    }

                    [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                    public string funcName
                    {
                        get
                        {
                            return _funcName;
                        }
                    }

                    /// <summary>
                    /// Nullable, so a call may carry no arguments at all; the type does not tell an
                    /// empty string apart from null.
                    /// </summary>
                    [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
                    public string? args
                    {
                        get
                        {
                            return _args;
                        }
                    }

                    /// <summary>
                    /// The same Guid type and name as the callBackId on the three server outcome
                    /// cases, the field that lets an outcome be paired with this request.
                    /// </summary>
                    [CompilationMapping(SourceConstructFlags.Field, 1, 3)]
                    public Guid callBackId
                    {
                        get
                        {
                            return _callBackId;
                        }
                    }
                }
            }
        }
    }
}
