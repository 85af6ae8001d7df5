using System;
using Microsoft.FSharp.Core;

namespace Shared
{
    /// <summary>Whom a share member stands for.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class MemberType : FSharpShape
    {
        public static class Tags
        {
            public const int User = 0;
            public const int Device = 1;
        }

        internal MemberType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static MemberType User { get; } = new MemberType(Tags.User);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static MemberType Device { get; } = new MemberType(Tags.Device);
    }

    /// <summary>One of a user's devices; PublicKey is its peer id.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Device : FSharpShape
    {
        public Device(string name, string publicKey, bool isOnline, DeviceType deviceType)
        {
            Name = name;
            PublicKey = publicKey;
            IsOnline = isOnline;
            DeviceType = deviceType;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string PublicKey { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public bool IsOnline { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public DeviceType DeviceType { get; }
    }

    /// <summary>What a device sends the server when it logs in.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DeviceRegistration : FSharpShape
    {
        public DeviceRegistration(string publicKey, FSharpOption<string> fcmToken, DeviceType deviceType, string deviceInfo, string name, string version)
        {
            PublicKey = publicKey;
            FcmToken = fcmToken;
            DeviceType = deviceType;
            DeviceInfo = deviceInfo;
            Name = name;
            Version = version;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string PublicKey { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> FcmToken { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DeviceType DeviceType { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string DeviceInfo { get; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string Name { get; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string Version { get; }
    }

    /// <summary>A path another user shares with this user, on one of that user's devices.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SharedWithMe : FSharpShape
    {
        public SharedWithMe(string name, Guid shareId, long permissions, Device device, EntryMetadata metadata)
        {
            Name = name;
            ShareId = shareId;
            Permissions = permissions;
            Device = device;
            Metadata = metadata;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid ShareId { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public long Permissions { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public Device Device { get; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public EntryMetadata Metadata { get; }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class LoginModel : FSharpShape
    {
        public LoginModel(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Username { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Password { get; }
    }

    /// <summary>Why the server refused a login.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class LoginError : FSharpShape
    {
        public static class Tags
        {
            public const int InvalidCredentials = 0;
        }

        internal LoginError(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LoginError InvalidCredentials { get; } = new LoginError(Tags.InvalidCredentials);
    }
}
