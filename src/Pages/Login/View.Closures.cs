using System;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Pages.Login
{
    // The closures of the Login page's view (View.cs and the View.*.cs beside it): the handlers that turn the
    // controls' events into the page's messages, the radio choice (UnionRadioButtons), the
    // waiting pane (SigningInPane), the clock's painting (ClockPaintHandler), and for each
    // optional argument of a widget the fallback (None adds nothing) and the setter (Some adds the
    // attribute), the chooser of the given widget attributes and the mappers that make a child
    // widget an attribute.
    public static partial class View
    {
        /// <summary>
        /// One radio button per case of the union T, the one equal to current checked; checking
        /// one sends onCheck of its case.
        /// </summary>
        internal static Content<a> UnionRadioButtons<T, a>(Types.Model model, FSharpFunc<T, a> onCheck, T current)
        {
            UnionCaseInfo[] cases = FSharpType.GetUnionCases(typeof(T), null);
            var items = new Widget[cases.Length];
            for (int i = 0; i < cases.Length; i++)
            {
                var value = (T)FSharpValue.MakeUnion(cases[i], Array.Empty<object>(), null);
                var radio = new WidgetBuilder<a, IRadioButton>(Fabulous.Eto.RadioButton.WidgetKey, new ScalarAttribute(TextControl.Text.Key, cases[i].Name, 0ul))
                    .AddScalar(Fabulous.Eto.RadioButton.CheckedWithEvent.WithValue(new ValueEventData<bool, EventArgs>(
                        FSharpOption<bool>.Some(value.Equals(current)), FSharpOption<FSharpFunc<bool, FSharpFunc<EventArgs, object>>>.Some(new RadioChecked<T, a>(onCheck, value)))));
                items[i] = new WidgetBuilder<a, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                    (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(radio.Compile()) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone)).Compile();
            }
            return new Content<a>(items.Length == 1 ? WidgetArray.NewOne(items[0]) : WidgetArray.NewMany(((ushort)items.Length, items)));
        }

        /// <summary>Shown in place of the form while a sign-in waits for its answer.</summary>
        internal static Content<a> SigningInPane<a>(Unit unitVar)
        {
            var label = new WidgetBuilder<a, ILabel>(Fabulous.Eto.Label.WidgetKey, new ScalarAttribute(TextControl.Text.Key, "Signing in...", 0ul));
            return new Content<a>(WidgetArray.NewOne(new WidgetBuilder<a, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(label.Compile()) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone)).Compile()));
        }

        internal sealed class RadioChecked<T, a> : OptimizedClosures.FSharpFunc<bool, EventArgs, object>
        {
            public FSharpFunc<T, a> onCheck;
            public T value;

            internal RadioChecked(FSharpFunc<T, a> onCheck, T value)
            {
                this.onCheck = onCheck;
                this.value = value;
            }

            /// <summary>Only the button that became checked sends its case.</summary>
            public override object Invoke(bool isChecked, EventArgs args) => isChecked ? onCheck.Invoke(value) : null;
        }

        /// <summary>The server group chosen.</summary>
        internal sealed class ConnectionGroupChosen<a> : FSharpFunc<Types.ConnectionGroup, a>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal ConnectionGroupChosen(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override a Invoke(Types.ConnectionGroup group) => msgMap.Invoke(Types.Msg.NewSetConnectionGroup(group));
        }

        /// <summary>The login type chosen.</summary>
        internal sealed class LoginTypeChosen<a> : FSharpFunc<Types.LoginType, a>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal LoginTypeChosen(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override a Invoke(Types.LoginType loginType) => msgMap.Invoke(Types.Msg.NewSetLoginType(loginType));
        }

        /// <summary>The email typed.</summary>
        internal sealed class EmailChangedHandler<a> : OptimizedClosures.FSharpFunc<string, EventArgs, a>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal EmailChangedHandler(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override a Invoke(string text, EventArgs args) => msgMap.Invoke(Types.Msg.NewEmailChanged(text));
        }

        /// <summary>The password typed.</summary>
        internal sealed class PasswordChangedHandler<TMsg> : OptimizedClosures.FSharpFunc<string, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal PasswordChangedHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(string text, EventArgs args) => msgMap.Invoke(Types.Msg.NewPasswordChanged(text));
        }

        /// <summary>The password typed again (Register).</summary>
        internal sealed class PasswordConfirmChangedHandler<TMsg> : OptimizedClosures.FSharpFunc<string, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal PasswordConfirmChangedHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(string text, EventArgs args) => msgMap.Invoke(Types.Msg.NewPasswordConfirmChanged(text));
        }

        /// <summary>Sign In clicked.</summary>
        internal sealed class SignInClickHandler<a> : OptimizedClosures.FSharpFunc<Eto.Forms.Button, EventArgs, a>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal SignInClickHandler(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override a Invoke(Eto.Forms.Button button, EventArgs args) => msgMap.Invoke(Types.Msg.SignIn);
        }

        /// <summary>"Don't have an account? Sign up here." clicked.</summary>
        internal sealed class SignUpClickHandler<msg> : OptimizedClosures.FSharpFunc<Eto.Forms.LinkButton, EventArgs, msg>
        {
            public FSharpFunc<Types.Msg, msg> msgMap;

            internal SignUpClickHandler(FSharpFunc<Types.Msg, msg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override msg Invoke(Eto.Forms.LinkButton link, EventArgs args) => msgMap.Invoke(Types.Msg.SignUp);
        }

        /// <summary>"Forgot Password?" clicked.</summary>
        internal sealed class ForgotPasswordClickHandler<msg> : OptimizedClosures.FSharpFunc<Eto.Forms.LinkButton, EventArgs, msg>
        {
            public FSharpFunc<Types.Msg, msg> msgMap;

            internal ForgotPasswordClickHandler(FSharpFunc<Types.Msg, msg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override msg Invoke(Eto.Forms.LinkButton link, EventArgs args) => msgMap.Invoke(Types.Msg.ForgotPassword);
        }

        /// <summary>
        /// Paints the clock above the form: the time in the accent colour, pushTop lower on
        /// mobiles, and the date in the section below it. Sends no message.
        /// </summary>
        internal sealed class ClockPaintHandler<a> : OptimizedClosures.FSharpFunc<Eto.Forms.Drawable, Eto.Forms.PaintEventArgs, object>
        {
            public Types.Model model;
            public FSharpFunc<Types.Msg, a> msgMap;
            public float scaling;
            public float pushTop;
            public Eto.Drawing.SizeF clock_size;
            public float UI_SECTION_HEIGHT;

            internal ClockPaintHandler(Types.Model model, FSharpFunc<Types.Msg, a> msgMap, float scaling, float pushTop, Eto.Drawing.SizeF clock_size, float UI_SECTION_HEIGHT)
            {
                this.model = model;
                this.msgMap = msgMap;
                this.scaling = scaling;
                this.pushTop = pushTop;
                this.clock_size = clock_size;
                this.UI_SECTION_HEIGHT = UI_SECTION_HEIGHT;
            }

            public override object Invoke(Eto.Forms.Drawable drawable, Eto.Forms.PaintEventArgs e)
            {
                DateTime now = DateTime.Now;
                var timeFont = new Eto.Drawing.Font(Eto.Drawing.SystemFont.Bold, 48f * scaling);
                var dateFont = new Eto.Drawing.Font(Eto.Drawing.SystemFont.Default, 14f * scaling);
                string time = now.ToString("HH:mm");
                string date = now.ToString("D");
                Eto.Drawing.SizeF timeSize = e.Graphics.MeasureString(timeFont, time);
                Eto.Drawing.SizeF dateSize = e.Graphics.MeasureString(dateFont, date);
                float clockHeight = clock_size.Height - UI_SECTION_HEIGHT;
                e.Graphics.DrawText(timeFont, Helper.currentTheme.AccentColor, (clock_size.Width - timeSize.Width) / 2f, pushTop + (clockHeight - pushTop - timeSize.Height) / 2f, time);
                e.Graphics.DrawText(dateFont, Helper.currentTheme.TextColor, (clock_size.Width - dateSize.Width) / 2f, clockHeight + (UI_SECTION_HEIGHT - dateSize.Height) / 2f, date);
                return null;
            }
        }

        internal sealed class PasswordAttrFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PasswordAttrFn Instance = new PasswordAttrFn();

            internal PasswordAttrFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordMapFn : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly PasswordMapFn Instance = new PasswordMapFn();

            internal PasswordMapFn()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.Label.Text.WithValue(value));
        }

        internal sealed class WrapModeDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly WrapModeDefaultFn Instance = new WrapModeDefaultFn();

            internal WrapModeDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class WrapModeMapFn : FSharpFunc<Eto.Forms.WrapMode, ScalarsFunc>
        {
            internal static readonly WrapModeMapFn Instance = new WrapModeMapFn();

            internal WrapModeMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.WrapMode value) => new ScalarAdder(Fabulous.Eto.Label.Wrap.WithValue(value));
        }

        internal sealed class TextAlignDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TextAlignDefaultFn Instance = new TextAlignDefaultFn();

            internal TextAlignDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class TextAlignMapFn : FSharpFunc<Eto.Forms.TextAlignment, ScalarsFunc>
        {
            internal static readonly TextAlignMapFn Instance = new TextAlignMapFn();

            internal TextAlignMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.TextAlignment value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }

        internal sealed class HorizAlignDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly HorizAlignDefaultFn Instance = new HorizAlignDefaultFn();

            internal HorizAlignDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class HorizAlignMapFn : FSharpFunc<Eto.Forms.HorizontalAlign, ScalarsFunc>
        {
            internal static readonly HorizAlignMapFn Instance = new HorizAlignMapFn();

            internal HorizAlignMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlign value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }

        internal sealed class VertAlignDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly VertAlignDefaultFn Instance = new VertAlignDefaultFn();

            internal VertAlignDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class VertAlignMapFn : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly VertAlignMapFn Instance = new VertAlignMapFn();

            internal VertAlignMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }

        internal sealed class VertAlignOptDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly VertAlignOptDefaultFn Instance = new VertAlignOptDefaultFn();

            internal VertAlignOptDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class VertAlignOptMapFn : FSharpFunc<Eto.Forms.VerticalAlign, ScalarsFunc>
        {
            internal static readonly VertAlignOptMapFn Instance = new VertAlignOptMapFn();

            internal VertAlignOptMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlign value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }

        internal sealed class ChooseFilterFn : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseFilterFn Instance = new ChooseFilterFn();

            internal ChooseFilterFn()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class FontBuilderMapFn<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly FontBuilderMapFn<TMsg> Instance = new FontBuilderMapFn<TMsg>();

            internal FontBuilderMapFn()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class CursorBuilderMapFn<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly CursorBuilderMapFn<TMsg> Instance = new CursorBuilderMapFn<TMsg>();

            internal CursorBuilderMapFn()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class HorizNullableDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly HorizNullableDefaultFn Instance = new HorizNullableDefaultFn();

            internal HorizNullableDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class HorizNullableMapFn : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly HorizNullableMapFn Instance = new HorizNullableMapFn();

            internal HorizNullableMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class VertNullableDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly VertNullableDefaultFn Instance = new VertNullableDefaultFn();

            internal VertNullableDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class VertNullableMapFn : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly VertNullableMapFn Instance = new VertNullableMapFn();

            internal VertNullableMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class BoolDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly BoolDefaultFn Instance = new BoolDefaultFn();

            internal BoolDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class BoolMapFn : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly BoolMapFn Instance = new BoolMapFn();

            internal BoolMapFn()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class ChooseFilterFn2 : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseFilterFn2 Instance = new ChooseFilterFn2();

            internal ChooseFilterFn2()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class LabelBuilderMapFn<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ILabel>, WidgetAttribute>
        {
            internal static readonly LabelBuilderMapFn<TMsg> Instance = new LabelBuilderMapFn<TMsg>();

            internal LabelBuilderMapFn()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ILabel> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class PasswordTextDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PasswordTextDefaultFn Instance = new PasswordTextDefaultFn();

            internal PasswordTextDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordTextMapFn : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly PasswordTextMapFn Instance = new PasswordTextMapFn();

            internal PasswordTextMapFn()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.TextControl.Text.WithValue(value));
        }

        internal sealed class PasswordReadOnlyDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PasswordReadOnlyDefaultFn Instance = new PasswordReadOnlyDefaultFn();

            internal PasswordReadOnlyDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordReadOnlyMapFn : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly PasswordReadOnlyMapFn Instance = new PasswordReadOnlyMapFn();

            internal PasswordReadOnlyMapFn()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.PasswordBox.ReadOnly.WithValue(value));
        }

        internal sealed class MaxLengthDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly MaxLengthDefaultFn Instance = new MaxLengthDefaultFn();

            internal MaxLengthDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class MaxLengthMapFn : FSharpFunc<int, ScalarsFunc>
        {
            internal static readonly MaxLengthMapFn Instance = new MaxLengthMapFn();

            internal MaxLengthMapFn()
            {
            }

            public override ScalarsFunc Invoke(int value) => new ScalarAdder(Fabulous.Eto.PasswordBox.MaxLength.WithValue(value));
        }

        internal sealed class PasswordCharDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PasswordCharDefaultFn Instance = new PasswordCharDefaultFn();

            internal PasswordCharDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordCharMapFn : FSharpFunc<char, ScalarsFunc>
        {
            internal static readonly PasswordCharMapFn Instance = new PasswordCharMapFn();

            internal PasswordCharMapFn()
            {
            }

            public override ScalarsFunc Invoke(char value) => new ScalarAdder(Fabulous.Eto.PasswordBox.PasswordChar.WithValue(value));
        }

        internal sealed class ChooseFilterFn3 : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseFilterFn3 Instance = new ChooseFilterFn3();

            internal ChooseFilterFn3()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class PasswordFontBuilderMapFn<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly PasswordFontBuilderMapFn<TMsg> Instance = new PasswordFontBuilderMapFn<TMsg>();

            internal PasswordFontBuilderMapFn()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class PasswordCursorBuilderMapFn<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly PasswordCursorBuilderMapFn<TMsg> Instance = new PasswordCursorBuilderMapFn<TMsg>();

            internal PasswordCursorBuilderMapFn()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class EnabledEventFn<TMsg> : FSharpFunc<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<bool, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly EnabledEventFn<TMsg> Instance = new EnabledEventFn<TMsg>();

            internal EnabledEventFn()
            {
            }

            public override FSharpFunc<bool, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>> handler) => new BoxedHandler<bool, EventArgs, TMsg>(handler);
        }

        internal sealed class TextEventFn<TMsg> : FSharpFunc<FSharpFunc<string, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<string, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly TextEventFn<TMsg> Instance = new TextEventFn<TMsg>();

            internal TextEventFn()
            {
            }

            public override FSharpFunc<string, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<string, FSharpFunc<EventArgs, TMsg>> handler) => new BoxedHandler<string, EventArgs, TMsg>(handler);
        }

        internal sealed class StackHorizNullableDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackHorizNullableDefaultFn Instance = new StackHorizNullableDefaultFn();

            internal StackHorizNullableDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackHorizNullableMapFn : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly StackHorizNullableMapFn Instance = new StackHorizNullableMapFn();

            internal StackHorizNullableMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class StackVertNullableDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackVertNullableDefaultFn Instance = new StackVertNullableDefaultFn();

            internal StackVertNullableDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackVertNullableMapFn : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly StackVertNullableMapFn Instance = new StackVertNullableMapFn();

            internal StackVertNullableMapFn()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class StackBoolDefaultFn : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackBoolDefaultFn Instance = new StackBoolDefaultFn();

            internal StackBoolDefaultFn()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackBoolMapFn : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly StackBoolMapFn Instance = new StackBoolMapFn();

            internal StackBoolMapFn()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class ChooseFilterFn4 : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseFilterFn4 Instance = new ChooseFilterFn4();

            internal ChooseFilterFn4()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class PasswordBuilderMapFn<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IPasswordBox>, WidgetAttribute>
        {
            internal static readonly PasswordBuilderMapFn<TMsg> Instance = new PasswordBuilderMapFn<TMsg>();

            internal PasswordBuilderMapFn()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IPasswordBox> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class NoLabelTextAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoLabelTextAttr Instance = new NoLabelTextAttr();

            internal NoLabelTextAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LabelTextAttr : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly LabelTextAttr Instance = new LabelTextAttr();

            internal LabelTextAttr()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.Label.Text.WithValue(value));
        }

        internal sealed class NoLabelWrapAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoLabelWrapAttr Instance = new NoLabelWrapAttr();

            internal NoLabelWrapAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LabelWrapAttr : FSharpFunc<Eto.Forms.WrapMode, ScalarsFunc>
        {
            internal static readonly LabelWrapAttr Instance = new LabelWrapAttr();

            internal LabelWrapAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.WrapMode value) => new ScalarAdder(Fabulous.Eto.Label.Wrap.WithValue(value));
        }

        internal sealed class NoLabelTextAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoLabelTextAlignAttr Instance = new NoLabelTextAlignAttr();

            internal NoLabelTextAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LabelTextAlignAttr : FSharpFunc<Eto.Forms.TextAlignment, ScalarsFunc>
        {
            internal static readonly LabelTextAlignAttr Instance = new LabelTextAlignAttr();

            internal LabelTextAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.TextAlignment value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }

        internal sealed class NoLabelHorizontalAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoLabelHorizontalAlignAttr Instance = new NoLabelHorizontalAlignAttr();

            internal NoLabelHorizontalAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LabelHorizontalAlignAttr : FSharpFunc<Eto.Forms.HorizontalAlign, ScalarsFunc>
        {
            internal static readonly LabelHorizontalAlignAttr Instance = new LabelHorizontalAlignAttr();

            internal LabelHorizontalAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlign value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }

        internal sealed class NoLabelVerticalAlignmentAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoLabelVerticalAlignmentAttr Instance = new NoLabelVerticalAlignmentAttr();

            internal NoLabelVerticalAlignmentAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LabelVerticalAlignmentAttr : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly LabelVerticalAlignmentAttr Instance = new LabelVerticalAlignmentAttr();

            internal LabelVerticalAlignmentAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }

        internal sealed class NoLabelVerticalAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoLabelVerticalAlignAttr Instance = new NoLabelVerticalAlignAttr();

            internal NoLabelVerticalAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LabelVerticalAlignAttr : FSharpFunc<Eto.Forms.VerticalAlign, ScalarsFunc>
        {
            internal static readonly LabelVerticalAlignAttr Instance = new LabelVerticalAlignAttr();

            internal LabelVerticalAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlign value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }

        internal sealed class ChooseLabelItemAttrs : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseLabelItemAttrs Instance = new ChooseLabelItemAttrs();

            internal ChooseLabelItemAttrs()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class LabelFontAttr<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly LabelFontAttr<TMsg> Instance = new LabelFontAttr<TMsg>();

            internal LabelFontAttr()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class LabelCursorAttr<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly LabelCursorAttr<TMsg> Instance = new LabelCursorAttr<TMsg>();

            internal LabelCursorAttr()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class NoStackItemHorizontalAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoStackItemHorizontalAlignAttr Instance = new NoStackItemHorizontalAlignAttr();

            internal NoStackItemHorizontalAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackItemHorizontalAlignAttr : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly StackItemHorizontalAlignAttr Instance = new StackItemHorizontalAlignAttr();

            internal StackItemHorizontalAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class NoStackItemVerticalAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoStackItemVerticalAlignAttr Instance = new NoStackItemVerticalAlignAttr();

            internal NoStackItemVerticalAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackItemVerticalAlignAttr : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly StackItemVerticalAlignAttr Instance = new StackItemVerticalAlignAttr();

            internal StackItemVerticalAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class NoStackItemExpandAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoStackItemExpandAttr Instance = new NoStackItemExpandAttr();

            internal NoStackItemExpandAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackItemExpandAttr : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly StackItemExpandAttr Instance = new StackItemExpandAttr();

            internal StackItemExpandAttr()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class ChooseStackItemAttrs : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseStackItemAttrs Instance = new ChooseStackItemAttrs();

            internal ChooseStackItemAttrs()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class StackItemLabelAttr<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ILabel>, WidgetAttribute>
        {
            internal static readonly StackItemLabelAttr<TMsg> Instance = new StackItemLabelAttr<TMsg>();

            internal StackItemLabelAttr()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ILabel> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class NoPasswordTextAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoPasswordTextAttr Instance = new NoPasswordTextAttr();

            internal NoPasswordTextAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordTextAttr : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly PasswordTextAttr Instance = new PasswordTextAttr();

            internal PasswordTextAttr()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.TextControl.Text.WithValue(value));
        }

        internal sealed class NoPasswordReadOnlyAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoPasswordReadOnlyAttr Instance = new NoPasswordReadOnlyAttr();

            internal NoPasswordReadOnlyAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordReadOnlyAttr : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly PasswordReadOnlyAttr Instance = new PasswordReadOnlyAttr();

            internal PasswordReadOnlyAttr()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.PasswordBox.ReadOnly.WithValue(value));
        }

        internal sealed class NoPasswordMaxLengthAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoPasswordMaxLengthAttr Instance = new NoPasswordMaxLengthAttr();

            internal NoPasswordMaxLengthAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordMaxLengthAttr : FSharpFunc<int, ScalarsFunc>
        {
            internal static readonly PasswordMaxLengthAttr Instance = new PasswordMaxLengthAttr();

            internal PasswordMaxLengthAttr()
            {
            }

            public override ScalarsFunc Invoke(int value) => new ScalarAdder(Fabulous.Eto.PasswordBox.MaxLength.WithValue(value));
        }

        internal sealed class NoPasswordCharAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoPasswordCharAttr Instance = new NoPasswordCharAttr();

            internal NoPasswordCharAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class PasswordCharAttr : FSharpFunc<char, ScalarsFunc>
        {
            internal static readonly PasswordCharAttr Instance = new PasswordCharAttr();

            internal PasswordCharAttr()
            {
            }

            public override ScalarsFunc Invoke(char value) => new ScalarAdder(Fabulous.Eto.PasswordBox.PasswordChar.WithValue(value));
        }

        internal sealed class ChoosePasswordAttrs : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChoosePasswordAttrs Instance = new ChoosePasswordAttrs();

            internal ChoosePasswordAttrs()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class PasswordFontAttr<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly PasswordFontAttr<TMsg> Instance = new PasswordFontAttr<TMsg>();

            internal PasswordFontAttr()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class PasswordCursorAttr<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly PasswordCursorAttr<TMsg> Instance = new PasswordCursorAttr<TMsg>();

            internal PasswordCursorAttr()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class EnabledChangedHandler<TMsg> : FSharpFunc<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<bool, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly EnabledChangedHandler<TMsg> Instance = new EnabledChangedHandler<TMsg>();

            internal EnabledChangedHandler()
            {
            }

            public override FSharpFunc<bool, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>> handler) => new BoxedHandler<bool, EventArgs, TMsg>(handler);
        }

        internal sealed class TextChangedEventAdapter<TMsg> : FSharpFunc<FSharpFunc<string, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<string, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly TextChangedEventAdapter<TMsg> Instance = new TextChangedEventAdapter<TMsg>();

            internal TextChangedEventAdapter()
            {
            }

            public override FSharpFunc<string, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<string, FSharpFunc<EventArgs, TMsg>> handler) => new BoxedHandler<string, EventArgs, TMsg>(handler);
        }

        internal sealed class NoSecondStackItemHorizontalAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoSecondStackItemHorizontalAlignAttr Instance = new NoSecondStackItemHorizontalAlignAttr();

            internal NoSecondStackItemHorizontalAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SecondStackItemHorizontalAlignAttr : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly SecondStackItemHorizontalAlignAttr Instance = new SecondStackItemHorizontalAlignAttr();

            internal SecondStackItemHorizontalAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class NoSecondStackItemVerticalAlignAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoSecondStackItemVerticalAlignAttr Instance = new NoSecondStackItemVerticalAlignAttr();

            internal NoSecondStackItemVerticalAlignAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SecondStackItemVerticalAlignAttr : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly SecondStackItemVerticalAlignAttr Instance = new SecondStackItemVerticalAlignAttr();

            internal SecondStackItemVerticalAlignAttr()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class NoSecondStackItemExpandAttr : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly NoSecondStackItemExpandAttr Instance = new NoSecondStackItemExpandAttr();

            internal NoSecondStackItemExpandAttr()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SecondStackItemExpandAttr : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly SecondStackItemExpandAttr Instance = new SecondStackItemExpandAttr();

            internal SecondStackItemExpandAttr()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class ChooseSecondStackItemAttrs : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ChooseSecondStackItemAttrs Instance = new ChooseSecondStackItemAttrs();

            internal ChooseSecondStackItemAttrs()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class SecondStackItemPasswordAttr<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IPasswordBox>, WidgetAttribute>
        {
            internal static readonly SecondStackItemPasswordAttr<TMsg> Instance = new SecondStackItemPasswordAttr<TMsg>();

            internal SecondStackItemPasswordAttr()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IPasswordBox> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class SignUpTextFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SignUpTextFallback Instance = new SignUpTextFallback();

            internal SignUpTextFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SignUpTextSetter : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly SignUpTextSetter Instance = new SignUpTextSetter();

            internal SignUpTextSetter()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.TextControl.Text.WithValue(value));
        }

        internal sealed class SignUpTextColorFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SignUpTextColorFallback Instance = new SignUpTextColorFallback();

            internal SignUpTextColorFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SignUpTextColorSetter : FSharpFunc<Eto.Drawing.Color, ScalarsFunc>
        {
            internal static readonly SignUpTextColorSetter Instance = new SignUpTextColorSetter();

            internal SignUpTextColorSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Drawing.Color value) => new ScalarAdder(Fabulous.Eto.TextControl.TextColor.WithValue(value));
        }

        internal sealed class SignUpClickFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SignUpClickFallback Instance = new SignUpClickFallback();

            internal SignUpClickFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SignUpClickMapper<msg> : FSharpFunc<FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>>, ScalarsFunc>
        {
            internal static readonly SignUpClickMapper<msg> Instance = new SignUpClickMapper<msg>();

            internal SignUpClickMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>> value) => new ScalarAdder(Fabulous.Eto.LinkButton.Click.WithValue(value));
        }

        internal sealed class SignUpAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly SignUpAttributeFilter Instance = new SignUpAttributeFilter();

            internal SignUpAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class SignUpFontMapper<msg> : FSharpFunc<WidgetBuilder<msg, IFont>, WidgetAttribute>
        {
            internal static readonly SignUpFontMapper<msg> Instance = new SignUpFontMapper<msg>();

            internal SignUpFontMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<msg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class SignUpCursorMapper<msg> : FSharpFunc<WidgetBuilder<msg, ICursor>, WidgetAttribute>
        {
            internal static readonly SignUpCursorMapper<msg> Instance = new SignUpCursorMapper<msg>();

            internal SignUpCursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<msg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class SignUpHorizontalAlignFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SignUpHorizontalAlignFallback Instance = new SignUpHorizontalAlignFallback();

            internal SignUpHorizontalAlignFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SignUpHorizontalAlignSetter : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly SignUpHorizontalAlignSetter Instance = new SignUpHorizontalAlignSetter();

            internal SignUpHorizontalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class SignUpVerticalAlignFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SignUpVerticalAlignFallback Instance = new SignUpVerticalAlignFallback();

            internal SignUpVerticalAlignFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SignUpVerticalAlignSetter : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly SignUpVerticalAlignSetter Instance = new SignUpVerticalAlignSetter();

            internal SignUpVerticalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class SignUpExpandFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SignUpExpandFallback Instance = new SignUpExpandFallback();

            internal SignUpExpandFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SignUpExpandSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly SignUpExpandSetter Instance = new SignUpExpandSetter();

            internal SignUpExpandSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class SignUpItemFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly SignUpItemFilter Instance = new SignUpItemFilter();

            internal SignUpItemFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class SignUpItemContentMapper<msg> : FSharpFunc<WidgetBuilder<msg, ILinkButton>, WidgetAttribute>
        {
            internal static readonly SignUpItemContentMapper<msg> Instance = new SignUpItemContentMapper<msg>();

            internal SignUpItemContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<msg, ILinkButton> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class ForgotTextFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ForgotTextFallback Instance = new ForgotTextFallback();

            internal ForgotTextFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ForgotTextSetter : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly ForgotTextSetter Instance = new ForgotTextSetter();

            internal ForgotTextSetter()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.TextControl.Text.WithValue(value));
        }

        internal sealed class ForgotTextColorFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ForgotTextColorFallback Instance = new ForgotTextColorFallback();

            internal ForgotTextColorFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ForgotTextColorSetter : FSharpFunc<Eto.Drawing.Color, ScalarsFunc>
        {
            internal static readonly ForgotTextColorSetter Instance = new ForgotTextColorSetter();

            internal ForgotTextColorSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Drawing.Color value) => new ScalarAdder(Fabulous.Eto.TextControl.TextColor.WithValue(value));
        }

        internal sealed class ForgotClickFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ForgotClickFallback Instance = new ForgotClickFallback();

            internal ForgotClickFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ForgotClickMapper<msg> : FSharpFunc<FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>>, ScalarsFunc>
        {
            internal static readonly ForgotClickMapper<msg> Instance = new ForgotClickMapper<msg>();

            internal ForgotClickMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.LinkButton, FSharpFunc<EventArgs, msg>> value) => new ScalarAdder(Fabulous.Eto.LinkButton.Click.WithValue(value));
        }

        internal sealed class ForgotAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ForgotAttributeFilter Instance = new ForgotAttributeFilter();

            internal ForgotAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class ForgotFontMapper<msg> : FSharpFunc<WidgetBuilder<msg, IFont>, WidgetAttribute>
        {
            internal static readonly ForgotFontMapper<msg> Instance = new ForgotFontMapper<msg>();

            internal ForgotFontMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<msg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class ForgotCursorMapper<msg> : FSharpFunc<WidgetBuilder<msg, ICursor>, WidgetAttribute>
        {
            internal static readonly ForgotCursorMapper<msg> Instance = new ForgotCursorMapper<msg>();

            internal ForgotCursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<msg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class ForgotHorizontalAlignFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ForgotHorizontalAlignFallback Instance = new ForgotHorizontalAlignFallback();

            internal ForgotHorizontalAlignFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ForgotHorizontalAlignSetter : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly ForgotHorizontalAlignSetter Instance = new ForgotHorizontalAlignSetter();

            internal ForgotHorizontalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class ForgotVerticalAlignFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ForgotVerticalAlignFallback Instance = new ForgotVerticalAlignFallback();

            internal ForgotVerticalAlignFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ForgotVerticalAlignSetter : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly ForgotVerticalAlignSetter Instance = new ForgotVerticalAlignSetter();

            internal ForgotVerticalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class ForgotExpandFallback : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ForgotExpandFallback Instance = new ForgotExpandFallback();

            internal ForgotExpandFallback()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ForgotExpandSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly ForgotExpandSetter Instance = new ForgotExpandSetter();

            internal ForgotExpandSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class ForgotItemFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ForgotItemFilter Instance = new ForgotItemFilter();

            internal ForgotItemFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class ForgotItemContentMapper<msg> : FSharpFunc<WidgetBuilder<msg, ILinkButton>, WidgetAttribute>
        {
            internal static readonly ForgotItemContentMapper<msg> Instance = new ForgotItemContentMapper<msg>();

            internal ForgotItemContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<msg, ILinkButton> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class OuterOrientationSetter : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
        {
            internal static readonly OuterOrientationSetter Instance = new OuterOrientationSetter();

            internal OuterOrientationSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(Fabulous.Eto.StackLayout.Orientation.WithValue(value));
        }

        internal sealed class OuterVerticalAlignmentSetter : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly OuterVerticalAlignmentSetter Instance = new OuterVerticalAlignmentSetter();

            internal OuterVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(value));
        }

        internal sealed class InnerOrientationSetter : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
        {
            internal static readonly InnerOrientationSetter Instance = new InnerOrientationSetter();

            internal InnerOrientationSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(Fabulous.Eto.StackLayout.Orientation.WithValue(value));
        }

        internal sealed class InnerSpacingSetter : FSharpFunc<int, ScalarsFunc>
        {
            internal static readonly InnerSpacingSetter Instance = new InnerSpacingSetter();

            internal InnerSpacingSetter()
            {
            }

            public override ScalarsFunc Invoke(int value) => new ScalarAdder(Fabulous.Eto.StackLayout.Spacing.WithValue(value));
        }

        internal sealed class InnerHorizontalAlignmentSetter : FSharpFunc<Eto.Forms.HorizontalAlignment, ScalarsFunc>
        {
            internal static readonly InnerHorizontalAlignmentSetter Instance = new InnerHorizontalAlignmentSetter();

            internal InnerHorizontalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment value) => new ScalarAdder(Fabulous.Eto.StackLayout.HorizontalContentAlignment.WithValue(value));
        }

        internal sealed class FormContentMapper<a> : FSharpFunc<WidgetBuilder<a, IStackLayout>, WidgetAttribute>
        {
            internal static readonly FormContentMapper<a> Instance = new FormContentMapper<a>();

            internal FormContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<a, IStackLayout> builder) => Fabulous.Eto.Panel.Content.WithValue(builder.Compile());
        }

        internal sealed class DrawableItemContentMapper<a> : FSharpFunc<WidgetBuilder<a, IDrawable>, WidgetAttribute>
        {
            internal static readonly DrawableItemContentMapper<a> Instance = new DrawableItemContentMapper<a>();

            internal DrawableItemContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<a, IDrawable> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class StackLayoutItemContentMapper<a> : FSharpFunc<WidgetBuilder<a, IStackLayout>, WidgetAttribute>
        {
            internal static readonly StackLayoutItemContentMapper<a> Instance = new StackLayoutItemContentMapper<a>();

            internal StackLayoutItemContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<a, IStackLayout> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

    }
}
