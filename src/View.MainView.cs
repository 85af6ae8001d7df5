/*
 * Builds the main window layout as a Fabulous widget tree for Eto: a splitter whose first panel is
 * a sidebar and whose second panel is the scrollable content passed in. BuildMainView works
 * bottom-up. It makes leaf widgets (a logo image, two labels, icon entries), wraps each in a
 * stack-layout item, compiles the items into content, joins that content and fills stack-layout
 * collections with it. Each widget's scalar list starts empty and grows through a chain of Apply
 * calls. Option locals are reassigned between sections, so the value each one holds at the time of
 * a call decides what that widget gets.
 */
using System;
using System.Diagnostics;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

public static partial class View
{
    /// <summary>
    /// Returns a builder for the whole window, with the sidebar built from the model and the shared
    /// client state, and the caller's content placed beside it. The marker type is widened to
    /// IControl only at the end.
    /// </summary>
    [DebuggerNonUserCode]
    internal static WidgetBuilder<Types.Msg, IControl> BuildMainView(Types.Model model, WidgetBuilder<Types.Msg, IScrollable> content, Unit unitVar)
    {
        // When value is Some, the setter maps it to a scalar-list function; when it is None, the
        // fallback function is used instead. The chosen function is then applied to current. For
        // example, spacing Some(10) goes through the setter, while a null flag goes through the
        // fallback.
        Scalars Apply<T>(ScalarsFunc fallback, FSharpFunc<T, ScalarsFunc> setter, FSharpOption<T> value, Scalars current) =>
            OptionModule.DefaultValue(fallback, OptionModule.Map(setter, value)).Invoke(current);

        // Array.Choose keeps only the attributes for which the chooser returns Some. The result is
        // always wrapped in ValueSome, even when the array comes out empty.
        FSharpValueOption<WidgetAttribute[]> Children(FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>> chooser, params FSharpOption<WidgetAttribute>[] attributes) =>
            FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(chooser, attributes));

        // The widget starts with no collection attributes. Only Fill builds a builder that has
        // them.
        WidgetBuilder<Types.Msg, TMarker> Create<TMarker>(int key, Scalars scalarAttributes, FSharpValueOption<WidgetAttribute[]> widgetAttributes) =>
            new WidgetBuilder<Types.Msg, TMarker>(key, (scalarAttributes, widgetAttributes, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

        // The scalar list is copied into a local because Scalars.add takes it by ref. The key and
        // the widget and collection attributes carry over unchanged, so only the scalar list
        // differs in the returned builder.
        WidgetBuilder<Types.Msg, TMarker> AddScalar<TMarker>(WidgetBuilder<Types.Msg, TMarker> builder, ScalarAttribute attribute)
        {
            var attributes = builder.Attributes;
            var existing = attributes.Item1;
            return new WidgetBuilder<Types.Msg, TMarker>(builder.Key, (Scalars.add(ref existing, attribute), attributes.Item2, attributes.Item3));
        }

        // Compiles the builder right away, so any attribute added to it after this call is not
        // seen by the content.
        Content<Types.Msg> Single<TMarker>(WidgetBuilder<Types.Msg, TMarker> builder) =>
            new Content<Types.Msg>(WidgetArray.NewOne(builder.Compile()));

        // The first content's widget array is copied into a local because combineMut takes it by
        // ref. The calls below are nested to the right, so each one joins a single item onto the
        // rest, which is already combined.
        Content<Types.Msg> Combine(Content<Types.Msg> first, Content<Types.Msg> second)
        {
            var widgets = first.Widgets;
            return new Content<Types.Msg>(Fabulous.StackAllocatedCollections.MutStackArray1.combineMut(ref widgets, second.Widgets));
        }

        (ushort, Widget[]) ToSlice(WidgetArray widgets)
        {
            // Turns the stack array into the (count, array) pair that a collection attribute
            // needs. One becomes (1, [widget]) and Many passes its pair through as it is. Any
            // other tag, such as the empty content given to the spacer, yields (0, null).
            switch (widgets.Tag)
            {
                case WidgetArray.Tags.One:
                    return (1, new[] { widgets.one });
                case WidgetArray.Tags.Many:
                    return widgets.Item;
                default:
                    return (0, null);
            }
        }

        // Puts every widget of items into one collection attribute keyed by the builder's
        // collection definition, with no widget attributes. This makes the builder's scalars and
        // widget key into a finished stack-layout builder.
        WidgetBuilder<Types.Msg, IStackLayout> Fill(CollectionBuilder<Types.Msg, IStackLayout, IControl> builder, Content<Types.Msg> items)
        {
            var definition = builder.Attr;
            var collections = new[] { new WidgetCollectionAttribute(definition.Key, ToSlice(items.Widgets)) };
            return new WidgetBuilder<Types.Msg, IStackLayout>(builder.WidgetKey, (builder.Scalars, FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(collections)));
        }

        // These option locals are shared by the sections below and reassigned between them. The
        // sidebar gets a vertical layout with spacing 10 and no alignment. flag stays null for the
        // whole method.
        FSharpOption<Eto.Forms.Orientation> orientation = FSharpOption<Eto.Forms.Orientation>.Some(Eto.Forms.Orientation.Vertical);
        FSharpOption<int> spacing = FSharpOption<int>.Some(10);
        FSharpOption<Eto.Forms.HorizontalAlignment> horizontalAlignment = null;
        FSharpOption<Eto.Forms.VerticalAlignment> verticalAlignment = null;
        FSharpOption<bool> flag = null;

        // Sidebar column
        var scalars = Apply(View.pb.fhq, View.pc.fhr, orientation, Scalars.empty());
        scalars = Apply(View.pd.fhs, View.pe.fht, spacing, scalars);
        scalars = Apply(View.pf.fhu, View.pg.fhv, horizontalAlignment, scalars);
        scalars = Apply(View.ph.fhw, View.pi.fhx, verticalAlignment, scalars);
        var sidebarBuilder = new CollectionBuilder<Types.Msg, IStackLayout, IControl>(StackLayout.WidgetKey, Apply(View.pj.fhy, View.pk.fhz, flag, scalars), StackLayout.Items);

        // Header row
        spacing = FSharpOption<int>.Some(0);
        // The header row gets spacing 0 and Top vertical alignment. These values replace the
        // sidebar's only after the sidebar scalars have been fixed in sidebarBuilder.
        verticalAlignment = FSharpOption<Eto.Forms.VerticalAlignment>.Some(Eto.Forms.VerticalAlignment.Top);
        orientation = FSharpOption<Eto.Forms.Orientation>.Some(Eto.Forms.Orientation.Horizontal);
        horizontalAlignment = null;
        scalars = Apply(View.pl.fia, View.pm.fib, orientation, Scalars.empty());
        scalars = Apply(View.pn.fic, View.po.fid, spacing, scalars);
        scalars = Apply(View.pp.fie, View.pq.fif, horizontalAlignment, scalars);
        scalars = Apply(View.pr.fig, View.ps.fih, verticalAlignment, scalars);
        var headerBuilder = new CollectionBuilder<Types.Msg, IStackLayout, IControl>(StackLayout.WidgetKey, Apply(View.pt.fii, View.pu.fij, flag, scalars), StackLayout.Items);

        // Logo
        Eto.Drawing.Image logoImage = Eto.Drawing.Bitmap.FromResource("UILibrary.Eto.Resources.Images.AlbeVexLogo500.png", (System.Reflection.Assembly)null);
        FSharpOption<WidgetBuilder<Types.Msg, ICursor>> cursor = null;
        var logo = Create<IImageView>(ImageView.WidgetKey,
            Apply(View.pv.fik, View.pw.fil, FSharpOption<Eto.Drawing.Image>.Some(logoImage), Scalars.empty()),
            Children(View.px.fim, OptionModule.Map(View.py.fin, cursor)));
        // The width and height of 50 go in the attribute's numeric slot, and the boxed slot is
        // left null.
        logo = AddScalar(logo, new ScalarAttribute(Control.Width.Key, null, 50ul));
        logo = AddScalar(logo, new ScalarAttribute(Control.Height.Key, null, 50ul));

        // Both item alignments stay None, so every stack-layout item in this method gets only the
        // fallback outcome for them.
        FSharpOption<Nullable<Eto.Forms.HorizontalAlignment>> itemHorizontalAlignment = null;
        FSharpOption<Nullable<Eto.Forms.VerticalAlignment>> itemVerticalAlignment = null;
        scalars = Apply(View.pz.fio, View.qa.fip, itemHorizontalAlignment, Scalars.empty());
        scalars = Apply(View.qb.fiq, View.qc.fir, itemVerticalAlignment, scalars);
        var logoItem = Create<IStackLayoutItem>(StackLayoutItem.WidgetKey,
            Apply(View.qd.fis, View.qe.fit, flag, scalars),
            Children(View.qf.fiu, OptionModule.Map(View.qg.fiv, FSharpOption<WidgetBuilder<Types.Msg, IImageView>>.Some(logo))));
        var logoContent = Single(logoItem);

        // First title label
        FSharpOption<Eto.Forms.WrapMode> wrapMode = null;
        FSharpOption<Eto.Forms.TextAlignment> textAlignment = null;
        FSharpOption<Eto.Forms.HorizontalAlign> horizontalAlign = null;
        FSharpOption<Eto.Forms.VerticalAlign> verticalAlign = null;
        FSharpOption<WidgetBuilder<Types.Msg, IFont>> font = null;
        // This resets the Top value set for the header, so the labels get no vertical alignment
        // from it.
        verticalAlignment = null;
        scalars = Apply(View.qh.fiw, View.qi.fix, FSharpOption<string>.Some("Tech"), Scalars.empty());
        scalars = Apply(View.qj.fiy, View.qk.fiz, wrapMode, scalars);
        scalars = Apply(View.ql.fja, View.qm.fjb, textAlignment, scalars);
        scalars = Apply(View.qn.fjc, View.qo.fjd, horizontalAlign, scalars);
        scalars = Apply(View.qp.fje, View.qq.fjf, verticalAlignment, scalars);
        var techLabel = Create<ILabel>(Label.WidgetKey,
            Apply(View.qr.fjg, View.qs.fjh, verticalAlign, scalars),
            Children(View.qt.fji, OptionModule.Map(View.qu.fjj, font), OptionModule.Map(View.qv.fjk, cursor)));
        // The Load handler is given the model and stored in the boxed slot with numeric value 0.
        techLabel = AddScalar(techLabel, new ScalarAttribute(Control.Load.Key, new TechLabelLoadHandler2(model), 0ul));

        scalars = Apply(View.qx.fjl, View.qy.fjm, itemHorizontalAlignment, Scalars.empty());
        scalars = Apply(View.qz.fjn, View.ra.fjo, itemVerticalAlignment, scalars);
        var techItem = Create<IStackLayoutItem>(StackLayoutItem.WidgetKey,
            Apply(View.rb.fjp, View.rc.fjq, flag, scalars),
            Children(View.rd.fjr, OptionModule.Map(View.re.fjs, FSharpOption<WidgetBuilder<Types.Msg, ILabel>>.Some(techLabel))));
        var techContent = Single(techItem);

        // Second title label
        scalars = Apply(View.rf.fjt, View.rg.fju, FSharpOption<string>.Some("Mine"), Scalars.empty());
        scalars = Apply(View.rh.fjv, View.ri.fjw, wrapMode, scalars);
        scalars = Apply(View.rj.fjx, View.rk.fjy, textAlignment, scalars);
        scalars = Apply(View.rl.fjz, View.rm.fka, horizontalAlign, scalars);
        scalars = Apply(View.rn.fkb, View.ro.fkc, verticalAlignment, scalars);
        var mineLabel = Create<ILabel>(Label.WidgetKey,
            Apply(View.rp.fkd, View.rq.fke, verticalAlign, scalars),
            Children(View.rr.fkf, OptionModule.Map(View.rs.fkg, font), OptionModule.Map(View.rt.fkh, cursor)));
        mineLabel = AddScalar(mineLabel, new ScalarAttribute(Control.Load.Key, new MineLabelLoadHandler2(model), 0ul));
        // Only the second label gets an explicit text color, parsed from the hex string. The first
        // label keeps whatever default the control has.
        mineLabel = AddScalar(mineLabel, new ScalarAttribute(TextControl.TextColor.Key, Eto.Drawing.Color.Parse("#2937f0"), 0ul));

        scalars = Apply(View.rv.fki, View.rw.fkj, itemHorizontalAlignment, Scalars.empty());
        scalars = Apply(View.rx.fkk, View.ry.fkl, itemVerticalAlignment, scalars);
        var mineItem = Create<IStackLayoutItem>(StackLayoutItem.WidgetKey,
            Apply(View.rz.fkm, View.sa.fkn, flag, scalars),
            Children(View.sb.fko, OptionModule.Map(View.sc.fkp, FSharpOption<WidgetBuilder<Types.Msg, ILabel>>.Some(mineLabel))));
        var mineContent = Single(mineItem);

        // Builds the header row from the logo, the first label and the second label, which are
        // joined into one content before Fill.
        var header = Fill(headerBuilder, Combine(logoContent, Combine(techContent, mineContent)));
        // Padding is added after Fill, so it goes onto the header's own scalar list.
        header = AddScalar(header, new ScalarAttribute(Panel.Padding.Key, new Eto.Drawing.Padding(20, 0), 0ul));

        scalars = Apply(View.sd.fkq, View.se.fkr, itemHorizontalAlignment, Scalars.empty());
        scalars = Apply(View.sf.fks, View.sg.fkt, itemVerticalAlignment, scalars);
        var headerItem = Create<IStackLayoutItem>(StackLayoutItem.WidgetKey,
            Apply(View.sh.fku, View.si.fkv, flag, scalars),
            Children(View.sj.fkw, OptionModule.Map(View.sk.fkx, FSharpOption<WidgetBuilder<Types.Msg, IStackLayout>>.Some(header))));
        var headerContent = Single(headerItem);

        // Account entries
        var loginContent = Helper.coreClient.Model.ddo != null
            ? exy(model, null)
            : new Content<Types.Msg>(WidgetArray.Empty);

        // The last argument is true only when model.fvl equals the Downloads url under F# generic
        // equality.
        var downloadsContent = Single(BuildIconItem(Shared.Icon.Download, "Downloads", Urls.Global.Url.Downloads, model.fvl.Equals(Urls.Global.Url.Downloads, LanguagePrimitives.GenericEqualityComparer)));

        // Spacer pushing settings to the bottom
        spacing = null;
        horizontalAlignment = null;
        orientation = FSharpOption<Eto.Forms.Orientation>.Some(Eto.Forms.Orientation.Vertical);
        verticalAlignment = null;
        scalars = Apply(View.sl.fky, View.sm.fkz, orientation, Scalars.empty());
        scalars = Apply(View.sn.fla, View.so.flb, spacing, scalars);
        scalars = Apply(View.sp.flc, View.sq.fld, horizontalAlignment, scalars);
        scalars = Apply(View.sr.fle, View.ss.flf, verticalAlignment, scalars);
        var spacerBuilder = new CollectionBuilder<Types.Msg, IStackLayout, IControl>(StackLayout.WidgetKey, Apply(View.st.flg, View.su.flh, flag, scalars), StackLayout.Items);
        var spacer = Fill(spacerBuilder, new Content<Types.Msg>(WidgetArray.Empty));

        scalars = Apply(View.sv.fli, View.sw.flj, itemHorizontalAlignment, Scalars.empty());
        scalars = Apply(View.sx.flk, View.sy.fll, itemVerticalAlignment, scalars);
        var spacerItem = Create<IStackLayoutItem>(StackLayoutItem.WidgetKey,
            Apply(View.sz.flm, View.ta.fln, flag, scalars),
            Children(View.tb.flo, OptionModule.Map(View.tc.flp, FSharpOption<WidgetBuilder<Types.Msg, IStackLayout>>.Some(spacer))));
        // Expand is set through the numeric slot with value 1. The item can then take up the
        // leftover height between the downloads entry and the settings entry.
        spacerItem = AddScalar(spacerItem, new ScalarAttribute(StackLayoutItem.Expand.Key, null, 1ul));
        var spacerContent = Single(spacerItem);

        // Marked as selected in the same way as Downloads, but compared against the Settings url.
        var settingsContent = Single(BuildIconItem(Shared.Icon.Settings, "Settings", Urls.Global.Url.Settings, model.fvl.Equals(Urls.Global.Url.Settings, LanguagePrimitives.GenericEqualityComparer)));

        // Builds the sidebar order: header, the optional login entries, downloads, spacer,
        // settings.
        var sidebarItems = Combine(headerContent, Combine(loginContent, Combine(downloadsContent, Combine(spacerContent, settingsContent))));
        var sidebar = Fill(sidebarBuilder, sidebarItems);
        sidebar = AddScalar(sidebar, new ScalarAttribute(Panel.Padding.Key, new Eto.Drawing.Padding(0, 20), 0ul));

        // Splitter holding the sidebar and the page content
        var panel1 = FSharpOption<WidgetBuilder<Types.Msg, IStackLayout>>.Some(sidebar);
        var panel2 = FSharpOption<WidgetBuilder<Types.Msg, IScrollable>>.Some(content);
        orientation = null;
        // Marks the first panel, the sidebar, as the splitter's fixed panel.
        var fixedPanel = FSharpOption<Eto.Forms.SplitterFixedPanel>.Some(Eto.Forms.SplitterFixedPanel.Panel1);
        FSharpOption<int> position = null;
        FSharpOption<double> relativePosition = null;
        FSharpOption<int> firstSize = null;
        // Of the three size options, only this one has a value (250). It goes through the setter
        // pair applied fifth below.
        FSharpOption<int> secondSize = FSharpOption<int>.Some(250);
        FSharpOption<int> thirdSize = null;
        FSharpOption<FSharpFunc<int, FSharpFunc<EventArgs, Types.Msg>>> positionChanged = null;
        FSharpOption<FSharpFunc<Eto.Forms.Splitter, FSharpFunc<Eto.Forms.SplitterPositionChangingEventArgs, Types.Msg>>> positionChanging = null;
        FSharpOption<FSharpFunc<Eto.Forms.Splitter, FSharpFunc<EventArgs, Types.Msg>>> firstEvent = null;
        FSharpOption<FSharpFunc<Eto.Forms.Splitter, FSharpFunc<EventArgs, Types.Msg>>> secondEvent = null;

        scalars = Apply(View.td.flq, View.te.flr, orientation, Scalars.empty());
        scalars = Apply(View.tf.fls, View.tg.flt, fixedPanel, scalars);
        scalars = Apply(View.th.flu, View.ti.flv, relativePosition, scalars);
        scalars = Apply(View.tj.flw, View.tk.flx, firstSize, scalars);
        scalars = Apply(View.tl.fly, View.tm.flz, secondSize, scalars);
        scalars = Apply(View.tn.fma, View.to.fmb, thirdSize, scalars);
        scalars = Apply(View.tp.fmc, View.tr.fmd, positionChanging, scalars);
        scalars = Apply(View.ts.fme, View.tu.fmf, firstEvent, scalars);
        scalars = Apply(View.tv.fmg, View.tx.fmh, secondEvent, scalars);

        // The position and its change handler are held in one value-with-event pair. Both are None
        // here, so no position is set and no message is sent.
        var positionEvent = new ValueEventData<int, EventArgs>(position, OptionModule.Map(View.ty.fmi, positionChanged));
        var splitter = Create<ISplitter>(Splitter.WidgetKey,
            Scalars.add(ref scalars, new ScalarAttribute(Splitter.PositionWithEvent.Key, positionEvent, 0ul)),
            Children(View.tz.fmj, OptionModule.Map(View.ua.fmk, panel1), OptionModule.Map(View.ub.fml, panel2), OptionModule.Map(View.uc.fmm, cursor)));
        // Reuses the splitter's key and attributes unchanged, so only the marker type of the
        // builder becomes IControl.
        return new WidgetBuilder<Types.Msg, IControl>(splitter.Key, splitter.Attributes);
    }
}
