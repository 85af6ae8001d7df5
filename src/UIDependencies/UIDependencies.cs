using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace UIDependencies
{
    /// <summary>
    /// What the pages need from the platform's UI, in the order Handlers.ProgramSetup passes
    /// them: pick a folder, list the streams, (a value passed as null), copy to the clipboard,
    /// show a message, ask OK/Cancel, show a message and wait for it to close, ask for a text,
    /// choose one of some actions, open the downloads page, (an empty list of strings), the icon
    /// for a colour and a Shared.Icon, open a url, and the login window's size. Fields 3 and 11 are
    /// read by nothing, so their names (and the type of 3) are not known.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class UIDependencies
    {
        public UIDependencies(
            FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>> pickFolder,
            FSharpFunc<Unit, FSharpAsync<FSharpList<Tuple<string, WelsaRen.Streams.IStream>>>> listStreams,
            object unknown3,
            FSharpFunc<string, FSharpAsync<Unit>> copyToClipboard,
            FSharpFunc<string, Unit> showMessage,
            FSharpFunc<string, FSharpFunc<string, FSharpAsync<bool>>> confirm,
            FSharpFunc<string, FSharpFunc<string, FSharpAsync<Unit>>> message,
            FSharpFunc<string, FSharpFunc<string, FSharpAsync<string>>> input,
            FSharpFunc<string, FSharpFunc<string[], FSharpAsync<string>>> selectAction,
            FSharpFunc<Unit, Unit> openDownloads,
            FSharpList<string> unknown11,
            FSharpFunc<string, FSharpFunc<Shared.Icon, Eto.Drawing.Image>> jrx,
            FSharpFunc<string, Unit> openUrl,
            Tuple<double, double> loginSize)
        {
            this.pickFolder = pickFolder;
            this.listStreams = listStreams;
            this.unknown3 = unknown3;
            this.copyToClipboard = copyToClipboard;
            this.showMessage = showMessage;
            this.confirm = confirm;
            Message = message;
            this.input = input;
            this.selectAction = selectAction;
            this.openDownloads = openDownloads;
            this.unknown11 = unknown11;
            this.jrx = jrx;
            this.openUrl = openUrl;
            this.loginSize = loginSize;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>> pickFolder { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpFunc<Unit, FSharpAsync<FSharpList<Tuple<string, WelsaRen.Streams.IStream>>>> listStreams { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public object unknown3 { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpFunc<string, FSharpAsync<Unit>> copyToClipboard { get; }

        /// <summary>Shows the text in a message box and returns at once.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpFunc<string, Unit> showMessage { get; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpFunc<string, FSharpFunc<string, FSharpAsync<bool>>> confirm { get; }

        /// <summary>Title, then text; the async ends when the box is closed.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpFunc<string, FSharpFunc<string, FSharpAsync<Unit>>> Message { get; }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpFunc<string, FSharpFunc<string, FSharpAsync<string>>> input { get; }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public FSharpFunc<string, FSharpFunc<string[], FSharpAsync<string>>> selectAction { get; }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public FSharpFunc<Unit, Unit> openDownloads { get; }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public FSharpList<string> unknown11 { get; }

        /// <summary>The icon image for a colour (hex) and a Shared.Icon.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public FSharpFunc<string, FSharpFunc<Shared.Icon, Eto.Drawing.Image>> jrx { get; }

        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public FSharpFunc<string, Unit> openUrl { get; }

        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public Tuple<double, double> loginSize { get; }
    }
}
