/*
 * Defines the cases of the PeerMsg message union and the equality rules between them: Hello,
 * ZipUpdate, ZipLength, FileHasStream, Request, Response, ResponseError and AuxMessage. Each case
 * is a sealed-in-practice subclass whose constructor passes a fixed tag to the base class.
 * Equality first checks that both tags match, then casts both sides to that case and compares the
 * fields in declaration order, stopping at the first mismatch. There are three entry points.
 * Equals(object, IEqualityComparer) threads a comparer into nested values, Equals(PeerMsg) uses
 * plain equality, and the Equals(object) override routes to the typed version. Small debugger view
 * classes expose each case's fields to the debugger while the raw fields stay hidden.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class WebRTC
    {
        public abstract partial class PeerMsg : IEquatable<PeerMsg>, IStructuralEquatable, IComparable<PeerMsg>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Structural equality used through IStructuralEquatable. The comparer is passed on to
            /// the Guid callback ids and to the nested AuxMessage and PeerConfig values, while
            /// strings and numbers are compared directly.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                // The comparison runs only for a non-null receiver; otherwise the final return
                // treats two nulls as equal.
                if (this != null)
                {
                    // Any object that is not a PeerMsg, including null, falls through to return
                    // false.
                    if (obj is PeerMsg val)
                    {
                        // Matching tags come first because each branch below casts both sides to
                        // the same case class, and the casts are only valid when both instances
                        // were built with the same tag.
                        int tag = _tag;
                        int tag2 = val._tag;
                        if (tag == tag2)
                        {
                            // Each branch corresponds to the tag a case passes to its base
                            // constructor: 1 ZipUpdate, 2 ZipLength, 3 FileHasStream, 4 Request, 5
                            // Response, 6 ResponseError, 7 AuxMessage.
                            switch (Tag)
                            {
                                case 1:
                                {
                                    ZipUpdate zipUpdate = (ZipUpdate)this;
                                    ZipUpdate zipUpdate2 = (ZipUpdate)val;
                                    // string.Equals is ordinal and treats two null strings as
                                    // equal. The percent is then compared with ==, so a NaN
                                    // percent is never equal here: two ZipUpdate("a", NaN) values
                                    // give false from this method but true from Equals(PeerMsg).
                                    if (string.Equals(zipUpdate._file, zipUpdate2._file))
                                    {
                                        return zipUpdate._percent == zipUpdate2._percent;
                                    }
                                    return false;
                                }
                                case 2:
                                {
                                    ZipLength zipLength = (ZipLength)this;
                                    ZipLength zipLength2 = (ZipLength)val;
                                    // Plain long comparison, e.g. lengths 1024 and 1024 are equal
                                    // and 1024 and 1025 are not.
                                    return zipLength._length == zipLength2._length;
                                }
                                case 3:
                                {
                                    FileHasStream fileHasStream = (FileHasStream)this;
                                    FileHasStream fileHasStream2 = (FileHasStream)val;
                                    // Path is checked before stream id, and both must match for
                                    // the messages to be equal.
                                    if (string.Equals(fileHasStream._path, fileHasStream2._path))
                                    {
                                        return string.Equals(fileHasStream._streamId, fileHasStream2._streamId);
                                    }
                                    return false;
                                }
                                case 4:
                                {
                                    Request request = (Request)this;
                                    Request request2 = (Request)val;
                                    // The Guid callback id is compared through the supplied
                                    // comparer, then the request name, then the args string; the
                                    // first mismatch returns false without checking the rest.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, request._callBackId, request2._callBackId))
                                    {
                                        if (string.Equals(request._requestName, request2._requestName))
                                        {
                                            return string.Equals(request._args, request2._args);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                case 5:
                                {
                                    Response response = (Response)this;
                                    Response response2 = (Response)val;
                                    // A Response matches only on the same callback id and the same
                                    // result string.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, response._callBackId, response2._callBackId))
                                    {
                                        return string.Equals(response._result, response2._result);
                                    }
                                    return false;
                                }
                                case 6:
                                {
                                    ResponseError responseError = (ResponseError)this;
                                    ResponseError responseError2 = (ResponseError)val;
                                    // Same shape as Response, but with the error text. A Response
                                    // and a ResponseError never compare equal, because their tags
                                    // differ.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, responseError._callBackId, responseError2._callBackId))
                                    {
                                        return string.Equals(responseError._error, responseError2._error);
                                    }
                                    return false;
                                }
                                case 7:
                                {
                                    AuxMessage auxMessage = (AuxMessage)this;
                                    AuxMessage auxMessage2 = (AuxMessage)val;
                                    // The integer aux id is checked first, and only then is the
                                    // nested message compared, with the same comparer passed down.
                                    if (auxMessage._auxId == auxMessage2._auxId)
                                    {
                                        return auxMessage.item2.Equals(auxMessage2.item2, comp);
                                    }
                                    return false;
                                }
                                // Tag 0 reaches this branch, which is the value Hello passes to
                                // its base constructor, so both sides are Hellos here.
                                default:
                                {
                                    Hello hello = (Hello)this;
                                    Hello hello2 = (Hello)val;
                                    // Equality of two Hellos rests entirely on their PeerConfig
                                    // values, compared with the supplied comparer.
                                    return hello.item.Equals(hello2.item, comp);
                                }
                            }
                        }
                        // Different tags mean different cases. For example, a Request and a
                        // Response that share a callback id still return false.
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Typed equality used through IEquatable&lt;PeerMsg&gt; and by the Equals(object)
            /// override. It follows the same tag check and field order as the comparer version, but
            /// uses equivalence-relation semantics for Guids and doubles.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(PeerMsg obj)
            {
                if (this != null)
                {
                    // A null argument is never equal to a non-null receiver.
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        // The casts in each branch depend on the tags being equal, just as in the
                        // comparer overload.
                        if (tag == tag2)
                        {
                            switch (Tag)
                            {
                                case 1:
                                {
                                    ZipUpdate zipUpdate = (ZipUpdate)this;
                                    ZipUpdate zipUpdate2 = (ZipUpdate)obj;
                                    // The file names must match before the percent is looked at.
                                    if (string.Equals(zipUpdate._file, zipUpdate2._file))
                                    {
                                        // Equal percents return true. When they differ, the NaN
                                        // test below lets NaN equal NaN. Tracing 0.5 vs 0.7: the
                                        // values differ, 0.5 equals itself, so the result is
                                        // false. Tracing NaN vs NaN: they differ under !=, the
                                        // first is NaN, the second is NaN, so the result is true.
                                        if (zipUpdate._percent != zipUpdate2._percent)
                                        {
                                            // A value that is unequal to itself is NaN. Only when
                                            // both percents are NaN does this path return true.
                                            if (zipUpdate._percent != zipUpdate._percent)
                                            {
                                                return zipUpdate2._percent != zipUpdate2._percent;
                                            }
                                            return false;
                                        }
                                        return true;
                                    }
                                    return false;
                                }
                                case 2:
                                {
                                    ZipLength zipLength = (ZipLength)this;
                                    ZipLength zipLength2 = (ZipLength)obj;
                                    // Same long comparison as in the comparer overload.
                                    return zipLength._length == zipLength2._length;
                                }
                                case 3:
                                {
                                    FileHasStream fileHasStream = (FileHasStream)this;
                                    FileHasStream fileHasStream2 = (FileHasStream)obj;
                                    // Path first, then stream id, both ordinal and null-tolerant
                                    // through string.Equals.
                                    if (string.Equals(fileHasStream._path, fileHasStream2._path))
                                    {
                                        return string.Equals(fileHasStream._streamId, fileHasStream2._streamId);
                                    }
                                    return false;
                                }
                                case 4:
                                {
                                    Request request = (Request)this;
                                    Request request2 = (Request)obj;
                                    // GenericEqualityERIntrinsic is the equivalence-relation form
                                    // of F# generic equality. For Guid it amounts to ordinary
                                    // value equality, checked before the two strings.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(request._callBackId, request2._callBackId))
                                    {
                                        if (string.Equals(request._requestName, request2._requestName))
                                        {
                                            return string.Equals(request._args, request2._args);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                case 5:
                                {
                                    Response response = (Response)this;
                                    Response response2 = (Response)obj;
                                    // Callback id first, then the result text.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(response._callBackId, response2._callBackId))
                                    {
                                        return string.Equals(response._result, response2._result);
                                    }
                                    return false;
                                }
                                case 6:
                                {
                                    ResponseError responseError = (ResponseError)this;
                                    ResponseError responseError2 = (ResponseError)obj;
                                    // Callback id first, then the error text.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(responseError._callBackId, responseError2._callBackId))
                                    {
                                        return string.Equals(responseError._error, responseError2._error);
                                    }
                                    return false;
                                }
                                case 7:
                                {
                                    AuxMessage auxMessage = (AuxMessage)this;
                                    AuxMessage auxMessage2 = (AuxMessage)obj;
                                    // The aux id has to match before the nested message's own
                                    // one-argument Equals is consulted.
                                    if (auxMessage._auxId == auxMessage2._auxId)
                                    {
                                        return auxMessage.item2.Equals(auxMessage2.item2);
                                    }
                                    return false;
                                }
                                default:
                                {
                                    Hello hello = (Hello)this;
                                    Hello hello2 = (Hello)obj;
                                    // Hellos compare by their PeerConfig alone, with no comparer
                                    // supplied.
                                    return hello.item.Equals(hello2.item);
                                }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Sealed so that every subclass shares this routing. Non-PeerMsg objects and null
            /// return false, and everything else goes through Equals(PeerMsg).
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                if (obj is PeerMsg other)
                {
                    return Equals(other);
                }
                return false;
            }

            /// <summary>
            /// The Hello case, tag 0. It carries a single PeerConfig value and no other fields.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(HelloDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Hello : PeerMsg
            {
                /// <summary>
                /// The field is hidden from the debugger; HelloDebugView shows it as Item instead.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerConfig item;

                /// <summary>
                /// The 0 passed to the base constructor is the tag that the default branches of
                /// both Equals methods rely on.
                /// </summary>
                [DebuggerNonUserCode]
                internal Hello(PeerConfig item)
                    : base(0)
                {
                    this.item = item;
                }

                /// <summary>
                /// The CompilationMapping arguments mark this property as field 0 of union case 0,
                /// which is how F# reflection locates the case's fields.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public PeerConfig Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// The ZipUpdate case, tag 1. It carries a file name and a double percent, and its
            /// equality treats NaN differently depending on the overload.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ZipUpdateDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ZipUpdate : PeerMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _file;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double _percent;

                /// <summary>
                /// Tag 1 selects the ZipUpdate branch in Equals.
                /// </summary>
                [DebuggerNonUserCode]
                internal ZipUpdate(string _file, double _percent)
                    : base(1)
                {
                    this._file = _file;
                    this._percent = _percent;
                }

                /// <summary>
                /// Case 1, field 0: the file name.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string file
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _file;
                    }
                }

                /// <summary>
                /// Case 1, field 1: the percent, which is the value the NaN rules apply to.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public double percent
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _percent;
                    }
                }
            }

            /// <summary>
            /// The ZipLength case, tag 2, holding a single long length.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ZipLengthDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ZipLength : PeerMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly long _length;

                /// <summary>
                /// Tag 2 routes Equals to the long comparison.
                /// </summary>
                [DebuggerNonUserCode]
                internal ZipLength(long _length)
                    : base(2)
                {
                    this._length = _length;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public long length
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _length;
                    }
                }
            }

            /// <summary>
            /// The FileHasStream case, tag 3. It pairs a path with a stream id string.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(FileHasStreamDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class FileHasStream : PeerMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _path;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _streamId;

                /// <summary>
                /// Tag 3 selects the branch that compares path and then stream id.
                /// </summary>
                [DebuggerNonUserCode]
                internal FileHasStream(string _path, string _streamId)
                    : base(3)
                {
                    this._path = _path;
                    this._streamId = _streamId;
                }

                /// <summary>
                /// Case 3, field 0; this is compared first in equality.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public string path
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _path;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                public string streamId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _streamId;
                    }
                }
            }

            /// <summary>
            /// The Request case, tag 4. It carries a Guid callback id, a request name and an args
            /// string; the same callback id type appears in Response and ResponseError.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(RequestDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Request : PeerMsg
            {
                /// <summary>
                /// The callback id is the first field equality checks for this case.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid _callBackId;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _requestName;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _args;

                /// <summary>
                /// Tag 4 selects the branch that compares callback id, request name and args, in
                /// that order.
                /// </summary>
                [DebuggerNonUserCode]
                internal Request(Guid _callBackId, string _requestName, string _args)
                    : base(4)
                {
                    this._callBackId = _callBackId;
                    this._requestName = _requestName;
                    this._args = _args;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public Guid callBackId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _callBackId;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                public string requestName
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _requestName;
                    }
                }

                /// <summary>
                /// Case 4, field 2: the args string, compared last.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 2)]
                public string args
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _args;
                    }
                }
            }

            /// <summary>
            /// The Response case, tag 5. It holds a Guid callback id and a result string.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ResponseProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Response : PeerMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid _callBackId;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _result;

                /// <summary>
                /// Tag 5 selects the branch that compares callback id and then result.
                /// </summary>
                [DebuggerNonUserCode]
                internal Response(Guid _callBackId, string _result)
                    : base(5)
                {
                    this._callBackId = _callBackId;
                    this._result = _result;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                public Guid callBackId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _callBackId;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
                public string result
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _result;
                    }
                }
            }

            /// <summary>
            /// The ResponseError case, tag 6. It has the same layout as Response but carries error
            /// text, and the distinct tag keeps the two from comparing equal.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ResponseErrorProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ResponseError : PeerMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid _callBackId;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _error;

                /// <summary>
                /// Tag 6 selects the branch that compares callback id and then error.
                /// </summary>
                [DebuggerNonUserCode]
                internal ResponseError(Guid _callBackId, string _error)
                    : base(6)
                {
                    this._callBackId = _callBackId;
                    this._error = _error;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                public Guid callBackId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _callBackId;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 6, 1)]
                public string error
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _error;
                    }
                }
            }

            /// <summary>
            /// The AuxMessage case, tag 7. It wraps a separate WebRTC.AuxMessage value together
            /// with an integer aux id.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(AuxMessageProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class AuxMessage : PeerMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int _auxId;

                /// <summary>
                /// The global:: qualification is needed because, inside PeerMsg, the bare name
                /// AuxMessage resolves to this nested case class rather than to the outer
                /// WebRTC.AuxMessage type.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly global::WelsaRen.WebRTC.AuxMessage item2;

                /// <summary>
                /// Tag 7 selects the branch that compares aux id and then the nested message.
                /// </summary>
                [DebuggerNonUserCode]
                internal AuxMessage(int _auxId, global::WelsaRen.WebRTC.AuxMessage item2)
                    : base(7)
                {
                    this._auxId = _auxId;
                    this.item2 = item2;
                }

                /// <summary>
                /// Case 7, field 0: the integer checked before the nested message in equality.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                public int auxId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _auxId;
                    }
                }

                /// <summary>
                /// Case 7, field 1: the wrapped message, exposed as Item2.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 7, 1)]
                public global::WelsaRen.WebRTC.AuxMessage Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }
            }

            /// <summary>
            /// The debugger proxy for Hello, named in Hello's DebuggerTypeProxy attribute. It shows
            /// the hidden PeerConfig field as a property.
            /// </summary>
            [SpecialName]
            internal class HelloDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Hello _obj;

                [DebuggerNonUserCode]
                public HelloDebugView(Hello obj)
                {
                    // It keeps the inspected instance so that each property reads that instance's
                    // hidden field.
                    _obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public PeerConfig Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item;
                    }
                }
            }

            /// <summary>
            /// The debugger proxy for ZipUpdate. It surfaces the file and percent fields, which
            /// carry DebuggerBrowsable Never.
            /// </summary>
            [SpecialName]
            internal class ZipUpdateDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ZipUpdate _obj;

                [DebuggerNonUserCode]
                public ZipUpdateDebugView(ZipUpdate obj)
                {
                    _obj = obj;
                }

                /// <summary>
                /// It carries the same case and field numbers as ZipUpdate.file, so the proxy
                /// mirrors that layout.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string file
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._file;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public double percent
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._percent;
                    }
                }
            }

            /// <summary>
            /// The debugger proxy for ZipLength. It exposes the one length field.
            /// </summary>
            [SpecialName]
            internal class ZipLengthDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ZipLength _obj;

                [DebuggerNonUserCode]
                public ZipLengthDebugView(ZipLength obj)
                {
                    _obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public long length
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._length;
                    }
                }
            }

            /// <summary>
            /// The debugger proxy for FileHasStream. It shows path and stream id in case-field
            /// order.
            /// </summary>
            [SpecialName]
            internal class FileHasStreamDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FileHasStream _obj;

                [DebuggerNonUserCode]
                public FileHasStreamDebugView(FileHasStream obj)
                {
                    _obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public string path
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._path;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                public string streamId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._streamId;
                    }
                }
            }

            [SpecialName]
            internal partial class RequestDebugView
            {
                /// <summary>
                /// It holds the Request being inspected; the properties declared elsewhere in this
                /// partial class read its hidden fields through it.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Request _obj;

                /// <summary>
                /// Named by Request's DebuggerTypeProxy attribute. The debugger passes in the
                /// instance being displayed.
                /// </summary>
                [DebuggerNonUserCode]
                public RequestDebugView(Request obj)
                {
                    _obj = obj;
                }
            }
        }
    }
}
