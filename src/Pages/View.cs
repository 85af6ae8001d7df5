/*
 * Builds the preview page content that shows one file in an embedded web view. It turns the
 * model's path into a file URL: it asks the core client for the mount point and the
 * mount-normalized path, converts separators, and adds an extra slash on Android. A web view
 * builder carries that URL as its source, and every other web view property takes its default. The
 * web view is then wrapped as the single child of a dynamic control whose X and Y scaling are set
 * to true, and compiled into a one-widget Content.
 */
namespace Pages {
  namespace Preview {
    using System;
    using System.Diagnostics;
    using System.IO;
    using Fabulous;
    using Fabulous.Eto;
    using Fabulous.StackAllocatedCollections;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Shared;
    using Library.Eto;
    using static Pages.Preview.Types;
    using static Fabulous.Eto.DynamicItem;
    using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

    public static partial class View {
      /// <summary>
      /// The debugger steps over this method; it reads shared state through Helper.coreClient and
      /// logs progress to the console.
      /// </summary>
      [DebuggerNonUserCode]
      internal static Content<TMsg> BuildFileWebView<TMsg>(Model model, Unit unitVar) {
        // If value is Some, the updater built from it edits the attributes; if it is None, the
        // defaults function is applied instead.
        ScalarList ApplyScalar<T>(FSharpFunc<ScalarList, ScalarList> defaults, FSharpFunc<T, FSharpFunc<ScalarList, ScalarList>> updater, FSharpOption<T> value, ScalarList attributes) =>
            OptionModule.DefaultValue(defaults, OptionModule.Map(updater, value)).Invoke(attributes);

        // Keeps the builder's key, widgets and collections, and returns a new builder whose scalar
        // list has one more attribute.
        WidgetBuilder<TMsg, TMarker> WithScalar<TMarker>(WidgetBuilder<TMsg, TMarker> builder, ScalarAttribute attribute) {
          var (scalars, widgets, collections) = builder.Attributes;
          // ScalarList.add takes the list by ref, so it works on the local copy taken from the
          // deconstructed tuple.
          return new WidgetBuilder<TMsg, TMarker>(builder.Key, (ScalarList.add(ref scalars, attribute), widgets, collections));
        }

        Console.WriteLine("Getting mount point");
        var mountPoint = Helper.coreClient.Model.ddl.GetMountPoint.Invoke(null);
        var normalizedPath = Helper.coreClient.Model.dds.GetMountNormalizedPath(model.hoh);
        // Where the separator is '/', the path is kept as is; otherwise "docs/a.html" becomes
        // "docs\a.html" when the separator is '\'.
        var localPath = (Path.DirectorySeparatorChar == '/' ? normalizedPath : normalizedPath.Replace('/', Path.DirectorySeparatorChar));
        var prefix = "file://";
        var suffix = (Helper.coreClient.Model.ddl.DeviceType == DeviceType.Android ? "/" : "");
        var url = prefix + suffix + mountPoint + localPath;
        Console.WriteLine("File: " + url);

        // The Uri constructor throws UriFormatException if the assembled string is not a valid
        // URI.
        var source = new Uri(url);
        // A null FSharpOption is None, so each of these optional settings falls through to its
        // defaults in ApplyScalar.
        FSharpOption<bool> contextMenuEnabled = null;
        FSharpOption<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadedEventArgs, TMsg>>> onNavigated = null;
        FSharpOption<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadedEventArgs, TMsg>>> onDocumentLoaded = null;
        FSharpOption<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadingEventArgs, TMsg>>> onLoading = null;
        FSharpOption<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewNewWindowEventArgs, TMsg>>> onNewWindow = null;
        FSharpOption<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewTitleEventArgs, TMsg>>> onTitleChanged = null;
        FSharpOption<WidgetBuilder<TMsg, ICursor>> cursor = null;

        var webViewScalars = ScalarList.empty();
        webViewScalars = ApplyScalar(SourceDefaults.Instance, SourceUpdater.Instance, FSharpOption<Uri>.Some(source), webViewScalars);
        webViewScalars = ApplyScalar(ContextMenuDefaults.Instance, ContextMenuUpdater.Instance, contextMenuEnabled, webViewScalars);
        webViewScalars = ApplyScalar(NavigatedDefaults.Instance, NavigatedUpdater<TMsg>.Instance, onNavigated, webViewScalars);
        webViewScalars = ApplyScalar(DocumentLoadedDefaults.Instance, DocumentLoadedUpdater<TMsg>.Instance, onDocumentLoaded, webViewScalars);
        webViewScalars = ApplyScalar(LoadingDefaults.Instance, LoadingUpdater<TMsg>.Instance, onLoading, webViewScalars);
        webViewScalars = ApplyScalar(NewWindowDefaults.Instance, NewWindowUpdater<TMsg>.Instance, onNewWindow, webViewScalars);
        webViewScalars = ApplyScalar(TitleDefaults.Instance, TitleUpdater<TMsg>.Instance, onTitleChanged, webViewScalars);
        // The cursor is None, so the one element passed to the filter is None as well.
        var webViewWidgets = ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
            ChooseFirstFilter.Instance,
            new[] { OptionModule.Map<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>(CursorMapper<TMsg>.Instance, cursor) });
        var webView = new WidgetBuilder<TMsg, IWebView>(
            WebView.WidgetKey,
            (webViewScalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(webViewWidgets), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

        FSharpOption<bool?> xScale = null;
        FSharpOption<bool?> yScale = null;
        var controlScalars = ScalarList.empty();
        controlScalars = ApplyScalar(XScaleDefaults.Instance, XScaleUpdater.Instance, xScale, controlScalars);
        controlScalars = ApplyScalar(YScaleDefaults.Instance, YScaleUpdater.Instance, yScale, controlScalars);
        var controlWidgets = ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
            ChooseSecondFilter.Instance,
            new[] { OptionModule.Map<WidgetBuilder<TMsg, IWebView>, WidgetAttribute>(WebViewControlMapper<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, IWebView>>.Some(webView)) });
        var control = new WidgetBuilder<TMsg, IDynamicControl>(
            DynamicControl.WidgetKey,
            (controlScalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(controlWidgets), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

        // These two attributes are appended after the XScale and YScale defaults that were applied
        // above.
        control = WithScalar(control, new ScalarAttribute(XScale<object>().Key, new bool?(true), 0ul));
        control = WithScalar(control, new ScalarAttribute(YScale<object>().Key, new bool?(true), 0ul));

        // Compile turns the builder into a Widget, which becomes the only entry in the Content.
        return new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(control.Compile()));
      }
    }
  }
}
