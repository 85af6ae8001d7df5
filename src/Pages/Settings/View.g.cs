namespace Pages.Settings
{
    using Eto.Forms;
    using Fabulous;
    using Fabulous.StackAllocatedCollections;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using System;
    using System.Diagnostics;
    using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class View
    {
        [DebuggerNonUserCode]
        internal static Content<TMsg> BuildWelcomeContent<TMsg>(Unit unitVar)
        {
            FSharpOption<string> text = FSharpOption<string>.Some("Welcome to AlbeVex");
            FSharpOption<WrapMode> wrap = null;
            FSharpOption<TextAlignment> textAlignment = null;
            FSharpOption<HorizontalAlign> horizontalAlign = null;
            FSharpOption<VerticalAlignment> verticalAlignment = null;
            FSharpOption<VerticalAlign> verticalAlign = null;
            FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IFont>> font = null;
            FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>> cursor = null;
            int labelKey = Fabulous.Eto.Label.WidgetKey;
            ScalarList scalars = ScalarList.empty();
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleTextUnchanged.Instance, OptionModule.Map<string, FSharpFunc<ScalarList, ScalarList>>(View.TitleTextSetter.Instance, text)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleWrapUnchanged.Instance, OptionModule.Map<WrapMode, FSharpFunc<ScalarList, ScalarList>>(View.TitleWrapSetter.Instance, wrap)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleTextAlignmentUnchanged.Instance, OptionModule.Map<TextAlignment, FSharpFunc<ScalarList, ScalarList>>(View.TitleTextAlignmentSetter.Instance, textAlignment)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleHorizontalAlignUnchanged.Instance, OptionModule.Map<HorizontalAlign, FSharpFunc<ScalarList, ScalarList>>(View.TitleHorizontalAlignSetter.Instance, horizontalAlign)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleVerticalAlignmentUnchanged.Instance, OptionModule.Map<VerticalAlignment, FSharpFunc<ScalarList, ScalarList>>(View.TitleVerticalAlignmentSetter.Instance, verticalAlignment)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleVerticalAlignUnchanged.Instance, OptionModule.Map<VerticalAlign, FSharpFunc<ScalarList, ScalarList>>(View.TitleVerticalAlignSetter.Instance, verticalAlign)).Invoke(scalars);
            FSharpOption<WidgetAttribute>[] labelWidgets = new FSharpOption<WidgetAttribute>[]
            {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.IFont>, WidgetAttribute>(View.TitleFontMapper<TMsg>.Instance, font),
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>, WidgetAttribute>(View.TitleCursorMapper<TMsg>.Instance, cursor)
            };
            WidgetBuilder<TMsg, Fabulous.Eto.ILabel> label = new WidgetBuilder<TMsg, Fabulous.Eto.ILabel>(labelKey, new ValueTuple<ScalarList, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(scalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(View.TitleAttributeFilter.Instance, labelWidgets)), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ILabel>> control = FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ILabel>>.Some(label);
            FSharpOption<HorizontalAlignment?> itemHorizontal = null;
            FSharpOption<VerticalAlignment?> itemVertical = null;
            FSharpOption<bool> itemFlag = null;
            int itemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
            scalars = ScalarList.empty();
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleItemHorizontalUnchanged.Instance, OptionModule.Map<HorizontalAlignment?, FSharpFunc<ScalarList, ScalarList>>(View.TitleItemHorizontalSetter.Instance, itemHorizontal)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleItemVerticalUnchanged.Instance, OptionModule.Map<VerticalAlignment?, FSharpFunc<ScalarList, ScalarList>>(View.TitleItemVerticalSetter.Instance, itemVertical)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.TitleItemFlagUnchanged.Instance, OptionModule.Map<bool, FSharpFunc<ScalarList, ScalarList>>(View.TitleItemFlagSetter.Instance, itemFlag)).Invoke(scalars);
            FSharpOption<WidgetAttribute>[] itemWidgets = new FSharpOption<WidgetAttribute>[]
            {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ILabel>, WidgetAttribute>(View.TitleItemControlMapper<TMsg>.Instance, control)
            };
            WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> item = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem>(itemKey, new ValueTuple<ScalarList, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(scalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(View.TitleItemAttributeFilter.Instance, itemWidgets)), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            Content<TMsg> content = new Content<TMsg>(MutStackArray1.T<Fabulous.Widget>.NewOne(item.Compile()));

            text = FSharpOption<string>.Some("We connect your devices so that you can use them from anywhere without needing advanced technical knowledge.\nTo get started, we'll have you confirm some information");
            wrap = null;
            textAlignment = null;
            horizontalAlign = null;
            verticalAlignment = null;
            verticalAlign = null;
            font = null;
            cursor = null;
            labelKey = Fabulous.Eto.Label.WidgetKey;
            scalars = ScalarList.empty();
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionTextUnchanged.Instance, OptionModule.Map<string, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionTextSetter.Instance, text)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionWrapUnchanged.Instance, OptionModule.Map<WrapMode, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionWrapSetter.Instance, wrap)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionTextAlignmentUnchanged.Instance, OptionModule.Map<TextAlignment, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionTextAlignmentSetter.Instance, textAlignment)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionHorizontalAlignUnchanged.Instance, OptionModule.Map<HorizontalAlign, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionHorizontalAlignSetter.Instance, horizontalAlign)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionVerticalAlignmentUnchanged.Instance, OptionModule.Map<VerticalAlignment, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionVerticalAlignmentSetter.Instance, verticalAlignment)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionVerticalAlignUnchanged.Instance, OptionModule.Map<VerticalAlign, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionVerticalAlignSetter.Instance, verticalAlign)).Invoke(scalars);
            labelWidgets = new FSharpOption<WidgetAttribute>[]
            {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.IFont>, WidgetAttribute>(View.DescriptionFontMapper<TMsg>.Instance, font),
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>, WidgetAttribute>(View.DescriptionCursorMapper<TMsg>.Instance, cursor)
            };
            label = new WidgetBuilder<TMsg, Fabulous.Eto.ILabel>(labelKey, new ValueTuple<ScalarList, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(scalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(View.DescriptionAttributeFilter.Instance, labelWidgets)), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            control = FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ILabel>>.Some(label);
            itemHorizontal = null;
            itemVertical = null;
            itemFlag = null;
            itemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
            scalars = ScalarList.empty();
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionItemHorizontalUnchanged.Instance, OptionModule.Map<HorizontalAlignment?, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionItemHorizontalSetter.Instance, itemHorizontal)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionItemVerticalUnchanged.Instance, OptionModule.Map<VerticalAlignment?, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionItemVerticalSetter.Instance, itemVertical)).Invoke(scalars);
            scalars = OptionModule.DefaultValue<FSharpFunc<ScalarList, ScalarList>>(View.DescriptionItemFlagUnchanged.Instance, OptionModule.Map<bool, FSharpFunc<ScalarList, ScalarList>>(View.DescriptionItemFlagSetter.Instance, itemFlag)).Invoke(scalars);
            itemWidgets = new FSharpOption<WidgetAttribute>[]
            {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ILabel>, WidgetAttribute>(View.DescriptionItemControlMapper<TMsg>.Instance, control)
            };
            item = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem>(itemKey, new ValueTuple<ScalarList, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(scalars, FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(View.DescriptionItemAttributeFilter.Instance, itemWidgets)), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            Content<TMsg> descriptionContent = new Content<TMsg>(MutStackArray1.T<Fabulous.Widget>.NewOne(item.Compile()));

            MutStackArray1.T<Fabulous.Widget> widgets = content.Widgets;
            return new Content<TMsg>(MutStackArray1.combineMut<Fabulous.Widget>(ref widgets, descriptionContent.Widgets));
        }
    }
}
