using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Client = WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>;
using Entry = System.Tuple<string, Shared.EntryMetadata>;

namespace WelsaRen
{
    // The steps of the methods MethodDispatcher (WelsaRen.Library.Eto.cs) answers by name, each
    // answer a string: the entry lines of CoreClient.EntriesAndLoad/.17, or "" once an operation is done.
    public static partial class CoreClient
    {
        /// <summary>The date and size an entry line shows: a folder has today and 0.</summary>
        static async Task<Tuple<DateTime, long>> GetDateTimeSize(Client coreClient, string path, bool isFolder)
        {
            if (isFolder)
            {
                return new Tuple<DateTime, long>(DateTime.Today, 0L);
            }
            FileMetaData metadata = await FSharpAsync.StartAsTask(coreClient.Model.dds.GetFileMetadata(path), null, null);
            return new Tuple<DateTime, long>(metadata.LastModified, metadata.Size);
        }

        /// <summary>A failed method is logged and answered with "".</summary>
        internal static FSharpAsync<string> cna(Exception exn)
        {
            CoreState.logEvent.Invoke(EventType.NewError(exn.Message, exn.StackTrace));
            return AsyncPrimitives.MakeAsync<string>(rd.cpn);
        }

        /// <summary>Ping: answered with "".</summary>
        [Serializable]
        internal sealed class of : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal of()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncActivation<string>.Success(ctxt, "");

            internal static readonly of cow = new of();
        }

        /// <summary>EnumerateEntries: the entries as lines joined by '|'.</summary>
        [Serializable]
        internal sealed class oo : FSharpFunc<Entry[], FSharpAsync<string>>
        {
            public Client coreClient;

            [DebuggerNonUserCode]
            internal oo(Client coreClient)
            {
                this.coreClient = coreClient;
            }

            public override FSharpAsync<string> Invoke(Entry[] entries) => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(listEntries(coreClient, entries));
        }

        [Serializable]
        internal sealed class oq : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Entry[]> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Entry[], FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal oq(FSharpAsync<Entry[]> computation, FSharpFunc<Entry[], FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>WriteToFile: the opened file is copied to the local file destination.</summary>
        [Serializable]
        internal sealed class ox : FSharpFunc<Streams.IStream, FSharpAsync<string>>
        {
            public string destination;
            public string path;

            [DebuggerNonUserCode]
            internal ox(string destination, string path)
            {
                this.destination = destination;
                this.path = path;
            }

            public override FSharpAsync<string> Invoke(Streams.IStream stream)
            {
                FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                return builder.Using(stream, FSharpFunc<Streams.IStream, FSharpAsync<string>>.FromConverter(from =>
                    builder.Using(new StreamExtensions.SystemStreamStream(File.Create(destination), null), FSharpFunc<StreamExtensions.SystemStreamStream, FSharpAsync<string>>.FromConverter(to =>
                        builder.Bind(from.CopyToAsync(to, null, null, null, null, null), FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(_ =>
                        {
                            Console.WriteLine($"Written {path} to {destination}");
                            return builder.Return("");
                        }))))));
            }
        }

        [Serializable]
        internal sealed class oy : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Streams.IStream> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Streams.IStream, FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal oy(FSharpAsync<Streams.IStream> computation, FSharpFunc<Streams.IStream, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>GetItem: the entry's line, as a folder when the path is a directory.</summary>
        [Serializable]
        internal sealed class po : FSharpFunc<bool, FSharpAsync<string>>
        {
            public Client coreClient;
            public string path;

            [DebuggerNonUserCode]
            internal po(Client coreClient, string path)
            {
                this.coreClient = coreClient;
                this.path = path;
            }

            public override FSharpAsync<string> Invoke(bool isFolder) => FSharpAsync.AwaitTask(ResultForEntry(coreClient, path, isFolder));
        }

        [Serializable]
        internal sealed class pp : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal pp(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>CreateDirectory: "" once it is created.</summary>
        [Serializable]
        internal sealed class pr : FSharpFunc<Unit, FSharpAsync<string>>
        {
            [DebuggerNonUserCode]
            internal pr()
            {
            }

            public override FSharpAsync<string> Invoke(Unit _arg1) => ExtraTopLevelOperators.DefaultAsyncBuilder.Return("");

            internal static readonly pr cpa = new pr();
        }

        [Serializable]
        internal sealed class ps : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal ps(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>DeleteItem: the directory, or else the file, deleted; then "".</summary>
        [Serializable]
        internal sealed class qd : FSharpFunc<bool, FSharpAsync<string>>
        {
            public Client coreClient;
            public string path;

            [DebuggerNonUserCode]
            internal qd(Client coreClient, string path)
            {
                this.coreClient = coreClient;
                this.path = path;
            }

            public override FSharpAsync<string> Invoke(bool isFolder)
            {
                FSharpAsync<Unit> delete = isFolder ? coreClient.Model.dds.DeleteDirectory(path) : coreClient.Model.dds.DeleteFile(path);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(delete, FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return("")));
            }
        }

        [Serializable]
        internal sealed class qe : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal qe(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>
        /// WriteData: the local file source copied into path, which is created first when it does
        /// not exist; then "".
        /// </summary>
        [Serializable]
        internal sealed class qs : FSharpFunc<bool, FSharpAsync<string>>
        {
            public Client coreClient;
            public string source;
            public string path;

            [DebuggerNonUserCode]
            internal qs(Client coreClient, string source, string path)
            {
                this.coreClient = coreClient;
                this.source = source;
                this.path = path;
            }

            public override FSharpAsync<string> Invoke(bool fExists)
            {
                FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                Dependencies.IMountableFileSystem vfs = coreClient.Model.dds;
                FSharpAsync<Unit> create = fExists ? builder.Zero() : vfs.CreateFile(path);
                return builder.Bind(create, FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(_ =>
                    builder.Using(new StreamExtensions.SystemStreamStream(File.OpenRead(source), null), FSharpFunc<StreamExtensions.SystemStreamStream, FSharpAsync<string>>.FromConverter(from =>
                        builder.Bind(vfs.OpenFile(path), FSharpFunc<Streams.IStream, FSharpAsync<string>>.FromConverter(opened =>
                            builder.Using(opened, FSharpFunc<Streams.IStream, FSharpAsync<string>>.FromConverter(to =>
                                builder.Bind(from.CopyToAsync(to, null, null, null, null, null), FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(__ =>
                                    builder.Return("")))))))))));
            }
        }

        [Serializable]
        internal sealed class qt : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal qt(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        internal sealed partial class qx
        {
            public long rLocation;
            public FileStream tempFile;
            public byte[] data;
        }

        /// <summary>PartialWrite: the temporary file is closed once the range is written; then "".</summary>
        [Serializable]
        internal sealed class qv : FSharpFunc<Unit, FSharpAsync<string>>
        {
            public FileStream tempFile;

            [DebuggerNonUserCode]
            internal qv(FileStream tempFile)
            {
                this.tempFile = tempFile;
            }

            public override FSharpAsync<string> Invoke(Unit _arg19)
            {
                tempFile.Flush(true);
                tempFile.Dispose();
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return("");
            }
        }

        [Serializable]
        internal sealed class qw : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<string>> binder;

            [DebuggerNonUserCode]
            internal qw(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }
}
