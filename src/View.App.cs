using System;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

public static partial class View
{
    /// <summary>
    /// The application and its window: the Login page's form while the url is Login, otherwise
    /// the shell (the sidebar and the page's content) in a form titled after the page. A page
    /// added later gets its content here.
    /// </summary>
    public static WidgetBuilder<Types.Msg, IApplication> view(Types.Model model)
    {
        WidgetBuilder<Types.Msg, IForm> form;
        if (model.fvl.Equals(Urls.Global.Url.Login))
        {
            Tuple<string, FSharpList<WidgetBuilder<Types.Msg, IButtonMenuItem>>, FSharpList<WidgetBuilder<Types.Msg, IButtonToolItem>>, WidgetBuilder<Types.Msg, IForm>> page =
                Pages.Login.View.view<Types.Msg, WidgetBuilder<Types.Msg, IButtonMenuItem>, WidgetBuilder<Types.Msg, IButtonToolItem>>(model.Login, LoginMsgMapper.Instance);
            form = page.Item4.AddScalar(Window.Title.WithValue(page.Item1));
        }
        else
        {
            // The page's content goes in the scrollable; a page given as a form (title, menu,
            // tool bar, form) gives it its form's content, title and bars.
            Tuple<string, FSharpList<WidgetBuilder<Types.Msg, IButtonMenuItem>>, FSharpList<WidgetBuilder<Types.Msg, IButtonToolItem>>, WidgetBuilder<Types.Msg, IForm>> page = PageForm(model);
            var content = new WidgetBuilder<Types.Msg, IScrollable>(Scrollable.WidgetKey,
                (Scalars.empty(), page == null ? PageContent(model) : page.Item4.Attributes.Item2, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            WidgetBuilder<Types.Msg, IControl> shell = BuildMainView(model, content, null);
            form = new WidgetBuilder<Types.Msg, IForm>(Form.WidgetKey,
                    (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Panel.Content.WithValue(shell.Compile()) }), page == null ? FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone
                        : FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[] { Bar(Window.Menu, page.Item2), Bar(Window.ToolBar, page.Item3) })))
                .AddScalar(Window.Title.WithValue(page?.Item1 ?? Microsoft.FSharp.Reflection.FSharpValue.GetUnionFields(model.fvl, typeof(Urls.Global.Url), null).Item1.Name));
        }
        return new WidgetBuilder<Types.Msg, IApplication>(Application.WidgetKey,
            (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Application.MainForm.WithValue(form.Compile()) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
    }

    /// <summary>The content of the page shown, for the shell's scrollable, of the pages not given as a form (Downloads, Settings); none for the others.</summary>
    private static FSharpValueOption<WidgetAttribute[]> PageContent(Types.Model model)
    {
        if (model.fvl.Equals(Urls.Global.Url.Downloads))
            return FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Scrollable.Content.WithValue(Pages.Downloads.View.view(model.Downloads, State.DownloadsMsgOf.Instance).Compile()) });
        if (model.fvl.Equals(Urls.Global.Url.Settings))
            return FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Scrollable.Content.WithValue(Pages.Settings.View.view(model.Settings, State.SettingsMsgOf.Instance).Compile()) });
        return FSharpValueOption<WidgetAttribute[]>.ValueNone;
    }

    /// <summary>The page shown as a form, for the pages that give one (Files, Preview); null for the others.</summary>
    private static Tuple<string, FSharpList<WidgetBuilder<Types.Msg, IButtonMenuItem>>, FSharpList<WidgetBuilder<Types.Msg, IButtonToolItem>>, WidgetBuilder<Types.Msg, IForm>> PageForm(Types.Model model)
    {
        if (model.fvl.Equals(Urls.Global.Url.Files))
            return Pages.Files.View.view(model.Files, State.FilesMsgOf.Instance);
        if (model.fvl.Equals(Urls.Global.Url.Preview))
            return Pages.Preview.View.view(model.Preview, State.PreviewMsgOf.Instance);
        return null;
    }

    /// <summary>A menu or tool bar of the window, with the page's items.</summary>
    private static WidgetCollectionAttribute Bar<TMarker>(WidgetCollectionAttributeDefinition bar, FSharpList<WidgetBuilder<Types.Msg, TMarker>> items) =>
        new WidgetCollectionAttribute(bar.Key, ((ushort)items.Length, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(items, item => item.Compile()))));

    /// <summary>The sidebar entries shown once signed in: the files of the user's devices.</summary>
    internal static Content<Types.Msg> exy(Types.Model model, Unit unitVar) =>
        new Content<Types.Msg>(WidgetArray.NewOne(BuildIconItem(Shared.Icon.Devices, "Files", Urls.Global.Url.Files,
            model.fvl.Equals(Urls.Global.Url.Files, LanguagePrimitives.GenericEqualityComparer)).Compile()));

    /// <summary>A Login page message as an app message.</summary>
    internal sealed class LoginMsgMapper : FSharpFunc<Pages.Login.Types.Msg, Types.Msg>
    {
        internal static readonly LoginMsgMapper Instance = new LoginMsgMapper();

        internal LoginMsgMapper()
        {
        }

        public override Types.Msg Invoke(Pages.Login.Types.Msg msg) => Types.Msg.NewLoginMsg(msg);
    }

    /// <summary>A click on a sidebar entry shows its page.</summary>
    internal sealed class OpenUrlHandler2 : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
    {
        public Urls.Global.Url url;

        internal OpenUrlHandler2(Urls.Global.Url url)
        {
            this.url = url;
        }

        public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args) => Types.Msg.NewUrlChanged(url);
    }

    /// <summary>The first half of the title, in the theme's text colour.</summary>
    internal sealed class TechLabelLoadHandler2 : OptimizedClosures.FSharpFunc<Eto.Forms.Control, EventArgs, object>
    {
        public Types.Model model;

        internal TechLabelLoadHandler2(Types.Model model)
        {
            this.model = model;
        }

        public override object Invoke(Eto.Forms.Control control, EventArgs args)
        {
            ((Eto.Forms.Label)control).TextColor = Helper.currentTheme.TextColor;
            return null;
        }
    }

    /// <summary>The second half of the title: the view gives it its own colour, so loading it sends nothing.</summary>
    internal sealed class MineLabelLoadHandler2 : OptimizedClosures.FSharpFunc<Eto.Forms.Control, EventArgs, object>
    {
        public Types.Model model;

        internal MineLabelLoadHandler2(Types.Model model)
        {
            this.model = model;
        }

        public override object Invoke(Eto.Forms.Control control, EventArgs args) => null;
    }
}
