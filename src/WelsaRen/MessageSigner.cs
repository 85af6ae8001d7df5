/*
 * Asynchronously signs a value of any type: when the returned async runs, the value is encoded as
 * JSON text, that text is hashed, the hash is signed with the given private key, and the value
 * comes back in a SignedMessage with the signature passed through ToURIBase64. The public method
 * only delays the work. The nested function objects form a chain: the outer continuation encodes,
 * hashes and starts signing; the Bind object waits for the signature bytes; the next continuation
 * wraps them; the innermost one completes the async.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Shared.Security;
using Thoth.Json.Net;

namespace WelsaRen
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class MessageSigner
    {
        /// <summary>
        /// The async is cold, so each run repeats the encoding, hashing and signing.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpAsync<SignedMessage<T>> createSignedMessage<T>(T msg, byte[] privateKey)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder
                .Delay<SignedMessage<T>>(new MessageSigner.createSignedMessage__Continuation<T>(msg, privateKey));
        }

        [global::System.Serializable]
        internal sealed class createSignedMessage__Continuation_1__Continuation<T> : FSharpFunc<AsyncActivation<SignedMessage<T>>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public SignedMessage<T> value;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal createSignedMessage__Continuation_1__Continuation(SignedMessage<T> value)
            {
                this.value = value;
            }

            /// <summary>
            /// Completes the async with the already built message; no further work happens here.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<SignedMessage<T>> ctxt)
            {
                return AsyncActivation<SignedMessage<T>>.Success(ctxt, value);
            }
        }

        [global::System.Serializable]
        internal sealed class createSignedMessage__Continuation_1<T> : FSharpFunc<byte[], FSharpAsync<SignedMessage<T>>>
        {
            public T msg;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal createSignedMessage__Continuation_1(T msg)
            {
                this.msg = msg;
            }

            /// <summary>
            /// Receives the signature bytes; the message stores the original value, not the JSON
            /// text that was hashed.
            /// </summary>
            public override FSharpAsync<SignedMessage<T>> Invoke(byte[] mySignature)
            {
                SignedMessage<T> value = new SignedMessage<T>(msg, Shared.Security.ToURIBase64(mySignature));
                return AsyncPrimitives.MakeAsync<SignedMessage<T>>(new MessageSigner.createSignedMessage__Continuation_1__Continuation<T>(value));
            }
        }

        [global::System.Serializable]
        internal sealed class createSignedMessage__Bind<T> : FSharpFunc<AsyncActivation<SignedMessage<T>>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<byte[]> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<byte[], FSharpAsync<SignedMessage<T>>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal createSignedMessage__Bind(FSharpAsync<byte[]> computation, FSharpFunc<byte[], FSharpAsync<SignedMessage<T>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<SignedMessage<T>> ctxt)
            {
                // Runs the signing computation and hands its byte array to the binder; a failure
                // while signing goes to ctxt and never reaches the binder.
                return AsyncPrimitives.Bind<SignedMessage<T>, byte[]>(ctxt, computation, binder);
            }
        }

        [global::System.Serializable]
        internal sealed class createSignedMessage__Continuation<T> : FSharpFunc<Unit, FSharpAsync<SignedMessage<T>>>
        {
            public T msg;
            public byte[] privateKey;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal createSignedMessage__Continuation(T msg, byte[] privateKey)
            {
                this.msg = msg;
                this.privateKey = privateKey;
            }

            public override FSharpAsync<SignedMessage<T>> Invoke(Unit unitVar)
            {
                // Encodes with indentation 4 and the extra coders from Config.extra; the hash
                // covers this exact text, so changing either changes the signature.
                string text = Encode.Auto.toString<T>(4, msg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
                byte[] hash = DependenciesImplementation.md5.Hash(text);
                FSharpAsync<byte[]> computation = DependenciesImplementation.ed25519.Sign(hash, privateKey);
                FSharpFunc<byte[], FSharpAsync<SignedMessage<T>>> binder = new MessageSigner.createSignedMessage__Continuation_1<T>(msg);
                return AsyncPrimitives.MakeAsync<SignedMessage<T>>(new MessageSigner.createSignedMessage__Bind<T>(computation, binder));
            }
        }
    }
}
