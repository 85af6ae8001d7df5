/*
 * Defines a tag-only union (PathState), a two-case upload progress union (UploadProgress) and a
 * settings record (StringStorage), all nested in CoreTypes. PathState's equality, hashing and
 * ordering depend on its integer tag alone. UploadProgress picks its case by subclass (Zipping or
 * Uploading), and its equality, hash and ordering check the case first and then the case's fields.
 * StringStorage holds three string-keyed functions and builds typed accessors on them, storing
 * JSON or plain text under fixed keys. The SettingsFile closure classes each carry a file path and
 * an object field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Thoth.Json.Net;
using Microsoft.FSharp.Reflection;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public sealed partial class PathState : IEquatable<PathState>, System.Collections.IStructuralEquatable, IComparable<PathState>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Orders by tag difference alone. Tags 2 and 0 give 2, and a null obj gives 1. A
            /// non-PathState obj makes the cast throw InvalidCastException. The comparer argument
            /// is ignored.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp) => obj == null ? this == null ? 0 : 1 : this == null ? -1 : this._tag - ((PathState)obj)._tag;

            /// <summary>
            /// The hash is just the tag, so values that Equals treats as equal hash the same. The
            /// comparer is not consulted.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp) => this == null ? 0 : this._tag;

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// True only when obj is a PathState with the same tag. The comparer is unused,
            /// matching the tag-only hash.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) => this == null ? obj == null : obj switch {
                PathState other
                    => other._tag switch {
                        var tagOther
                            => this._tag == tagOther
                    },
                _
                    => false
            };

            /// <summary>
            /// A null argument yields false. Otherwise only the tags are compared.
            /// </summary>
            public bool Equals(PathState obj) => this == null ? obj == null : obj != null && this._tag == obj._tag;

            public override bool Equals(object obj) => obj is PathState other ? Equals(other) : false;
        }

        /// <summary>
        /// Base of the two progress cases. Tag 0 is Zipping and tag 1 is Uploading. The internal
        /// constructor limits subclasses to this assembly, and the nested case classes are the only
        /// ones declared here.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.RequireQualifiedAccess]
        public abstract class UploadProgress : IEquatable<UploadProgress>, System.Collections.IStructuralEquatable, IComparable<UploadProgress>, IComparable, System.Collections.IStructuralComparable
        {
            internal UploadProgress()
            {
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static UploadProgress NewZipping(double _percent, string _currentFile) => new Zipping(_percent, _currentFile);


            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsZipping => this is Zipping;

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static UploadProgress NewUploading(double _percent, long _bps) => new Uploading(_percent, _bps);


            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsUploading => this is Uploading;

            /// <summary>
            /// Anything that is not Uploading reports 0, so Zipping maps to 0 without its own arm.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag => this switch
            {
                Uploading _ => 1,
                _ => 0,
            };

            /// <summary>
            /// Debugger text comes from F# structured printf formatting with the "%+0.8A" format.
            /// </summary>
            internal object __DebugDisplay() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UploadProgress, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

            public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UploadProgress, string>, Unit, string, string, UploadProgress>("%+A")).Invoke(this);

            /// <summary>
            /// Sorts by case first, so any Zipping precedes any Uploading (0 - 1 = -1). Equal cases
            /// defer to CompareUnions. A null obj gives 1.
            /// </summary>
            public int CompareTo(UploadProgress obj) => this == null ? obj == null ? 0 : -1 : !(obj is null) ? this.Tag switch {
                var tag1
                    => ((UploadProgress)obj).Tag switch {
                        var tag2
                            => tag1 == tag2 ? CompareUnions(this, obj, null) : tag1 - tag2
                    }
            } : 1;

            /// <summary>
            /// Casts first, so a non-UploadProgress argument throws InvalidCastException, while
            /// null reaches the typed overload and gives 1.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((UploadProgress)obj);

            /// <summary>
            /// Same ordering as the typed overload, but the comparer is passed on to CompareUnions
            /// for equal cases. A null obj gives 1.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp) => obj == null ? this == null ? 0 : 1 : !((UploadProgress)obj is null) ? this.Tag switch {
                var tag1
                    => ((UploadProgress)obj).Tag switch {
                        var tag2
                            => tag1 == tag2 ? CompareUnions(comp, this, ((UploadProgress)obj), null) : tag1 - tag2
                    }
            } : -1;

            /// <summary>
            /// The seed starts at the case tag, so Zipping and Uploading values with equal field
            /// hashes still tend to hash differently. Each field is then folded in by adding the
            /// field hash to the constant plus the running value shifted left 6 and right 2.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                var tag = this.Tag;
                switch (tag)
                {
                    case 0:
                        var zipping = (Zipping)this;
                        {
                            var hashObj0 = 0;
                            // A null currentFile contributes 0. With seed 0 the step reduces to
                            // hash(currentFile) plus the constant, and percent is mixed in next
                            // through the comparer.
                            hashObj0 = (zipping._currentFile == null ? 0 : zipping._currentFile.GetHashCode()) + (-1640531527 + ((hashObj0 <<(6)) + (hashObj0 >>(2))));
                            return LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, (zipping)._percent) + (-1640531527 + ((hashObj0 <<(6)) + (hashObj0 >>(2))));
                        }
                    case 1:
                        var uploading = (Uploading)this;
                        {
                            var hashObj1 = 1;
                            // Folds the 64-bit bps into 32 bits by XOR of its low and high halves.
                            // For example, bps = 4294967297 has halves 1 and 1 and so contributes
                            // 0.
                            hashObj1 = ((int)uploading._bps ^ (int)(uploading._bps >> 32)) + (-1640531527 + ((hashObj1 <<(6)) + (hashObj1 >>(2))));
                            return LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, (uploading)._percent) + (-1640531527 + ((hashObj1 <<(6)) + (hashObj1 >>(2))));
                        }
                    // Unreachable through Tag, which yields only 0 or 1.
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Uses F#'s generic equality comparer so this hash agrees with the comparer-based
            /// overload.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Requires equal tags, then compares fields directly. The doubles are compared with
            /// ==, so a NaN percent never equals itself here, and strings use ordinal
            /// string.Equals. The comparer is not used.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) => this == null ? obj == null : obj is UploadProgress other ? this.Tag switch {
                var tag1
                    => ((UploadProgress)other).Tag switch {
                        var tag2
                            => tag1 == tag2 ? this.Tag switch {
                                0
                                    => ((Zipping)this) switch {
                                        var x
                                            => ((Zipping)((UploadProgress)other)) switch {
                                                var y
                                                    => (x._percent == y._percent) && string.Equals(x._currentFile, y._currentFile),
                                            },
                                    },
                                _
                                    => ((Uploading)this) switch {
                                        var x
                                            => ((Uploading)((UploadProgress)other)) switch {
                                                var y
                                                    => (x._percent == y._percent) && (x._bps == y._bps)
                                            },
                                    }
                            } : false
                    }
            } : false;

            /// <summary>
            /// A null argument is handed to EqualUnions along with this instance.
            /// </summary>
            public bool Equals(UploadProgress obj) => this == null ? obj == null : EqualUnions(this, obj, null);

            public sealed override bool Equals(object obj) => obj is UploadProgress other ? Equals(other) : false;

            /// <summary>
            /// Zipping stage: a completion percentage plus the name of the file being added. Both
            /// fields are readonly and set once by the internal constructor, which is reached
            /// through NewZipping.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(UploadProgress.ZippingDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Zipping : UploadProgress
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double _percent;

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public double percent => this._percent;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _currentFile;

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string currentFile => this._currentFile;

                internal Zipping(double _percent, string _currentFile)
                    : base()
                {
                    this._percent = _percent;
                    this._currentFile = _currentFile;
                }

            }

            /// <summary>
            /// Uploading stage: a completion percentage plus a transfer rate held as a long.
            /// Instances are created through NewUploading.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(UploadProgress.UploadingDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Uploading : UploadProgress
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double _percent;

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public double percent => this._percent;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly long _bps;

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public long bps => this._bps;

                internal Uploading(double _percent, long _bps)
                    : base()
                {
                    this._percent = _percent;
                    this._bps = _bps;
                }

            }

            /// <summary>
            /// Shown by the debugger in place of a Zipping through DebuggerTypeProxy. It reads the
            /// wrapped instance's fields directly.
            /// </summary>
            internal class ZippingDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Zipping _obj;

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public double percent => this._obj._percent;

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string currentFile => this._obj._currentFile;

                public ZippingDebugView(Zipping obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// Debugger proxy for Uploading, exposing percent and bps from the wrapped instance.
            /// </summary>
            internal class UploadingDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Uploading _obj;

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public double percent => this._obj._percent;

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public long bps => this._obj._bps;

                public UploadingDebugView(Uploading obj)
                {
                    this._obj = obj;
                }
            }
        }

        /// <summary>
        /// A record of three storage functions. The typed helpers below read and write fixed keys
        /// through Get and Set only, and Clear is stored but never called by them.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class StringStorage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<string, string> _get;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpFunc<string, string> Get => this._get;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<string, FSharpFunc<string, Unit>> _set;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> Set => this._set;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<Unit, Unit> _clear;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpFunc<Unit, Unit> Clear => this._clear;

            /// <summary>
            /// Stores the three functions exactly as given, with no null checks. A null function
            /// fails only when a helper invokes it.
            /// </summary>
            public StringStorage(FSharpFunc<string, string> get, FSharpFunc<string, FSharpFunc<string, Unit>> set, FSharpFunc<Unit, Unit> clear)
            {
                this._get = get;
                this._set = set;
                this._clear = clear;
            }

            public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<StringStorage, string>, Unit, string, string, StringStorage>("%+A")).Invoke(this);

            /// <summary>
            /// A null from Get becomes "" through OfObj/DefaultValue, so a missing key is decoded
            /// as empty text. Any decode failure, whether missing or malformed JSON, arrives as
            /// Result tag 1 (Error) and yields an empty set rather than an exception.
            /// </summary>
            public FSharpSet<string> GetDrives()
            {
                var r = Decode.fromString(Decode.Auto.generateDecoder<FSharpSet<string>>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), OptionModule.DefaultValue("", OptionModule.OfObj(_get.Invoke("DrivePaths"))));

                return r.Tag switch
                {
                    1 => SetModule.Empty<string>(),
                    _ => r.ResultValue
                };
            }

            /// <summary>
            /// Writes the set as JSON indented 4 spaces, using the same Config.extra coders that
            /// GetDrives decodes with, so the two round-trip.
            /// </summary>
            public void SetDrives(FSharpSet<string> drives)
            {
                FSharpFunc<string, string>.InvokeFast(this._set, "DrivePaths", Encode.Auto.toString(4, drives, null, FSharpOption<ExtraCoders>.Some(Config.extra), null));
            }

            /// <summary>
            /// A missing or unparseable "Theme" value falls back to Theme.Light. Enum.TryParse is
            /// case-sensitive here and also accepts numeric text such as "1", even when no member
            /// has that value.
            /// </summary>
            public Theme GetTheme()
            {
                if (Enum.TryParse<Theme>(OptionModule.DefaultValue("", OptionModule.OfObj(_get.Invoke("Theme"))), out var v))
                {
                    return v;
                }
                return Theme.Light;
            }

            /// <summary>
            /// Reuses the stored key only when it decodes to Some with exactly 32 bytes. F# None is
            /// null and fails the type pattern. A stored value of any other length is replaced by a
            /// fresh random key. The new key is written before it is returned, so the next call
            /// reads back the same bytes.
            /// </summary>
            public byte[] CreateOrGetPrivateKey()
            {
                var rawCached = Security.FromURIBase64(_get.Invoke("PrivateKey"));
                if(rawCached is FSharpOption<byte[]> cached && cached.Value.Length == 32) {
                    return cached.Value; 
                }

                var randomCached = DependenciesImplementation.ed25519.CreateRandomPrivateKey();
                var str = Security.ToURIBase64(randomCached);
                FSharpFunc<string, string>.InvokeFast(this._set, "PrivateKey", str);

                return randomCached;
            }

            /// <summary>
            /// Same read pattern as GetDrives. A missing key or bad JSON under "MappedPaths" yields
            /// an empty map.
            /// </summary>
            public FSharpMap<Guid, string> GetMappedPaths()
            {
                var r = Decode.fromString(Decode.Auto.generateDecoder<FSharpMap<Guid, string>>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), OptionModule.DefaultValue("", OptionModule.OfObj(_get.Invoke("MappedPaths"))));

                return r.Tag switch
                {
                    1 => MapModule.Empty<Guid, string>(),
                    _ => r.ResultValue
                };
            }

            /// <summary>
            /// Stores the map under "MappedPaths" as 4-space-indented JSON, which GetMappedPaths
            /// decodes back.
            /// </summary>
            public void SetMappedPaths(FSharpMap<Guid, string> permissions)
            {
                FSharpFunc<string, string>.InvokeFast(this._set, "MappedPaths", Encode.Auto.toString(4, permissions, null, FSharpOption<ExtraCoders>.Some(Config.extra), null));
            }
        }

        [Serializable]
        internal sealed partial class SettingsFileGet : FSharpFunc<string, string>
        {
            /// <summary>
            /// File path captured when the closure was built, assigned by the constructor below.
            /// </summary>
            public string @file;

            public object l;

            /// <summary>
            /// Copies both captured values as given, without validation.
            /// </summary>
            internal SettingsFileGet(string @file, object l
                ) : base()
            {
                this.@file = @file;
                this.l = l;
            }
        }

        [Serializable]
        internal sealed partial class SettingsFileSet : OptimizedClosures.FSharpFunc<string, string, Unit>
        {
            /// <summary>
            /// The two-argument closure base lets FSharpFunc.InvokeFast, as used by the
            /// StringStorage setters, pass the key and the value in one call. This field holds the
            /// captured file path.
            /// </summary>
            public string @file;

            public object l;

            internal SettingsFileSet(string @file, object l
                ) : base()
            {
                this.@file = @file;
                this.l = l;
            }
        }

        [Serializable]
        internal sealed partial class SettingsFileClear : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Same captured pair as the getter and setter closures, for the function that takes
            /// Unit.
            /// </summary>
            public string @file;

            public object l;
        }
    }
}
