/*
 * Builds the password-confirmation part of the login form as two stacked widgets: a caption
 * reading "Password again" and a password box fed by the model. Each widget's scalar attributes
 * are collected by passing an optional value through paired set and unset functions. Widget
 * attributes are gathered from option arrays, and each builder is wrapped as a stack layout item
 * and compiled into a widget. The password box also gets an enabled flag, text bound to the model
 * with a change handler, and a width. The two compiled widgets are joined in order, caption first.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Attrs = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using AttrsFn = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;

namespace Pages.Login {

public static partial class View {
  /// <summary>
  /// Reads only model.LoginEnabled and model.PasswordConfirm, and routes messages from the text box
  /// through msgMap so they come out as the caller's TMsg.
  /// </summary>
  [DebuggerNonUserCode]
  internal static Content<TMsg> BuildPasswordForm<TMsg>(Types.Model model,
                                                        FSharpFunc<Types.Msg, TMsg> msgMap,
                                                        Unit unitVar) {
    // Runs whenSome on the value if it is Some, otherwise runs whenNone, and applies the chosen
    // function to the attribute list. Every optional slot below therefore goes through exactly one
    // of its two functions, even when left as None.
    static Attrs ApplyOptional<T>(AttrsFn whenNone, FSharpFunc<T, AttrsFn> whenSome, FSharpOption<T> value, Attrs attributes) =>
      OptionModule.DefaultValue(whenNone, OptionModule.Map(whenSome, value)).Invoke(attributes);

    // Appends one scalar attribute and rebuilds the builder with the same key and unchanged widget
    // and collection attributes, since the builder's attribute triple is not edited in place.
    static WidgetBuilder<TMsg, IPasswordBox> AddAttribute(WidgetBuilder<TMsg, IPasswordBox> builder, ScalarAttribute attribute) {
      var (scalars, widgets, collections) = builder.Attributes;
      return new WidgetBuilder<TMsg, IPasswordBox>(builder.Key, (Attrs.add(ref scalars, attribute), widgets, collections));
    }

    // Caption above the confirmation field
    Attrs labelAttrs = Attrs.empty();
    // Only the caption text is set; wrap and the alignment slots below stay None.
    labelAttrs = ApplyOptional(NoLabelTextAttr.Instance, LabelTextAttr.Instance, FSharpOption<string>.Some("Password again"), labelAttrs);
    labelAttrs = ApplyOptional(NoLabelWrapAttr.Instance, LabelWrapAttr.Instance, FSharpOption<Eto.Forms.WrapMode>.None, labelAttrs);
    labelAttrs = ApplyOptional(NoLabelTextAlignAttr.Instance, LabelTextAlignAttr.Instance, FSharpOption<Eto.Forms.TextAlignment>.None, labelAttrs);
    labelAttrs = ApplyOptional(NoLabelHorizontalAlignAttr.Instance, LabelHorizontalAlignAttr.Instance, FSharpOption<Eto.Forms.HorizontalAlign>.None, labelAttrs);
    labelAttrs = ApplyOptional(NoLabelVerticalAlignmentAttr.Instance, LabelVerticalAlignmentAttr.Instance, FSharpOption<Eto.Forms.VerticalAlignment>.None, labelAttrs);
    labelAttrs = ApplyOptional(NoLabelVerticalAlignAttr.Instance, LabelVerticalAlignAttr.Instance, FSharpOption<Eto.Forms.VerticalAlign>.None, labelAttrs);
    // Font and cursor are both passed as None before the chooser filters the array.
    var label = new WidgetBuilder<TMsg, ILabel>(
      Fabulous.Eto.Label.WidgetKey,
      (labelAttrs,
       FSharpValueOption<WidgetAttribute[]>.NewValueSome(
         ArrayModule.Choose(ChooseLabelItemAttrs.Instance,
                            new[] {
                              OptionModule.Map(LabelFontAttr<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, IFont>>.None),
                              OptionModule.Map(LabelCursorAttr<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, ICursor>>.None)
                            })),
       FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

    // Layout options for the stack item that holds the caption; all three are left unset.
    Attrs labelItemAttrs = Attrs.empty();
    labelItemAttrs = ApplyOptional(NoStackItemHorizontalAlignAttr.Instance, StackItemHorizontalAlignAttr.Instance, FSharpOption<Eto.Forms.HorizontalAlignment?>.None, labelItemAttrs);
    labelItemAttrs = ApplyOptional(NoStackItemVerticalAlignAttr.Instance, StackItemVerticalAlignAttr.Instance, FSharpOption<Eto.Forms.VerticalAlignment?>.None, labelItemAttrs);
    labelItemAttrs = ApplyOptional(NoStackItemExpandAttr.Instance, StackItemExpandAttr.Instance, FSharpOption<bool>.None, labelItemAttrs);
    var labelItem = new WidgetBuilder<TMsg, IStackLayoutItem>(
      Fabulous.Eto.StackLayoutItem.WidgetKey,
      (labelItemAttrs,
       FSharpValueOption<WidgetAttribute[]>.NewValueSome(
         ArrayModule.Choose(ChooseStackItemAttrs.Instance,
                            new[] {
                              OptionModule.Map(StackItemLabelAttr<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, ILabel>>.Some(label))
                            })),
       FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
    // Compile turns the item builder into a widget, wrapped as single-widget content so it can be
    // joined with the password item later.
    var labelContent = new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(labelItem.Compile()));

    // Confirmation password field
    Attrs passwordAttrs = Attrs.empty();
    // Text is left None here because it is added below through a separate attribute that also
    // carries a change event.
    passwordAttrs = ApplyOptional(NoPasswordTextAttr.Instance, PasswordTextAttr.Instance, FSharpOption<string>.None, passwordAttrs);
    passwordAttrs = ApplyOptional(NoPasswordReadOnlyAttr.Instance, PasswordReadOnlyAttr.Instance, FSharpOption<bool>.None, passwordAttrs);
    passwordAttrs = ApplyOptional(NoPasswordMaxLengthAttr.Instance, PasswordMaxLengthAttr.Instance, FSharpOption<int>.None, passwordAttrs);
    passwordAttrs = ApplyOptional(NoPasswordCharAttr.Instance, PasswordCharAttr.Instance, FSharpOption<char>.None, passwordAttrs);
    var passwordBox = new WidgetBuilder<TMsg, IPasswordBox>(
      Fabulous.Eto.PasswordBox.WidgetKey,
      (passwordAttrs,
       FSharpValueOption<WidgetAttribute[]>.NewValueSome(
         ArrayModule.Choose(ChoosePasswordAttrs.Instance,
                            new[] {
                              OptionModule.Map(PasswordFontAttr<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, IFont>>.None),
                              OptionModule.Map(PasswordCursorAttr<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, ICursor>>.None)
                            })),
       FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

    // The box is enabled exactly when login is not: with LoginEnabled true the box is disabled,
    // with it false the box is enabled. No enabled-changed handler is given, so toggling produces
    // no message.
    var enabled = new Fabulous.Eto.ValueEventData<bool, EventArgs>(
      FSharpOption<bool>.Some(!model.LoginEnabled),
      OptionModule.Map(EnabledChangedHandler<TMsg>.Instance, FSharpOption<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>>.None));
    // Enabled and text carry their data as an object with 0 in the numeric slot, unlike the width
    // below.
    passwordBox = AddAttribute(passwordBox, new ScalarAttribute(Fabulous.Eto.Control.EnabledWithEvent.Key, enabled, 0ul));

    // Wraps msgMap so that each edit yields a message already mapped into the caller's message
    // type.
    FSharpFunc<string, FSharpFunc<EventArgs, TMsg>> onTextChanged = new PasswordConfirmChangedHandler<TMsg>(msgMap);
    // Shows the current model.PasswordConfirm and attaches the handler through the text-changed
    // adapter, so what is displayed and what is reported both go through the model.
    var text = new Fabulous.Eto.ValueEventData<string, EventArgs>(
      FSharpOption<string>.Some(model.PasswordConfirm),
      OptionModule.Map(TextChangedEventAdapter<TMsg>.Instance, FSharpOption<FSharpFunc<string, FSharpFunc<EventArgs, TMsg>>>.Some(onTextChanged)));
    passwordBox = AddAttribute(passwordBox, new ScalarAttribute(Fabulous.Eto.TextControl.TextWithEvent.Key, text, 0ul));

    // The width travels in the numeric slot with no object, giving a fixed width of 300.
    passwordBox = AddAttribute(passwordBox, new ScalarAttribute(Fabulous.Eto.Control.Width.Key, null, 300ul));

    // The second stack item uses its own set of attribute functions, separate from the caption
    // item's, and again leaves all three unset.
    Attrs passwordItemAttrs = Attrs.empty();
    passwordItemAttrs = ApplyOptional(NoSecondStackItemHorizontalAlignAttr.Instance, SecondStackItemHorizontalAlignAttr.Instance, FSharpOption<Eto.Forms.HorizontalAlignment?>.None, passwordItemAttrs);
    passwordItemAttrs = ApplyOptional(NoSecondStackItemVerticalAlignAttr.Instance, SecondStackItemVerticalAlignAttr.Instance, FSharpOption<Eto.Forms.VerticalAlignment?>.None, passwordItemAttrs);
    passwordItemAttrs = ApplyOptional(NoSecondStackItemExpandAttr.Instance, SecondStackItemExpandAttr.Instance, FSharpOption<bool>.None, passwordItemAttrs);
    var passwordItem = new WidgetBuilder<TMsg, IStackLayoutItem>(
      Fabulous.Eto.StackLayoutItem.WidgetKey,
      (passwordItemAttrs,
       FSharpValueOption<WidgetAttribute[]>.NewValueSome(
         ArrayModule.Choose(ChooseSecondStackItemAttrs.Instance,
                            new[] {
                              OptionModule.Map(SecondStackItemPasswordAttr<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, IPasswordBox>>.Some(passwordBox))
                            })),
       FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
    var passwordContent = new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(passwordItem.Compile()));

    // Copied into a local because combineMut takes its first argument by reference; the result
    // keeps the caption before the password box.
    MutStackArray1.T<Widget> widgets = labelContent.Widgets;
    return new Content<TMsg>(MutStackArray1.combineMut(ref widgets, passwordContent.Widgets));
  }
}
}
