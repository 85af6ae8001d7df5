// Stand-in for the Fabulous binding for Eto.Forms: the marker types that tell what a builder
// builds, and ValueEventData (a value pushed to a control plus the handler of its change event).
using Microsoft.FSharp.Core;

namespace Fabulous.Eto
{
    public interface IControl { }
    public interface ITextControl : IControl { }
    public interface ILabel : ITextControl { }
    public interface IButton : ITextControl { }
    public interface ILinkButton : ITextControl { }
    public interface IRadioButton : ITextControl { }
    public interface ICheckBox : ITextControl { }
    public interface ITextBox : ITextControl { }
    public interface IPasswordBox : ITextControl { }
    public interface IDropDown : IControl { }
    public interface IImageView : IControl { }
    public interface ISpinner : IControl { }
    public interface IDrawable : IControl { }
    public interface IWebView : IControl { }
    public interface IStackLayout : IControl { }
    public interface IDynamicLayout : IControl { }
    public interface IScrollable : IControl { }
    public interface ISplitter : IControl { }
    public interface IForm : IControl { }

    public interface IStackLayoutItem { }
    public interface IDynamicRow { }
    public interface IDynamicControl { }
    public interface IButtonMenuItem { }
    public interface IButtonToolItem { }
    public interface IApplication { }
    public interface IFont { }
    public interface ICursor { }

    /// <summary>
    /// Value, when Some, is set on the control (only if it differs). Event, when Some, receives the
    /// control's new value and the event args on each change and returns the message (null: none).
    /// </summary>
    public sealed class ValueEventData<T, TArgs>
    {
        public FSharpOption<T> Value { get; }
        public FSharpOption<FSharpFunc<T, FSharpFunc<TArgs, object>>> Event { get; }

        public ValueEventData(FSharpOption<T> value, FSharpOption<FSharpFunc<T, FSharpFunc<TArgs, object>>> handler)
        {
            Value = value;
            Event = handler;
        }
    }
}
