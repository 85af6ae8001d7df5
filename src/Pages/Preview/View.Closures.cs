using System;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Pages.Preview
{
    // The closures of the Preview page's view pieces (view, BuildOpenMenuItem, BuildFileWebView)
    // and the fallback's open widgets (BuildOpenButton): the handlers that turn the menu, tool
    // bar and button clicks into the page's messages, and for each optional argument of a widget
    // the fallback (None adds nothing) and the setter (Some adds the attribute), the chooser of
    // the given widget attributes and the mappers that make a child widget an attribute.
    public static partial class View
    {
        /// <summary>
        /// What opens the file with the device's own program: an Open button, in a layout item
        /// like the fallback's other controls.
        /// </summary>
        internal static Content<a> BuildOpenButton<a>(FSharpFunc<Types.Msg, a> msgMap, Unit unitVar)
        {
            var button = new WidgetBuilder<a, IButton>(Fabulous.Eto.Button.WidgetKey, Fabulous.Eto.TextControl.Text.WithValue("Open"))
                .AddScalar(Fabulous.Eto.Button.Click.WithValue(new OpenButtonClickHandler<a>(msgMap)));
            return new Content<a>(WidgetArray.NewOne(new WidgetBuilder<a, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(button.Compile()) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone)).Compile()));
        }

        /// <summary>The fallback's Open clicked.</summary>
        internal sealed class OpenButtonClickHandler<a> : OptimizedClosures.FSharpFunc<Eto.Forms.Button, EventArgs, a>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal OpenButtonClickHandler(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override a Invoke(Eto.Forms.Button button, EventArgs args) => msgMap.Invoke(Types.Msg.Open);
        }

        /// <summary>File, Open clicked.</summary>
        internal sealed class OpenMenuItemClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.MenuItem, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal OpenMenuItemClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Eto.Forms.MenuItem item, EventArgs args) => msgMap.Invoke(Types.Msg.Open);
        }

        /// <summary>File, Download clicked.</summary>
        internal sealed class DownloadMenuItemClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.MenuItem, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal DownloadMenuItemClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Eto.Forms.MenuItem item, EventArgs args) => msgMap.Invoke(Types.Msg.Download_StopDownload);
        }

        /// <summary>Back clicked in the tool bar.</summary>
        internal sealed class BackToolItemClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.ToolItem, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal BackToolItemClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Eto.Forms.ToolItem item, EventArgs args) => msgMap.Invoke(Types.Msg.Back);
        }

        /// <summary>The layout as the form's content.</summary>
        internal sealed class DynamicLayoutAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IDynamicLayout>, WidgetAttribute>
        {
            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IDynamicLayout> layout) => Fabulous.Eto.Panel.Content.WithValue(layout.Compile());
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class DefaultAttributes : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DefaultAttributes PassThrough = new DefaultAttributes();

            internal DefaultAttributes()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class EnabledAttributes : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly EnabledAttributes SetEnabled = new EnabledAttributes();

            internal EnabledAttributes()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.MenuItem.Enabled.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class ImageAttributes : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ImageAttributes KeepImage = new ImageAttributes();

            internal ImageAttributes()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ImageSetter : FSharpFunc<Eto.Drawing.Image, ScalarsFunc>
        {
            internal static readonly ImageSetter SetImage = new ImageSetter();

            internal ImageSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Drawing.Image value) => new ScalarAdder(Fabulous.Eto.ButtonMenuItem.Image.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class SourceDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SourceDefaults Instance = new SourceDefaults();

            internal SourceDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SourceUpdater : FSharpFunc<Uri, ScalarsFunc>
        {
            internal static readonly SourceUpdater Instance = new SourceUpdater();

            internal SourceUpdater()
            {
            }

            public override ScalarsFunc Invoke(Uri value) => new ScalarAdder(Fabulous.Eto.WebView.Url.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class ContextMenuDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ContextMenuDefaults Instance = new ContextMenuDefaults();

            internal ContextMenuDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ContextMenuUpdater : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly ContextMenuUpdater Instance = new ContextMenuUpdater();

            internal ContextMenuUpdater()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.WebView.BrowserContextMenuEnabled.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class NavigatedDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NavigatedDefaults Instance = new NavigatedDefaults();

            internal NavigatedDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class NavigatedUpdater<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadedEventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly NavigatedUpdater<TMsg> Instance = new NavigatedUpdater<TMsg>();

            internal NavigatedUpdater()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadedEventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.WebView.Navigated.Key, new BoxedHandler<Eto.Forms.WebView, Eto.Forms.WebViewLoadedEventArgs, TMsg>(handler), 0UL));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class DocumentLoadedDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DocumentLoadedDefaults Instance = new DocumentLoadedDefaults();

            internal DocumentLoadedDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class DocumentLoadedUpdater<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadedEventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly DocumentLoadedUpdater<TMsg> Instance = new DocumentLoadedUpdater<TMsg>();

            internal DocumentLoadedUpdater()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadedEventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.WebView.DocumentLoaded.Key, new BoxedHandler<Eto.Forms.WebView, Eto.Forms.WebViewLoadedEventArgs, TMsg>(handler), 0UL));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LoadingDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LoadingDefaults Instance = new LoadingDefaults();

            internal LoadingDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LoadingUpdater<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadingEventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly LoadingUpdater<TMsg> Instance = new LoadingUpdater<TMsg>();

            internal LoadingUpdater()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewLoadingEventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.WebView.DocumentLoading.Key, new BoxedHandler<Eto.Forms.WebView, Eto.Forms.WebViewLoadingEventArgs, TMsg>(handler), 0UL));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class NewWindowDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NewWindowDefaults Instance = new NewWindowDefaults();

            internal NewWindowDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class NewWindowUpdater<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewNewWindowEventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly NewWindowUpdater<TMsg> Instance = new NewWindowUpdater<TMsg>();

            internal NewWindowUpdater()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewNewWindowEventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.WebView.OpenNewWindow.Key, new BoxedHandler<Eto.Forms.WebView, Eto.Forms.WebViewNewWindowEventArgs, TMsg>(handler), 0UL));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class TitleDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleDefaults Instance = new TitleDefaults();

            internal TitleDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class TitleUpdater<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewTitleEventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly TitleUpdater<TMsg> Instance = new TitleUpdater<TMsg>();

            internal TitleUpdater()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.WebView, FSharpFunc<Eto.Forms.WebViewTitleEventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.WebView.DocumentTitleChanged.Key, new BoxedHandler<Eto.Forms.WebView, Eto.Forms.WebViewTitleEventArgs, TMsg>(handler), 0UL));
        }

        internal sealed class ChooseFirstFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseFirstFilter Instance = new ChooseFirstFilter();

            internal ChooseFirstFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class CursorMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly CursorMapper<TMsg> Instance = new CursorMapper<TMsg>();

            internal CursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class XScaleDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly XScaleDefaults Instance = new XScaleDefaults();

            internal XScaleDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class XScaleUpdater : FSharpFunc<bool?, ScalarsFunc>
        {
            internal static readonly XScaleUpdater Instance = new XScaleUpdater();

            internal XScaleUpdater()
            {
            }

            public override ScalarsFunc Invoke(bool? value) => new ScalarAdder(Fabulous.Eto.DynamicItem.XScale<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class YScaleDefaults : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly YScaleDefaults Instance = new YScaleDefaults();

            internal YScaleDefaults()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class YScaleUpdater : FSharpFunc<bool?, ScalarsFunc>
        {
            internal static readonly YScaleUpdater Instance = new YScaleUpdater();

            internal YScaleUpdater()
            {
            }

            public override ScalarsFunc Invoke(bool? value) => new ScalarAdder(Fabulous.Eto.DynamicItem.YScale<object>().WithValue(value));
        }

        internal sealed class ChooseSecondFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseSecondFilter Instance = new ChooseSecondFilter();

            internal ChooseSecondFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class WebViewControlMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IWebView>, WidgetAttribute>
        {
            internal static readonly WebViewControlMapper<TMsg> Instance = new WebViewControlMapper<TMsg>();

            internal WebViewControlMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IWebView> builder) => Fabulous.Eto.DynamicControl.Control.WithValue(builder.Compile());
        }
    }
}
