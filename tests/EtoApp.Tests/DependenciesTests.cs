using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Thoth.Json.Net;
using WelsaRen;
using Xunit;

namespace EtoApp.Tests;

public class DependenciesTests
{
    static T Run<T>(FSharpAsync<T> work) => FSharpAsync.RunSynchronously(work, null, null);

    /// <summary>
    /// Checked as a peer checks a message it gets: the MD5 of the message's JSON against the
    /// signature, with the public key its id carries.
    /// </summary>
    static bool Verifies<T>(Security.SignedMessage<T> signed, T message, string peerId) =>
        Run(DependenciesImplementation.ed25519.Verify(
            Security.FromURIBase64(signed.PeerSignature).Value,
            DependenciesImplementation.md5.Hash(Encode.Auto.toString(4, message, null, Config.extra, null)),
            Security.FromURIBase64(peerId).Value));

    [Fact]
    public void AMessageSignedByMessageSignerVerifiesAndFailsOnceChanged()
    {
        byte[] privateKey = DependenciesImplementation.ed25519.CreateRandomPrivateKey();
        string peerId = Security.ToURIBase64(Run(DependenciesImplementation.ed25519.GetPublicKey(privateKey)));
        string otherPeerId = Security.ToURIBase64(Run(DependenciesImplementation.ed25519.GetPublicKey(DependenciesImplementation.ed25519.CreateRandomPrivateKey())));
        var message = new FileMetaData("report.pdf", 1234L, "application/pdf", new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc));

        var signed = Run(MessageSigner.createSignedMessage(message, privateKey));

        Assert.Equal(32, privateKey.Length);
        Assert.Same(message, signed.Message);
        Assert.True(Verifies(signed, message, peerId));
        Assert.False(Verifies(signed, new FileMetaData("report.pdf", 1235L, "application/pdf", message.LastModified), peerId));
        Assert.False(Verifies(signed, message, otherPeerId));
    }
}
