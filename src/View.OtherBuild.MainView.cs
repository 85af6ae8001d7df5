/*
 * Builds the main window's widget tree by hand with Fabulous.Eto builders. Local helpers assemble
 * scalar lists, wrap compiled widgets as stack-layout items and join them into Content. The
 * sidebar is a vertical stack holding a horizontal logo-and-title header, the entries for a
 * logged-in user, Downloads, an expanding spacer and Settings. A splitter places the sidebar in
 * its left panel and the supplied scrollable content in its right panel. Children are compiled as
 * they are nested, so each child must be fully configured before it is passed to its parent.
 */
using System;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;
using EtoForms = Eto.Forms;
using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

public static partial class View {

  /// Builds the main window: the navigation sidebar in a fixed left panel and the given content on the right
  internal static WidgetBuilder<Types.Msg, IControl> CreateMainView(Types.Model model, WidgetBuilder<Types.Msg, IScrollable> content, Unit unitVar) {
    // Folds the attributes into a stack-allocated list. Each add takes the list by ref and returns
    // the extended list, so the result is reassigned on every pass; no attributes yields the empty
    // list.
    ScalarList Scalars(params ScalarAttribute[] attributes) {
      var scalars = ScalarList.empty();
      foreach (var attribute in attributes)
        scalars = ScalarList.add(ref scalars, attribute);
      return scalars;
    }

    // Makes a builder with the given scalars and child widget attributes and no collection
    // attributes.
    WidgetBuilder<Types.Msg, TMarker> Build<TMarker>(int key, ScalarList scalars, params WidgetAttribute[] widgets) =>
      new WidgetBuilder<Types.Msg, TMarker>(key, (scalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(widgets), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

    // Compiles the view immediately, so scalars added to the view after this call do not reach the
    // item.
    WidgetBuilder<Types.Msg, IStackLayoutItem> StackItem<TMarker>(WidgetBuilder<Types.Msg, TMarker> view) =>
      Build<IStackLayoutItem>(StackLayoutItem.WidgetKey, ScalarList.empty(), StackLayoutItem.View.WithValue(view.Compile()));

    Content<Types.Msg> One(WidgetBuilder<Types.Msg, IStackLayoutItem> item) =>
      new Content<Types.Msg>(MutStackArray1.T<Widget>.NewOne(item.Compile()));

    // First.Widgets is copied into a local because combineMut needs a ref. The widgets of first
    // come before those of second.
    Content<Types.Msg> Combine(Content<Types.Msg> first, Content<Types.Msg> second) {
      var widgets = first.Widgets;
      return new Content<Types.Msg>(MutStackArray1.combineMut(ref widgets, second.Widgets));
    }

    var navigation = new CollectionBuilder<Types.Msg, IStackLayout, IControl>(
      StackLayout.WidgetKey,
      Scalars(StackLayout.Orientation.WithValue(EtoForms.Orientation.Vertical), StackLayout.Spacing.WithValue(10)),
      StackLayout.Items);

    var header = new CollectionBuilder<Types.Msg, IStackLayout, IControl>(
      StackLayout.WidgetKey,
      Scalars(StackLayout.Orientation.WithValue(EtoForms.Orientation.Horizontal), StackLayout.Spacing.WithValue(0), StackLayout.VerticalAlignment.WithValue(EtoForms.VerticalAlignment.Top)),
      StackLayout.Items);

    // The logo is drawn at a fixed 50 by 50.
    var logo = Build<IImageView>(ImageView.WidgetKey, Scalars(ImageView.Image.WithValue(Eto.Drawing.Bitmap.FromResource("UILibrary.Eto.Resources.Images.TechMineLogo500.png"))))
      .AddScalar(Control.Width.WithValue(50))
      .AddScalar(Control.Height.WithValue(50));

    var techLabel = Build<ILabel>(Label.WidgetKey, Scalars(Label.Text.WithValue("Tech")))
      .AddScalar(Control.Load.WithValue(new TechLabelLoadHandler(model)));

    var mineLabel = Build<ILabel>(Label.WidgetKey, Scalars(Label.Text.WithValue("Mine")))
      .AddScalar(Control.Load.WithValue(new MineLabelLoadHandler(model)))
      .AddScalar(TextControl.TextColor.WithValue(Eto.Drawing.Color.Parse("#2937f0")));

    // The Combine calls nest to the right, giving the order logo, "Tech", "Mine".
    var headerLayout = header.Run(Combine(One(StackItem(logo)), Combine(One(StackItem(techLabel)), One(StackItem(mineLabel)))))
      .AddScalar(Panel.Padding.WithValue(new Eto.Drawing.Padding(20, 0)));

    // The extra entries from ext appear only when the core client holds a login token. Otherwise
    // the content is empty and the header is followed directly by Downloads.
    var loggedInItems = Helper.coreClient.Model.LoginToken != null
      ? ext(model, null)
      : new Content<Types.Msg>(MutStackArray1.T<Widget>.Empty);

    // The last argument is whether model.fvl currently equals the Downloads url.
    var downloadsItem = NavigationItem(Shared.Icon.Download, "Downloads", Urls.Global.Url.Downloads, model.fvl.Equals(Urls.Global.Url.Downloads));

    var spacer = new CollectionBuilder<Types.Msg, IStackLayout, IControl>(
      StackLayout.WidgetKey,
      Scalars(StackLayout.Orientation.WithValue(EtoForms.Orientation.Vertical)),
      StackLayout.Items).Run(new Content<Types.Msg>(MutStackArray1.T<Widget>.Empty));
    // Expand is set on the item wrapping the empty stack. That item takes the leftover height,
    // which pushes Settings to the bottom of the sidebar.
    var spacerItem = StackItem(spacer).AddScalar(StackLayoutItem.Expand.WithValue(true));

    var settingsItem = NavigationItem(Shared.Icon.Settings, "Settings", Urls.Global.Url.Settings, model.fvl.Equals(Urls.Global.Url.Settings));

    var sidebar = navigation.Run(Combine(One(StackItem(headerLayout)), Combine(loggedInItems, Combine(One(downloadsItem), Combine(One(spacerItem), One(settingsItem))))))
      .AddScalar(Panel.Padding.WithValue(new Eto.Drawing.Padding(0, 20)));

    // Panel1 is fixed with a minimum of 250, so resizing the window changes the content panel's
    // size.
    var splitter = Build<ISplitter>(
      Splitter.WidgetKey,
      Scalars(
        Splitter.FixedPanel.WithValue(EtoForms.SplitterFixedPanel.Panel1),
        Splitter.Panel1MinimumSize.WithValue(250),
        Splitter.PositionWithEvent.WithValue(new ValueEventData<int, EventArgs>(null, null))),
      Splitter.Panel1.WithValue(sidebar.Compile()),
      Splitter.Panel2.WithValue(content.Compile()));

    // Rewraps the splitter's key and attributes so the result has the IControl marker type.
    return new WidgetBuilder<Types.Msg, IControl>(splitter.Key, splitter.Attributes);
  }
}
