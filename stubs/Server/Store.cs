// Stand-in for the program's back end: users, devices, tokens and shares, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;

namespace Server
{
    /// <summary>An unknown token: the API answers 401.</summary>
    internal sealed class UnknownTokenException : Exception
    {
    }

    /// <summary>An unknown share: the API answers 404.</summary>
    internal sealed class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }

    internal sealed class UserRecord
    {
        public Guid Id;
        public string Name;
        public string Password;
    }

    internal sealed class DeviceRecord
    {
        public Guid Id;
        public Guid UserId;
        public DeviceRegistration Registration;
    }

    internal sealed class ShareRecord
    {
        public Guid Id;
        public Guid OwnerId;
        public string Name;
        public EntryMetadata Metadata;
        public Guid DeviceId;
        public List<ShareMember> Members;
    }

    /// <summary>Who a token stands for: a user signed in on one device.</summary>
    internal sealed class Session
    {
        public Guid UserId;
        public Guid DeviceId;
    }

    /// <summary>
    /// Everything the server knows, behind one lock. Users are given at start; a device gets its
    /// id the first time its public key logs in and keeps it; each login gives a new token and the
    /// older ones stay valid while the server runs.
    /// </summary>
    internal sealed class Store
    {
        /// <summary>The permission bits of a share's creator: every right.</summary>
        public const long OwnerPermissions = 31L;

        internal readonly object Gate = new object();

        private readonly Dictionary<string, UserRecord> usersByName = new Dictionary<string, UserRecord>();

        private readonly Dictionary<Guid, UserRecord> users = new Dictionary<Guid, UserRecord>();

        private readonly Dictionary<Guid, DeviceRecord> devices = new Dictionary<Guid, DeviceRecord>();

        private readonly Dictionary<string, Guid> deviceIdsByKey = new Dictionary<string, Guid>();

        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        private readonly Dictionary<Guid, ShareRecord> shares = new Dictionary<Guid, ShareRecord>();

        /// <summary>Whether a device has a hub connection now; the bridge sets it.</summary>
        internal Func<Guid, bool> IsOnline = _ => false;

        /// <summary>(owner, member, permission bits): each share the owner creates has the member user too.</summary>
        private readonly List<Tuple<string, string, long>> memberships;

        public Store(IEnumerable<Tuple<string, string>> namesAndPasswords, IEnumerable<Tuple<string, string, long>> memberships)
        {
            this.memberships = memberships.ToList();
            foreach (Tuple<string, string> user in namesAndPasswords)
            {
                UserRecord record = new UserRecord { Id = Guid.NewGuid(), Name = user.Item1, Password = user.Item2 };
                usersByName[record.Name] = record;
                users[record.Id] = record;
            }
        }

        public IEnumerable<string> UserNames => usersByName.Keys;

        internal Session Resolve(string token)
        {
            if (token != null && sessions.TryGetValue(token, out Session session))
            {
                return session;
            }
            throw new UnknownTokenException();
        }

        internal Session Resolve(FSharpOption<string> token)
        {
            return token == null ? null : Resolve(token.Value);
        }

        public FSharpResult<TokenResult, FSharpList<LoginError>> Login(LoginModel login, DeviceRegistration registration)
        {
            lock (Gate)
            {
                if (login == null || login.Username == null || !usersByName.TryGetValue(login.Username, out UserRecord user) || user.Password != login.Password)
                {
                    return FSharpResult<TokenResult, FSharpList<LoginError>>.NewError(FSharpList<LoginError>.Cons(LoginError.InvalidCredentials, FSharpList<LoginError>.Empty));
                }
                if (!deviceIdsByKey.TryGetValue(registration.PublicKey, out Guid deviceId))
                {
                    deviceId = Guid.NewGuid();
                    deviceIdsByKey[registration.PublicKey] = deviceId;
                }
                devices[deviceId] = new DeviceRecord { Id = deviceId, UserId = user.Id, Registration = registration };
                string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray());
                sessions[token] = new Session { UserId = user.Id, DeviceId = deviceId };
                // The stand-in answers unpaid and with no trial.
                TokenResult result = new TokenResult(token, SharingWith(user.Id), deviceId, true, 0L, false, 0);
                return FSharpResult<TokenResult, FSharpList<LoginError>>.NewOk(result);
            }
        }

        /// <summary>
        /// The shares a user owns: share id → member id → member. Each of the user's devices is
        /// one of them too, under its device id, with the user as its member with every right:
        /// the client maps a device id to the device's own files ("My Devices") and checks a
        /// request's rights in this map as it does for a share.
        /// </summary>
        private FSharpMap<Guid, FSharpMap<Guid, ShareMember>> SharingWith(Guid userId)
        {
            UserRecord user = users[userId];
            ShareMember owner = new ShareMember(new Member(user.Id, user.Name, MemberType.User), OwnerPermissions);
            IEnumerable<Tuple<Guid, FSharpMap<Guid, ShareMember>>> ownDevices = devices.Values.Where(d => d.UserId == userId).Select(d =>
                Tuple.Create(d.Id, MapModule.OfSeq(new[] { Tuple.Create(user.Id, owner) })));
            return MapModule.OfSeq(ownDevices.Concat(shares.Values.Where(s => s.OwnerId == userId).Select(s =>
                Tuple.Create(s.Id, MapModule.OfSeq(s.Members.Select(m => Tuple.Create(m.Member.Id, m)))))));
        }

        public FSharpMap<Guid, Device> GetDevicesForUser(string token, FSharpOption<Guid> userId, FSharpList<Guid> deviceIds)
        {
            lock (Gate)
            {
                Session session = Resolve(token);
                Guid owner = userId == null ? session.UserId : userId.Value;
                IEnumerable<DeviceRecord> found = devices.Values.Where(d => d.UserId == owner && (deviceIds.IsEmpty || deviceIds.Contains(d.Id)));
                return MapModule.OfSeq(found.Select(d => Tuple.Create(d.Id, ToDevice(d))));
            }
        }

        private Device ToDevice(DeviceRecord device)
        {
            return new Device(device.Registration.Name, device.Registration.PublicKey, IsOnline(device.Id), device.Registration.DeviceType);
        }

        private Device DeviceOf(Guid deviceId)
        {
            return devices.TryGetValue(deviceId, out DeviceRecord device) ? ToDevice(device) : new Device("", "", false, DeviceType.Unknown);
        }

        /// <summary>
        /// The permission bits a user (on a device) holds in a share, or null when neither the
        /// user nor the device is one of its members; the owner, on any of its devices, holds
        /// every right.
        /// </summary>
        internal static long? MemberPermissions(ShareRecord share, Guid userId, Guid deviceId)
        {
            long? permissions = share.OwnerId == userId ? OwnerPermissions : null;
            foreach (ShareMember member in share.Members)
            {
                bool isUser = member.Member.MemberType.Tag == MemberType.Tags.User && member.Member.Id == userId;
                bool isDevice = member.Member.MemberType.Tag == MemberType.Tags.Device && member.Member.Id == deviceId;
                if (isUser || isDevice)
                {
                    permissions = (permissions ?? 0L) | member.Permissions;
                }
            }
            return permissions;
        }

        private SharedWithMe ToSharedWithMe(ShareRecord share, long permissions)
        {
            return new SharedWithMe(share.Name, share.Id, permissions, DeviceOf(share.DeviceId), share.Metadata);
        }

        /// <summary>Shares other users made that have this user (or this device) as a member, by owner.</summary>
        public FSharpMap<Guid, FSharpList<SharedWithMe>> GetSharedWithMe(string token)
        {
            lock (Gate)
            {
                Session session = Resolve(token);
                var byOwner = shares.Values
                    .Where(s => s.OwnerId != session.UserId)
                    .Select(s => Tuple.Create(s, MemberPermissions(s, session.UserId, session.DeviceId)))
                    .Where(t => t.Item2.HasValue)
                    .GroupBy(t => t.Item1.OwnerId);
                return MapModule.OfSeq(byOwner.Select(g => Tuple.Create(g.Key, ListModule.OfSeq(g.Select(t => ToSharedWithMe(t.Item1, t.Item2.Value))))));
            }
        }

        /// <summary>The share, when userId owns it and the caller is one of its members; no token, no share.</summary>
        public FSharpOption<SharedWithMe> IsSharedWithMe(FSharpOption<string> token, Guid userId, Guid shareId)
        {
            lock (Gate)
            {
                Session session = Resolve(token);
                if (session == null || !shares.TryGetValue(shareId, out ShareRecord share) || share.OwnerId != userId)
                {
                    return null;
                }
                long? permissions = MemberPermissions(share, session.UserId, session.DeviceId);
                return permissions.HasValue ? FSharpOption<SharedWithMe>.Some(ToSharedWithMe(share, permissions.Value)) : null;
            }
        }

        /// <summary>
        /// A new share on one of the caller's devices; that device, its creator, is its first
        /// member, with every right, then each member the start-up data gives the creator's shares.
        /// </summary>
        public Tuple<Guid, FSharpList<ShareMember>> CreateShare(string token, string name, EntryMetadata metadata, Guid deviceId)
        {
            lock (Gate)
            {
                Session session = Resolve(token);
                UserRecord user = users[session.UserId];
                ShareRecord share = new ShareRecord
                {
                    Id = Guid.NewGuid(),
                    OwnerId = user.Id,
                    Name = name,
                    Metadata = metadata,
                    DeviceId = deviceId,
                    Members = new List<ShareMember> { new ShareMember(new Member(deviceId, DeviceOf(deviceId).Name, MemberType.Device), OwnerPermissions) }
                };
                foreach (Tuple<string, string, long> membership in memberships.Where(m => m.Item1 == user.Name && usersByName.ContainsKey(m.Item2)))
                {
                    UserRecord member = usersByName[membership.Item2];
                    share.Members.Add(new ShareMember(new Member(member.Id, member.Name, MemberType.User), membership.Item3));
                }
                shares[share.Id] = share;
                return Tuple.Create(share.Id, ListModule.OfSeq(share.Members));
            }
        }

        public Tuple<string, FSharpList<ShareMember>> GetShare(string token, Guid shareId)
        {
            lock (Gate)
            {
                Resolve(token);
                if (!shares.TryGetValue(shareId, out ShareRecord share))
                {
                    throw new NotFoundException("no share " + shareId);
                }
                return Tuple.Create(share.Name, ListModule.OfSeq(share.Members));
            }
        }

        internal ShareRecord FindShare(Guid shareId)
        {
            return shares.TryGetValue(shareId, out ShareRecord share) ? share : null;
        }
    }
}
