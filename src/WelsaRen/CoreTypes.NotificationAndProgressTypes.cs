/*
 * Defines the notification and progress value types shared by the program: a two-case notification
 * kind, a record describing one notification, a factory that produces WebRTC peer connections, and
 * parts of a progress type and a transfer notification kind. Notification kinds are built through
 * NewTransferNotification and NewLocalGroupReceived, and Tag tells the two cases apart.
 * Comparison, hashing and equality all check the case first and only then look at that case's
 * single payload. A Notification carries a kind together with its status, text, optional callbacks
 * and a progress value. Progress hands out shared instances for its NotLoaded and Complete cases.
 */
namespace WelsaRen
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Core;

    public static partial class CoreTypes
    {
        /// <summary>
        /// A closed sum of two cases: the constructor is internal, so only the nested
        /// TransferNotification and LocalGroupReceived subclasses exist, and each member below
        /// casts to one of them after checking the tag or type. Adding a third case means updating
        /// Tag, both CompareTo overloads, both Equals overloads and GetHashCode together, because
        /// each assumes that anything not a TransferNotification is a LocalGroupReceived.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [RequireQualifiedAccess]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class NotificationType : IEquatable<NotificationType>, IStructuralEquatable, IComparable<NotificationType>, IComparable, IStructuralComparable
        {
            [DebuggerNonUserCode]
            internal NotificationType() { }

            /// <summary>
            /// Wraps the transfer payload as case 0; the item is stored as given, with no null
            /// check.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static NotificationType NewTransferNotification(TransferNotificationType item)
            {
                return new NotificationType.TransferNotification(item);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsTransferNotification => this is TransferNotification;

            /// <summary>
            /// Wraps a group id string as case 1; a null id is accepted, and the ordinal comparison
            /// and equality below handle it.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static NotificationType NewLocalGroupReceived(string _groupId)
            {
                return new NotificationType.LocalGroupReceived(_groupId);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsLocalGroupReceived => this is LocalGroupReceived;

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public int Tag
            {
                // Derived only from the runtime subclass: LocalGroupReceived gives 1 and the other
                // case gives 0, matching the case numbers on the constructors; comparison uses
                // these numbers directly to order the cases.
                get
                {
                    return this is LocalGroupReceived ? 1 : 0;
                }
            }

            /// <summary>
            /// Used by the DebuggerDisplay attribute; it formats with the "%+0.8A" specifier rather
            /// than the plain "%+A" that ToString uses.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CoreTypes.NotificationType, string>>(new PrintfFormat<FSharpFunc<CoreTypes.NotificationType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CoreTypes.NotificationType, string>>(new PrintfFormat<FSharpFunc<CoreTypes.NotificationType, string>, Unit, string, string, CoreTypes.NotificationType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders first by case, then by payload, and a null argument sorts before this one,
            /// giving 1. Example: a TransferNotification compared with a LocalGroupReceived has
            /// tags 0 and 1, so it returns 0 - 1 = -1 and transfers sort first.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(NotificationType? obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                int thisTag = this.Tag;
                int objTag = obj.Tag;
                if (thisTag != objTag)
                {
                    return thisTag - objTag;
                }
                // Both sides are the same case from here on, so the other cast cannot fail; the
                // transfer payload is compared with the F# generic comparer.
                if (this is TransferNotification thisTransfer)
                {
                    TransferNotification objTransfer = (TransferNotification) obj;
                    return thisTransfer.item.CompareTo((object) objTransfer.item, LanguagePrimitives.GenericComparer);
                }
                // Group ids compare by ordinal character codes, not by culture;
                // string.CompareOrdinal ranks a null id before any non-null id.
                LocalGroupReceived thisGroup = (LocalGroupReceived) this;
                LocalGroupReceived objGroup = (LocalGroupReceived) obj;
                return string.CompareOrdinal(thisGroup._groupId, objGroup._groupId);
            }

            /// <summary>
            /// Casts and delegates to the typed overload, so the argument must be a
            /// NotificationType or null.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object? obj)
            {
                return this.CompareTo((NotificationType) obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, except that the transfer payload is compared
            /// with the caller's comparer; group ids still use ordinal comparison and ignore comp.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object? obj, IComparer comp)
            {
                NotificationType that = (NotificationType) obj;
                if (that == null)
                {
                    return 1;
                }
                int thisTag = this.Tag;
                int objTag = that.Tag;
                if (thisTag != objTag)
                {
                    return thisTag - objTag;
                }
                if (this is TransferNotification thisTransfer)
                {
                    TransferNotification thatTransfer = (TransferNotification) that;
                    return thisTransfer.item.CompareTo((object) thatTransfer.item, comp);
                }
                LocalGroupReceived thisGroup = (LocalGroupReceived) this;
                LocalGroupReceived thatGroup = (LocalGroupReceived) that;
                return string.CompareOrdinal(thisGroup._groupId, thatGroup._groupId);
            }

            /// <summary>
            /// Mixes the case number into the payload hash: num becomes (num &lt;&lt; 6) + (num
            /// &gt;&gt; 2), which is 0 for case 0 and 64 + 0 = 64 for case 1, and then a fixed
            /// constant is added. So a payload hash h gives constant + h for a transfer and
            /// constant + h + 64 for a group.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                int num;
                if (this is TransferNotification transfer)
                {
                    num = 0;
                    return -1640531527 + (transfer.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                LocalGroupReceived group = (LocalGroupReceived) this;
                num = 1;
                // A null group id hashes as 0, in line with equality treating two null ids as
                // equal; the string hash ignores comp.
                int groupHash = group._groupId == null ? 0 : group._groupId.GetHashCode();
                return -1640531527 + (groupHash + ((num << 6) + (num >> 2)));
            }

            /// <summary>
            /// Routes through the comparer-taking overload with the F# generic equality comparer,
            /// so the transfer payload is hashed structurally.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode((IEqualityComparer) LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality: null or a non-NotificationType gives false, and so do differing
            /// tags. After that, the transfer payload is compared through comp, while group ids use
            /// ordinal string.Equals, under which two null ids are equal.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object? obj, IEqualityComparer comp)
            {
                NotificationType that = obj as NotificationType;
                if (that == null)
                {
                    return false;
                }
                if (this.Tag != that.Tag)
                {
                    return false;
                }
                if (this is TransferNotification thisTransfer)
                {
                    TransferNotification thatTransfer = (TransferNotification) that;
                    return thisTransfer.item.Equals((object) thatTransfer.item, comp);
                }
                LocalGroupReceived thisGroup = (LocalGroupReceived) this;
                LocalGroupReceived thatGroup = (LocalGroupReceived) that;
                return string.Equals(thisGroup._groupId, thatGroup._groupId);
            }

            /// <summary>
            /// Typed equality with the same tag-then-payload steps, except that the transfer
            /// payload uses its own typed Equals rather than a supplied comparer.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(NotificationType? obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.Tag != obj.Tag)
                {
                    return false;
                }
                if (this is TransferNotification thisTransfer)
                {
                    TransferNotification objTransfer = (TransferNotification) obj;
                    return thisTransfer.item.Equals(objTransfer.item);
                }
                LocalGroupReceived thisGroup = (LocalGroupReceived) this;
                LocalGroupReceived objGroup = (LocalGroupReceived) obj;
                return string.Equals(thisGroup._groupId, objGroup._groupId);
            }

            /// <summary>
            /// Null and objects of other types give false; anything else goes to the typed Equals.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object? obj)
            {
                NotificationType that = obj as NotificationType;
                if (that != null) {
                    return this.Equals(that);
                } else {
                    return false;
                }
            }

            /// <summary>
            /// Case 0, holding one TransferNotificationType; the debugger shows it through
            /// TransferNotificationDebugView.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName]
            [DebuggerTypeProxy(typeof(TransferNotificationDebugView))]
            public class TransferNotification : NotificationType
            {
                /// <summary>
                /// Set once in the constructor and read directly by the comparison, hashing and
                /// equality members above; the public Item property exposes it.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly TransferNotificationType item;

                [DebuggerNonUserCode]
                internal TransferNotification(TransferNotificationType item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public TransferNotificationType Item => this.item;
            }

            /// <summary>
            /// Case 1, holding one group id string; the debugger shows it through
            /// LocalGroupReceivedDebugView.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName]
            [DebuggerTypeProxy(typeof(LocalGroupReceivedDebugView))]
            public class LocalGroupReceived : NotificationType
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _groupId;

                [DebuggerNonUserCode]
                internal LocalGroupReceived(string _groupId)
                {
                    this._groupId = _groupId;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public string groupId => this._groupId;
            }

            /// <summary>
            /// Debugger proxy that shows the wrapped transfer payload as Item while keeping its own
            /// reference field hidden.
            /// </summary>
            [SpecialName]
            internal class TransferNotificationDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreTypes.NotificationType.TransferNotification _obj;

                [DebuggerNonUserCode]
                public TransferNotificationDebugView(CoreTypes.NotificationType.TransferNotification obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public CoreTypes.TransferNotificationType Item => this._obj.item;
            }

            /// <summary>
            /// Debugger proxy that shows the wrapped group id under the same lower-case groupId
            /// name as the case's public property.
            /// </summary>
            [SpecialName]
            internal class LocalGroupReceivedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreTypes.NotificationType.LocalGroupReceived _obj;

                [DebuggerNonUserCode]
                public LocalGroupReceivedDebugView(CoreTypes.NotificationType.LocalGroupReceived obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public string groupId => this._obj._groupId;
            }
        }

        /// <summary>
        /// Record for one notification: the constructor sets every field, and each field is exposed
        /// only through a getter, with the CompilationMapping numbers giving the field order 0 to
        /// 8.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Notification
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Guid id;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal CoreTypes.NotificationType type;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal CoreTypes.NotificationStatus status;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string title;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string description;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string[] additionalInformation;

            /// <summary>
            /// An optional callback that takes and returns unit, where None means no action;
            /// nothing in this class invokes it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<FSharpFunc<Unit, Unit>> onClick;

            /// <summary>
            /// A second optional unit callback, stored and exposed the same way as onClick.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<FSharpFunc<Unit, Unit>> progressAction;

            /// <summary>
            /// Stored as given; no range is enforced here.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double progressPercent;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Guid Id => this.id;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public CoreTypes.NotificationType Type => this.type;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public CoreTypes.NotificationStatus Status => this.status;

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public string Title => this.title;

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public string Description => this.description;

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public string[] AdditionalInformation => this.additionalInformation;

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public FSharpOption<FSharpFunc<Unit, Unit>> OnClick => this.onClick;

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public FSharpOption<FSharpFunc<Unit, Unit>> ProgressAction => this.progressAction;

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public double ProgressPercent => this.progressPercent;

            /// <summary>
            /// Assigns every argument unchanged. The additionalInformation array is kept by
            /// reference, so later changes the caller makes to that array show through
            /// AdditionalInformation.
            /// </summary>
            public Notification(Guid id, CoreTypes.NotificationType type, CoreTypes.NotificationStatus status, string title, string description, string[] additionalInformation, FSharpOption<FSharpFunc<Unit, Unit>> onClick, FSharpOption<FSharpFunc<Unit, Unit>> progressAction, double progressPercent)
            {
                this.id = id;
                this.type = type;
                this.status = status;
                this.title = title;
                this.description = description;
                this.additionalInformation = additionalInformation;
                this.onClick = onClick;
                this.progressAction = progressAction;
                this.progressPercent = progressPercent;
            }

            /// <summary>
            /// Prints the record with the F# "%+A" format, which includes field names.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CoreTypes.Notification, string>>(new PrintfFormat<FSharpFunc<CoreTypes.Notification, string>, Unit, string, string, CoreTypes.Notification>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// Function object from unit to a peer connection. Invoke builds a fresh DRTCPeerConnection
        /// on every call, so callers sharing Instance still get a separate connection each time.
        /// </summary>
        [Serializable]
        internal sealed class PeerConnectionFactory : FSharpFunc<Unit, WebRTC.IRTCPeerConnection>
        {
            [DebuggerNonUserCode]
            internal PeerConnectionFactory() { }

            public override WebRTC.IRTCPeerConnection Invoke(Unit unitVar0)
            {
                return new WebRTCImplementation.DRTCPeerConnection();
            }

            /// <summary>
            /// Single shared factory; it keeps no state, so one instance serves every caller.
            /// </summary>
            internal static readonly CoreTypes.PeerConnectionFactory Instance = new CoreTypes.PeerConnectionFactory();
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract partial class Progress : IEquatable<CoreTypes.Progress>, IStructuralEquatable, IComparable<CoreTypes.Progress>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Created once when the type is initialised; NotLoaded returns this same object each
            /// time, so every NotLoaded value is one reference.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CoreTypes.Progress _unique_NotLoaded = new CoreTypes.Progress._NotLoaded();

            /// <summary>
            /// Shared instance for the Complete case, created together with _unique_NotLoaded.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CoreTypes.Progress _unique_Complete = new CoreTypes.Progress._Complete();

            [DebuggerNonUserCode]
            internal Progress() { }

            /// <summary>
            /// Returns the shared instance instead of allocating a new one, so repeated reads yield
            /// the identical object.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CoreTypes.Progress NotLoaded
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return _unique_NotLoaded;
                }
            }
        }

        public sealed partial class TransferNotificationType : IEquatable<TransferNotificationType>, IStructuralEquatable, IComparable<TransferNotificationType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Delegates to the comparer-taking overload with the F# generic equality comparer.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equality rests only on the _tag values: another TransferNotificationType with the
            /// same tag is equal, while a null or differently typed argument is not.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object? obj, IEqualityComparer comp)
            {
                if (this != null) {
                    TransferNotificationType that = obj as TransferNotificationType;
                    if (that != null) {
                        int thistag1 = this._tag;
                        int objtag1 = that._tag;
                        return thistag1 == objtag1;
                    } else {
                        return false;
                    }
                } else {
                    if (obj != null) {
                        return false;
                    } else {
                        return true;
                    }
                }
            }

            /// <summary>
            /// Same tag-only comparison for a typed argument; a null argument gives false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(TransferNotificationType? obj)
            {
                if (this != null) {
                    if (obj != null) {
                        int thistag1 = this._tag;
                        int objtag1 = obj._tag;
                        return thistag1 == objtag1;
                    } else {
                        return false;
                    }
                } else {
                    if (obj != null) {
                        return false;
                    } else {
                        return true;
                    }
                }
            }

            /// <summary>
            /// Filters out null and other types, then uses the typed Equals.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object? obj)
            {
                TransferNotificationType that = obj as TransferNotificationType;
                if (that != null) {
                    return this.Equals(that);
                } else {
                    return false;
                }
            }
        }
    }
}
