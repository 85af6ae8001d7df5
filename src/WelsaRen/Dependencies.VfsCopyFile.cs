/*
 * Copies and moves files across the file systems that `getFS` maps paths to, returning F# async
 * workflows built from C# lambdas. Each public method first runs `pathResolver` on its path(s),
 * then looks up the file system of each path. It either delegates to one file system or streams
 * bytes between two. The private helpers wrap `DefaultAsyncBuilder` so these steps chain as
 * `Delay`, `Bind` and `Using`.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class Dependencies
    {
        public sealed partial class VFS
        {
            /// <summary>
            /// Resolves `pathFrom`, then `pathTo`, before any file system lookup. Because of
            /// `DelayAsync`, nothing runs until the returned async is started.
            /// </summary>
            public FSharpAsync<Unit> copyFile(string pathFrom, string pathTo)
            {
                return DelayAsync(() =>
                    BindAsync(FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(pathResolver, this, pathFrom, false), _ =>
                    BindAsync(FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(pathResolver, this, pathTo, false), __ =>
                    {
                        FSharpOption<IFileSystem> fs1 = getFS(pathFrom);
                        FSharpOption<IFileSystem> fs2 = getFS(pathTo);
                        // An F# `None` option is null in .NET, so both paths must map to a file
                        // system; otherwise the exception is raised when the async runs.
                        if (fs1 != null && fs2 != null)
                        {
                            // When both paths share one file system instance, its own `CopyFile`
                            // is used. Otherwise the source stream is opened, then the
                            // destination, and `Using` disposes each after `CopyToAsync`
                            // completes.
                            if (object.Equals(fs1.Value, fs2.Value))
                            {
                                return fs1.Value.CopyFile(pathFrom, pathTo);
                            }
                            return BindAsync(fs1.Value.OpenFile(pathFrom), f1 => UsingAsync(f1, src =>
                                BindAsync(fs2.Value.OpenFile(pathTo), f2 => UsingAsync(f2, dst =>
                                src.CopyToAsync(dst, null, null, null, null, null)))));
                        }
                        throw new Exception("One or more FS do not exist");
                    })));
            }

            /// <summary>
            /// Resolves only `pathTo`, has no same-file-system shortcut, and always copies by
            /// streaming.
            /// </summary>
            public FSharpAsync<Unit> moveFile(string pathFrom, string pathTo)
            {
                return DelayAsync(() =>
                    BindAsync(FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(pathResolver, this, pathTo, false), _ =>
                    {
                        FSharpOption<IFileSystem> fs1 = getFS(pathFrom);
                        FSharpOption<IFileSystem> fs2 = getFS(pathTo);
                        if (fs1 != null && fs2 != null)
                        {
                            // `DeleteFile` runs only after the stream copy and disposal finish; if
                            // the copy fails, the source is kept.
                            return BindAsync(
                                BindAsync(fs1.Value.OpenFile(pathFrom), f1 => UsingAsync(f1, src =>
                                BindAsync(fs2.Value.OpenFile(pathTo), f2 => UsingAsync(f2, dst =>
                                src.CopyToAsync(dst, null, null, null, null, null))))), __ =>
                                fs1.Value.DeleteFile(pathFrom));
                        }
                        throw new Exception("One or more FS do not exist");
                    }));
            }

            /// <summary>
            /// Deferring the generator makes each start of the async re-run the whole chain.
            /// </summary>
            private static FSharpAsync<T> DelayAsync<T>(Func<FSharpAsync<T>> generator)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FuncConvert.FromFunc<Unit, FSharpAsync<T>>(unit => generator()));
            }

            private static FSharpAsync<TResult> BindAsync<T, TResult>(FSharpAsync<T> computation, Func<T, FSharpAsync<TResult>> binder)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(computation, FuncConvert.FromFunc(binder));
            }

            private static FSharpAsync<TResult> UsingAsync<T, TResult>(T resource, Func<T, FSharpAsync<TResult>> binder) where T : IDisposable
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using(resource, FuncConvert.FromFunc(binder));
            }
        }
    }
}
