using System;
using System.Collections;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        /// <summary>
        /// Settings kept as one JSON object of names to texts in file; Get gives null for a name
        /// never set. Reads and writes share one lock, so a Set is never lost to another.
        /// </summary>
        public static StringStorage createFileStringStorage(string file)
        {
            object l = new object();
            return new StringStorage(new SettingsFileGet(file, l), new SettingsFileSet(file, l), new SettingsFileClear(file, l));
        }

        internal static FSharpMap<string, string> readSettings(string file)
        {
            if (!File.Exists(file))
            {
                return MapModule.Empty<string, string>();
            }
            FSharpResult<FSharpMap<string, string>, string> r = Decode.fromString(Decode.Auto.generateDecoder<FSharpMap<string, string>>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), File.ReadAllText(file));
            return r.IsOk ? r.ResultValue : MapModule.Empty<string, string>();
        }

        internal sealed partial class SettingsFileGet
        {
            public override string Invoke(string name)
            {
                lock (l)
                {
                    FSharpOption<string> value = readSettings(@file).TryFind(name);
                    return value == null ? null : value.Value;
                }
            }
        }

        internal sealed partial class SettingsFileSet
        {
            public override Unit Invoke(string name, string value)
            {
                lock (l)
                {
                    FSharpMap<string, string> settings = readSettings(@file).Add(name, value);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(@file)));
                    File.WriteAllText(@file, Encode.Auto.toString(4, settings, null, FSharpOption<ExtraCoders>.Some(Config.extra), null));
                    return null;
                }
            }
        }

        internal sealed partial class SettingsFileClear
        {
            internal SettingsFileClear(string @file, object l)
            {
                this.@file = @file;
                this.l = l;
            }

            public override Unit Invoke(Unit unitVar)
            {
                lock (l)
                {
                    File.Delete(@file);
                    return null;
                }
            }
        }

        /// <summary>Runs asyncOp and gives Ok of its result, or Error of the exception it raised.</summary>
        public static FSharpAsync<FSharpResult<T, Exception>> asResult<T>(FSharpAsync<T> asyncOp) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new AsResult<T>(asyncOp));

        public static FSharpAsync<FSharpResult<T, Exception>> dag<T>(Exception exn) =>
            AsyncPrimitives.MakeAsync(new ResultValue<T>(FSharpResult<T, Exception>.NewError(exn)));

        /// <summary>What stands for a T whose computation failed: its default value.</summary>
        public static FSharpAsync<T> dai<T>(Exception exn) =>
            AsyncPrimitives.MakeAsync(new ReturnConstant<T>(default(T)));

        internal sealed partial class ResultValue<T>
        {
            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Exception>> ctxt) =>
                AsyncActivation<FSharpResult<T, Exception>>.Success(ctxt, value);
        }

        [Serializable]
        internal sealed class ReturnBoxed : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            public object res;

            internal ReturnBoxed(object res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt) => AsyncActivation<object>.Success(ctxt, res);
        }

        public static class AsyncMethods
        {
            /// <summary>The result of asyncOp, boxed.</summary>
            public static FSharpAsync<object> Unbox<T>(FSharpAsync<T> asyncOp) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DelayBoxed<T>(asyncOp));
        }

        /// <summary>
        /// ZipRequest order: ZipProgress before ZipBlob, then the fields in order (the file, the
        /// percentage; the bytes).
        /// </summary>
        internal static int CompareUnions(ZipRequest @this, ZipRequest obj, Unit unitVar) =>
            CompareUnions(LanguagePrimitives.GenericComparer, @this, obj, obj, unitVar);

        internal static int CompareUnions(IComparer comp, ZipRequest @this, object obj, ZipRequest other, Unit unitVar)
        {
            if (other == null)
            {
                return 1;
            }
            if (@this.Tag != other.Tag)
            {
                return @this.Tag.CompareTo(other.Tag);
            }
            if (@this is ZipRequest.ZipProgress progress)
            {
                ZipRequest.ZipProgress otherProgress = (ZipRequest.ZipProgress)other;
                int num = string.CompareOrdinal(progress._file, otherProgress._file);
                return num != 0 ? num : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, progress._percent, otherProgress._percent);
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ((ZipRequest.ZipBlob)@this).item, ((ZipRequest.ZipBlob)other).item);
        }

        /// <summary>The handler of one read's answer chunks: each chunk's first 8 bytes give its
        /// file position, least significant first, and the rest is copied to that place in
        /// buffer, which starts at lockedPosition; the chunk is then acknowledged. When count bytes
        /// have come, or a chunk without data marks the end, the handler is removed and success
        /// runs, once.</summary>
        internal static OptimizedClosures.FSharpFunc<T, Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>, Unit> ReceiveReadResponse<T>(Memory<byte> buffer, long lockedPosition, int count, FSharpFunc<Unit, Unit> success, FSharpRef<int> totalDownloaded, FSharpRef<int> successCalled, FSharpFunc<Unit, Unit> removeHandler) =>
            new ReadResponseHandler<T>(buffer, lockedPosition, count, success, totalDownloaded, successCalled, removeHandler);

        internal sealed partial class ReadResponseHandler<T>
        {
            /// <summary>
            /// The channel hands chunks on as they come, each on its own thread, so the counters
            /// are changed under a lock.
            /// </summary>
            public override Unit Invoke(T sender, Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>> chunk)
            {
                ReadOnlySpan<byte> data = chunk.Item2.Span;
                int length = 0;
                if (data.Length > 8)
                {
                    long chunkPosition = BitConverter.ToInt64(data.Slice(0, 8));
                    int offset = (int)(chunkPosition - lockedPosition);
                    length = Math.Max(0, Math.Min(data.Length - 8, count - offset));
                    data.Slice(8, length).CopyTo(buffer.Span.Slice(offset));
                }
                chunk.Item1.Invoke(null);
                bool finished;
                lock (totalDownloaded)
                {
                    totalDownloaded.contents += length;
                    finished = (totalDownloaded.contents >= count || length == 0) && successCalled.contents == 0;
                    if (finished)
                    {
                        successCalled.contents = 1;
                    }
                }
                if (finished)
                {
                    removeHandler.Invoke(null);
                    success.Invoke(null);
                }
                return null;
            }
        }

        public static partial class IPCTypes
        {
            /// <summary>What a UI process sees of the core's model: the peers without their
            /// connections and API.</summary>
            public static CoreModelIPCData coreModelToIPC(CoreModel model) =>
                new CoreModelIPCData(model.ddf,
                    MapModule.Map(FuncConvert.FromFunc<string, Peer, PeerIPC>((id, peer) => new PeerIPC(peer.dbx, peer.dbz, peer.dcd, peer.dby)), model.ddg),
                    model.ddh, model.ddo, model.ddm, model.ddu, model.ddr, model.ddp, model.ddq, model.ddw);

            /// <summary>The rest of a snapshot comparison, after DisplayName: ApiVersionCompatible,
            /// Devices, MappedPaths, MappedShares, then IdReceived.</summary>
            internal static int deh(CoreModelIPCData @this, CoreModelIPCData obj, Unit unitVar) =>
                dej(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

            internal static int dej(IComparer comp, CoreModelIPCData @this, CoreModelIPCData obj, Unit unitVar)
            {
                int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.ApiVersionCompatible, obj.ApiVersionCompatible);
                if (num == 0)
                    num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.Devices, obj.Devices);
                if (num == 0)
                    num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.MappedPaths, obj.MappedPaths);
                if (num == 0)
                    num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.MappedShares, obj.MappedShares);
                return num != 0 ? num : @this.IdReceived.CompareTo(obj.IdReceived);
            }
        }

        public static partial class CircularQueue
        {
            /// <summary>Doubles the queue's room (at least one slot), keeping its items in order
            /// from slot 0.</summary>
            internal static void grow<T>(Queue<T> q)
            {
                int capacity = Math.Max(1, q.capacityField * 2);
                T[] content = new T[capacity];
                for (int i = 0; i < q.lenField; i++)
                {
                    content[i] = q.contentField[(q.firstField + i) % q.capacityField];
                }
                q.contentField = content;
                q.capacityField = capacity;
                q.firstField = 0;
            }

            /// <summary>Queues order by first, len, capacity, then content.</summary>
            internal static int ddz<T>(Queue<T> @this, Queue<T> obj, Unit unitVar) =>
                dea(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

            internal static int dea<T>(IComparer comp, Queue<T> @this, Queue<T> obj, Unit unitVar)
            {
                int num = @this.firstField.CompareTo(obj.firstField);
                if (num == 0)
                    num = @this.lenField.CompareTo(obj.lenField);
                if (num == 0)
                    num = @this.capacityField.CompareTo(obj.capacityField);
                return num != 0 ? num : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.contentField, obj.contentField);
            }
        }

        /// <summary>UploadProgress fields of one case, in order: Zipping's percent then file,
        /// Uploading's percent then rate.</summary>
        internal static int CompareUnions(UploadProgress @this, UploadProgress obj, Unit unitVar) =>
            CompareUnions(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

        internal static int CompareUnions(IComparer comp, UploadProgress @this, UploadProgress obj, Unit unitVar)
        {
            if (@this is UploadProgress.Zipping zipping)
            {
                UploadProgress.Zipping other = (UploadProgress.Zipping)obj;
                int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, zipping._percent, other._percent);
                return num != 0 ? num : string.CompareOrdinal(zipping._currentFile, other._currentFile);
            }
            UploadProgress.Uploading uploading = (UploadProgress.Uploading)@this;
            UploadProgress.Uploading otherUploading = (UploadProgress.Uploading)obj;
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, uploading._percent, otherUploading._percent);
            return result != 0 ? result : uploading._bps.CompareTo(otherUploading._bps);
        }

        internal static bool EqualUnions(UploadProgress @this, UploadProgress obj, Unit unitVar) =>
            @this.Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
    }
}
