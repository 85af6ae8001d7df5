/*
 * Builds the login page's password row as Fabulous.Eto widget builders: a "Password" label and a
 * password box, each wrapped in a stack layout item. Every optional setting starts as an F# option
 * and is folded into a scalar attribute list, with the default function used when the option is
 * None. After its optional settings, the password box gets three more attributes (Enabled from
 * `model.disableControls`, a text-changed handler built from `msgMap`, and width 300), each added
 * by rebuilding the builder. Both items are compiled and joined into one `Content`, label first.
 */
using System;
using Fabulous;
using Fabulous.Eto;
using Eto.Forms;
using Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Fabulous.StackAllocatedCollections;
using Attrs = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using AttrsFn = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using BuilderAttrs = System.ValueTuple<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>>;

namespace Pages.Login
{
    public static partial class View
    {
        /// <summary>
        /// Returns two compiled stack layout items, label then password box. `unitVar` is not read.
        /// `model` is read only for `disableControls`, and `msgMap` only goes to the text-changed
        /// handler.
        /// </summary>
        internal static Content<TMsg> BuildPasswordView<TMsg>(Types.Model model, FSharpFunc<Types.Msg, TMsg> msgMap, Unit unitVar)
        {
            // "Password" label
            FSharpOption<string> labelText = FSharpOption<string>.Some("Password");
            // In F#, a null `FSharpOption` is None. So these label settings are unset, and in the
            // chain below each one falls through to its default function.
            FSharpOption<WrapMode> wrap = null;
            FSharpOption<TextAlignment> textAlignment = null;
            FSharpOption<HorizontalAlign> horizontalAlign = null;
            FSharpOption<VerticalAlignment> verticalAlignment = null;
            FSharpOption<VerticalAlign> verticalAlign = null;
            FSharpOption<WidgetBuilder<TMsg, IFont>> font = null;
            FSharpOption<WidgetBuilder<TMsg, ICursor>> cursor = null;

            Attrs labelAttrs = Attrs.empty();
            // Each line uses the same pattern. `Map` turns a Some value into an attribute-adding
            // function, `DefaultValue` picks the default function when the option is None, and
            // `Invoke` applies the chosen function to the list so far. Here `labelText` is
            // Some("Password"), so `PasswordMapFn` is used and `PasswordAttrFn` is not.
            labelAttrs = OptionModule.DefaultValue<AttrsFn>(PasswordAttrFn.Instance, OptionModule.Map<string, AttrsFn>(PasswordMapFn.Instance, labelText)).Invoke(labelAttrs);
            labelAttrs = OptionModule.DefaultValue<AttrsFn>(WrapModeDefaultFn.Instance, OptionModule.Map<WrapMode, AttrsFn>(WrapModeMapFn.Instance, wrap)).Invoke(labelAttrs);
            labelAttrs = OptionModule.DefaultValue<AttrsFn>(TextAlignDefaultFn.Instance, OptionModule.Map<TextAlignment, AttrsFn>(TextAlignMapFn.Instance, textAlignment)).Invoke(labelAttrs);
            labelAttrs = OptionModule.DefaultValue<AttrsFn>(HorizAlignDefaultFn.Instance, OptionModule.Map<HorizontalAlign, AttrsFn>(HorizAlignMapFn.Instance, horizontalAlign)).Invoke(labelAttrs);
            labelAttrs = OptionModule.DefaultValue<AttrsFn>(VertAlignDefaultFn.Instance, OptionModule.Map<VerticalAlignment, AttrsFn>(VertAlignMapFn.Instance, verticalAlignment)).Invoke(labelAttrs);
            labelAttrs = OptionModule.DefaultValue<AttrsFn>(VertAlignOptDefaultFn.Instance, OptionModule.Map<VerticalAlign, AttrsFn>(VertAlignOptMapFn.Instance, verticalAlign)).Invoke(labelAttrs);

            // The builder holds the widget key, the scalar list, and an array of widget
            // attributes. There is no collection attribute, so that slot is ValueNone.
            var label = new WidgetBuilder<TMsg, ILabel>(
                Fabulous.Eto.Label.WidgetKey,
                new BuilderAttrs(
                    labelAttrs,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
                        ChooseFilterFn.Instance,
                        new FSharpOption<WidgetAttribute>[]
                        {
                            OptionModule.Map<WidgetBuilder<TMsg, IFont>, WidgetAttribute>(FontBuilderMapFn<TMsg>.Instance, font),
                            OptionModule.Map<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>(CursorBuilderMapFn<TMsg>.Instance, cursor)
                        })),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // Stack layout item holding the label
            FSharpOption<WidgetBuilder<TMsg, ILabel>> labelControl = FSharpOption<WidgetBuilder<TMsg, ILabel>>.Some(label);
            // These three stack-item settings are None, so they fall through to their default
            // functions.
            FSharpOption<HorizontalAlignment?> itemHorizontalAlignment = null;
            FSharpOption<VerticalAlignment?> itemVerticalAlignment = null;
            FSharpOption<bool> itemExpand = null;

            Attrs labelItemAttrs = Attrs.empty();
            labelItemAttrs = OptionModule.DefaultValue<AttrsFn>(HorizNullableDefaultFn.Instance, OptionModule.Map<HorizontalAlignment?, AttrsFn>(HorizNullableMapFn.Instance, itemHorizontalAlignment)).Invoke(labelItemAttrs);
            labelItemAttrs = OptionModule.DefaultValue<AttrsFn>(VertNullableDefaultFn.Instance, OptionModule.Map<VerticalAlignment?, AttrsFn>(VertNullableMapFn.Instance, itemVerticalAlignment)).Invoke(labelItemAttrs);
            labelItemAttrs = OptionModule.DefaultValue<AttrsFn>(BoolDefaultFn.Instance, OptionModule.Map<bool, AttrsFn>(BoolMapFn.Instance, itemExpand)).Invoke(labelItemAttrs);

            // The stack layout item carries the label as a widget attribute. This is how the label
            // is nested inside the item.
            var labelItem = new WidgetBuilder<TMsg, IStackLayoutItem>(
                Fabulous.Eto.StackLayoutItem.WidgetKey,
                new BuilderAttrs(
                    labelItemAttrs,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
                        ChooseFilterFn2.Instance,
                        new FSharpOption<WidgetAttribute>[]
                        {
                            OptionModule.Map<WidgetBuilder<TMsg, ILabel>, WidgetAttribute>(LabelBuilderMapFn<TMsg>.Instance, labelControl)
                        })),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // The item is compiled into a `Widget` and held as a one-element stack array. It is
            // joined with the password item at the end.
            var labelContent = new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(labelItem.Compile()));

            // Password box
            FSharpOption<string> passwordText = null;
            // The password box's own settings are all None here. Its text, enabled state and width
            // are added as separate attributes further down.
            FSharpOption<bool> passwordReadOnly = null;
            FSharpOption<int> maxLength = null;
            FSharpOption<char> passwordChar = null;
            // `font` and `cursor` are reset to None before being reused for the password box, so
            // the label's values cannot carry over.
            font = null;
            cursor = null;

            // The chain has the same shape as the label's, but with the password box's own mapping
            // and default functions.
            Attrs passwordAttrs = Attrs.empty();
            passwordAttrs = OptionModule.DefaultValue<AttrsFn>(PasswordTextDefaultFn.Instance, OptionModule.Map<string, AttrsFn>(PasswordTextMapFn.Instance, passwordText)).Invoke(passwordAttrs);
            passwordAttrs = OptionModule.DefaultValue<AttrsFn>(PasswordReadOnlyDefaultFn.Instance, OptionModule.Map<bool, AttrsFn>(PasswordReadOnlyMapFn.Instance, passwordReadOnly)).Invoke(passwordAttrs);
            passwordAttrs = OptionModule.DefaultValue<AttrsFn>(MaxLengthDefaultFn.Instance, OptionModule.Map<int, AttrsFn>(MaxLengthMapFn.Instance, maxLength)).Invoke(passwordAttrs);
            passwordAttrs = OptionModule.DefaultValue<AttrsFn>(PasswordCharDefaultFn.Instance, OptionModule.Map<char, AttrsFn>(PasswordCharMapFn.Instance, passwordChar)).Invoke(passwordAttrs);

            var passwordBox = new WidgetBuilder<TMsg, IPasswordBox>(
                Fabulous.Eto.PasswordBox.WidgetKey,
                new BuilderAttrs(
                    passwordAttrs,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
                        ChooseFilterFn3.Instance,
                        new FSharpOption<WidgetAttribute>[]
                        {
                            OptionModule.Map<WidgetBuilder<TMsg, IFont>, WidgetAttribute>(PasswordFontBuilderMapFn<TMsg>.Instance, font),
                            OptionModule.Map<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>(PasswordCursorBuilderMapFn<TMsg>.Instance, cursor)
                        })),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // Enabled unless the controls are disabled
            FSharpOption<bool> enabled = FSharpOption<bool>.Some(!model.disableControls);
            // No handler is given for enabled changes, so only the value is set. Mapping None
            // yields None for the event part.
            FSharpOption<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>> onEnabledChanged = null;
            var enabledData = new ValueEventData<bool, EventArgs>(
                enabled,
                OptionModule.Map<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<bool, FSharpFunc<EventArgs, object>>>(EnabledEventFn<TMsg>.Instance, onEnabledChanged));
            // The boxed `ValueEventData` goes in the object slot, and the numeric slot is 0.
            var enabledAttr = new ScalarAttribute(Fabulous.Eto.Control.EnabledWithEvent.Key, enabledData, 0ul);
            // The builder's attributes are a value tuple, so the scalar list is taken out,
            // extended through `Attrs.add` by ref, and a new builder is made with the same key.
            // The widget and collection parts are kept unchanged.
            var (enabledScalars, enabledWidgets, enabledCollections) = passwordBox.Attributes;
            passwordBox = new WidgetBuilder<TMsg, IPasswordBox>(passwordBox.Key, new BuilderAttrs(Attrs.add(ref enabledScalars, enabledAttr), enabledWidgets, enabledCollections));

            // Text changes are reported through msgMap
            FSharpOption<string> textValue = null;
            // The handler is built from `msgMap`. The view then uses it to report text changes as
            // the caller's `TMsg`.
            FSharpFunc<string, FSharpFunc<EventArgs, TMsg>> textChanged = new PasswordChangedHandler<TMsg>(msgMap);
            var onTextChanged = FSharpOption<FSharpFunc<string, FSharpFunc<EventArgs, TMsg>>>.Some(textChanged);
            // `textValue` is None, so the view does not set the box's text and only wires the
            // change event.
            var textData = new ValueEventData<string, EventArgs>(
                textValue,
                OptionModule.Map<FSharpFunc<string, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<string, FSharpFunc<EventArgs, object>>>(TextEventFn<TMsg>.Instance, onTextChanged));
            var textAttr = new ScalarAttribute(Fabulous.Eto.TextControl.TextWithEvent.Key, textData, 0ul);
            var (textScalars, textWidgets, textCollections) = passwordBox.Attributes;
            // The same extract, add and rebuild step is used as for Enabled. At this point the
            // scalar list ends with Enabled and then Text.
            passwordBox = new WidgetBuilder<TMsg, IPasswordBox>(passwordBox.Key, new BuilderAttrs(Attrs.add(ref textScalars, textAttr), textWidgets, textCollections));

            // The width of 300 goes in the attribute's numeric slot, and the object slot is null.
            var widthAttr = new ScalarAttribute(Fabulous.Eto.Control.Width.Key, null, 300ul);
            var (widthScalars, widthWidgets, widthCollections) = passwordBox.Attributes;
            // This is the last attribute added to the password box. It must come before
            // `passwordBox` is wrapped on the next line, or the wrapped builder would not include
            // it.
            passwordBox = new WidgetBuilder<TMsg, IPasswordBox>(passwordBox.Key, new BuilderAttrs(Attrs.add(ref widthScalars, widthAttr), widthWidgets, widthCollections));

            // Stack layout item holding the password box
            FSharpOption<WidgetBuilder<TMsg, IPasswordBox>> passwordControl = FSharpOption<WidgetBuilder<TMsg, IPasswordBox>>.Some(passwordBox);
            // The stack-item settings are set back to None for the second item. They still hold
            // the None values from the label item.
            itemHorizontalAlignment = null;
            itemVerticalAlignment = null;
            itemExpand = null;

            Attrs passwordItemAttrs = Attrs.empty();
            // The chain mirrors the label item's, using the stack-prefixed mapping and default
            // functions.
            passwordItemAttrs = OptionModule.DefaultValue<AttrsFn>(StackHorizNullableDefaultFn.Instance, OptionModule.Map<HorizontalAlignment?, AttrsFn>(StackHorizNullableMapFn.Instance, itemHorizontalAlignment)).Invoke(passwordItemAttrs);
            passwordItemAttrs = OptionModule.DefaultValue<AttrsFn>(StackVertNullableDefaultFn.Instance, OptionModule.Map<VerticalAlignment?, AttrsFn>(StackVertNullableMapFn.Instance, itemVerticalAlignment)).Invoke(passwordItemAttrs);
            passwordItemAttrs = OptionModule.DefaultValue<AttrsFn>(StackBoolDefaultFn.Instance, OptionModule.Map<bool, AttrsFn>(StackBoolMapFn.Instance, itemExpand)).Invoke(passwordItemAttrs);

            // The fully built password box is nested in this item as its single widget attribute.
            var passwordItem = new WidgetBuilder<TMsg, IStackLayoutItem>(
                Fabulous.Eto.StackLayoutItem.WidgetKey,
                new BuilderAttrs(
                    passwordItemAttrs,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
                        ChooseFilterFn4.Instance,
                        new FSharpOption<WidgetAttribute>[]
                        {
                            OptionModule.Map<WidgetBuilder<TMsg, IPasswordBox>, WidgetAttribute>(PasswordBuilderMapFn<TMsg>.Instance, passwordControl)
                        })),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // The password item is compiled and held as a one-element stack array, like the label.
            var passwordContent = new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(passwordItem.Compile()));

            // The label's widgets are copied to a local because `combineMut` takes its first
            // argument by ref.
            MutStackArray1.T<Widget> labelWidgets = labelContent.Widgets;
            // The combined array keeps the label item before the password item, so the label shows
            // first in the enclosing stack layout.
            return new Content<TMsg>(MutStackArray1.combineMut<Widget>(ref labelWidgets, passwordContent.Widgets));
        }
    }
}
