/*
 * Wires three menu commands (click, quit and about) to F# callbacks. For each command, a handler
 * factory wraps a curried callback in an adapter and returns an EventHandler; a subscriber adds
 * that delegate to the command's Executed event and an unsubscriber removes it. The action classes
 * are the callbacks' bodies: ShowClickMessage and ShowAboutDialog open a message box or an about
 * dialog over the MainForm held in a shared ref cell, and QuitAction ends the application.
 */
using System;
using Eto.Forms;
using EtoApp;
using Microsoft.FSharp.Core;

namespace Handlers;

internal static class MenuHandlers
{
    /// <summary>
    /// Adds the given delegate to the command's Executed event, so every later execution of the
    /// command calls it.
    /// </summary>
    [Serializable]
    internal sealed class ClickSubscriber : FSharpFunc<EventHandler<EventArgs>, Unit>
    {
        public Command clickMe;

        internal ClickSubscriber(Command clickMe)
        {
            this.clickMe = clickMe;
        }

        public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
        {
            clickMe.Executed += eventDelegate;
            // The F# unit value is null at run time, so null is this function's unit result.
            return null;
        }
    }

    /// <summary>
    /// Removal matches delegates by target and method. Pass the same EventHandler instance that was
    /// subscribed: a handler freshly built by ClickHandlerFactory from the same callback has a new
    /// adapter as its target and removes nothing.
    /// </summary>
    [Serializable]
    internal sealed class ClickUnsubscriber : FSharpFunc<EventHandler<EventArgs>, Unit>
    {
        public Command clickMe;

        internal ClickUnsubscriber(Command clickMe)
        {
            this.clickMe = clickMe;
        }

        public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
        {
            clickMe.Executed -= eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class ClickCallbackAdapter
    {
        public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

        public ClickCallbackAdapter(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// InvokeFast applies the curried callback to the sender and then the event args in one
        /// call, without building the partial application in between.
        /// </summary>
        internal void Invoke(object delegateArg0, EventArgs delegateArg1)
        {
            FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, delegateArg0, delegateArg1);
        }
    }

    [Serializable]
    internal sealed class ClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler<EventArgs>>
    {
        internal ClickHandlerFactory()
        {
        }

        public override EventHandler<EventArgs> Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            // Each call makes a new adapter, so two calls with one callback give delegates that
            // are not equal.
            return new EventHandler<EventArgs>(new ClickCallbackAdapter(callback).Invoke);
        }

        /// <summary>
        /// The factory holds no state, so this one shared instance serves every call.
        /// </summary>
        internal static readonly ClickHandlerFactory Instance = new ClickHandlerFactory();
    }

    [Serializable]
    internal sealed class ShowClickMessage : FSharpFunc<EventArgs, Unit>
    {
        /// <summary>
        /// A ref cell, not the form itself, so the form can be stored after this function is
        /// created; it must be filled before the command runs.
        /// </summary>
        public FSharpRef<MainForm> @this;

        public override Unit Invoke(EventArgs e)
        {
            // CheckThis throws if the ref cell still holds null, that is, if the command fires
            // before the form has been assigned. The dialog's result is ignored.
            DialogResult result = MessageBox.Show(LanguagePrimitives.IntrinsicFunctions.CheckThis(this.@this.contents), "I was clicked!", MessageBoxType.Information);
            return null;
        }
    }

    /// <summary>
    /// The quit command's subscriber, unsubscriber, adapter and factory work like the click ones
    /// above. Unsubscribing also needs the very delegate that was subscribed.
    /// </summary>
    [Serializable]
    internal sealed class QuitSubscriber : FSharpFunc<EventHandler<EventArgs>, Unit>
    {
        public Command quitCommand;

        internal QuitSubscriber(Command quitCommand)
        {
            this.quitCommand = quitCommand;
        }

        public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
        {
            quitCommand.Executed += eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class QuitUnsubscriber : FSharpFunc<EventHandler<EventArgs>, Unit>
    {
        public Command quitCommand;

        internal QuitUnsubscriber(Command quitCommand)
        {
            this.quitCommand = quitCommand;
        }

        public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
        {
            quitCommand.Executed -= eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class QuitCallbackAdapter
    {
        public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

        public QuitCallbackAdapter(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, EventArgs delegateArg1)
        {
            FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, delegateArg0, delegateArg1);
        }
    }

    [Serializable]
    internal sealed class QuitHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler<EventArgs>>
    {
        internal QuitHandlerFactory()
        {
        }

        public override EventHandler<EventArgs> Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            return new EventHandler<EventArgs>(new QuitCallbackAdapter(callback).Invoke);
        }

        internal static readonly QuitHandlerFactory Instance = new QuitHandlerFactory();
    }

    [Serializable]
    internal sealed class QuitAction : FSharpFunc<EventArgs, Unit>
    {
        internal QuitAction()
        {
        }

        public override Unit Invoke(EventArgs e)
        {
            // Asks the running Eto application to quit; Application.Instance is only set once an
            // application has been created.
            Application.Instance.Quit();
            return null;
        }

        /// <summary>
        /// This action holds no state, so one shared instance is enough.
        /// </summary>
        internal static readonly QuitAction Instance = new QuitAction();
    }

    /// <summary>
    /// The about command's wiring classes mirror the click and quit ones.
    /// </summary>
    [Serializable]
    internal sealed class AboutSubscriber : FSharpFunc<EventHandler<EventArgs>, Unit>
    {
        public Command aboutCommand;

        internal AboutSubscriber(Command aboutCommand)
        {
            this.aboutCommand = aboutCommand;
        }

        public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
        {
            aboutCommand.Executed += eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class AboutUnsubscriber : FSharpFunc<EventHandler<EventArgs>, Unit>
    {
        public Command aboutCommand;

        internal AboutUnsubscriber(Command aboutCommand)
        {
            this.aboutCommand = aboutCommand;
        }

        public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
        {
            aboutCommand.Executed -= eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class AboutCallbackAdapter
    {
        public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

        public AboutCallbackAdapter(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, EventArgs delegateArg1)
        {
            FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, delegateArg0, delegateArg1);
        }
    }

    [Serializable]
    internal sealed class AboutHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler<EventArgs>>
    {
        internal AboutHandlerFactory()
        {
        }

        public override EventHandler<EventArgs> Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            return new EventHandler<EventArgs>(new AboutCallbackAdapter(callback).Invoke);
        }

        internal static readonly AboutHandlerFactory Instance = new AboutHandlerFactory();
    }

    [Serializable]
    internal sealed class ShowAboutDialog : FSharpFunc<EventArgs, Unit>
    {
        public FSharpRef<MainForm> @this;

        public override Unit Invoke(EventArgs e)
        {
            // A new dialog for each execution, so no state is kept between showings.
            AboutDialog dialog = new AboutDialog();
            // ShowDialog is modal, with the form as its owner, and returns only when the dialog
            // closes. As with the message box, CheckThis throws if the ref cell is still empty.
            DialogResult result = dialog.ShowDialog(LanguagePrimitives.IntrinsicFunctions.CheckThis(this.@this.contents));
            return null;
        }
    }
}
