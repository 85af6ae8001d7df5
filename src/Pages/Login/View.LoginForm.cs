/*
 * Builds the sign-in screen as Fabulous.Eto content. Each control starts as an immutable widget
 * builder, gains scalar attributes one at a time, is wrapped in a stack layout item and is
 * compiled into a one-widget Content. BuildLoginView picks which optional sections appear from the
 * model's login type and disables input once the model is launched. It routes user input through
 * handlers that map into the caller's message type with msgMap. The sections are joined last, so
 * they stack top to bottom in a fixed order.
 */
using System;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Library.Eto;
using Microsoft.FSharp.Core;
using static Pages.Login.Types;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using AttributesBundle = System.ValueTuple<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>>;

namespace Pages.Login
{
    using Msg = Types.Msg;

    public static partial class View
    {
        /// <summary>
        /// Returns the whole form as one Content. The type parameter a is the caller's message
        /// type, reached from Msg through msgMap, so the view can be embedded in a parent. unitVar
        /// is only passed on to the section builders.
        /// </summary>
        internal static Content<a> BuildLoginView<a>(Types.Model model, FSharpFunc<Types.Msg, a> msgMap, Unit unitVar)
        {
            // A scalar's value rides in the boxed slot here, with 0 in the numeric slot.
            WidgetBuilder<a, ILabel> titleLabel = WithScalar(NewWidget<a, ILabel>(Fabulous.Eto.Label.WidgetKey), new ScalarAttribute(TextControl.Text.Key, "Sign In", 0ul));
            Content<a> titleContent = StackItem(titleLabel);

            Eto.Drawing.Image logo = Eto.Drawing.Bitmap.FromResource("UILibrary.Eto.Resources.Images.AlbeVexLogo500.png", (System.Reflection.Assembly)null);
            WidgetBuilder<a, IImageView> logoView = WithScalar(NewWidget<a, IImageView>(ImageView.WidgetKey), new ScalarAttribute(ImageView.Image.Key, logo, 0ul));
            // Sizes go in the numeric slot with a null boxed value, so this sets 80 for the width
            // and the next line sets 80 for the height.
            logoView = WithScalar(logoView, new ScalarAttribute(Control.Width.Key, null, 80ul));
            logoView = WithScalar(logoView, new ScalarAttribute(Control.Height.Key, null, 80ul));
            Content<a> logoContent = StackItem(logoView);

            WidgetBuilder<a, ILabel> emailLabel = WithScalar(NewWidget<a, ILabel>(Fabulous.Eto.Label.WidgetKey), new ScalarAttribute(TextControl.Text.Key, "Email", 0ul));
            Content<a> emailLabelContent = StackItem(emailLabel);

            FSharpFunc<string, FSharpFunc<EventArgs, a>> emailChanged = new EmailChangedHandler<a>(msgMap);
            WidgetBuilder<a, ITextBox> emailBox = NewWidget<a, ITextBox>(Fabulous.Eto.TextBox.WidgetKey);
            // The box is enabled only while model.Launched is false. No handler is attached for
            // enabled changes.
            emailBox = WithScalar(emailBox, new ScalarAttribute(Control.EnabledWithEvent.Key, new ValueEventData<bool, EventArgs>(FSharpOption<bool>.Some(!model.Launched), null), 0ul));
            // No text value is set, only the change handler. BoxHandler widens the handler's
            // result to object, which the attribute expects.
            emailBox = WithScalar(emailBox, new ScalarAttribute(TextControl.TextWithEvent.Key, new ValueEventData<string, EventArgs>(null, FSharpOption<FSharpFunc<string, FSharpFunc<EventArgs, object>>>.Some(BoxHandler(emailChanged))), 0ul));
            emailBox = WithScalar(emailBox, new ScalarAttribute(Control.Width.Key, null, 300ul));
            Content<a> emailBoxContent = StackItem(emailBox);

            Content<a> login;

            // Register and Login both get the password section, and any other login type gets an
            // empty Content that adds no widgets. For example, Register yields the password view
            // plus the password form below, while Login yields the password view and, further
            // down, the forgot-password content.
            if (model.TypeOfLogin.Equals(LoginType.Register) || model.TypeOfLogin.Equals(LoginType.Login))
            {
                login = BuildPasswordView<a>(model, msgMap, unitVar);
            }
            else
            {
                login = new Content<a>(MutStackArray1.T<Widget>.Empty);
            }

            Content<a> register;

            if (model.TypeOfLogin.Equals(LoginType.Register))
            {
                register = BuildPasswordForm<a>(model, msgMap, unitVar);
            }
            else
            {
                register = new Content<a>(MutStackArray1.T<Widget>.Empty);
            }

            bool notLaunched = !model.Launched;
            FSharpFunc<Eto.Forms.Button, FSharpFunc<EventArgs, a>> signInClicked = new SignInClickHandler<a>(msgMap);
            WidgetBuilder<a, IButton> button1 = WithScalar(NewWidget<a, IButton>(Fabulous.Eto.Button.WidgetKey), new ScalarAttribute(TextControl.Text.Key, "Sign In", 0ul));
            // The click handler is boxed the same way as the email handler, so a click produces a
            // message of type a through msgMap.
            button1 = WithScalar(button1, new ScalarAttribute(Fabulous.Eto.Button.Click.Key, BoxHandler(signInClicked), 0ul));
            button1 = WithScalar(button1, new ScalarAttribute(Control.BackgroundColor.Key, Helper.currentTheme.AccentColor, 0ul));
            button1 = WithScalar(button1, new ScalarAttribute(Control.EnabledWithEvent.Key, new ValueEventData<bool, EventArgs>(FSharpOption<bool>.Some(!model.Launched), null), 0ul));
            button1 = WithScalar(button1, new ScalarAttribute(Fabulous.Eto.Button.Width.Key, null, 300ul));
            button1 = WithScalar(button1, new ScalarAttribute(Fabulous.Eto.Button.Height.Key, null, 40ul));
            WidgetBuilder<a, IButton> parameter = button1;

            // The white text colour is added on every device type except Linux, where the button
            // keeps its default text colour.
            if (Helper.coreClient.Model.ddl.DeviceType == Shared.DeviceType.Linux)
            {
                button1 = parameter;
            }
            else
            {
                button1 = WithScalar(parameter, new ScalarAttribute(TextControl.TextColor.Key, Eto.Drawing.Colors.White, 0ul));
            }

            Content<a> signInContent;

            if (notLaunched)
            {
                signInContent = StackItem(button1);
            }
            else
            {
                signInContent = StackItem(button1);
            }

            Content<a> forgotPasswordLabel;

            // Only the Login type shows the forgot-password content; every other type contributes
            // an empty Content.
            if (model.TypeOfLogin.Equals(LoginType.Login))
            {
                forgotPasswordLabel = CreateLoginContent<a>(msgMap, unitVar);
            }
            else
            {
                forgotPasswordLabel = new Content<a>(MutStackArray1.T<Widget>.Empty);
            }

            // The sections are joined from the bottom up, each earlier section placed ahead of
            // everything built so far. widgets is a reused local because combineMut takes its
            // first argument by ref.
            MutStackArray1.T<Widget> widgets = signInContent.Widgets;
            Content<a> content9 = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, forgotPasswordLabel.Widgets));

            widgets = register.Widgets;
            Content<a> content10 = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, content9.Widgets));

            widgets = login.Widgets;
            Content<a> content11 = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, content10.Widgets));

            widgets = emailBoxContent.Widgets;
            Content<a> content12 = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, content11.Widgets));

            widgets = emailLabelContent.Widgets;
            Content<a> content13 = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, content12.Widgets));

            widgets = logoContent.Widgets;
            Content<a> content14 = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, content13.Widgets));

            widgets = titleContent.Widgets;
            // The final order is title, logo, email label, email box, password section, register
            // form, sign-in button, forgot-password content, with empty sections adding nothing.
            Content<a> result = new Content<a>(MutStackArray1.combineMut<Widget>(ref widgets, content14.Widgets));
            return result;
        }

        private static WidgetBuilder<a, T> NewWidget<a, T>(int widgetKey)
        {
            // A fresh builder carries no scalars, an empty widget-attribute array and no
            // collection attributes.
            return new WidgetBuilder<a, T>(widgetKey, new AttributesBundle(Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(Array.Empty<WidgetAttribute>()), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
        }

        private static WidgetBuilder<a, T> WithScalar<a, T>(WidgetBuilder<a, T> builder, ScalarAttribute attribute)
        {
            AttributesBundle attributes = builder.Attributes;
            Scalars scalars = attributes.Item1;
            // Builders are not changed in place. The bundle is copied with the added scalar while
            // the widget and collection attributes stay as they were, so callers must keep the
            // returned builder.
            return new WidgetBuilder<a, T>(builder.Key, new AttributesBundle(Scalars.add(ref scalars, attribute), attributes.Item2, attributes.Item3));
        }

        private static Content<a> StackItem<a, T>(WidgetBuilder<a, T> control)
        {
            // The control is compiled first and then stored as the item's Control widget
            // attribute. The item itself is compiled into a Content holding exactly one widget.
            WidgetAttribute controlAttribute = new WidgetAttribute(Fabulous.Eto.StackLayoutItem.Control.Key, control.Compile());
            WidgetBuilder<a, IStackLayoutItem> item = new WidgetBuilder<a, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey, new AttributesBundle(Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { controlAttribute }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            return new Content<a>(MutStackArray1.T<Widget>.NewOne(item.Compile()));
        }

        private static FSharpFunc<TValue, FSharpFunc<TArgs, object>> BoxHandler<TValue, TArgs, a>(FSharpFunc<TValue, FSharpFunc<TArgs, a>> handler)
        {
            // Adapts a curried handler returning a into a two-argument one returning object. It
            // applies the value and then the event args, so the result of type a is boxed.
            return FuncConvert.FromFunc<TValue, TArgs, object>((value, args) => handler.Invoke(value).Invoke(args));
        }
    }
}
