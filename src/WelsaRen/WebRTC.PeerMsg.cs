/*
 * Defines PeerMsg, a union of eight message cases: a config greeting, zip progress and length, a
 * file-to-stream link, request/response/error entries keyed by a Guid, and a wrapped AuxMessage
 * with an int id. Each case is built by a NewX factory and tested by an IsX property, and both
 * read the integer tag that the base constructor stores once. Ordering compares tags first, so
 * different cases sort by case number, and only same-case values go on to compare their fields in
 * declaration order. Hashing seeds a running value with the tag and folds in each field's hash,
 * last field first. The AuxMessage part adds debugger proxies that each expose one field of its
 * Candidate or Description case.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace WelsaRen {
  public static partial class WebRTC
  {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class PeerMsg : IEquatable<PeerMsg>, IStructuralEquatable, IComparable<PeerMsg>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Case number from 0 to 7. Tag, every IsX property and the switches in CompareTo and
      /// GetHashCode dispatch on it, then cast the value to the matching case class, so a case
      /// class must pass the number that matches its UnionCase index.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// Internal, so new values can only come from the case classes and the NewX factories in this
      /// assembly, never from outside code.
      /// </summary>
      [DebuggerNonUserCode]
      internal PeerMsg(int _tag) {
        this._tag = _tag;
      }

      /// <summary>
      /// Each factory returns the base type. Its UnionCase index (here 0) is the tag that the
      /// matching IsX property tests.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static WelsaRen.WebRTC.PeerMsg NewHello(WelsaRen.WebRTC.PeerConfig item) {
        return new WelsaRen.WebRTC.PeerMsg.Hello(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsHello {
        [DebuggerNonUserCode]
        get {
          // True only for tag 0. This is the same tag that CompareTo and GetHashCode cast to
          // Hello.
          return this.Tag == 0;
        }
      }

      /// <summary>
      /// The percent is stored as a double with no bounds applied here, so CompareTo must also
      /// handle NaN.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static WelsaRen.WebRTC.PeerMsg NewZipUpdate(string _file, double _percent) {
        return new WelsaRen.WebRTC.PeerMsg.ZipUpdate(_file, _percent);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsZipUpdate {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 1;
        }
      }

      /// <summary>
      /// The length is a 64-bit value, which is why its hash folds the two 32-bit halves together.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static WelsaRen.WebRTC.PeerMsg NewZipLength(long _length) {
        return new WelsaRen.WebRTC.PeerMsg.ZipLength(_length);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsZipLength {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 2;
        }
      }

      /// <summary>
      /// Both strings take part in ordering and hashing, with the path ranked before the stream id.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      public static WelsaRen.WebRTC.PeerMsg NewFileHasStream(string _path, string _streamId) {
        return new WelsaRen.WebRTC.PeerMsg.FileHasStream(_path, _streamId);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsFileHasStream {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 3;
        }
      }

      /// <summary>
      /// Response and ResponseError also lead with a Guid, and all three cases order by that Guid
      /// before their strings.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      public static WelsaRen.WebRTC.PeerMsg NewRequest(Guid _callBackId, string _requestName, string _args) {
        return new WelsaRen.WebRTC.PeerMsg.Request(_callBackId, _requestName, _args);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsRequest {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 4;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
      public static WelsaRen.WebRTC.PeerMsg NewResponse(Guid _callBackId, string _result) {
        return new WelsaRen.WebRTC.PeerMsg.Response(_callBackId, _result);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsResponse {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 5;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
      public static WelsaRen.WebRTC.PeerMsg NewResponseError(Guid _callBackId, string _error) {
        return new WelsaRen.WebRTC.PeerMsg.ResponseError(_callBackId, _error);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsResponseError {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 6;
        }
      }

      /// <summary>
      /// The PeerMsg.AuxMessage case wraps the separate WebRTC.AuxMessage type, hence the fully
      /// qualified parameter type. The int id ranks before the wrapped message.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
      public static WelsaRen.WebRTC.PeerMsg NewAuxMessage(int _auxId, WelsaRen.WebRTC.AuxMessage item2) {
        return new WelsaRen.WebRTC.PeerMsg.AuxMessage(_auxId, item2);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsAuxMessage {
        [DebuggerNonUserCode]
        get {
          return this.Tag == 7;
        }
      }

      /// <summary>
      /// Raw case number, 0 to 7, in the same order as the factories above.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get { return this._tag; }
      }

      /// <summary>
      /// Called by the DebuggerDisplay attribute on the class; the nq specifier shows the returned
      /// text without quotes. It uses F# structured %A formatting with a narrower width setting
      /// than ToString.
      /// </summary>
      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WebRTC.PeerMsg, string>>(
          new PrintfFormat<FSharpFunc<WebRTC.PeerMsg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Builds the text with F# structured %A formatting, so the output shows the case name and
      /// its fields.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WebRTC.PeerMsg, string>>(
          new PrintfFormat<FSharpFunc<WebRTC.PeerMsg, string>, Unit, string, string, WebRTC.PeerMsg>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Orders messages first by case number, then field by field within a case. Strings compare
      /// ordinally (by char code, not culture), and the nested Hello config and AuxMessage payload
      /// use the F# generic comparer.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(WelsaRen.WebRTC.PeerMsg obj)
      {
        // A null receiver sorts equal to null and before any message.
        if (this == null) {
          return (obj == null) ? 0 : -1;
        }
        if (obj != null) {
          int tag1 = this._tag;
          int tag2 = obj._tag;
          // Fields are only compared when both sides are the same case; otherwise the tag
          // difference at the end decides.
          if (tag1 == tag2) {
            switch (this.Tag) {
              case 0:
                {
                  WebRTC.PeerMsg.Hello hello1 = (WebRTC.PeerMsg.Hello)this;
                  WebRTC.PeerMsg.Hello hello2 = (WebRTC.PeerMsg.Hello)obj;
                  IComparer genericComparer = LanguagePrimitives.GenericComparer;
                  // The nested config compares structurally through the generic comparer rather
                  // than by reference.
                  return hello1.item.CompareTo(hello2.item, genericComparer);
                }
              case 1:
                {
                  WebRTC.PeerMsg.ZipUpdate zipUpdate1 = (WebRTC.PeerMsg.ZipUpdate)this;
                  WebRTC.PeerMsg.ZipUpdate zipUpdate2 = (WebRTC.PeerMsg.ZipUpdate)obj;
                  IComparer genericComparer = LanguagePrimitives.GenericComparer;
                  // File name outranks percent: "a.zip" at 90 sorts before "b.zip" at 10.
                  int num1 = string.CompareOrdinal(zipUpdate1._file, zipUpdate2._file);
                  if (num1 != 0) {
                    return num1;
                  }
                  IComparer comp = genericComparer;
                  double num2 = zipUpdate1._percent;
                  double num3 = zipUpdate2._percent;
                  // Plain < and > settle ordinary numbers. When neither holds and the values are
                  // not equal, one of them is NaN, and that case is handed to the comparer.
                  if (num2 < num3) {
                    return -1;
                  }
                  if (num2 > num3) {
                    return 1;
                  }
                  return num2 == num3 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, num2, num3);
                }
              case 2:
                {
                  WebRTC.PeerMsg.ZipLength zipLength1 = (WebRTC.PeerMsg.ZipLength)this;
                  WebRTC.PeerMsg.ZipLength zipLength2 = (WebRTC.PeerMsg.ZipLength)obj;
                  long length1 = zipLength1._length;
                  long length2 = zipLength2._length;
                  // Returns -1, 0 or 1 rather than subtracting. A difference of two longs can
                  // exceed the int range, for example 0 minus long.MaxValue.
                  if (length1 < length2) {
                    return -1;
                  }
                  return length1 > length2 ? 1 : 0;
                }
              case 3:
                {
                  WebRTC.PeerMsg.FileHasStream fileHasStream1 = (WebRTC.PeerMsg.FileHasStream)this;
                  WebRTC.PeerMsg.FileHasStream fileHasStream2 = (WebRTC.PeerMsg.FileHasStream)obj;
                  // Path first, then stream id, both by ordinal comparison.
                  int num = string.CompareOrdinal(fileHasStream1._path, fileHasStream2._path);
                  if (num != 0) {
                    return num;
                  }
                  return string.CompareOrdinal(fileHasStream1._streamId, fileHasStream2._streamId);
                }
              case 4:
                {
                  WebRTC.PeerMsg.Request request1 = (WebRTC.PeerMsg.Request)this;
                  WebRTC.PeerMsg.Request request2 = (WebRTC.PeerMsg.Request)obj;
                  IComparer genericComparer = LanguagePrimitives.GenericComparer;
                  // Callback id ranks first, then request name, then args. Two requests with the
                  // same Guid are ordered by their text.
                  int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(genericComparer, request1._callBackId, request2._callBackId);
                  if (num1 != 0) {
                    return num1;
                  }
                  int num2 = string.CompareOrdinal(request1._requestName, request2._requestName);
                  if (num2 != 0) {
                    return num2;
                  }
                  return string.CompareOrdinal(request1._args, request2._args);
                }
              case 5:
                {
                  WebRTC.PeerMsg.Response response1 = (WebRTC.PeerMsg.Response)this;
                  WebRTC.PeerMsg.Response response2 = (WebRTC.PeerMsg.Response)obj;
                  IComparer genericComparer = LanguagePrimitives.GenericComparer;
                  // Same Guid-then-string order as Request, with the result string as the
                  // tie-breaker.
                  int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(genericComparer, response1._callBackId, response2._callBackId);
                  if (num != 0) {
                    return num;
                  }
                  return string.CompareOrdinal(response1._result, response2._result);
                }
              case 6:
                {
                  WebRTC.PeerMsg.ResponseError responseError1 = (WebRTC.PeerMsg.ResponseError)this;
                  WebRTC.PeerMsg.ResponseError responseError2 = (WebRTC.PeerMsg.ResponseError)obj;
                  IComparer genericComparer = LanguagePrimitives.GenericComparer;
                  // Same shape as Response, with the error text as the tie-breaker.
                  int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(genericComparer, responseError1._callBackId, responseError2._callBackId);
                  if (num != 0) {
                    return num;
                  }
                  return string.CompareOrdinal(responseError1._error, responseError2._error);
                }
              case 7:
                {
                  WebRTC.PeerMsg.AuxMessage auxMessage1 = (WebRTC.PeerMsg.AuxMessage)this;
                  WebRTC.PeerMsg.AuxMessage auxMessage2 = (WebRTC.PeerMsg.AuxMessage)obj;
                  IComparer genericComparer = LanguagePrimitives.GenericComparer;
                  // Three-way comparison of the aux ids: 3 against 7 gives -1, 7 against 3 gives
                  // 1, and equal ids give 0.
                  int num1 = auxMessage1._auxId;
                  int num2 = auxMessage2._auxId;
                  int num3;
                  if (num1 >= num2)
                    num3 = num1 > num2 ? 1 : 0;
                  else
                    num3 = -1;
                  int num4 = num3;
                  if (num4 != 0) {
                    return num4;
                  }
                  IComparer comp = genericComparer;
                  // Only reached on equal ids; the wrapped messages then compare structurally.
                  return auxMessage1.item2.CompareTo(auxMessage2.item2, comp);
                }
            }
          }
          // Different cases sort by case number. Hello (0) against AuxMessage (7) gives -7;
          // callers should only rely on the sign.
          return tag1 - tag2;
        }
        // A non-null message sorts after a null one.
        return 1;
      }

      /// <summary>
      /// Same ordering as the typed CompareTo, but the caller's comparer is used for the Guids, the
      /// NaN fallback and the nested config and payload. The strings still compare ordinally.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast throws InvalidCastException for a non-PeerMsg argument; a null argument falls
        // through to the final return 1.
        WebRTC.PeerMsg peerMsg = (WebRTC.PeerMsg) obj;
        if (this == null) {
          return peerMsg == null ? 0 : -1;
        }
        if (peerMsg != null) {
          int tag1 = this._tag;
          int tag2 = peerMsg._tag;
          if (tag1 == tag2) {
            switch (this.Tag) {
              case 0:
                {
                  WebRTC.PeerMsg.Hello hello1 = (WebRTC.PeerMsg.Hello)this;
                  WebRTC.PeerMsg.Hello hello2 = (WebRTC.PeerMsg.Hello)peerMsg;
                  return hello1.item.CompareTo(hello2.item, comp);
                }
              case 1:
                {
                  WebRTC.PeerMsg.ZipUpdate zipUpdate1 = (WebRTC.PeerMsg.ZipUpdate)this;
                  WebRTC.PeerMsg.ZipUpdate zipUpdate2 = (WebRTC.PeerMsg.ZipUpdate)peerMsg;
                  int num1 = string.CompareOrdinal(zipUpdate1._file, zipUpdate2._file);
                  if (num1 != 0) {
                    return num1;
                  }
                  double num2 = zipUpdate1._percent;
                  double num3 = zipUpdate2._percent;
                  if (num2 < num3) {
                    return -1;
                  }
                  if (num2 > num3) {
                    return 1;
                  }
                  // Reached only when a NaN is involved; the caller's comparer decides the result.
                  return num2 == num3 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, num2, num3);
                }
              case 2:
                {
                  WebRTC.PeerMsg.ZipLength zipLength1 = (WebRTC.PeerMsg.ZipLength)this;
                  WebRTC.PeerMsg.ZipLength zipLength2 = (WebRTC.PeerMsg.ZipLength)peerMsg;
                  long length1 = zipLength1._length;
                  long length2 = zipLength2._length;
                  if (length1 < length2) {
                    return -1;
                  }
                  return length1 > length2 ? 1 : 0;
                }
              case 3:
                {
                  WebRTC.PeerMsg.FileHasStream fileHasStream1 = (WebRTC.PeerMsg.FileHasStream)this;
                  WebRTC.PeerMsg.FileHasStream fileHasStream2 = (WebRTC.PeerMsg.FileHasStream)peerMsg;
                  int num = string.CompareOrdinal(fileHasStream1._path, fileHasStream2._path);
                  // Ties on the path fall back to the stream id.
                  return num == 0 ? string.CompareOrdinal(fileHasStream1._streamId, fileHasStream2._streamId) : num;
                }
              case 4:
                {
                  WebRTC.PeerMsg.Request request1 = (WebRTC.PeerMsg.Request)this;
                  WebRTC.PeerMsg.Request request2 = (WebRTC.PeerMsg.Request)peerMsg;
                  // A difference in callback id decides first; otherwise the name, then the args.
                  int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, request1._callBackId, request2._callBackId);
                  if (num1 != 0) {
                    return num1;
                  }
                  int num2 = string.CompareOrdinal(request1._requestName, request2._requestName);
                  return num2 == 0 ? string.CompareOrdinal(request1._args, request2._args) : num2;
                }
              case 5:
                {
                  WebRTC.PeerMsg.Response response1 = (WebRTC.PeerMsg.Response)this;
                  WebRTC.PeerMsg.Response response2 = (WebRTC.PeerMsg.Response)peerMsg;
                  int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, response1._callBackId, response2._callBackId);
                  // The result string only matters when the callback ids are equal.
                  return num == 0 ? string.CompareOrdinal(response1._result, response2._result) : num;
                }
              case 6:
                {
                  WebRTC.PeerMsg.ResponseError responseError1 = (WebRTC.PeerMsg.ResponseError)this;
                  WebRTC.PeerMsg.ResponseError responseError2 = (WebRTC.PeerMsg.ResponseError)peerMsg;
                  int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, responseError1._callBackId, responseError2._callBackId);
                  // The error text only matters when the callback ids are equal.
                  return num == 0 ? string.CompareOrdinal(responseError1._error, responseError2._error) : num;
                }
              case 7:
                {
                  WebRTC.PeerMsg.AuxMessage auxMessage1 = (WebRTC.PeerMsg.AuxMessage) this;
                  WebRTC.PeerMsg.AuxMessage auxMessage2 = (WebRTC.PeerMsg.AuxMessage) peerMsg;
                  int num1 = auxMessage1._auxId;
                  int num2 = auxMessage2._auxId;
                  int num3;
                  if (num1 >= num2)
                    num3 = num1 > num2 ? 1 : 0;
                  else
                    num3 = -1;
                  int num4 = num3;
                  // A nonzero id difference wins; otherwise the nested payloads compare with the
                  // caller's comparer.
                  return num4 == 0 ? auxMessage1.item2.CompareTo(auxMessage2.item2, comp) : num4;
                }
            }
          }
          // Tags differ, so the case order decides the result.
          return tag1 - tag2;
        }
        return 1;
      }

      /// <summary>
      /// Each step computes num = C + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)), with C the
      /// negative constant below. The running value starts at the tag, so identical field values in
      /// different cases start from different seeds. Null strings hash as 0.
      /// </summary>
      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null) {
          int num = 0;
          switch (this.Tag) {
            case 1:
              {
                WebRTC.PeerMsg.ZipUpdate zipUpdate = (WebRTC.PeerMsg.ZipUpdate)this;
                // Seed 1; the percent is mixed in through the comparer, then the file name.
                num = 1;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, zipUpdate._percent) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((zipUpdate._file == null ? 0 : zipUpdate._file.GetHashCode()) + ((num << 6) + (num >> 2)));
                return num;
              }
            case 2:
              {
                WebRTC.PeerMsg.ZipLength zipLength = (WebRTC.PeerMsg.ZipLength)this;
                // Single field, so the seed 2 is mixed once: (2 << 6) + (2 >> 2) = 128 + 0 = 128,
                // giving C + (num2 + 128).
                int num1 = 2;
                long length = zipLength._length;
                // Folds the high 32 bits into the low 32 bits. Length 5 gives 5 ^ 0 = 5; length
                // 4294967297 gives 1 ^ 1 = 0, the same as length 0.
                int num2 = (int) length ^ (int) (length >> 32);
                return -1640531527 + (num2 + ((num1 << 6) + (num1 >> 2)));
              }
            case 3:
              {
                WebRTC.PeerMsg.FileHasStream fileHasStream = (WebRTC.PeerMsg.FileHasStream)this;
                // Stream id is mixed before path, the reverse of their comparison order; this does
                // not affect correctness, since equal values still hash equally.
                num = 3;
                num = -1640531527 + ((fileHasStream._streamId == null ? 0 : fileHasStream._streamId.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((fileHasStream._path == null ? 0 : fileHasStream._path.GetHashCode()) + ((num << 6) + (num >> 2)));
                return num;
              }
            case 4:
              {
                WebRTC.PeerMsg.Request request = (WebRTC.PeerMsg.Request)this;
                // Args, then request name, then the Guid through the comparer, so all three fields
                // affect the result.
                num = 4;
                num = -1640531527 + ((request._args == null ? 0 : request._args.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((request._requestName == null ? 0 : request._requestName.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, request._callBackId) + ((num << 6) + (num >> 2)));
                return num;
              }
            case 5:
              {
                WebRTC.PeerMsg.Response response = (WebRTC.PeerMsg.Response)this;
                // Result string first, then the callback Guid.
                num = 5;
                num = -1640531527 + ((response._result == null ? 0 : response._result.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, response._callBackId) + ((num << 6) + (num >> 2)));
                return num;
              }
            case 6:
              {
                WebRTC.PeerMsg.ResponseError responseError = (WebRTC.PeerMsg.ResponseError)this;
                // Error text first, then the callback Guid.
                num = 6;
                num = -1640531527 + ((responseError._error == null ? 0 : responseError._error.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, responseError._callBackId) + ((num << 6) + (num >> 2)));
                return num;
              }
            case 7:
              {
                WebRTC.PeerMsg.AuxMessage auxMessage = (WebRTC.PeerMsg.AuxMessage) this;
                num = 7;
                // The nested payload hashes with the same comparer. The aux id is then added as
                // its raw int value.
                num = -1640531527 + (auxMessage.item2.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (auxMessage._auxId + ((num << 6) + (num >> 2)));
                return num;
              }
            // Tag 0 and any unlisted tag land here and are cast to Hello.
            case 0:
            default:
              {
                WebRTC.PeerMsg.Hello hello = (WebRTC.PeerMsg.Hello)this;
                num = 0;
                return -1640531527 + (hello.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
              }
          }
        }
        else
          return 0;
      }

      /// <summary>
      /// Hashes with the F# generic equality comparer, so the result stays consistent with
      /// structural equality. The override is sealed, so no case class can replace it.
      /// </summary>
      [DebuggerNonUserCode]
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Casts and defers to the typed overload. A non-PeerMsg throws InvalidCastException, and
      /// null returns 1.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj) {
        return this.CompareTo((WebRTC.PeerMsg) obj);
      }
    }

    public partial class AuxMessage : IEquatable<AuxMessage>, IStructuralEquatable, IComparable<AuxMessage>, IComparable, IStructuralComparable
    {
      internal partial class CandidateDebugTypeProxy
      {
        /// <summary>
        /// The debugger view of a Candidate case holds the case object and shows only its candidate
        /// field.
        /// </summary>
        [DebuggerNonUserCode]
        public CandidateDebugTypeProxy(WebRTC.AuxMessage.Candidate obj) {
          this._obj = obj;
        }

        /// <summary>
        /// Reads the ICE candidate stored in the wrapped case.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0), DebuggerNonUserCode]
        public WebRTC.RTCIceCandidate candidate {
          [DebuggerNonUserCode]
          get { return this._obj._candidate; }
        }
      }

      /// <summary>
      /// Debugger view for the Description case that exposes only its session description.
      /// </summary>
      [SpecialName]
      internal class DescriptionDebugTypeProxy
      {
        /// <summary>
        /// Hidden from the debugger so that only the description property appears in the view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal WebRTC.AuxMessage.Description _obj;

        [DebuggerNonUserCode]
        public DescriptionDebugTypeProxy(WebRTC.AuxMessage.Description obj) {
          this._obj = obj;
        }

        /// <summary>
        /// Returns the session description held by the wrapped case.
        /// </summary>
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public Shared.RTC.RTCSessionDescription description {
          [DebuggerNonUserCode] get { return this._obj._description; }
        }
      }
    }
  }
}
