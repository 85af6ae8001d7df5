/*
 * Serializes a message to JSON text with Thoth's auto encoder and the shared extra coders, hashes
 * that text with md5, signs the digest with ed25519 under the given private key, and returns the
 * original message paired with the URI-safe base64 signature. Nothing runs until the returned
 * async is started.
 */
using Microsoft.FSharp.Control;
using Newtonsoft.Json;
using Shared;
using Thoth.Json.Net;

namespace WelsaRen {
    using Microsoft.FSharp.Core;
    
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class MessageSigner
    {
        /// <summary>
        /// Generic function to sign any message with the given private key
        /// </summary>
        public static FSharpAsync<Security.SignedMessage<T>> createSignedMessage<T>(T msg, byte[] privateKey) {
            // Delay defers encoding and hashing until the async runs, so each run re-encodes the
            // message.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Security.SignedMessage<T>>>.FromConverter(
                delegate {
                    // A verifier must encode with the same indentation and extra coders, because
                    // the signed digest depends on the exact text.
                    var byteString =
                        Encode.Auto.toString<T>(4, msg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);

                    byte[] toSign = DependenciesImplementation.md5.Hash(byteString);

                    // sign it with the private key
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                        DependenciesImplementation.ed25519.Sign(toSign, privateKey),
                        FSharpFunc<byte[], FSharpAsync<Security.SignedMessage<T>>>.FromConverter(mySignature =>
                            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                                    new Security.SignedMessage<T>(msg, Security.ToURIBase64(mySignature)))));
                }));
        }
    }
}
