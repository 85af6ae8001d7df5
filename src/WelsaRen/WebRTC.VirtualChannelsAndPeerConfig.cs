using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen {
  public static partial class WebRTC {
    /// <summary>
    /// Combines one field hash into the running hash; int arithmetic wraps on overflow instead of
    /// throwing.
    /// </summary>
    static int CombineHash(int hash, int value) {
      return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// A null string hashes to 0, which matches the way the Equals methods treat two null strings
    /// as equal.
    /// </summary>
    static int HashString(string value) {
      return value == null ? 0 : value.GetHashCode();
    }

    /// <summary>
    /// Tie-break for PeerConfig.CompareTo after Name and DeviceType, in this field order, using
    /// ordinal string comparison.
    /// </summary>
    internal static int CompareRemainingPeerConfigFields(PeerConfig left, PeerConfig right) {
      int result = string.CompareOrdinal(left.PeerApiVersion, right.PeerApiVersion);
      if (result != 0) {
        return result;
      }
      result = left.SupportedCapabilities.CompareTo(right.SupportedCapabilities);
      if (result != 0) {
        return result;
      }
      result = left.RequestedCapabilities.CompareTo(right.RequestedCapabilities);
      if (result != 0) {
        return result;
      }
      return left.MaxAuxConnections.CompareTo(right.MaxAuxConnections);
    }

    /// <summary>
    /// Hashes every field that Equals compares, so equal configs always produce the same hash.
    /// </summary>
    internal static int HashPeerConfig(PeerConfig config) {
      int hash = 0;
      hash = CombineHash(hash, config.MaxAuxConnections);
      hash = CombineHash(hash, config.RequestedCapabilities.GetHashCode());
      hash = CombineHash(hash, config.SupportedCapabilities.GetHashCode());
      hash = CombineHash(hash, HashString(config.PeerApiVersion));
      hash = CombineHash(hash, (int)config.DeviceType);
      hash = CombineHash(hash, HashString(config.Name));
      return hash;
    }

    /// <summary>
    /// buffer array object for WelsaRen WebRTC messages
    /// </summary>
    public static ArrayPool<byte> webRTCArrayPool => global::Startup.WebRTC.webRTCArrayPool;

    internal static void ReceiveStringMessage(FSharpRef<RTCDataChannelBase> self, RTCDataChannelBase channel, string message) {
      // Until a handler is set, incoming text is queued instead of being passed to a handler that
      // does not exist yet.
      if (channel.messageStringListCleared) {
        self.contents.OnStringMessage.Invoke(message);
        return;
      }
      channel.messageStringList.Add(message);
    }

    internal static void SetStringMessageHandler(RTCDataChannelBase channel, FSharpFunc<string, Unit> messageHandler) {
      channel.onStringMessage = messageHandler;
      // Queued messages are replayed in arrival order before the flag is set, so nothing is
      // dropped and later messages are not delivered ahead of earlier ones.
      channel.messageStringList.ForEach(message => channel.OnStringMessage.Invoke(message));
      channel.messageStringList.Clear();
      channel.messageStringListCleared = true;
    }

    /// <summary>
    /// Dispatches a control message by selector: "0" routes data to an existing channel, "1" opens
    /// a channel the remote side asked for, "2" is the acknowledgement of a channel this side
    /// opened, and "3" closes a channel. Any other selector is ignored without logging.
    /// </summary>
    internal static void HandleManagerMessage(FSharpRef<VirtualDataChannelManager> self, VirtualDataChannelManager manager, string msg, string msgSelector, FSharpRef<Guid> guid) {
      VirtualDataChannel channel;
      if (string.Equals(msgSelector, "0")) {
        if (manager.dataChannels.TryGetValue(guid.contents, out channel)) {
          // Data messages carry a 36-character GUID followed by a one-character selector, so the
          // payload starts at index 37.
          channel.OnStringMessage.Invoke(msg.Substring(37));
          return;
        }
        Console.WriteLine("Error: Virtual Datachannel not found");
        return;
      }
      if (string.Equals(msgSelector, "1")) {
        // A duplicate open request for a known GUID is logged and dropped, so the existing channel
        // is neither replaced nor reopened.
        if (!manager.dataChannels.TryGetValue(guid.contents, out channel)) {
          VirtualDataChannel created = new VirtualDataChannel(self.contents, msg.Substring(37), guid.contents);
          manager.dataChannels[guid.contents] = created;
          // The channel is marked Open before OnDataChannel runs, so the handler can send on it at
          // once.
          created.InternalReadyState = RTCDataChannelState.Open;
          self.contents.OnDataChannel.Invoke((RTCDataChannelBase)created);
          // The acknowledgement is the GUID text followed by "2", which the remote side handles
          // under selector "2" and marks its own channel Open.
          FSharpAsync<Unit> reply = manager.managerOutDC.SendMsg(string.Concat(guid.contents.ToString(), "2"));
          // Started without being awaited, so a failed send does not reach this handler.
          FSharpAsync.Start(reply, null);
          return;
        }
        Console.WriteLine("Error: Virtual Datachannel already exists");
        return;
      }
      if (string.Equals(msgSelector, "2")) {
        if (manager.dataChannels.TryGetValue(guid.contents, out channel)) {
          channel.InternalReadyState = RTCDataChannelState.Open;
          channel.OnOpen.Invoke(null);
          return;
        }
        Console.WriteLine("Error: Virtual Datachannel not found");
        return;
      }
      if (string.Equals(msgSelector, "3")) {
        if (manager.dataChannels.TryGetValue(guid.contents, out channel)) {
          // Removal happens before OnClose, so a close handler already sees the channel as Closed
          // and absent from the map.
          self.contents.RemoveDataChannel(guid.contents, channel);
          channel.OnClose.Invoke(null);
          return;
        }
        Console.WriteLine("Error: Virtual Datachannel not found");
      }
    }

    /// <summary>
    /// Throws for an unknown GUID, whereas the message handler only logs in that case.
    /// </summary>
    internal static VirtualDataChannel GetDataChannel(VirtualDataChannelManager manager, Guid guid) {
      VirtualDataChannel channel;
      if (manager.dataChannels.TryGetValue(guid, out channel)) {
        return channel;
      }
      Console.WriteLine("Error: Virtual Datachannel not found");
      throw new Exception("Error");
    }

    internal static VirtualDataChannel CreateDataChannel(VirtualDataChannelManager manager, string label, Guid vDCId) {
      VirtualDataChannel channel = new VirtualDataChannel(manager, label, vDCId);
      // The indexer overwrites any existing channel with the same id without closing it.
      manager.dataChannels[vDCId] = channel;
      return channel;
    }

    internal static void RemoveDataChannel(VirtualDataChannelManager manager, Guid vcId, VirtualDataChannel vDC) {
      vDC.InternalReadyState = RTCDataChannelState.Closed;
      manager.dataChannels.Remove(vcId);
    }

    internal static void CloseAllDataChannels(VirtualDataChannelManager manager) {
      // Every channel gets Closed and OnClose while the map is being enumerated; a close handler
      // that changes the map would break this loop.
      foreach (KeyValuePair<Guid, VirtualDataChannel> pair in manager.dataChannels) {
        pair.Value.InternalReadyState = RTCDataChannelState.Closed;
        pair.Value.OnClose.Invoke(null);
      }
      // Cleared only after all channels are notified.
      manager.dataChannels.Clear();
    }

    /// <summary>
    /// Carries many virtual channels over one pair of data channels: frames go out on outDC and
    /// come in on inDC, each a 36-character GUID, a selector (VirtaulMessageSelectorContstants)
    /// and the payload.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class VirtualDataChannelManager {
      internal RTCDataChannelBase managerInDC;
      internal RTCDataChannelBase managerOutDC;
      /// <summary>Concurrent: channels are made, looked up and removed by transfers running at once.</summary>
      internal IDictionary<Guid, VirtualDataChannel> dataChannels;
      internal FSharpFunc<RTCDataChannelBase, Unit> onDataChannel;
      internal FSharpFunc<string, Unit> onManagerMessage;

      /// <summary>
      /// The in-channel's text (the other side's requests and answers) is taken only once
      /// OnDataChannel is set; until then it stays queued on the channel, so a channel the other
      /// side asks for early is still handed to that handler.
      /// </summary>
      public VirtualDataChannelManager(RTCDataChannelBase inDC, RTCDataChannelBase outDC) {
        FSharpRef<VirtualDataChannelManager> self = new FSharpRef<VirtualDataChannelManager>(null);
        managerInDC = inDC;
        managerOutDC = outDC;
        dataChannels = new System.Collections.Concurrent.ConcurrentDictionary<Guid, VirtualDataChannel>();
        onDataChannel = FSharpFunc<RTCDataChannelBase, Unit>.FromConverter(channel => null);
        self.contents = this;
        onManagerMessage = FSharpFunc<string, Unit>.FromConverter(msg => {
          Guid id;
          if (msg.Length > 36 && Guid.TryParse(msg.Substring(0, 36), out id)) {
            HandleManagerMessage(self, this, msg, msg.Substring(36, 1), new FSharpRef<Guid>(id));
          } else {
            Console.WriteLine("Error: Virtual Datachannel message without an id");
          }
          return null;
        });
        // Binary messages carry their channel's 16-byte GUID before the data.
        inDC.OnBinaryMessage = FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>.FromConverter(data => {
          VirtualDataChannel channel;
          if (data.Length >= 16 && dataChannels.TryGetValue(new Guid(data.Span.Slice(0, 16)), out channel)) {
            return channel.OnBinaryMessage.Invoke(data.Slice(16));
          }
          Console.WriteLine("Error: Virtual Datachannel not found");
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        });
      }

      /// <summary>
      /// Called with each virtual channel the remote side opens, already Open.
      /// </summary>
      public FSharpFunc<RTCDataChannelBase, Unit> OnDataChannel {
        get { return onDataChannel; }
        set { onDataChannel = value; managerInDC.OnStringMessage = onManagerMessage; }
      }

      /// <summary>
      /// Registers a new channel under a fresh GUID and asks the remote side to open it; the
      /// channel turns Open (and raises OnOpen) when the remote side acknowledges.
      /// </summary>
      public FSharpAsync<RTCDataChannelBase> CreateVirtualDataChannel(string label) {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<RTCDataChannelBase>>.FromConverter(unitVar => {
          Guid vDCId = Guid.NewGuid();
          VirtualDataChannel channel = CreateDataChannel(this, label, vDCId);
          FSharpAsync<Unit> request = managerOutDC.SendMsg(vDCId.ToString() + VirtaulMessageSelectorContstants.New + label);
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(request, FSharpFunc<Unit, FSharpAsync<RTCDataChannelBase>>.FromConverter(sent =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return<RTCDataChannelBase>(channel)));
        }));
      }

      public void RemoveDataChannel(Guid vcId, VirtualDataChannel vDC) {
        WebRTC.RemoveDataChannel(this, vcId, vDC);
      }

      /// <summary>Closes every virtual channel of the manager and forgets them.</summary>
      public void Clear() {
        foreach (VirtualDataChannel channel in new List<VirtualDataChannel>(dataChannels.Values)) {
          channel.Close();
        }
        dataChannels.Clear();
      }
    }

    /// <summary>
    /// One channel of a VirtualDataChannelManager. It shares the manager's outgoing channel; text
    /// goes out framed with its GUID, bytes after its GUID.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class VirtualDataChannel : RTCDataChannelBase {
      internal VirtualDataChannelManager manager;
      internal string label;
      internal Guid guid;

      /// <summary>
      /// Its sends are queued on a queue of its own: closing a channel disposes its queue, and
      /// the manager's channel (with its connection's queue) outlives each virtual channel.
      /// </summary>
      public VirtualDataChannel(VirtualDataChannelManager manager, string label, Guid guid)
        : base(FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>>.Start(WebRTCImplementation.AgentBody.Instance, null)) {
        this.manager = manager;
        this.label = label;
        this.guid = guid;
        InternalReadyState = RTCDataChannelState.Connecting;
      }

      public RTCDataChannelState InternalReadyState { get; set; }

      public override FSharpAsync<Unit> SendAsync(string msg) {
        return manager.managerOutDC.SendAsync(guid.ToString() + VirtaulMessageSelectorContstants.Message + msg);
      }

      /// <summary>Bytes go out after the channel's GUID (16 bytes), which the remote manager routes by.</summary>
      public override FSharpAsync<Unit> SendAsync(ReadOnlyMemory<byte> p0) {
        byte[] framed = new byte[16 + p0.Length];
        guid.TryWriteBytes(framed);
        p0.Span.CopyTo(new Span<byte>(framed, 16, p0.Length));
        return manager.managerOutDC.SendAsync(new ReadOnlyMemory<byte>(framed));
      }

      /// <summary>
      /// Removes the channel here and tells the remote side, which removes it and raises its
      /// OnClose.
      /// </summary>
      public override void Close() {
        manager.RemoveDataChannel(guid, this);
        FSharpAsync.Start(manager.managerOutDC.SendMsg(guid.ToString() + VirtaulMessageSelectorContstants.Closed), null);
      }

      public override RTCDataChannelState ReadyState => InternalReadyState;

      public override string Label => label;

      public override void Destroy() {
      }
    }

    [Serializable]
    public sealed class PermisionGroup : IEquatable<PermisionGroup>, IStructuralEquatable, IComparable<PermisionGroup>, IComparable, IStructuralComparable {
      public string PermissionId { get; }
      public long Ticks { get; }

      public PermisionGroup(string permissionId, long ticks) {
        PermissionId = permissionId;
        Ticks = ticks;
      }

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PermisionGroup, string>, Unit, string, string, PermisionGroup>("%+A")).Invoke(this);
      }

      /// <summary>
      /// A null argument sorts before any instance. Ordering is ordinal by PermissionId, then by
      /// Ticks.
      /// </summary>
      public int CompareTo(PermisionGroup obj) {
        if (obj == null) {
          return 1;
        }
        int result = string.CompareOrdinal(PermissionId, obj.PermissionId);
        if (result != 0) {
          return result;
        }
        return Ticks.CompareTo(obj.Ticks);
      }

      public int CompareTo(object obj) {
        // Throws InvalidCastException for an object of another type, and a null argument gives 1.
        return CompareTo((PermisionGroup)obj);
      }

      public int CompareTo(object obj, IComparer comp) {
        return CompareTo((PermisionGroup)obj);
      }

      /// <summary>
      /// The comparer argument is ignored; the result is always the same as GetHashCode().
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        int hash = 0;
        hash = CombineHash(hash, Ticks.GetHashCode());
        hash = CombineHash(hash, HashString(PermissionId));
        return hash;
      }

      public override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp) {
        return Equals(obj as PermisionGroup);
      }

      public bool Equals(PermisionGroup obj) {
        if (obj == null) {
          return false;
        }
        return string.Equals(PermissionId, obj.PermissionId) && Ticks == obj.Ticks;
      }

      public override bool Equals(object obj) {
        PermisionGroup other = obj as PermisionGroup;
        if (other != null) {
          return Equals(other);
        }
        return false;
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PeerConfig : IEquatable<PeerConfig>, IStructuralEquatable, IComparable<PeerConfig>, IComparable, IStructuralComparable {
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string Name { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public Shared.DeviceType DeviceType { get; }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string PeerApiVersion { get; }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public long SupportedCapabilities { get; }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public long RequestedCapabilities { get; }
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public int MaxAuxConnections { get; }

      public PeerConfig(string name, Shared.DeviceType deviceType, string peerApiVersion, long supportedCapabilities, long requestedCapabilities, int maxAuxConnections) {
        Name = name;
        DeviceType = deviceType;
        PeerApiVersion = peerApiVersion;
        SupportedCapabilities = supportedCapabilities;
        RequestedCapabilities = requestedCapabilities;
        MaxAuxConnections = maxAuxConnections;
      }

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PeerConfig, string>, Unit, string, string, PeerConfig>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Ordering is ordinal by Name, then by the numeric DeviceType value, then by the remaining
      /// fields.
      /// </summary>
      public int CompareTo(PeerConfig obj) {
        if (obj == null) {
          return 1;
        }
        int result = string.CompareOrdinal(Name, obj.Name);
        if (result != 0) {
          return result;
        }
        result = ((int)DeviceType).CompareTo((int)obj.DeviceType);
        if (result != 0) {
          return result;
        }
        return CompareRemainingPeerConfigFields(this, obj);
      }

      public int CompareTo(object obj) {
        return CompareTo((PeerConfig)obj);
      }

      public int CompareTo(object obj, IComparer comp) {
        return CompareTo((PeerConfig)obj);
      }

      public int GetHashCode(IEqualityComparer comp) {
        return HashPeerConfig(this);
      }

      public override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp) {
        return Equals(obj as PeerConfig);
      }

      public bool Equals(PeerConfig obj) {
        if (obj == null) {
          return false;
        }
        return string.Equals(Name, obj.Name)
          && DeviceType == obj.DeviceType
          && string.Equals(PeerApiVersion, obj.PeerApiVersion)
          && SupportedCapabilities == obj.SupportedCapabilities
          && RequestedCapabilities == obj.RequestedCapabilities
          && MaxAuxConnections == obj.MaxAuxConnections;
      }

      public override bool Equals(object obj) {
        PeerConfig other = obj as PeerConfig;
        if (other != null) {
          return Equals(other);
        }
        return false;
      }
    }

    [Serializable]
    public sealed partial class RTCIceComponent : IEquatable<RTCIceComponent>, IStructuralEquatable, IComparable<RTCIceComponent>, IComparable, IStructuralComparable {
      internal readonly int _tag;
    }
  }
}
