/*
 * Decides whether the shared-with-me area of a path needs loading, fetches the shares as a map
 * from a GUID to a list of SharedWithMe records, and mounts each record. xe.Invoke is the entry
 * point. At the root path it fetches the whole list with the model's token. Below the root it
 * parses two GUIDs from fixed offsets of the path and asks whether that one item is shared, and
 * ShareToMapClosure turns the answer into a map of zero or one entries. BindSharesClosure then
 * hands the map to RegisterSharesClosure, which orders the entries by the name of their first
 * share and calls mountShare for each share. The other closures bind, forward or sequence these
 * async steps, so nothing runs until the returned async is started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
namespace WelsaRen {
public static partial class CoreState
{
  /// <summary>
  /// Continuation of the single-item lookup; it keeps the GUID parsed from the path so the result
  /// can be keyed by it.
  /// </summary>
  [Serializable]
  internal sealed class ShareToMapClosure : FSharpFunc<FSharpOption<global::Shared.SharedWithMe>, FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>> {
    internal ShareToMapClosure(global::System.Guid userId) {
      this.userId = userId;
    }
    /// <summary>
    /// With Some, the map holds one entry. With None, the map stays empty, so a path that is not
    /// actually shared registers nothing.
    /// </summary>
    public override FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> Invoke(FSharpOption<global::Shared.SharedWithMe> sharedWithMe) {
      FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>> builderValue = MapModule.Empty<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>();
      if (sharedWithMe != null)
      {
        // Example: userId U and Some s give the map {U -> [s]}, the same map-of-lists shape that
        // the root fetch produces.
        builderValue = builderValue.Add(userId, FSharpList<global::Shared.SharedWithMe>.Cons(sharedWithMe.Value, FSharpList<global::Shared.SharedWithMe>.Empty));
      }
      // ReturnSharedWithMe wraps the finished map in an async so it can serve as the binder's
      // result.
      return AsyncPrimitives.MakeAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>((FSharpFunc<AsyncActivation<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>, AsyncReturn>)new CoreState.ReturnSharedWithMe(builderValue));
    }
    public global::System.Guid userId;
  }

  /// <summary>
  /// Async body that runs the IsSharedWithMe lookup and passes its optional result to the binder;
  /// the binder runs only after the lookup completes, and an exception from the lookup propagates
  /// without reaching it.
  /// </summary>
  [Serializable]
  internal sealed class BindShareClosure : FSharpFunc<AsyncActivation<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>, AsyncReturn> {
    internal BindShareClosure(FSharpAsync<FSharpOption<global::Shared.SharedWithMe>> computation, FSharpFunc<FSharpOption<global::Shared.SharedWithMe>, FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>> binder) {
      this.computation = computation;
      this.binder = binder;
    }
    public override AsyncReturn Invoke(AsyncActivation<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> ctxt) {
      return AsyncPrimitives.Bind<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, FSharpOption<global::Shared.SharedWithMe>>(ctxt, computation, binder);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpOption<global::Shared.SharedWithMe>> computation;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpOption<global::Shared.SharedWithMe>, FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>> binder;
  }

  /// <summary>
  /// Builds the lookup for one item below the shared-with-me root, using the model for the token
  /// and the path for both GUIDs.
  /// </summary>
  [Serializable]
  internal sealed class LoadSingleShareClosure : FSharpFunc<Unit, FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>> {
    internal LoadSingleShareClosure(global::WelsaRen.CoreTypes.CoreModel model, string path) {
      this.model = model;
      this.path = path;
    }
    public override FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> Invoke(Unit unitVar) {
      // The two GUIDs sit at fixed offsets, 36 characters each, starting at 38 and 75, so the path
      // needs at least 75 + 36 = 111 characters, which xe.Invoke checks before creating this
      // closure. Guid.Parse throws FormatException if a slice is not a GUID; because this runs
      // inside Delay, that error surfaces when the async runs.
      global::System.Guid result = global::System.Guid.Parse(path.Substring(38, 36));
      // The token comes from model.ddo through TokenSelector, so with no ddo the lookup receives
      // None instead of failing here.
      FSharpAsync<FSharpOption<global::Shared.SharedWithMe>> computation = global::WelsaRen.CoreTypes.API.IsSharedWithMe.Invoke(new global::System.Tuple<FSharpOption<string>, global::System.Guid, global::System.Guid>(OptionModule.Map<global::Shared.TokenResult, string>(TokenSelector.Instance, model.ddo), result, global::System.Guid.Parse(path.Substring(75, 36))));
      // The first GUID becomes the key of the resulting map.
      FSharpFunc<FSharpOption<global::Shared.SharedWithMe>, FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>> binder = new ShareToMapClosure(result);
      return AsyncPrimitives.MakeAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>((FSharpFunc<AsyncActivation<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>, AsyncReturn>)new CoreState.BindShareClosure(computation, binder));
    }
    public global::WelsaRen.CoreTypes.CoreModel model;
    public string path;
  }

  /// <summary>
  /// Passes its string unchanged to the wrapped one-argument function; it is the second stage
  /// returned by FirstArgClosure1.
  /// </summary>
  [Serializable]
  internal sealed class SecondArgClosure1 : FSharpFunc<string, string>
  {
    internal SecondArgClosure1(FSharpFunc<string, string> clo2) {
      this.clo2 = clo2;
    }
    public override string Invoke(string arg20) {
      return clo2.Invoke(arg20);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> clo2;
  }

  /// <summary>
  /// Applies the wrapped curried function to the first string and wraps the partial result in
  /// SecondArgClosure1, so a two-argument call still goes through clo1 and then clo2 in that order.
  /// </summary>
  [Serializable]
  internal sealed class FirstArgClosure1 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    internal FirstArgClosure1(FSharpFunc<string, FSharpFunc<string, string>> clo1) {
      this.clo1 = clo1;
    }
    public override FSharpFunc<string, string> Invoke(string arg10) {
      FSharpFunc<string, string> clo2 = clo1.Invoke(arg10);
      return new CoreState.SecondArgClosure1(clo2);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> clo1;
  }

  /// <summary>
  /// Same forwarding as SecondArgClosure1, returned by FirstArgClosure2.
  /// </summary>
  [Serializable]
  internal sealed class SecondArgClosure2 : FSharpFunc<string, string>
  {
    internal SecondArgClosure2(FSharpFunc<string, string> clo2) {
      this.clo2 = clo2;
    }
    public override string Invoke(string arg20) {
      return clo2.Invoke(arg20);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> clo2;
  }

  /// <summary>
  /// Same two-stage application as FirstArgClosure1, ending in SecondArgClosure2.
  /// </summary>
  [Serializable]
  internal sealed class FirstArgClosure2 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    internal FirstArgClosure2(FSharpFunc<string, FSharpFunc<string, string>> clo1) {
      this.clo1 = clo1;
    }
    public override FSharpFunc<string, string> Invoke(string arg10) {
      FSharpFunc<string, string> clo2 = clo1.Invoke(arg10);
      return new CoreState.SecondArgClosure2(clo2);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> clo1;
  }

  /// <summary>
  /// Same forwarding as SecondArgClosure1, returned by FirstArgClosure3.
  /// </summary>
  [Serializable]
  internal sealed class SecondArgClosure3 : FSharpFunc<string, string>
  {
    internal SecondArgClosure3(FSharpFunc<string, string> clo2) {
      this.clo2 = clo2;
    }
    public override string Invoke(string arg20) {
      return clo2.Invoke(arg20);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> clo2;
  }

  /// <summary>
  /// Same two-stage application as FirstArgClosure1, ending in SecondArgClosure3.
  /// </summary>
  [Serializable]
  internal sealed class FirstArgClosure3 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    internal FirstArgClosure3(FSharpFunc<string, FSharpFunc<string, string>> clo1) {
      this.clo1 = clo1;
    }
    public override FSharpFunc<string, string> Invoke(string arg10) {
      FSharpFunc<string, string> clo2 = clo1.Invoke(arg10);
      return new CoreState.SecondArgClosure3(clo2);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> clo1;
  }

  /// <summary>
  /// Same forwarding as SecondArgClosure1, returned by FirstArgClosure4.
  /// </summary>
  [Serializable]
  internal sealed class SecondArgClosure4 : FSharpFunc<string, string>
  {
    internal SecondArgClosure4(FSharpFunc<string, string> clo2) {
      this.clo2 = clo2;
    }
    public override string Invoke(string arg20) {
      return clo2.Invoke(arg20);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> clo2;
  }

  /// <summary>
  /// Same two-stage application as FirstArgClosure1, ending in SecondArgClosure4.
  /// </summary>
  [Serializable]
  internal sealed class FirstArgClosure4 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    internal FirstArgClosure4(FSharpFunc<string, FSharpFunc<string, string>> clo1) {
      this.clo1 = clo1;
    }
    public override FSharpFunc<string, string> Invoke(string arg10) {
      FSharpFunc<string, string> clo2 = clo1.Invoke(arg10);
      return new CoreState.SecondArgClosure4(clo2);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> clo1;
  }

  /// <summary>
  /// Same forwarding as SecondArgClosure1, returned by FirstArgClosure5.
  /// </summary>
  [Serializable]
  internal sealed class SecondArgClosure5 : FSharpFunc<string, string>
  {
    internal SecondArgClosure5(FSharpFunc<string, string> clo2) {
      this.clo2 = clo2;
    }
    public override string Invoke(string arg20) {
      return clo2.Invoke(arg20);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> clo2;
  }

  /// <summary>
  /// Same two-stage application as FirstArgClosure1, ending in SecondArgClosure5.
  /// </summary>
  [Serializable]
  internal sealed class FirstArgClosure5 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    internal FirstArgClosure5(FSharpFunc<string, FSharpFunc<string, string>> clo1) {
      this.clo1 = clo1;
    }
    public override FSharpFunc<string, string> Invoke(string arg10) {
      FSharpFunc<string, string> clo2 = clo1.Invoke(arg10);
      return new CoreState.SecondArgClosure5(clo2);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> clo1;
  }

  /// <summary>
  /// Mounts every share of one map entry; i is the entry's position in the name-sorted order that
  /// RegisterSharesClosure supplies.
  /// </summary>
  [Serializable]
  internal sealed class RegisterShareGroupClosure : OptimizedClosures.FSharpFunc<int, KeyValuePair<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, Unit>
  {
    internal RegisterShareGroupClosure(global::WelsaRen.CoreTypes.CoreModel model) {
      this.model = model;
    }
    public override Unit Invoke(int i, KeyValuePair<global::System.Guid, FSharpList<global::Shared.SharedWithMe>> u) {
      // Head throws on an empty list, so every list in the map must hold at least one share; the
      // first share's device name is passed along with every share of the group.
      string text = u.Value.Head.Device.Name;
      FSharpList<global::Shared.SharedWithMe> current = u.Value;
      int num = 0;
      FSharpList<global::Shared.SharedWithMe> fsharpList = current;
      FSharpList<global::Shared.SharedWithMe> tailOrNull = fsharpList.TailOrNull;
      // Walks the F# list by hand. The empty list is the only node whose TailOrNull is null, so
      // the loop visits each element once and stops there. Example: for [a; b], mountShare gets
      // num 0 for a and 1 for b.
      while ((object)tailOrNull != null)
      {
        global::Shared.SharedWithMe headOrDefault = fsharpList.HeadOrDefault;
        CoreState.mountShare(this.model, i, u, text, num, headOrDefault);
        num++;
        fsharpList = tailOrNull;
        tailOrNull = fsharpList.TailOrNull;
      }
      // F# represents unit as null.
      return null;
    }

    public global::WelsaRen.CoreTypes.CoreModel model;
  }

  /// <summary>
  /// Sort key for the map entries: the Name of the first share in each list. Like the group step,
  /// it throws on an empty list.
  /// </summary>
  [Serializable]
  internal sealed class ShareNameProjection : FSharpFunc<KeyValuePair<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, string> {
    internal ShareNameProjection() {
    }
    public override string Invoke(KeyValuePair<global::System.Guid, FSharpList<global::Shared.SharedWithMe>> u) {
      return u.Value.Head.Name;
    }

    internal static readonly CoreState.ShareNameProjection Instance = new CoreState.ShareNameProjection();
  }

  [Serializable]
  internal sealed class RegisterSharesClosure : FSharpFunc<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, FSharpAsync<Unit>>
  {
    internal RegisterSharesClosure(global::WelsaRen.CoreTypes.CoreModel model) {
      this.model = model;
    }
    public override FSharpAsync<Unit> Invoke(FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>> sharedWithMe) {
      // Seq.sortBy is stable, so entries whose first names are equal keep the map's key order.
      // Example: first names "b" under K1 and "a" under K2 give K2 index 0 and K1 index 1. All
      // mounting happens here, synchronously, when the binder runs; the returned Zero only
      // completes the async.
      SeqModule.IterateIndexed<KeyValuePair<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>(new CoreState.RegisterShareGroupClosure(this.model), SeqModule.SortBy<KeyValuePair<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, string>(CoreState.ShareNameProjection.Instance, sharedWithMe));
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    public global::WelsaRen.CoreTypes.CoreModel model;
  }

  /// <summary>
  /// Async body that waits for the fetched map and then hands it to RegisterSharesClosure.
  /// </summary>
  [Serializable]
  internal sealed class BindSharesClosure : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
    internal BindSharesClosure(FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> computation, FSharpFunc<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, FSharpAsync<Unit>> binder) {
      this.computation = computation;
      this.binder = binder;
    }
    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
      return AsyncPrimitives.Bind<Unit, FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>(ctxt, computation, binder);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> computation;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, FSharpAsync<Unit>> binder;
  }

  /// <summary>
  /// Entry step for one path. It decides whether shares must be loaded and, if so, builds the
  /// fetch-then-register async; otherwise it returns an async that does nothing. refresh is only
  /// consulted at the root path.
  /// </summary>
  [Serializable]
  internal sealed class xe : FSharpFunc<Unit, FSharpAsync<Unit>> {
    internal xe(bool refresh, global::WelsaRen.CoreTypes.CoreModel model, FSharpMap<string, global::WelsaRen.Dependencies.MountedFileSystemInfo> mountedFS, string path) {
      this.refresh = refresh;
      this.model = model;
      this.mountedFS = mountedFS;
      this.path = path;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar) {
      // flag1 ends up true only when a load is needed.
      bool flag1 = false;
      if (string.Equals(this.path, Config.SHARED_WITH_ME_PATH))
      {
        bool flag2;
        if (this.refresh)
        {
          flag2 = true;
        }
        else
        {
          // At the root a load is skipped unless a refresh is forced or no mounted entry matches
          // the SharedMountFilter predicate. This keeps an already mounted share list from being fetched
          // again.
          flag2 = (object)SeqModule.TryFind<KeyValuePair<string, global::WelsaRen.Dependencies.MountedFileSystemInfo>>(CoreState.SharedMountFilter.Instance, this.mountedFS) == null;
        }
        if (flag2)
        {
          // The root fetch passes ddo.Value.Token, so it only runs when a token is present.
          // Without this check, the root fetch below would dereference None.
          if (this.model.ddo != null)
          {
            flag1 = true;
          }
        }
      }
      // Below the root, or at the root when a root load was not chosen, the path qualifies only if
      // it reaches the 111 characters needed for both GUIDs and its 111-character prefix is not
      // already a key in mountedFS.
      if (!flag1)
      {
        if (this.path.StartsWith(Config.SHARED_WITH_ME_PATH))
        {
          if (this.path.Length >= 111)
          {
            // Comparing only the 111-character prefix means any deeper path under an item already
            // present in mountedFS is skipped.
            flag1 = !this.mountedFS.ContainsKey(this.path.Substring(0, 111));
          }
          else
          {
            flag1 = false;
          }
        }
        else
        {
          flag1 = false;
        }
      }
      if (flag1)
      {
        PrintfFormat<FSharpFunc<bool, Unit>, global::System.IO.TextWriter, Unit, Unit, bool> pf = new PrintfFormat<FSharpFunc<bool, Unit>, global::System.IO.TextWriter, Unit, Unit, bool>("Loading shared with - Token %b");
        // Prints whether a token is present; on the single-item path this can be false.
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<bool, Unit>>(global::System.Console.Out, pf).Invoke(this.model.ddo != null);
        FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> computation;
        if (string.Equals(this.path, Config.SHARED_WITH_ME_PATH))
        {
          computation = global::WelsaRen.CoreTypes.API.GetSharedWithMe.Invoke(this.model.ddo.Value.Token);
        }
        else
        {
          // Delay defers the GUID parsing and the lookup until the async runs.
          computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>>(new CoreState.LoadSingleShareClosure(this.model, this.path));
        }
        FSharpAsync<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>> computation2 = computation;
        FSharpFunc<FSharpMap<global::System.Guid, FSharpList<global::Shared.SharedWithMe>>, FSharpAsync<Unit>> binder = new CoreState.RegisterSharesClosure(this.model);
        // The returned async fetches first and only then registers the result; nothing runs until
        // it is started.
        return AsyncPrimitives.MakeAsync<Unit>((FSharpFunc<AsyncActivation<Unit>, AsyncReturn>)new CoreState.BindSharesClosure(computation2, binder));
      }
      // Nothing to load, so the caller gets a completed empty async.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    public bool refresh;
    public global::WelsaRen.CoreTypes.CoreModel model;
    public FSharpMap<string, global::WelsaRen.Dependencies.MountedFileSystemInfo> mountedFS;
    public string path;
  }

  /// <summary>
  /// Ignores its unit argument and returns the same prepared async on every call, so it can act as
  /// the second half of a sequence.
  /// </summary>
  [Serializable]
  internal sealed class ReturnPreparedAsync : FSharpFunc<Unit, FSharpAsync<Unit>> {
    internal ReturnPreparedAsync(FSharpAsync<Unit> computation2) {
      this.computation2 = computation2;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar0) {
      return this.computation2;
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<Unit> computation2;
  }

  /// <summary>
  /// Runs computation1 to completion and then the async produced by part2; if computation1 throws,
  /// part2 is never called.
  /// </summary>
  [Serializable]
  internal sealed class BindFirstThenSecond : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    internal BindFirstThenSecond(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
    {
      this.computation1 = computation1;
      this.part2 = part2;
    }

    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
      return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<Unit> computation1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
  }
}
}
