/*
 * Builds the settings view's selectable entry for one theme: an Eto radio button labelled with the
 * theme's upper-cased name, checked when the model's jct field equals that theme, and wired to a
 * handler built from msgMap and the theme. Each widget's scalar attributes are built by threading
 * one list through a series of optional-attribute transforms, and its child widgets come from an
 * array of options filtered down to the present ones. The radio button becomes the only child of a
 * stack layout item, and that item is compiled and returned as single-widget content.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarTransform = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetAttributes = Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>;
using WidgetCollections = Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>;

namespace Pages.Settings
{
    public static partial class View
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal static global::Fabulous.Content<TMsg> BuildThemeButton<TMsg>(Types.Model model, FSharpFunc<Types.Msg, TMsg> msgMap, global::WelsaRen.CoreTypes.Theme theme)
        {
            // The label is the theme's ToString upper-cased, so a value that prints as "Dark"
            // shows as "DARK".
            string text = theme.ToString().ToUpper();
            FSharpOption<string> textOption = FSharpOption<string>.Some(text);
            // The checked state comes from the model, so among buttons built for different themes
            // only the one matching jct is checked.
            bool isCurrentTheme = model.jct == theme;
            FSharpOption<bool> checkedOption = FSharpOption<bool>.Some(isCurrentTheme);
            // The handler holds both msgMap and the theme, so the message it produces can identify
            // which theme's button raised the event.
            FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>> onChecked = new ThemeCheckedHandler<TMsg>(msgMap, theme);
            FSharpOption<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>> onCheckedOption = FSharpOption<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>>.Some(onChecked);
            // A null FSharpOption is F# None, so the Option.map calls below yield None for these
            // inputs and their default transforms are used.
            FSharpOption<FSharpFunc<global::Eto.Forms.RadioButton, FSharpFunc<EventArgs, TMsg>>> onRadioEvent = null;
            FSharpOption<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IFont>> font = null;
            FSharpOption<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.ICursor>> cursor = null;

            int radioButtonKey = global::Fabulous.Eto.RadioButton.WidgetKey;
            ScalarList radioScalars = ScalarList.empty();
            // Option.defaultValue over Option.map yields the mapped transform when the option is
            // Some and the default otherwise; each call's result is invoked on the current list
            // and reassigned, so attributes accumulate in call order.
            radioScalars = OptionModule.DefaultValue<ScalarTransform>(
                TextAttributeTransform.Instance,
                OptionModule.Map<string, ScalarTransform>(TextAttributeMapper.Instance, textOption)).Invoke(radioScalars);
            // onRadioEvent is None here, so RadioClickTransform.Instance is the transform applied.
            radioScalars = OptionModule.DefaultValue<ScalarTransform>(
                RadioClickTransform.Instance,
                OptionModule.Map<FSharpFunc<global::Eto.Forms.RadioButton, FSharpFunc<EventArgs, TMsg>>, ScalarTransform>(RadioButtonMessageMapper<TMsg>.Instance, onRadioEvent)).Invoke(radioScalars);

            // The checked value and its change handler travel together as one ValueEventData under
            // the CheckedWithEvent attribute key.
            global::Fabulous.ScalarAttributeDefinitions.SimpleScalarAttributeDefinition<global::Fabulous.Eto.ValueEventData<bool, EventArgs>> checkedDefinition = global::Fabulous.Eto.RadioButton.CheckedWithEvent;
            // The handler's TMsg result type is mapped to object so it fits the attribute's
            // non-generic event data.
            global::Fabulous.Eto.ValueEventData<bool, EventArgs> checkedData = new global::Fabulous.Eto.ValueEventData<bool, EventArgs>(
                checkedOption,
                OptionModule.Map<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<bool, FSharpFunc<EventArgs, object>>>(CheckedEventDataMapper<TMsg>.Instance, onCheckedOption));

            // The checked attribute is added last, after the text and click transforms have
            // already run on radioScalars.
            global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IRadioButton> radioButton = new global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IRadioButton>(
                radioButtonKey,
                new ValueTuple<ScalarList, WidgetAttributes, WidgetCollections>(
                    ScalarList.@add(ref radioScalars, new global::Fabulous.ScalarAttribute(checkedDefinition.Key, checkedData, 0UL)),
                    WidgetAttributes.NewValueSome(
                        ArrayModule.Choose<FSharpOption<global::Fabulous.WidgetAttribute>, global::Fabulous.WidgetAttribute>(
                            OptionalAttributeFilter.Instance,
                            new FSharpOption<global::Fabulous.WidgetAttribute>[]
                            {
                                OptionModule.Map<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IFont>, global::Fabulous.WidgetAttribute>(FontWidgetMapper<TMsg>.Instance, font),
                                OptionModule.Map<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.ICursor>, global::Fabulous.WidgetAttribute>(CursorWidgetMapper<TMsg>.Instance, cursor)
                            })),
                    WidgetCollections.ValueNone));

            // Wrapping the radio button in Some lets it go through the same map-then-choose path
            // as the other optional children.
            FSharpOption<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IRadioButton>> content = FSharpOption<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IRadioButton>>.Some(radioButton);
            // Alignment and expand are all None, so the default transforms below are the ones
            // applied to the item's scalars.
            FSharpOption<Nullable<global::Eto.Forms.HorizontalAlignment>> horizontalAlignment = null;
            FSharpOption<Nullable<global::Eto.Forms.VerticalAlignment>> verticalAlignment = null;
            FSharpOption<bool> expand = null;

            int stackLayoutItemKey = global::Fabulous.Eto.StackLayoutItem.WidgetKey;
            ScalarList itemScalars = ScalarList.empty();
            // The same threading as for the radio button: each transform's result replaces
            // itemScalars before the next one runs.
            itemScalars = OptionModule.DefaultValue<ScalarTransform>(
                HorizontalAlignmentTransform.Instance,
                OptionModule.Map<Nullable<global::Eto.Forms.HorizontalAlignment>, ScalarTransform>(HorizontalAlignmentMapper.Instance, horizontalAlignment)).Invoke(itemScalars);
            itemScalars = OptionModule.DefaultValue<ScalarTransform>(
                VerticalAlignmentTransform.Instance,
                OptionModule.Map<Nullable<global::Eto.Forms.VerticalAlignment>, ScalarTransform>(VerticalAlignmentMapper.Instance, verticalAlignment)).Invoke(itemScalars);
            itemScalars = OptionModule.DefaultValue<ScalarTransform>(
                ExpandTransform.Instance,
                OptionModule.Map<bool, ScalarTransform>(ExpandAttributeMapper.Instance, expand)).Invoke(itemScalars);

            // The item's only child attribute is the radio button, mapped by ButtonWidgetMapper
            // and kept by the chooser because content is Some.
            global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IStackLayoutItem> stackLayoutItem = new global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IStackLayoutItem>(
                stackLayoutItemKey,
                new ValueTuple<ScalarList, WidgetAttributes, WidgetCollections>(
                    itemScalars,
                    WidgetAttributes.NewValueSome(
                        ArrayModule.Choose<FSharpOption<global::Fabulous.WidgetAttribute>, global::Fabulous.WidgetAttribute>(
                            OptionalAttributeChooser.Instance,
                            new FSharpOption<global::Fabulous.WidgetAttribute>[]
                            {
                                OptionModule.Map<global::Fabulous.WidgetBuilder<TMsg, global::Fabulous.Eto.IRadioButton>, global::Fabulous.WidgetAttribute>(ButtonWidgetMapper<TMsg>.Instance, content)
                            })),
                    WidgetCollections.ValueNone));

            // Compile turns the item builder into a Widget, and NewOne wraps it as exactly one
            // element of the returned content.
            return new global::Fabulous.Content<TMsg>(global::Fabulous.StackAllocatedCollections.MutStackArray1.T<global::Fabulous.Widget>.NewOne(stackLayoutItem.Compile()));
        }
    }
}
