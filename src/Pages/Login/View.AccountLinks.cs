/*
 * Builds the login page's account-link area as two stacked rows: a sign-up link and a
 * forgot-password link. Each row is built the same way: a LinkButton widget builder gets its
 * scalar attributes from option values, is wrapped as the content of a StackLayoutItem, and the
 * item is compiled into a one-widget Content. The two Contents are then merged in order, so the
 * sign-up row comes before the forgot-password row. Both click handlers get msgMap, so messages
 * from the links come out as the caller's msg type.
 */
using System;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Pages.Login.Types;
using Attrs = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Pages.Login
{
    public static partial class View
    {
        /// <summary>
        /// Runs the same builder steps twice and reuses its locals, reassigning every one of them
        /// before the second link so no setting carries over from the first.
        /// </summary>
        internal static Content<msg> CreateLoginContent<msg>(FSharpFunc<Msg, msg> msgMap, Unit unitVar)
        {
            // Only the text and click options are Some for each link; color, font and cursor stay
            // None and take their fallback paths below.
            FSharpOption<string> text = FSharpOption<string>.Some("Don't have an account? Sign up here.");
            FSharpOption<Eto.Drawing.Color> textColor = null;
            // Wraps msgMap so that clicking the sign-up link yields a message of the caller's msg
            // type.
            FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>> onClick = new SignUpClickHandler<msg>(msgMap);
            FSharpOption<FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>>> click = FSharpOption<FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>>>.Some(onClick);
            FSharpOption<WidgetBuilder<msg, IFont>> font = null;
            FSharpOption<WidgetBuilder<msg, ICursor>> cursor = null;
            int linkKey = Fabulous.Eto.LinkButton.WidgetKey;
            // For each option, Map runs the setter only when the option is Some; when it is None,
            // DefaultValue uses the fallback function instead. The chosen function then takes the
            // attribute list built so far and returns the extended list.
            Attrs scalars = OptionModule.DefaultValue(SignUpTextFallback.Instance, OptionModule.Map(SignUpTextSetter.Instance, text)).Invoke(Attrs.empty());
            scalars = OptionModule.DefaultValue(SignUpTextColorFallback.Instance, OptionModule.Map(SignUpTextColorSetter.Instance, textColor)).Invoke(scalars);
            // The builder tuple holds three parts: the scalar list after the click step, the
            // widget attributes that Choose keeps from the font and cursor options, and no
            // collection attributes.
            WidgetBuilder<msg, ILinkButton> link = new WidgetBuilder<msg, ILinkButton>(linkKey, (
                OptionModule.DefaultValue(SignUpClickFallback.Instance, OptionModule.Map(SignUpClickMapper<msg>.Instance, click)).Invoke(scalars),
                FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(SignUpAttributeFilter.Instance, new FSharpOption<WidgetAttribute>[] { OptionModule.Map(SignUpFontMapper<msg>.Instance, font), OptionModule.Map(SignUpCursorMapper<msg>.Instance, cursor) })),
                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // The link builder is wrapped as Some so the item's content mapper can attach it as a
            // widget attribute of the stack layout item.
            FSharpOption<WidgetBuilder<msg, ILinkButton>> content = FSharpOption<WidgetBuilder<msg, ILinkButton>>.Some(link);
            FSharpOption<Eto.Forms.HorizontalAlignment?> horizontalAlignment = null;
            FSharpOption<Eto.Forms.VerticalAlignment?> verticalAlignment = null;
            FSharpOption<bool> expand = null;
            int itemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
            // Restarts from Attrs.empty() so the link's text, color and click scalars do not end
            // up on the layout item.
            scalars = OptionModule.DefaultValue(SignUpHorizontalAlignFallback.Instance, OptionModule.Map(SignUpHorizontalAlignSetter.Instance, horizontalAlignment)).Invoke(Attrs.empty());
            scalars = OptionModule.DefaultValue(SignUpVerticalAlignFallback.Instance, OptionModule.Map(SignUpVerticalAlignSetter.Instance, verticalAlignment)).Invoke(scalars);
            WidgetBuilder<msg, IStackLayoutItem> item = new WidgetBuilder<msg, IStackLayoutItem>(itemKey, (
                OptionModule.DefaultValue(SignUpExpandFallback.Instance, OptionModule.Map(SignUpExpandSetter.Instance, expand)).Invoke(scalars),
                FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(SignUpItemFilter.Instance, new FSharpOption<WidgetAttribute>[] { OptionModule.Map(SignUpItemContentMapper<msg>.Instance, content) })),
                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            // Compiles the item into one widget and wraps it as a single-entry Content.
            Content<msg> signUpRow = new Content<msg>(MutStackArray1.T<Widget>.NewOne(item.Compile()));

            // From here the first link's steps repeat with the forgot-password text, handler and
            // their own setter, fallback and mapper instances.
            text = FSharpOption<string>.Some("Forgot Password?");
            textColor = null;
            onClick = new ForgotPasswordClickHandler<msg>(msgMap);
            click = FSharpOption<FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>>>.Some(onClick);
            font = null;
            cursor = null;
            linkKey = Fabulous.Eto.LinkButton.WidgetKey;
            // Starts again from an empty list so none of the sign-up link's scalars reach this
            // link.
            scalars = OptionModule.DefaultValue(ForgotTextFallback.Instance, OptionModule.Map(ForgotTextSetter.Instance, text)).Invoke(Attrs.empty());
            scalars = OptionModule.DefaultValue(ForgotTextColorFallback.Instance, OptionModule.Map(ForgotTextColorSetter.Instance, textColor)).Invoke(scalars);
            link = new WidgetBuilder<msg, ILinkButton>(linkKey, (
                OptionModule.DefaultValue(ForgotClickFallback.Instance, OptionModule.Map(ForgotClickMapper<msg>.Instance, click)).Invoke(scalars),
                FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(ForgotAttributeFilter.Instance, new FSharpOption<WidgetAttribute>[] { OptionModule.Map(ForgotFontMapper<msg>.Instance, font), OptionModule.Map(ForgotCursorMapper<msg>.Instance, cursor) })),
                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            content = FSharpOption<WidgetBuilder<msg, ILinkButton>>.Some(link);
            horizontalAlignment = null;
            verticalAlignment = null;
            expand = null;
            itemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
            // Clears the list again before the item step, for the same reason as the first item.
            scalars = OptionModule.DefaultValue(ForgotHorizontalAlignFallback.Instance, OptionModule.Map(ForgotHorizontalAlignSetter.Instance, horizontalAlignment)).Invoke(Attrs.empty());
            scalars = OptionModule.DefaultValue(ForgotVerticalAlignFallback.Instance, OptionModule.Map(ForgotVerticalAlignSetter.Instance, verticalAlignment)).Invoke(scalars);
            item = new WidgetBuilder<msg, IStackLayoutItem>(itemKey, (
                OptionModule.DefaultValue(ForgotExpandFallback.Instance, OptionModule.Map(ForgotExpandSetter.Instance, expand)).Invoke(scalars),
                FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(ForgotItemFilter.Instance, new FSharpOption<WidgetAttribute>[] { OptionModule.Map(ForgotItemContentMapper<msg>.Instance, content) })),
                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            Content<msg> forgotPasswordRow = new Content<msg>(MutStackArray1.T<Widget>.NewOne(item.Compile()));

            // The widgets are copied into a local because combineMut needs a ref argument. Passing
            // it first keeps the sign-up row ahead of the forgot-password row.
            MutStackArray1.T<Widget> widgets = signUpRow.Widgets;
            return new Content<msg>(MutStackArray1.combineMut(ref widgets, forgotPasswordRow.Widgets));
        }
    }
}
