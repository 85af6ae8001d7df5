/*
 * Declares the native entry points and callback signatures of a library loaded under the name
 * "WebRTC". It also defines F# function objects that carry out peer-connection steps on
 * SIPSorcery's RTCPeerConnection. The offer, answer, description and data-channel functions read
 * `connection` from the DRTCPeerConnection they capture. They convert between Shared.RTC session
 * descriptions and SIPSorcery ones and return FSharpAsync values. Data-channel creation awaits a
 * SIPSorcery task, then hands the channel to a step that logs its id and builds a DRTCDataChannel.
 * Two functions print ICE candidate errors and negotiation requests to standard output; the Ignore
 * classes are no-op functions, each with one shared instance.
 */
namespace WelsaRen
{
  using System;
  using System.Net;
  using static WebRTC;
  using Shared.RTC;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;
  using System.Runtime.InteropServices;

  public static partial class WebRTCImplementation
  {
    /// <summary>
    /// Each entry point binds by its exact EntryPoint name. The void* values returned here are
    /// opaque native handles, meaningful only when passed back unchanged to the other calls in this
    /// class.
    /// </summary>
    public static class WebRTCNative
    {
      /// <summary>
      /// The runtime's native loader resolves this name, so changing it changes which binary every
      /// DllImport below loads.
      /// </summary>
      public const string path = "WebRTC";
			
      /// <summary>
      /// A managed delegate passed here, as with every callback parameter in this class, is
      /// marshalled to a native function pointer. The delegate object must stay referenced from
      /// managed code while native code may still call it, or the garbage collector can reclaim it.
      /// </summary>
      [DllImport(path, EntryPoint = "callDelegate")]
      public static extern void callDelegate(fAction _arg1);
			
      /// <summary>
      /// The string is marshalled as a null-terminated ANSI copy for the duration of the call. The
      /// returned handle is what the later calls take as pcoPtr or pcPtr, and what deletePC
      /// receives.
      /// </summary>
      [DllImport(path, EntryPoint = "createPeerConnection")]
      public static extern unsafe void* createPeerConnection([In][MarshalAs(UnmanagedType.LPStr)] string s,on_ice_candidate _arg1,on_connection_state_change _arg2,on_datachannel _arg3);
			
      /// <summary>
      /// The returned channel handle is the dcPtr taken by registerDCCallbacks, sendDC, closeDC and
      /// deleteDC.
      /// </summary>
      [DllImport(path, EntryPoint = "createDataChannel")]
      public static extern unsafe void* createDataChannel(void* _arg1,[In][MarshalAs(UnmanagedType.LPStr)] string label,bool ordered);
			
      /// <summary>
      /// The result is a raw native string pointer, not a managed string, so callers must convert
      /// it themselves, for example with Marshal.PtrToStringAnsi.
      /// </summary>
      [DllImport(path, EntryPoint = "getDCLabel")]
      public static extern unsafe IntPtr getDCLabel(void* _arg1);
			
      /// <summary>
      /// The ready state comes back as a plain int; nothing here maps it to named states.
      /// </summary>
      [DllImport(path, EntryPoint = "getDCReadyState")]
      public static extern unsafe int getDCReadyState(void* _arg1);
			
      [DllImport(path, EntryPoint = "closeDC")]
      public static extern unsafe void closeDC(void* _arg1);
			
      [DllImport(path, EntryPoint = "addIceCandidate")]
      public static extern unsafe void addIceCandidate(void* pcPtr,[In][MarshalAs(UnmanagedType.LPStr)] string candidate,[In][MarshalAs(UnmanagedType.LPStr)] string sdpMid,int sdpMidIndex);
			
      /// <summary>
      /// The result arrives through callbacks rather than a return value. success_sdp receives a
      /// pointer to the SDP text, and failure_sdp takes no arguments, so no error detail crosses
      /// the boundary.
      /// </summary>
      [DllImport(path, EntryPoint = "createAnswer")]
      public static extern unsafe void createAnswer(void* pcoPtr,success_sdp s,failure_sdp f);
			
      [DllImport(path, EntryPoint = "createOffer")]
      public static extern unsafe void createOffer(void* pcoPtr,success_sdp s,failure_sdp f);
			
      /// <summary>
      /// isOffer selects the description type instead of an enum. Completion is reported only
      /// through the two parameterless callbacks.
      /// </summary>
      [DllImport(path, EntryPoint = "setLocalDescription")]
      public static extern unsafe void setLocalDescription(void* pcoPtr,bool isOffer,[In][MarshalAs(UnmanagedType.LPStr)] string sdp,success_set_sdp s,failure_set_sdp f);
			
      [DllImport(path, EntryPoint = "setRemoteDescription")]
      public static extern unsafe void setRemoteDescription(void* pcoPtr,bool isOffer,[In][MarshalAs(UnmanagedType.LPStr)] string sdp,success_set_sdp s,failure_set_sdp f);
      /// <summary>
      /// The returned pointer must be kept and later passed as cbPtr to unRegisterDCCallbacks
      /// together with the same dcPtr.
      /// </summary>
      [DllImport(path, EntryPoint = "registerDCCallbacks")]
      public static extern unsafe void* registerDCCallbacks(void* dcPtr,dc_on_state_change s,dc_on_message m,dc_on_ba_change b);
			
      /// <summary>
      /// data and len are raw pointer-sized values, so the caller must keep the buffer allocated or
      /// pinned for the call. isBinary separates binary from text payloads, the same flag
      /// dc_on_message delivers first.
      /// </summary>
      [DllImport(path, EntryPoint = "sendDC")]
      public static extern unsafe void sendDC(void* dcPtr,bool isBinary,IntPtr data,IntPtr len);
			
      [DllImport(path, EntryPoint = "unRegisterDCCallbacks")]
      public static extern unsafe void unRegisterDCCallbacks(void* dcPtr,void* cbPtr);
			
      /// <summary>
      /// Both the owning peer-connection handle and the channel handle are required.
      /// </summary>
      [DllImport(path, EntryPoint = "deleteDC")]
      public static extern unsafe void deleteDC(void* pcoPtr,void* dcPtr);
			
      [DllImport(path, EntryPoint = "deletePC")]
      public static extern unsafe void deletePC(void* pcoPtr);
			
      public delegate void fAction();
      /// <summary>
      /// A message arrives as a binary flag, a data pointer and a pointer-sized length, the same
      /// shape sendDC takes.
      /// </summary>
      public delegate void dc_on_message(bool p0,IntPtr p1,IntPtr p2);
      public delegate void dc_on_ba_change(ulong p0,ulong p1);
      public delegate void dc_on_state_change(int p0);
      public delegate void failure_sdp();
      public delegate void failure_set_sdp();
      public delegate void on_connection_state_change();
      public unsafe delegate void on_datachannel(void* p0);
      /// <summary>
      /// sdpMid and candidate arrive as native string pointers and need conversion before managed
      /// use.
      /// </summary>
      public delegate void on_ice_candidate(IntPtr sdpMid,int sdpMidIndex,IntPtr candidate);
      public delegate void success_sdp(IntPtr p0);
      public delegate void success_set_sdp();
    }
		
    internal sealed partial class CandidateErrorLine : FSharpFunc<string, Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo2;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal CandidateErrorLine(FSharpFunc<string, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Forwards the message string unchanged to the captured function, which performs the actual
      /// write.
      /// </summary>
      public override Unit Invoke(string arg20)
      {
        return this.clo2.Invoke(arg20);
      }
    }

    /// <summary>
    /// This is a curried step: applying a candidate consumes the first %A and returns a function
    /// still awaiting the message string.
    /// </summary>
    [Serializable]
    internal sealed class CandidateErrorPrinter : FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>> clo1;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal CandidateErrorPrinter(FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<string, Unit> Invoke(SIPSorcery.Net.RTCIceCandidate arg10)
      {
        FSharpFunc<string, Unit> f;

        var a = this.clo1.Invoke(arg10);

        // The partly applied formatter is wrapped so the string can be supplied next.
        f = new CandidateErrorLine(a);

        return f;
      }
    }

    [Serializable]
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    internal static class OnIceCandidateError
    {
      /// <summary>
      /// Writes one line to Console.Out. For example, candidate c and message "timeout" print
      /// "add_onicecandidateerror: " followed by the %A rendering of c and then "timeout" in
      /// quotes, because %A quotes strings.
      /// </summary>
      internal static void Invoke(SIPSorcery.Net.RTCIceCandidate e, string s)
      {
        FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>> f;
        PrintfFormat<FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>>, System.IO.TextWriter, Unit, Unit, Tuple<SIPSorcery.Net.RTCIceCandidate, string>> a = new PrintfFormat<FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>>, System.IO.TextWriter, Unit, Unit, Tuple<SIPSorcery.Net.RTCIceCandidate, string>>("add_onicecandidateerror: %A %A");

        // Nothing is written yet. PrintFormatLineToTextWriter returns a curried function that
        // writes the line and newline only after both arguments are applied.
        f = PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<SIPSorcery.Net.RTCIceCandidate, FSharpFunc<string, Unit>>>(System.Console.Out, a);

        // InvokeFast applies the candidate and the string in a single call.
        FSharpFunc<SIPSorcery.Net.RTCIceCandidate, string>.InvokeFast<Unit>(new CandidateErrorPrinter(f), e, s);
      }
    }

    [Serializable]
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    internal static class OnNegotiationNeeded
    {
      internal static void Invoke()
      {
        // A null cast to Unit is F#'s unit value at runtime. It fills the single %A, so the line
        // ends with the unit rendering.
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Unit, Unit>>(System.Console.Out, new PrintfFormat<FSharpFunc<Unit, Unit>, System.IO.TextWriter, Unit, Unit, Unit>("add_onnegotiationneeded: %A")).Invoke((Unit)null);
      }
    }

    [Serializable]
    internal sealed class IgnoreSessionDescription : FSharpFunc<RTCSessionDescription, Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal IgnoreSessionDescription()
      {
      
      }

      /// <summary>
      /// Returning null is returning the unit value; the description is discarded.
      /// </summary>
      public override Unit Invoke(RTCSessionDescription _arg1)
      {
        return null;
      }
      
      internal static readonly IgnoreSessionDescription Instance = new IgnoreSessionDescription();
    }

    [Serializable]
    internal sealed class IgnoreOtherSessionDescription : FSharpFunc<RTCSessionDescription, Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal IgnoreOtherSessionDescription()
      {
      
      }

      public override Unit Invoke(RTCSessionDescription _arg1)
      {
        return null;
      }
      
      internal static readonly IgnoreOtherSessionDescription Instance = new IgnoreOtherSessionDescription();
    }

    [Serializable]
    internal sealed class UnitIdentity : FSharpFunc<Unit, Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal UnitIdentity()
      {
      
      }

      /// <summary>
      /// Returns its argument unchanged.
      /// </summary>
      public override Unit Invoke(Unit x)
      {
        return x;
      }
      
      internal static readonly UnitIdentity Instance = new UnitIdentity();
    }

    [Serializable]
    internal sealed class IgnoreDataChannel : FSharpFunc<RTCDataChannelBase, Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal IgnoreDataChannel()
      {
      
      }

      public override Unit Invoke(RTCDataChannelBase _arg1)
      {
        return null;
      }
      
      internal static readonly IgnoreDataChannel Instance = new IgnoreDataChannel();
    }

    [Serializable]
    internal sealed class IgnoreIceEvent : FSharpFunc<RTCPeerConnectionIceEvent, Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal IgnoreIceEvent()
      {
      
      }

      public override Unit Invoke(RTCPeerConnectionIceEvent _arg1)
      {
        return null;
      }
      
      internal static readonly IgnoreIceEvent Instance = new IgnoreIceEvent();
    }

    [Serializable]
    internal sealed class ReturnAnswer : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<RTCSessionDescription>, Microsoft.FSharp.Control.AsyncReturn>
    {
      /// <summary>
      /// Fixed at construction and handed out each time the async runs.
      /// </summary>
      public RTCSessionDescription sessingDescription;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnAnswer(RTCSessionDescription sessingDescription)
      {
        this.sessingDescription = sessingDescription;
      }

      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<RTCSessionDescription> ctxt)
      {
        // Success passes the stored description to the continuation of whoever runs the async.
        return Microsoft.FSharp.Control.AsyncActivation<RTCSessionDescription>.Success(ctxt, sessingDescription);
      }
    }

    [Serializable]
    internal sealed class CreateAnswerAsync : FSharpFunc<Unit, FSharpAsync<RTCSessionDescription>>
    {
      public DRTCPeerConnection @this;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal CreateAnswerAsync(DRTCPeerConnection @this)
      {
        this.@this = @this;
      }


      public override FSharpAsync<RTCSessionDescription> Invoke(Unit unitVar)
      {
        // The answer is generated here, synchronously when this function is invoked, before any
        // caller runs the returned async. RawString yields its SDP text.
        string arg = this.@this.connection.CreateAnswer(IPAddress.Any).RawString();

        // The type is fixed to Answer regardless of what the SDP contains.
        RTCSessionDescription sessingDescription = new RTCSessionDescription(RTCSdpType.Answer, arg);

        // The resulting async completes at once with the precomputed description.
        return AsyncPrimitives.MakeAsync<RTCSessionDescription>(new ReturnAnswer(sessingDescription));
      }
    }

    [Serializable]
    internal sealed class IgnoreObject : FSharpFunc<object, Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal IgnoreObject()
      {
      
      }

      public override Unit Invoke(object _arg19)
      {
        // Ignores any object and returns the unit value.
        return null;
      }
      
      internal static readonly IgnoreObject Instance = new IgnoreObject();
    }

    [Serializable]
    internal sealed class ReturnDataChannel : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<RTCDataChannelBase>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public RTCDataChannelBase value;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnDataChannel(RTCDataChannelBase value)
      {
        this.value = value;
      }

      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<RTCDataChannelBase> ctxt)
      {
        // Completes the continuation with the already built wrapper.
        return Microsoft.FSharp.Control.AsyncActivation<RTCDataChannelBase>.Success(ctxt, value);
      }
    }

    [Serializable]
    internal sealed class WrapDataChannel : FSharpFunc<SIPSorcery.Net.RTCDataChannel, FSharpAsync<RTCDataChannelBase>>
    {
      public DRTCPeerConnection @this;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal WrapDataChannel(DRTCPeerConnection @this)
      {
        this.@this = @this;
      }


      public override FSharpAsync<RTCDataChannelBase> Invoke(SIPSorcery.Net.RTCDataChannel dataChannel)
      {
        PrintfFormat<FSharpFunc<Nullable<ushort>, Unit>, System.IO.TextWriter, Unit, Unit, Nullable<ushort>> printfFormat = new PrintfFormat<FSharpFunc<Nullable<ushort>, Unit>, System.IO.TextWriter, Unit, Unit, Nullable<ushort>>("DataChannel Created: %A");

        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Nullable<ushort>, Unit>>(System.Console.Out, printfFormat).Invoke(dataChannel.id);

        // The SIPSorcery channel is wrapped together with IgnoreObject.Instance and the processor
        // shared by the owning connection.
        RTCDataChannelBase value = new DRTCDataChannel(IgnoreObject.Instance, dataChannel, this.@this.processor);

        return AsyncPrimitives.MakeAsync<RTCDataChannelBase>(new ReturnDataChannel(value));
      }
    }

    [Serializable]
    internal sealed class BindDataChannel : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<RTCDataChannelBase>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<SIPSorcery.Net.RTCDataChannel> computation;

      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<SIPSorcery.Net.RTCDataChannel, FSharpAsync<RTCDataChannelBase>> binder;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BindDataChannel(FSharpAsync<SIPSorcery.Net.RTCDataChannel> computation, FSharpFunc<SIPSorcery.Net.RTCDataChannel, FSharpAsync<RTCDataChannelBase>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<RTCDataChannelBase> ctxt)
      {
        // Bind runs the computation first, feeds the resulting RTCDataChannel to binder, and lets
        // binder's async complete ctxt. A fault in the computation skips binder and reaches ctxt
        // as an exception.
        return Microsoft.FSharp.Control.AsyncPrimitives.Bind<RTCDataChannelBase, SIPSorcery.Net.RTCDataChannel>(ctxt, computation, binder);
      }
    }

    [Serializable]
    internal sealed class CreateDataChannelAsync : FSharpFunc<Unit, FSharpAsync<RTCDataChannelBase>>
    {
      public DRTCPeerConnection @this;
      public string label;
      public bool ordered;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal CreateDataChannelAsync(DRTCPeerConnection @this, string label, bool ordered)
      {
        this.@this = @this;
        this.label = label;
        this.ordered = ordered;
      }


      public override FSharpAsync<RTCDataChannelBase> Invoke(Unit unitVar)
      {
        // createDataChannel is called here, so the SIPSorcery task starts when this function is
        // invoked, not when the async is started. ordered is always set explicitly and is never
        // left null.
        FSharpAsync<SIPSorcery.Net.RTCDataChannel> computation = FSharpAsync.AwaitTask<SIPSorcery.Net.RTCDataChannel>(this.@this.connection.createDataChannel(this.label, new SIPSorcery.Net.RTCDataChannelInit
        {
          ordered = new Nullable<bool>(this.ordered)
        }));

        // Runs after the task completes: it logs the channel id and builds the wrapper.
        FSharpFunc<SIPSorcery.Net.RTCDataChannel, FSharpAsync<RTCDataChannelBase>> binder = new WrapDataChannel(this.@this);

        return AsyncPrimitives.MakeAsync<RTCDataChannelBase>(new BindDataChannel(computation, binder));
      }
    }

    [Serializable]
    internal sealed class ReturnOffer : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<RTCSessionDescription>, Microsoft.FSharp.Control.AsyncReturn>
    {
      public RTCSessionDescription sessingDescription;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnOffer(RTCSessionDescription sessingDescription)
      {
        this.sessingDescription = sessingDescription;
      }

      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<RTCSessionDescription> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<RTCSessionDescription>.Success(ctxt, sessingDescription);
      }
    }

    [Serializable]
    internal sealed class CreateOfferAsync : FSharpFunc<Unit, FSharpAsync<RTCSessionDescription>>
    {
      public DRTCPeerConnection @this;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal CreateOfferAsync(DRTCPeerConnection @this)
      {
        this.@this = @this;
      }


      public override FSharpAsync<RTCSessionDescription> Invoke(Unit unitVar)
      {
        // Same eager pattern as the answer path: the offer is built at invocation and the async
        // only yields it.
        string arg = this.@this.connection.CreateOffer(IPAddress.Any).RawString();

        RTCSessionDescription sessingDescription = new RTCSessionDescription(RTCSdpType.Offer, arg);

        return AsyncPrimitives.MakeAsync<RTCSessionDescription>(new ReturnOffer(sessingDescription));
      }
    }

    [Serializable]
    internal sealed class SetLocalDescriptionAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public DRTCPeerConnection @this;
      public RTCSessionDescription arg1;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal SetLocalDescriptionAsync(DRTCPeerConnection @this, RTCSessionDescription arg1)
      {
        this.@this = @this;
        this.arg1 = arg1;
      }


      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // The setLocalDescription task starts immediately; AwaitTask waits on it and rethrows its
        // fault inside the async. The Offer tag maps to offer, and every other tag maps to answer.
        return FSharpAsync.AwaitTask(this.@this.connection.setLocalDescription(new SIPSorcery.Net.RTCSessionDescriptionInit
        {
          sdp = this.arg1.SDP,
          type = (this.arg1.Type.Tag == Shared.RTC.RTCSdpType.Tags.Offer) ? SIPSorcery.Net.RTCSdpType.offer : SIPSorcery.Net.RTCSdpType.answer
        }));
      }
    }

    [Serializable]
    internal sealed class SetRemoteDescriptionAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public DRTCPeerConnection @this;
      public RTCSessionDescription arg1;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal SetRemoteDescriptionAsync(DRTCPeerConnection @this, RTCSessionDescription arg1)
      {
        this.@this = @this;
        this.arg1 = arg1;
      }


      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        SIPSorcery.Net.RTCPeerConnection local = this.@this.connection;

        RTCSessionDescription _arg1 = this.arg1;

        // Uses the same type mapping as the local path: Offer becomes offer, and anything else
        // becomes answer.
        SIPSorcery.Net.RTCSessionDescriptionInit anon = new SIPSorcery.Net.RTCSessionDescriptionInit
        {
          sdp = _arg1.SDP,
          type = (_arg1.Type.Tag == Shared.RTC.RTCSdpType.Tags.Offer) ? SIPSorcery.Net.RTCSdpType.offer : SIPSorcery.Net.RTCSdpType.answer
        };

        // The result of setRemoteDescription is checked here; a rejected description raises an
        // exception, so callers see the failure through the returned async.
        SIPSorcery.Net.SetDescriptionResultEnum result = local.setRemoteDescription(anon);

        // Any non-OK value appears by name in the message, for example "setRemoteDescription
        // failed: " followed by the enum member name.
        if (result != SIPSorcery.Net.SetDescriptionResultEnum.OK)
        {
          throw new InvalidOperationException("setRemoteDescription failed: " + result);
        }

        // Zero is an async that completes immediately with unit, since the work above already ran
        // synchronously.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

  }
}
