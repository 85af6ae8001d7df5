/*
 * Defines three immutable, serializable records that carry F# record metadata. A Member holds an
 * id, a display name and a kind. A ShareMember pairs a Member with a 64-bit permission value. A
 * TokenResult bundles a token, a nested sharing map of ShareMembers, a device id, two flags, its
 * own permissions and a trial-day count. Each type provides typed, untyped and comparer-taking
 * forms of equality, ordering and hashing, and orders lexicographically over its fields in
 * declaration order, so ShareMember ordering builds on Member ordering. Part of TokenResult's
 * ordering and all of its hashing are handed to ModelComparers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Shared {
    /// <summary>
    /// Immutable identity record: the three readonly fields are set only in the constructor, so
    /// equality and hash cannot change after construction, which keeps instances stable when they
    /// sit inside ShareMember values and TokenResult maps.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class Member : IEquatable<Member>, global::System.Collections.IStructuralEquatable, global::System.IComparable<Member>, global::System.IComparable, global::System.Collections.IStructuralComparable {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::System.Guid memberId;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string friendlyName;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Shared.MemberType memberKind;
        /// <summary>
        /// Field index 0 in the record metadata; indices 0 to 2 follow the same order that
        /// CompareTo and Equals check the fields in.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public global::System.Guid Id {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.memberId; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string DisplayName {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.friendlyName; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public global::Shared.MemberType MemberType {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.memberKind; }
        }
        /// <summary>
        /// Stores the arguments as given with no validation; a null displayName is accepted and is
        /// handled downstream: ordinal comparison sorts null first, string.Equals treats two nulls
        /// as equal, and hashing maps null to 0.
        /// </summary>
        public Member(global::System.Guid id, string displayName, global::Shared.MemberType memberType) {
            this.memberId = id;
            this.friendlyName = displayName;
            this.memberKind = memberType;
        }
        public override string ToString() {
            // Formats through F# structured %+A printing; a new format object is built on every
            // call.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Member, string>>((global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Member, string>, global::Microsoft.FSharp.Core.Unit, string, string>)new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Member, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.Member>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders by Id, then DisplayName, then MemberType, returning at the first non-zero result;
        /// a null argument makes this instance sort after it, so the result is 1.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(global::Shared.Member obj) {
            if (((object)obj) != (null)) {
                // Takes the F# generic comparer, so this overload gives the same Guid and
                // MemberType ordering as the comparer-taking overload when it is handed that
                // comparer.
                global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comparer, this.memberId, obj.memberId);
                if (num < 0) {
                    return num;
                }
                if (num > 0) {
                    return num;
                }
                // Ordinal comparison by character code, with no culture rules: "Zed" sorts before
                // "alice" because 'Z' (90) is below 'a' (97).
                num = string.CompareOrdinal(this.friendlyName, obj.friendlyName);
                if (num < 0) {
                    return num;
                }
                if (num > 0) {
                    return num;
                }
                return this.memberKind.CompareTo((object)obj.memberKind, comparer);
            } else {
                return 1;
            }
        }
        /// <summary>
        /// A non-Member argument throws InvalidCastException at the cast; a null argument passes
        /// the cast and yields 1 from the typed overload.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj) {
            return this.CompareTo((global::Shared.Member)obj);
        }
        /// <summary>
        /// Same field order as the typed overload, but passes the caller's comparer into the Guid
        /// and MemberType comparisons; the name is still compared ordinally whatever comp is.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj, global::System.Collections.IComparer comp) {
            global::Shared.Member member = (global::Shared.Member)obj;
            int result;
            if (((object)member) != (null)) {
                int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.memberId, member.memberId);
                if (num < 0) {
                    result = num;
                } else if (num > 0) {
                    result = num;
                } else {
                    num = string.CompareOrdinal(this.friendlyName, member.friendlyName);
                    if (num < 0) {
                        result = num;
                    } else if (num > 0) {
                        result = num;
                    } else {
                        result = this.memberKind.CompareTo((object)member.memberKind, comp);
                    }
                }
            } else {
                result = 1;
            }
            return result;
        }
        /// <summary>
        /// Folds three field hashes into one accumulator. Each step computes num = -1640531527 + (h
        /// + (num &lt;&lt; 6) + (num &gt;&gt; 2)). Fields are mixed in reverse declaration order:
        /// kind, then name, then id, so swapping values between fields changes the hash.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
            int num = 0;
            // Starting from 0, the shifts contribute nothing here, so num becomes -1640531527 plus
            // the kind's hash; a kind hash of 0 leaves num at -1640531527.
            num = -1640531527 + (this.memberKind.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            string name = this.friendlyName;
            // The name hash ignores comp and uses the string's own hash, with null mapped to 0,
            // which fits Equals comparing names with string.Equals.
            num = -1640531527 + (((name == null) ? 0 : ((object)name).GetHashCode()) + ((num << 6) + (num >> 2)));
            // The id is hashed through comp, like the kind; only the name bypasses the supplied
            // comparer.
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.memberId) + ((num << 6) + (num >> 2)));
            return num;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode() {
            // Routes through the comparer-taking overload with the F# generic equality comparer,
            // so both entry points share one mixing routine.
            global::System.Collections.IEqualityComparer comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer;
            return this.GetHashCode(comp);
        }
        /// <summary>
        /// Uses as, so a null or non-Member argument returns false instead of throwing, unlike
        /// CompareTo(object). The checks short-circuit in the order id, name, kind.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
            global::Shared.Member member = obj as global::Shared.Member;
            bool bl;
            if (member != null) {
                bl = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.memberId, member.memberId) && string.Equals(this.friendlyName, member.friendlyName) && this.memberKind.Equals((object)member.memberKind, comp);
            } else {
                bl = false;
            }
            return bl;
        }
        /// <summary>
        /// Typed equality: the id uses the library's default Guid equality, the name ordinal string
        /// equality and the kind its own Equals without a comparer; a null argument gives false.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(global::Shared.Member obj) {
            bool bl;
            if (((object)obj) != (null)) {
                bl = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.memberId, obj.memberId) && string.Equals(this.friendlyName, obj.friendlyName) && this.memberKind.Equals(obj.memberKind);
            } else {
                bl = false;
            }
            return bl;
        }
        /// <summary>
        /// A failed as-cast (null or another type) gives false; otherwise this defers to the typed
        /// Equals.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object obj) {
            global::Shared.Member member = obj as global::Shared.Member;
            bool result;
            if (member != null) {
                result = this.Equals(member);
            } else {
                result = false;
            }
            return result;
        }
    }
    /// <summary>
    /// Immutable pairing of a Member with permission bits. Neither field is checked, yet ordering,
    /// equality and hashing all call into the stored Member, so a null Member throws
    /// NullReferenceException from those members.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class ShareMember : IEquatable<ShareMember>, global::System.Collections.IStructuralEquatable, global::System.IComparable<ShareMember>, global::System.IComparable, global::System.Collections.IStructuralComparable {
        /// <summary>
        /// Holds the Member reference passed to the constructor, so several ShareMembers can refer
        /// to one Member instance.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Shared.Member sharedMember;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly long permissionBits;
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public global::Shared.Member Member {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.sharedMember; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public long Permissions {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.permissionBits; }
        }
        public ShareMember(global::Shared.Member member, long permissions) {
            this.sharedMember = member;
            this.permissionBits = permissions;
        }
        public override string ToString() {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.ShareMember, string>>((global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.ShareMember, string>, global::Microsoft.FSharp.Core.Unit, string, string>)new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.ShareMember, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.ShareMember>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders by Member first, through Member's comparer-taking CompareTo with the F# generic
        /// comparer, and only on a tie by permissions; a null argument returns 1.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(global::Shared.ShareMember obj) {
            int result;
            if (((object)obj) != (null)) {
                global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                int num = this.sharedMember.CompareTo((object)obj.sharedMember, comparer);
                if (num < 0) {
                    result = num;
                } else if (num > 0) {
                    result = num;
                } else {
                    long num2 = this.permissionBits;
                    long num3 = obj.permissionBits;
                    // Maps the result to -1, 0 or 1 with explicit tests instead of subtracting,
                    // since a difference of two longs may not fit an int: 5 against 3 gives 1, and
                    // 3 against 3 gives 0.
                    result = ((num2 < num3) ? -1 : ((num2 == num3) ? 0 : 1));
                }
            } else {
                result = 1;
            }
            return result;
        }
        /// <summary>
        /// The cast throws InvalidCastException for other types; null yields 1 through the typed
        /// overload.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj) {
            return this.CompareTo((global::Shared.ShareMember)obj);
        }
        /// <summary>
        /// Same order as the typed overload, but the supplied comparer is handed down into Member's
        /// comparison.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj, global::System.Collections.IComparer comp) {
            global::Shared.ShareMember shareMember = (global::Shared.ShareMember)obj;
            int result;
            if (((object)shareMember) != (null)) {
                int num = this.sharedMember.CompareTo((object)shareMember.sharedMember, comp);
                if (num < 0) {
                    result = num;
                } else if (num > 0) {
                    result = num;
                } else {
                    long num2 = this.permissionBits;
                    result = ((num2 < shareMember.permissionBits) ? -1 : ((num2 == shareMember.permissionBits) ? 0 : 1));
                }
            } else {
                result = 1;
            }
            return result;
        }
        /// <summary>
        /// Mixes permissions first and the Member hash second, reversing field order, with the same
        /// accumulator step that Member uses.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
            int num = 0;
            long num2 = this.permissionBits;
            // Folds 64 bits to 32 by XOR of the low and high halves: 4294967299 (2^32 + 3) gives 3
            // ^ 1 = 2, so num becomes -1640531527 + 2 = -1640531525.
            num = -1640531527 + (((int)num2 ^ (int)(num2 >> 32)) + ((num << 6) + (num >> 2)));
            // The Member hash goes through its comparer-taking overload, so comp reaches the
            // Member's id and kind hashes.
            num = -1640531527 + (this.sharedMember.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode() {
            global::System.Collections.IEqualityComparer comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer;
            return this.GetHashCode(comp);
        }
        /// <summary>
        /// Member is compared with comp and permissions with ==; null or wrong-type arguments give
        /// false.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
            global::Shared.ShareMember shareMember = obj as global::Shared.ShareMember;
            bool result;
            if (shareMember != null) {
                result = this.sharedMember.Equals((object)shareMember.sharedMember, comp) && this.permissionBits == shareMember.permissionBits;
            } else {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Member equality here goes through Member.Equals(Member), the comparer-free overload, and
        /// then permissions must match exactly.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(global::Shared.ShareMember obj) {
            bool bl;
            if (((object)obj) != (null)) {
                bl = this.sharedMember.Equals(obj.sharedMember) && this.permissionBits == obj.permissionBits;
            } else {
                bl = false;
            }
            return bl;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object obj) {
            global::Shared.ShareMember shareMember = obj as global::Shared.ShareMember;
            bool result;
            if (shareMember != null) {
                result = this.Equals(shareMember);
            } else {
                result = false;
            }
            return result;
        }
    }
    /// <summary>
    /// Immutable result bundle of seven fields. Equality checks all seven directly. Ordering
    /// compares the first three here and passes the rest of the decision to ModelComparers, and
    /// hashing is handed off there entirely.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class TokenResult : IEquatable<TokenResult>, global::System.Collections.IStructuralEquatable, global::System.IComparable<TokenResult>, global::System.IComparable, global::System.Collections.IStructuralComparable {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string tokenValue;
        /// <summary>
        /// Two levels of immutable FSharpMap keyed by Guid, with ShareMember leaves; the F# generic
        /// comparison and equality used below walk both levels.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>> sharingMap;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::System.Guid deviceGuid;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly bool enabled;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly long myPermissionBits;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly bool billingAdded;
        /// <summary>
        /// Any int is stored, including zero or negative; nothing here clamps it.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int trialDays;
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string Token {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.tokenValue; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>> SharingWith {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.sharingMap; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public global::System.Guid DeviceId {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.deviceGuid; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public bool IsEnabled {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.enabled; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public long MyPermissions {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.myPermissionBits; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public bool BillingProfileAdded {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.billingAdded; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public int TrialDaysLeft {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.trialDays; }
        }
        /// <summary>
        /// Stores all seven values as given; a null token or sharing map is not rejected here.
        /// </summary>
        public TokenResult(string token, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>> sharingWith, global::System.Guid deviceId, bool isEnabled, long myPermissions, bool billingProfileAdded, int trialDaysLeft) {
            this.tokenValue = token;
            this.sharingMap = sharingWith;
            this.deviceGuid = deviceId;
            this.enabled = isEnabled;
            this.myPermissionBits = myPermissions;
            this.billingAdded = billingProfileAdded;
            this.trialDays = trialDaysLeft;
        }
        public override string ToString() {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.TokenResult, string>>((global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.TokenResult, string>, global::Microsoft.FSharp.Core.Unit, string, string>)new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.TokenResult, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.TokenResult>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Compares the token ordinally, then the sharing map and the device id through the F#
        /// generic comparer, returning early on a decided result; a null argument returns 1.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(global::Shared.TokenResult obj) {
            if (((object)obj) != (null)) {
                int num = string.CompareOrdinal(this.tokenValue, obj.tokenValue);
                if (num < 0) {
                    return num;
                }
                if (num > 0) {
                    return num;
                }
                num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.sharingMap, obj.sharingMap);
                if (num < 0) {
                    return num;
                }
                if (num > 0) {
                    return num;
                }
                // Only a negative device comparison returns directly. A zero or positive num is
                // passed on to ModelComparers.CompareTokenResult, so that call decides the final
                // result in both cases.
                num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.deviceGuid, obj.deviceGuid);
                if (num < 0) {
                    return num;
                }
                return global::App.Devices.Comparison.ModelComparers.CompareTokenResult(this, obj, num, null);
            }
            return 1;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj) {
            return this.CompareTo((global::Shared.TokenResult)obj);
        }
        /// <summary>
        /// Mirrors the typed overload but passes comp to the map and device comparisons and
        /// finishes through CompareTokenResultWith instead.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj, global::System.Collections.IComparer comp) {
            global::Shared.TokenResult tokenResult = (global::Shared.TokenResult)obj;
            int result;
            if (((object)tokenResult) != (null)) {
                int num = string.CompareOrdinal(this.tokenValue, tokenResult.tokenValue);
                if (num < 0) {
                    result = num;
                } else if (num > 0) {
                    result = num;
                } else {
                    num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>>>(comp, this.sharingMap, tokenResult.sharingMap);
                    if (num < 0) {
                        result = num;
                    } else if (num > 0) {
                        result = num;
                    } else {
                        num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.deviceGuid, tokenResult.deviceGuid);
                        if (num < 0) {
                            result = num;
                        } else {
                            result = global::App.Devices.Comparison.ModelComparers.CompareTokenResultWith(this, tokenResult, num, null);
                        }
                    }
                }
            } else {
                result = 1;
            }
            return result;
        }
        /// <summary>
        /// No fields are mixed here; the whole hash comes from ModelComparers.GetTokenResultHash,
        /// given the comparer and this instance.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
            return global::App.Devices.Comparison.ModelComparers.GetTokenResultHash(comp, this, null);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode() {
            global::System.Collections.IEqualityComparer comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer;
            return this.GetHashCode(comp);
        }
        /// <summary>
        /// Checks all seven fields in declaration order, stopping at the first mismatch. The map
        /// and device id use comp, the token uses ordinal string equality, and the rest use ==.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
            global::Shared.TokenResult tokenResult = obj as global::Shared.TokenResult;
            bool result;
            if (tokenResult != null) {
                result = string.Equals(this.tokenValue, tokenResult.tokenValue)
                    && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>>>(comp, this.sharingMap, tokenResult.sharingMap)
                    && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.deviceGuid, tokenResult.deviceGuid)
                    && this.enabled == tokenResult.enabled
                    && this.myPermissionBits == tokenResult.myPermissionBits
                    && this.billingAdded == tokenResult.billingAdded
                    && this.trialDays == tokenResult.trialDays;
            } else {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Same field order as the comparer overload, but the map and device id use the library's
        /// default equality; a null argument gives false.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(global::Shared.TokenResult obj) {
            if (((object)obj) != (null)) {
                return string.Equals(this.tokenValue, obj.tokenValue)
                    && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Microsoft.FSharp.Collections.FSharpMap<global::System.Guid, global::Shared.ShareMember>>>(this.sharingMap, obj.sharingMap)
                    && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.deviceGuid, obj.deviceGuid)
                    && this.enabled == obj.enabled
                    && this.myPermissionBits == obj.myPermissionBits
                    && this.billingAdded == obj.billingAdded
                    && this.trialDays == obj.trialDays;
            } else {
                return false;
            }
        }
        /// <summary>
        /// A failed as-cast (null or another type) gives false; otherwise this defers to the typed
        /// Equals.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object obj) {
            global::Shared.TokenResult tokenResult = obj as global::Shared.TokenResult;
            bool result;
            if (tokenResult != null) {
                result = this.Equals(tokenResult);
            } else {
                result = false;
            }
            return result;
        }
    }
}
