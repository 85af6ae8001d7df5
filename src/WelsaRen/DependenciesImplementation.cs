using System;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using System.Security.Cryptography;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace WelsaRen
{
  /// <summary>
  /// The platform's crypto, zip, working folder and notification queue. The helpers are made once,
  /// by the start-up class Startup.DependenciesImplementation.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class DependenciesImplementation
  {
    public static Dependencies.IED25519 ed25519 => Startup.DependenciesImplementation.Ed25519;

    public static Dependencies.IMD5 md5 => Startup.DependenciesImplementation.Md5;

    public static Dependencies.IAES aes => Startup.DependenciesImplementation.Aes;

    public static Dependencies.IZip zip => Startup.DependenciesImplementation.Zip;

    static FSharpAsyncBuilder builder => ExtraTopLevelOperators.DefaultAsyncBuilder;

    static FSharpFunc<T, TResult> fn<T, TResult>(Converter<T, TResult> f) => FSharpFunc<T, TResult>.FromConverter(f);

    static FSharpAsync<T> delay<T>(Func<FSharpAsync<T>> body) => builder.Delay(fn<Unit, FSharpAsync<T>>(unitVar => body()));

    /// <summary>The folder the program runs from, where it keeps its settings off Linux.</summary>
    public static string getWorkingDirectory() => AppContext.BaseDirectory;

    /// <summary>
    /// A queue that hands each notification posted to it to handler, one at a time in the order
    /// posted, and waits delaySeconds after each before taking the next, so they are shown at most
    /// one per delaySeconds.
    /// </summary>
    public static FSharpMailboxProcessor<T> notificationProcessor<T>(FSharpFunc<T, Unit> handler, double delaySeconds)
    {
      FSharpAsync<Unit> loop(FSharpMailboxProcessor<T> inbox) =>
        builder.Bind(inbox.Receive(null), fn<T, FSharpAsync<Unit>>(notification =>
        {
          handler.Invoke(notification);
          return builder.Bind(FSharpAsync.Sleep((int)(delaySeconds * 1000.0)), fn<Unit, FSharpAsync<Unit>>(_ => delay(() => loop(inbox))));
        }));
      return FSharpMailboxProcessor<T>.Start(fn<FSharpMailboxProcessor<T>, FSharpAsync<Unit>>(loop), null);
    }

    /// <summary>
    /// Ed25519 over 32-byte private keys (the seed) and 32-byte public keys; signatures are 64
    /// bytes.
    /// </summary>
    [Serializable]
    public sealed class Ed25519Implementation : Dependencies.IED25519
    {
      /// <summary>The field prime 2^255 - 19.</summary>
      static readonly BigInteger P = BigInteger.Pow(2, 255) - 19;

      public byte[] CreateRandomPrivateKey() => new Ed25519PrivateKeyParameters(new SecureRandom()).GetEncoded();

      public FSharpAsync<byte[]> GetPublicKey(byte[] privateKey) =>
        delay(() => builder.Return(new Ed25519PrivateKeyParameters(privateKey).GeneratePublicKey().GetEncoded()));

      public FSharpAsync<byte[]> Sign(byte[] hash, byte[] privateKey) => delay(() =>
      {
        var signer = new Ed25519Signer();
        signer.Init(true, new Ed25519PrivateKeyParameters(privateKey));
        signer.BlockUpdate(hash, 0, hash.Length);
        return builder.Return(signer.GenerateSignature());
      });

      public FSharpAsync<bool> Verify(byte[] signature, byte[] hash, byte[] publicKey) => delay(() =>
      {
        var verifier = new Ed25519Signer();
        verifier.Init(false, new Ed25519PublicKeyParameters(publicKey));
        verifier.BlockUpdate(hash, 0, hash.Length);
        return builder.Return(verifier.VerifySignature(signature));
      });

      public FSharpAsync<byte[]> Sha512(byte[] p0) => delay(() => builder.Return(SHA512.HashData(p0)));

      /// <summary>
      /// The X25519 secret of the two key pairs: the private key becomes the X25519 scalar (the
      /// first half of the SHA-512 of the seed) and the public key the Montgomery u = (1 + y) /
      /// (1 - y) of its Edwards y, so both sides of a pair of Ed25519 keys get the same 32 bytes.
      /// </summary>
      public byte[] GetShared(byte[] privateBytes, byte[] publicBytes)
      {
        byte[] yBytes = (byte[])publicBytes.Clone();
        yBytes[31] &= 0x7f;
        BigInteger y = new BigInteger(yBytes, isUnsigned: true, isBigEndian: false);
        BigInteger u = (1 + y) * BigInteger.ModPow((1 - y + P) % P, P - 2, P) % P;
        byte[] uBytes = new byte[32];
        u.TryWriteBytes(uBytes, out _, isUnsigned: true, isBigEndian: false);
        var agreement = new X25519Agreement();
        agreement.Init(new X25519PrivateKeyParameters(SHA512.HashData(privateBytes), 0));
        byte[] shared = new byte[agreement.AgreementSize];
        agreement.CalculateAgreement(new X25519PublicKeyParameters(uBytes), shared, 0);
        return shared;
      }

      /// <summary>The order of the base point, 2^252 + 27742317777372353535851937790883648493.</summary>
      public BigInteger N { get; } = BigInteger.Pow(2, 252) + BigInteger.Parse("27742317777372353535851937790883648493");
    }

    /// <summary>The MD5 of the text's UTF-8 bytes.</summary>
    [Serializable]
    public sealed class Md5Implementation : Dependencies.IMD5
    {
      public byte[] Hash(string p0) => MD5.HashData(System.Text.Encoding.UTF8.GetBytes(p0));
    }

    /// <summary>AES in CBC mode with PKCS#7 padding; the key's length picks AES-128, -192 or -256.</summary>
    [Serializable]
    public sealed class AesImplementation : Dependencies.IAES
    {
      public byte[] Encrypt(byte[] bytes, byte[] key, byte[] iv)
      {
        using var cipher = Aes.Create();
        cipher.Key = key;
        return cipher.EncryptCbc(bytes, iv);
      }

      public byte[] Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv)
      {
        using var cipher = Aes.Create();
        cipher.Key = key;
        return cipher.DecryptCbc(encryptedBytes, iv);
      }
    }

    /// <summary>
    /// Zip archives held in memory. Each file is reported on the event as it is done, with its
    /// name and the share of the files done so far.
    /// </summary>
    [Serializable]
    public sealed class ZipImplementation : Dependencies.IZip
    {
      public Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Streams.IStream>> Zip(Tuple<string, FSharpFunc<Guid, Streams.IStream>>[] files)
      {
        var progress = new FSharpEvent<Tuple<string, double>>();
        FSharpAsync<Unit> add(ZipArchive archive, int i) => i == files.Length ? builder.Zero() : delay(() =>
        {
          Streams.IStream source = files[i].Item2.Invoke(Guid.NewGuid());
          return builder.Bind(Streams.streamToBytes(source), fn<byte[], FSharpAsync<Unit>>(bytes =>
          {
            source.Dispose();
            using (Stream entry = archive.CreateEntry(files[i].Item1).Open())
            {
              entry.Write(bytes);
            }
            progress.Trigger(new Tuple<string, double>(files[i].Item1, (i + 1) / (double)files.Length));
            return add(archive, i + 1);
          }));
        });
        FSharpAsync<Streams.IStream> work = delay(() =>
        {
          var output = new MemoryStream();
          var archive = new ZipArchive(output, ZipArchiveMode.Create, true);
          return builder.Bind(add(archive, 0), fn<Unit, FSharpAsync<Streams.IStream>>(_ =>
          {
            archive.Dispose();
            return builder.Return<Streams.IStream>(new Streams.SimpleMemoryStream(new Memory<byte>(output.ToArray())));
          }));
        });
        return new Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Streams.IStream>>(progress.Publish, work);
      }

      public Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Tuple<string, FSharpFunc<Guid, Streams.IStream>>[]>> Unzip(Streams.IStream zip)
      {
        var progress = new FSharpEvent<Tuple<string, double>>();
        FSharpAsync<Tuple<string, FSharpFunc<Guid, Streams.IStream>>[]> work = builder.Bind(Streams.streamToBytes(zip), fn<byte[], FSharpAsync<Tuple<string, FSharpFunc<Guid, Streams.IStream>>[]>>(bytes =>
        {
          using var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
          var files = new System.Collections.Generic.List<Tuple<string, FSharpFunc<Guid, Streams.IStream>>>();
          foreach (ZipArchiveEntry entry in archive.Entries)
          {
            // Folders are the entries whose name is empty.
            if (entry.Name == "")
            {
              continue;
            }
            var content = new MemoryStream();
            using (Stream entryStream = entry.Open())
            {
              entryStream.CopyTo(content);
            }
            byte[] data = content.ToArray();
            files.Add(new Tuple<string, FSharpFunc<Guid, Streams.IStream>>(entry.FullName, fn<Guid, Streams.IStream>(_ => new Streams.SimpleMemoryStream(new Memory<byte>(data)))));
            progress.Trigger(new Tuple<string, double>(entry.FullName, files.Count / (double)archive.Entries.Count));
          }
          return builder.Return(files.ToArray());
        }));
        return new Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Tuple<string, FSharpFunc<Guid, Streams.IStream>>[]>>(progress.Publish, work);
      }
    }
  }
}
