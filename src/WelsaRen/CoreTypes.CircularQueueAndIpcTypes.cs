/*
 * Defines supporting types for the core model: debugger views for three TestPosition cases, two
 * reusable singleton functions, a growable ring-buffer queue, and comparison, hashing and equality
 * helpers for the IPC snapshot of the core model. The CircularQueue functions share one mutable
 * Queue record holding first, len, capacity and content. add may call grow before writing one slot
 * past the last element. pick advances first and shrinks len, while peek and iter only read,
 * wrapping indices modulo capacity. The IPCTypes helpers compare, hash or test CoreModelIPCData
 * field by field in a fixed order, stopping at the first difference. PeerIPC is a record of peer
 * id, optional connection config, permission set and connection status.
 */
using Fabulous;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using System;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Collections;
using System.Collections;
using System.Collections.Generic;

namespace WelsaRen
{
  public static partial class CoreTypes
  {
    public partial class TestPosition
      : IEquatable<TestPosition>, IStructuralEquatable
    {
      /// <summary>
      /// Debugger display for the MemoryDifferent case: the debugger shows Item1 and Item2, the two
      /// byte arrays the case carries, instead of the raw object.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class MemoryDifferentDebugTypeProxy
      {
        /// <summary>
        /// Hidden from the debugger so only the Item properties appear, not the wrapped case a
        /// second time.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TestPosition.MemoryDifferent _obj;
        [global::System.Diagnostics.DebuggerNonUserCode]
        public MemoryDifferentDebugTypeProxy(TestPosition.MemoryDifferent obj) { this._obj = obj; }
        /// <summary>
        /// The mapping attribute ties this property to case 5, field 0, matching the order in which
        /// the case stores its values.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public byte[] Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return this._obj.item1;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public byte[] Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return this._obj.item2;
          }
        }
      }
      /// <summary>
      /// Debugger view for TimeoutAt, which wraps another TestPosition; expanding Item lets the
      /// debugger descend into nested positions.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class TimeoutAtDebugTypeProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TestPosition.TimeoutAt _obj;
        [global::System.Diagnostics.DebuggerNonUserCode]
        public TimeoutAtDebugTypeProxy(TestPosition.TimeoutAt obj) { this._obj = obj; }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestPosition Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return this._obj.item;
          }
        }
      }
      /// <summary>
      /// Debugger view for ErrorAt, pairing the Exception in Item1 with the TestPosition in Item2.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class ErrorAtDebugTypeProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TestPosition.ErrorAt _obj;
        [global::System.Diagnostics.DebuggerNonUserCode]
        public ErrorAtDebugTypeProxy(TestPosition.ErrorAt obj) { this._obj = obj; }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public Exception Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return this._obj.item1;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestPosition Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return this._obj.item2;
          }
        }
      }
    }
    /// <summary>
    /// Three-argument function of model, current command list and intent that discards all its
    /// inputs and yields an empty command list; each command in such a list is a function that
    /// receives a TMsg dispatcher.
    /// </summary>
    [Serializable]
    internal sealed class NoCommands<TModel, TMsg>
      : OptimizedClosures.FSharpFunc<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>, object, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>
    {
      [DebuggerNonUserCode]
      internal NoCommands() { }
      public override FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> Invoke(TModel model, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> cmd, object intent)
      {
        return FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>.Empty;
      }
      /// <summary>
      /// One shared instance per TModel and TMsg pair; the class holds no state, so reusing it is
      /// enough.
      /// </summary>
      internal static readonly NoCommands<TModel, TMsg> Instance = new NoCommands<TModel, TMsg>();
    }
    /// <summary>
    /// Two-argument function that forwards a type name and a method name to Shared.Route.builder
    /// and returns its string unchanged; Instance lets callers reuse one object.
    /// </summary>
    [Serializable]
    internal sealed class RouteBuilder
      : OptimizedClosures.FSharpFunc<string, string, string>
    {
      [DebuggerNonUserCode]
      internal RouteBuilder() { }
      public override string Invoke(string typeName, string methodName)
      {
        return Shared.Route.builder(typeName, methodName);
      }
      internal static readonly RouteBuilder Instance = new RouteBuilder();
    }
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class CircularQueue
    {
      /// <summary>
      /// Argument counts of 1 and 1 mark add as taking the item and the queue as two separate
      /// curried arguments.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
      public static void add<T>(T item, CoreTypes.CircularQueue.Queue<T> q)
      {
        // When len has reached capacity, grow runs first; the target slot is computed only
        // afterwards, from the queue's first, len and capacity as they stand after that call.
        if (q.lenField >= q.capacityField)
        {
          grow(q);
        }
        // The new item goes just past the last element, wrapping around: with capacity 4, first 3
        // and len 2 the slot is (3 + 2) % 4 = 1.
        var index = (q.firstField + q.lenField) % q.capacityField;
        q.contentField[index] = item;
        // The slot is filled before the count rises, so len only covers written slots.
        q.len = q.lenField + 1;
      }
      /// <summary>
      /// Removes and returns the oldest element: len drops by one and first moves forward one slot,
      /// wrapping to 0 past the end of the buffer.
      /// </summary>
      public static T pick<T>(CoreTypes.CircularQueue.Queue<T> q)
      {
        if (q.lenField > 0)
        {
          q.len = q.lenField - 1;
          // The old first index is saved before first advances, since it is the slot being
          // returned.
          var element = q.firstField;
          // Example: capacity 4 and first 3 give a new first of (3 + 1) % 4 = 0. The returned
          // value stays in the array.
          q.first = (q.firstField + 1) % q.capacityField;
          return q.contentField[element];
        }
        else
        {
          // An empty queue, len 0, raises a plain Exception rather than returning a default value.
          throw new Exception("Cannot pick from an empty queue");
        }
      }
      /// <summary>
      /// Reads the oldest element without changing first or len; on an empty queue it throws the
      /// same exception as pick.
      /// </summary>
      public static T peek<T>(CoreTypes.CircularQueue.Queue<T> q)
      {
        if (q.lenField > 0)
        {
          return q.contentField[q.firstField];
        }
        else
        {
          throw new Exception("Cannot pick from an empty queue");
        }
      }
      /// <summary>
      /// Calls iterator on each queued element from oldest to newest; for an empty queue the bound
      /// is -1, so the loop body never runs.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
      public static void iter<T>(FSharpFunc<T, Unit> iterator, CoreTypes.CircularQueue.Queue<T> q)
      {
        var len = q.lenField - 1;
        for (var i = 0; i <= len; ++i)
        {
          // Each position is offset from first and wrapped: capacity 4, first 3 and len 2 visit
          // slots 3 then 0.
          iterator.Invoke(q.contentField[(q.firstField + i) % q.capacityField]);
        }
      }
      /// <summary>
      /// Ring-buffer state shared by the functions above: first is the index of the oldest element,
      /// len the number of queued elements, capacity the modulus used for wrapping, and content the
      /// backing array. The fields are public and mutable, so any caller can change them directly.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
      [global::System.Serializable]
      public sealed class Queue<T>
        : IEquatable<CircularQueue.Queue<T>>, IStructuralEquatable, IComparable<CircularQueue.Queue<T>>, IComparable, IStructuralComparable
      {
        /// <summary>
        /// Index of the oldest element; pick keeps it below capacity by wrapping modulo capacity.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public int firstField;
        /// <summary>
        /// Number of queued elements; add raises it by one and pick lowers it by one.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public int lenField;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public int capacityField;
        /// <summary>
        /// pick leaves removed values in their slots, so the array can hold entries outside the
        /// queued range.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public T[] contentField;
        /// <summary>
        /// Settable properties over the backing fields; add and pick update first and len through
        /// these setters.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public int first
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return firstField;
          }
          [global::System.Diagnostics.DebuggerNonUserCode]
          set
          {
            firstField = value;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public int len
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return lenField;
          }
          [global::System.Diagnostics.DebuggerNonUserCode]
          set
          {
            lenField = value;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public int capacity
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return capacityField;
          }
          [global::System.Diagnostics.DebuggerNonUserCode]
          set
          {
            capacityField = value;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public T[] content
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return contentField;
          }
          [global::System.Diagnostics.DebuggerNonUserCode]
          set
          {
            contentField = value;
          }
        }
        /// <summary>
        /// Takes the four values as given, without checking that capacity matches the array length
        /// or that first and len lie within it.
        /// </summary>
        public Queue(int first, int len, int capacity, T[] content) { this.firstField = first; this.lenField = len; this.capacityField = capacity; this.contentField = content; }
        /// <summary>
        /// Formats with %+A, which prints the record structurally, including its field names.
        /// </summary>
        public override string ToString()
        {
          return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CircularQueue.Queue<T>, string>>(new PrintfFormat<FSharpFunc<CircularQueue.Queue<T>, string>, Unit, string, string, CircularQueue.Queue<T>>("%+A")).Invoke(this);
        }
        /// <summary>
        /// A null argument counts as smaller than this queue, so the result is 1; otherwise ddz
        /// decides.
        /// </summary>
        [DebuggerNonUserCode]
        public int CompareTo(CircularQueue.Queue<T> obj)
        {
          if (obj != null)
          {
            return CoreTypes.CircularQueue.ddz<T>(this, obj, null);
          }
          return 1;
        }
        [DebuggerNonUserCode]
        public int CompareTo(object obj)
        {
          // The cast throws InvalidCastException for an object that is not a Queue of the same T;
          // a null object passes through and yields 1.
          return CompareTo((CircularQueue.Queue<T>)obj);
        }
        /// <summary>
        /// Same as the typed CompareTo but passes the given comparer on to dea, so element ordering
        /// follows comp.
        /// </summary>
        [DebuggerNonUserCode]
        public int CompareTo(object obj, IComparer comp)
        {
          var other = (CircularQueue.Queue<T>)obj;
          if (other != null)
          {
            return CoreTypes.CircularQueue.dea<T>(comp, this, other, null);
          }
          return 1;
        }
        /// <summary>
        /// Mixes the fields in the order content, capacity, len, first: each step shifts the
        /// running value left 6 and right 2, then adds the field's hash and a fixed constant. With
        /// num at 0, the first step gives the constant plus the content array's hash.
        /// </summary>
        [DebuggerNonUserCode]
        public int GetHashCode(IEqualityComparer comp)
        {
          int num = 0;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T[]>(comp, contentField) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (capacityField + ((num << 6) + (num >> 2)));
          num = -1640531527 + (lenField + ((num << 6) + (num >> 2)));
          num = -1640531527 + (firstField + ((num << 6) + (num >> 2)));
          return num;
        }
        /// <summary>
        /// Delegates to the comparer overload with F#'s generic equality comparer, so both hash
        /// methods agree.
        /// </summary>
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
          return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Equal only when first, len and capacity match and the content arrays compare equal under
        /// comp; two queues holding the same elements at different offsets are therefore unequal.
        /// </summary>
        [DebuggerNonUserCode]
        public bool Equals(object obj, IEqualityComparer comp)
        {
          var other = obj as CircularQueue.Queue<T>;
          if (other != null)
          {
            if (firstField == other.firstField && lenField == other.lenField && capacityField == other.capacityField)
            {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T[]>(comp, contentField, other.contentField);
            }
            return false;
          }
          return false;
        }
        /// <summary>
        /// Same field test as above, but the arrays use ER equality, under which NaN equals NaN.
        /// </summary>
        [DebuggerNonUserCode]
        public bool Equals(CircularQueue.Queue<T> obj)
        {
          if (obj != null)
          {
            if (firstField == obj.firstField && lenField == obj.lenField && capacityField == obj.capacityField)
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<T[]>(contentField, obj.contentField);
            }
            return false;
          }
          return false;
        }
        /// <summary>
        /// A null or non-queue object gives false; a queue goes to the typed Equals.
        /// </summary>
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
          var other = obj as CircularQueue.Queue<T>;
          if (other != null)
          {
            return Equals(other);
          }
          return false;
        }
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class IPCTypes
    {
      /// <summary>
      /// Compares the later fields of two CoreModelIPCData records. A positive n from an earlier
      /// comparison is returned as is; otherwise Peers, PendingConnections, LoginToken and
      /// DisplayName are compared in that order, and the first nonzero result is returned before
      /// deh handles the rest.
      /// </summary>
      [DebuggerNonUserCode]
      internal static int CompareRest(CoreTypes.IPCTypes.CoreModelIPCData @this, CoreTypes.IPCTypes.CoreModelIPCData obj, int n, Unit unitVar)
      {
        if (n > 0)
        {
          return n;
        }
        // Uses F#'s generic comparer, so the maps are ordered structurally by their keys and
        // values.
        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, CoreTypes.IPCTypes.PeerIPC>>(LanguagePrimitives.GenericComparer, @this.Peers, obj.Peers);
        if (num < 0)
        {
          return num;
        }
        else if (num > 0)
        {
          return num;
        }
        int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<Guid, DateTime>>(LanguagePrimitives.GenericComparer, @this.PendingConnections, obj.PendingConnections);
        if (num1 < 0)
        {
          return num1;
        }
        else if (num1 > 0)
        {
          return num1;
        }
        int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Shared.TokenResult>>(LanguagePrimitives.GenericComparer, @this.LoginToken, obj.LoginToken);
        if (num2 < 0)
        {
          return num2;
        }
        else if (num2 > 0)
        {
          return num2;
        }
        // DisplayName is compared ordinally, by character code and not by culture, so "B" sorts
        // before "a".
        int num3 = string.CompareOrdinal(@this.DisplayName, obj.DisplayName);
        if (num3 < 0)
        {
          return num3;
        }
        else if (num3 > 0)
        {
          return num3;
        }
        return deh(@this, obj, null);
      }
      /// <summary>
      /// Same sequence as CompareRest, with the caller's comparer applied to each structural field;
      /// DisplayName still uses ordinal comparison, and dej finishes the comparison.
      /// </summary>
      [DebuggerNonUserCode]
      internal static int CompareRestWith(IComparer comp, CoreTypes.IPCTypes.CoreModelIPCData @this, CoreTypes.IPCTypes.CoreModelIPCData objTemp, int n, Unit unitVar)
      {
        if (n > 0)
        {
          return n;
        }
        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, CoreTypes.IPCTypes.PeerIPC>>(comp, @this.Peers, objTemp.Peers);
        if (num < 0)
        {
          return num;
        }
        else if (num > 0)
        {
          return num;
        }
        int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<Guid, DateTime>>(comp, @this.PendingConnections, objTemp.PendingConnections);
        if (num1 < 0)
        {
          return num1;
        }
        else if (num1 > 0)
        {
          return num1;
        }
        int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Shared.TokenResult>>(comp, @this.LoginToken, objTemp.LoginToken);
        if (num2 < 0)
        {
          return num2;
        }
        else if (num2 > 0)
        {
          return num2;
        }
        int num3 = string.CompareOrdinal(@this.DisplayName, objTemp.DisplayName);
        if (num3 < 0)
        {
          return num3;
        }
        else if (num3 > 0)
        {
          return num3;
        }
        return dej(comp, @this, objTemp, null);
      }
      /// <summary>
      /// Combines IdReceived, MappedShares, MappedPaths, Devices, ApiVersionCompatible,
      /// DisplayName, LoginToken, PendingConnections, Peers and Id in that order, each with the
      /// same shift-and-add step as the queue hash.
      /// </summary>
      [DebuggerNonUserCode]
      internal static int HashWith(IEqualityComparer comp, CoreTypes.IPCTypes.CoreModelIPCData @this, Unit unitVar)
      {
        int num = 0;
        // A boolean contributes 1 for true and 0 for false.
        num = -1640531527 + ((@this.IdReceived ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, Guid>>(comp, @this.MappedShares) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<Guid, string>>(comp, @this.MappedPaths) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<Guid, Shared.Device>>(comp, @this.Devices) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<bool>>(comp, @this.ApiVersionCompatible) + ((num << 6) + (num >> 2)));
        // DisplayName is hashed with string.GetHashCode rather than through comp, and a null name
        // contributes 0.
        int num1 = -1640531527;
        string str = @this.DisplayName;
        int num2 = str == null ? 0 : str.GetHashCode();
        num = num1 + (num2 + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Shared.TokenResult>>(comp, @this.LoginToken) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<Guid, DateTime>>(comp, @this.PendingConnections) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, CoreTypes.IPCTypes.PeerIPC>>(comp, @this.Peers) + ((num << 6) + (num >> 2)));
        // Id supplies its own comparer-aware hash.
        num = -1640531527 + (@this.Id.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }
      /// <summary>
      /// Checks Peers, PendingConnections, LoginToken, DisplayName, ApiVersionCompatible, Devices,
      /// MappedPaths, MappedShares and IdReceived in that order using comp, returning false at the
      /// first mismatch; Id is not among these checks.
      /// </summary>
      [DebuggerNonUserCode]
      internal static bool EqualsWith(CoreTypes.IPCTypes.CoreModelIPCData @this, CoreTypes.IPCTypes.CoreModelIPCData that, IEqualityComparer comp, Unit unitVar)
      {
        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.Peers, that.Peers))
        {
          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.PendingConnections, that.PendingConnections))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.LoginToken, that.LoginToken))
            {
              // The static string.Equals compares ordinally and treats two null names as equal.
              if (string.Equals(@this.DisplayName, that.DisplayName))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.ApiVersionCompatible, that.ApiVersionCompatible))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.Devices, that.Devices))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.MappedPaths, that.MappedPaths))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.MappedShares, that.MappedShares))
                      {
                        // IdReceived is checked last, after all the map comparisons.
                        return @this.IdReceived.Equals(that.IdReceived);
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      /// <summary>
      /// Starts with Id, then checks the same fields as EqualsWith in the same order, using ER
      /// equality instead of a comparer; the first mismatch returns false.
      /// </summary>
      [DebuggerNonUserCode]
      internal static bool EqualsStrict(CoreTypes.IPCTypes.CoreModelIPCData @this, CoreTypes.IPCTypes.CoreModelIPCData obj, Unit unitVar)
      {
        if (@this.Id.Equals(obj.Id))
        {
          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.Peers, obj.Peers))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.PendingConnections, obj.PendingConnections))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.LoginToken, obj.LoginToken))
              {
                if (string.Equals(@this.DisplayName, obj.DisplayName))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.ApiVersionCompatible, obj.ApiVersionCompatible))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.Devices, obj.Devices))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.MappedPaths, obj.MappedPaths))
                      {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this.MappedShares, obj.MappedShares))
                        {
                          return @this.IdReceived.Equals(obj.IdReceived);
                        }
                        return false;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
      [Serializable]
      public sealed partial class PeerIPC
        : IEquatable<CoreTypes.IPCTypes.PeerIPC>, IStructuralEquatable, IComparable<CoreTypes.IPCTypes.PeerIPC>, IComparable, IStructuralComparable
      {
        /// <summary>
        /// Backing field for Id; the record exposes its fields only through read-only properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Shared.Client.PeerId deo;
        /// <summary>
        /// Backing field for Config; None when no WebRTC peer configuration is held.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<WebRTC.PeerConfig> dep;
        /// <summary>
        /// Backing field for Permissions, a set of Guids, so each Guid appears at most once.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpSet<Guid> deq;
        /// <summary>
        /// Holds this peer's ConnectionStatus.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CoreTypes.ConnectionStatus der;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public Shared.Client.PeerId Id
        {
          [DebuggerNonUserCode]
          get
          {
            return this.deo;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public FSharpOption<WebRTC.PeerConfig> Config
        {
          [DebuggerNonUserCode]
          get
          {
            return this.dep;
          }
        }
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public FSharpSet<Guid> Permissions
        {
          [DebuggerNonUserCode]
          get
          {
            return this.deq;
          }
        }
      }
    }
  }
}
