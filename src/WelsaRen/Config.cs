/*
 * Exposes app-wide settings by forwarding each property to shared mutable state in Startup.Config,
 * so a setter here changes the value for every reader. Path helpers parse slash-separated paths
 * whose roots come in a raw GUID form and a readable normalized form. It also provides a MIME
 * lookup by file extension and an F# async wrapper that races a request against a timer. Two
 * helpers make HTTP handlers accept only server certificates with no SSL policy errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using Thoth.Json.Net;

namespace WelsaRen
{
  public static partial class Config
  {
    // Device Ids
    public const string THIS_DEVICE = "This Device";

    /// <summary>
    /// Each root has a raw form, a GUID segment, and a normalized display form; nameFromPath tests
    /// only the normalized forms.
    /// </summary>
    public const string MY_DEVICES_PATH = "/8ddcca43-3362-48cb-b076-bdd604e05722";

    public const string MY_DEVICES_NORMALIZED_PATH = "/My Devices";

    public const string SHARED_WITH_ME_PATH = "/e6a7bfe6-74ce-4d55-9811-1286e53230f3";

    public const string SHARED_WITH_ME_NORMALIZED_PATH = "/Shared With Me";

    public const string IOS_PHOTO_LIBRARY = "Photo Library";

    /// <summary>
    /// These properties hold no state of their own: every get and set goes straight to
    /// Startup.Config.
    /// </summary>
    public static ExtraCoders extra => Startup.Config.extraCoders;

    internal static ExtraCoders extraInternal => Startup.Config.emptyCoders;

    internal static Guid instanceId { get => Startup.Config.coderId; set => Startup.Config.coderId = value; }

    internal static FSharpMap<string, Tuple<BoxedEncoder, BoxedDecoder>> coderMap => Startup.Config.baseCoders;

    internal static string coderName => Startup.Config.int64TypeName;

    internal static BoxedEncoder boxedEncoder => Startup.Config.int64Encoder;

    internal static BoxedDecoder boxedDecoder => Startup.Config.int64Decoder;

    internal static Tuple<BoxedEncoder, BoxedDecoder> boxedCoders => Startup.Config.int64Coder;

    public static FSharpAsync<FSharpOption<string>> iosFCMTokenResolver { get => Startup.Config.lookupAsync; set => Startup.Config.lookupAsync = value; }

    public static long chunkSize { get => Startup.Config.chunkSize; set => Startup.Config.chunkSize = value; }

    public static string[] stunServers => Startup.Config.stunServers;

    public static DateTime unixEpoch => Startup.Config.unixEpoch;

    internal static IDictionary<string, string> mimeDict => Startup.Config.mimeTypes;

    // https://developer.mozilla.org/en-US/docs/Web/HTTP/Basics_of_HTTP/MIME_types/Common_types
    public static FSharpOption<string> tryFileMimeType(string file)
    {
      // The extension is whatever follows the last dot, lower-cased: "photo.JPG" looks up "jpg",
      // and a name with no dot such as "README" looks up "readme". A miss returns null, which is
      // F# None.
      string[] parts = file.Split('.');
      string ext = parts[parts.Length - 1];
      return mimeDict.TryGetValue(ext.ToLower(), out string mime)
        ? FSharpOption<string>.Some(mime)
        : null;
    }

    public static long SupportedCapabilities => Startup.Config.defaultLimit;

    public static string server { get => Startup.Config.serverUrl; set => Startup.Config.serverUrl = value; }

    /// <summary>
    /// Under a normalized root, a GUID in the last segment stands for a name not yet known, so "/My
    /// Devices/&lt;guid&gt;" (2 segments) gives "Loading..."; deeper paths and non-GUID names give
    /// the last segment, and "/" gives "".
    /// </summary>
    public static string nameFromPath(string path)
    {
      if (string.IsNullOrEmpty(path))
        return "";
      string[] pathSplit = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
      bool idPath =
        path.StartsWith(MY_DEVICES_NORMALIZED_PATH) && pathSplit.Length == 2
        || path.StartsWith(SHARED_WITH_ME_NORMALIZED_PATH) && (pathSplit.Length == 2 || pathSplit.Length == 3);
      if (idPath && Guid.TryParse(pathSplit[pathSplit.Length - 1], out _))
        return "Loading...";
      return pathSplit.Length > 0 ? pathSplit[pathSplit.Length - 1] : "";
    }

    private static bool IsGuid(string s) => Guid.TryParse(s, out _);

    /// <summary>
    /// Only the leading run of GUID segments is kept: "/a/b/docs/c" with GUIDs a, b and c yields
    /// [a, b], since TakeWhile stops at "docs". A path starting with a normalized root yields an
    /// empty array.
    /// </summary>
    public static Guid[] getIdsFromPath(string path)
    {
      if (string.IsNullOrEmpty(path))
        return Array.Empty<Guid>();
      return path.Split('/', StringSplitOptions.RemoveEmptyEntries)
        .TakeWhile(IsGuid)
        .Select(s => Guid.Parse(s))
        .ToArray();
    }

    /// <summary>
    /// Empty segments are dropped, so "a//b/c/" gives "/a/b", and any path with fewer than two
    /// segments gives "/".
    /// </summary>
    public static string getParent(string fileName)
    {
      if (fileName == null)
        return "/";
      string[] parts = fileName.Split('/', StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < 2)
        return "/";
      return "/" + string.Join('/', parts.Take(parts.Length - 1).ToArray());
    }

    public static bool FlushSystemStreams { get => Startup.Config.isActive; set => Startup.Config.isActive = value; }

    /// <summary>
    /// Runs f against a timer; whichever finishes first sets the other's token so the later one
    /// skips success. When the timer wins, errRetFun's value is the result and f keeps running,
    /// with its result ignored. With timeout &lt;= 0 no timer starts and the call waits for f.
    /// </summary>
    public static FSharpAsync<A> timeoutAsync<A>(int timeout, FSharpFunc<Unit, A> errRetFun, FSharpAsync<A> f)
    {
      return FSharpAsync.FromContinuations(
        FuncConvert.FromAction<Tuple<FSharpFunc<A, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(continuations =>
        {
          FSharpFunc<A, Unit> success = continuations.Item1;
          var cancelTimeout = new CancellationTokenSource();
          var cancelRequest = new CancellationTokenSource();
          FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

          if (timeout > 0)
          {
            // Started with cancelTimeout's token, so a request that finishes first cancels the
            // sleep and the timer never answers.
            FSharpAsync<Unit> timer = builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
              builder.Bind(FSharpAsync.Sleep(timeout), FuncConvert.FromFunc((Unit slept) =>
              {
                if (!cancelTimeout.IsCancellationRequested)
                {
                  cancelRequest.Cancel();
                  success.Invoke(errRetFun.Invoke(null));
                }
                return builder.Zero();
              }))));
            FSharpAsync.Start(timer, FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
          }

          // Exceptions from f are routed to HandleRequestException, which also yields errRetFun's
          // value.
          FSharpAsync<Unit> request = builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
            builder.TryWith(
              builder.Delay(FuncConvert.FromFunc((Unit started) =>
                builder.Bind(f, FuncConvert.FromFunc((A res) =>
                {
                  if (!cancelRequest.IsCancellationRequested)
                  {
                    cancelTimeout.Cancel();
                    success.Invoke(res);
                  }
                  return builder.Zero();
                })))),
              FuncConvert.FromFunc((Exception exn) =>
                HandleRequestException<A>(errRetFun, success, cancelTimeout, cancelRequest, exn)))));
          // cancelRequest is not passed here, so it works only as a flag checked before success.
          FSharpAsync.Start(request, null);
        }));
    }

    public static FSharpFunc<Unit, Unit> printTestDiagnostics { get => Startup.Config.callback; set => Startup.Config.callback = value; }

    /// <summary>
    /// The number is written as a JSON string, e.g. 1234567 becomes "1234567", using the invariant
    /// culture so no separators are added.
    /// </summary>
    internal static JToken EncodeInt64(long value) =>
      new JValue(value.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// An async that completes at once with None.
    /// </summary>
    internal static FSharpAsync<FSharpOption<string>> NoFcmToken(Unit unitVar) =>
      ExtraTopLevelOperators.DefaultAsyncBuilder.Return<FSharpOption<string>>(null);

    /// <summary>
    /// Accepts a certificate only when the platform's checks reported no SSL policy errors.
    /// </summary>
    internal static bool ValidateServerCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors) =>
      errors == SslPolicyErrors.None;

    /// <summary>
    /// A no-op of the same shape as printTestDiagnostics; null is F# unit.
    /// </summary>
    internal static Unit NoTestDiagnostics(Unit unitVar) => null;

    /// <summary>
    /// A failed request reports errRetFun's value as its result, unless the timer has already
    /// answered; either way the timer is stopped.
    /// </summary>
    internal static FSharpAsync<Unit> HandleRequestException<A>(FSharpFunc<Unit, A> errRetFun, FSharpFunc<A, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, Exception exn)
    {
      // A set cancelRequest means the timer has already called success, so a second call is
      // skipped.
      if (!cancelRequest.IsCancellationRequested)
      {
        cancelTimeout.Cancel();
        success.Invoke(errRetFun.Invoke(null));
      }
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>The handler for the server's HTTP and web socket calls, checking its certificate.</summary>
    public static HttpMessageHandler getHandler(HttpClientHandler handler)
    {
      // Changes and returns the same handler instance passed in.
      handler.ServerCertificateCustomValidationCallback = ValidateServerCertificate;
      return handler;
    }

    /// <summary>The folder files are loaded into to be opened, without a trailing separator.</summary>
    public static string tempDir() => System.IO.Path.GetTempPath().TrimEnd(System.IO.Path.DirectorySeparatorChar);
  }
}
