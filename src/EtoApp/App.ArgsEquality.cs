/*
 * Implements equality, ordering, hashing, printing and Argu usage text for a two-case argument
 * union: a daemon case with no data and a tests case carrying a string. Cases are told apart by
 * Tag (0 for daemon, 1 for tests). Comparison and equality both check the tag first and only then
 * look at the tests string. The comparer-taking overloads ignore their comparer and fall back to
 * the plain versions.
 */
using System;
using System.Collections;
using Argu;
using Microsoft.FSharp.Core;

namespace EtoApp
{
    public static partial class App
    {
        public abstract partial class Args : IEquatable<Args>, IStructuralEquatable, IComparable<Args>, IComparable, IStructuralComparable, IArgParserTemplate
        {
            /// <summary>
            /// These constants match the values that Tag returns for each case.
            /// </summary>
            public static class Tags
            {
                public const int Daemon = 0;
                public const int Tests = 1;
            }

            public bool IsDaemon => this is _Daemon;

            /// <summary>
            /// Marks this factory as union case 1 and gives Argu the short switch "-t" for it.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [Argu.ArguAttributes.AltCommandLine("-t")]
            public static Args NewTests(string item)
            {
                return new Tests(item);
            }

            public bool IsTests => this is Tests;

            /// <summary>
            /// Any instance that is not Tests reports 0, which is the daemon case.
            /// </summary>
            public int Tag => this is Tests ? 1 : 0;

            public override string ToString()
            {
                // Uses F# structured "%+A" formatting, so the case name and its field are printed.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Args, string>>(
                    new PrintfFormat<FSharpFunc<Args, string>, Unit, string, string, Args>("%+A")).Invoke(this);
            }

            public int CompareTo(Args obj)
            {
                // A non-null instance sorts after null.
                if (obj == null)
                {
                    return 1;
                }

                int thisTag = Tag;
                int otherTag = obj.Tag;
                if (thisTag != otherTag)
                {
                    // With tags 0 and 1 this yields -1 or 1, so a daemon always sorts before a
                    // tests value.
                    return thisTag - otherTag;
                }

                if (this is Tests tests && obj is Tests other)
                {
                    // Ordinal comparison, so case and culture are not considered; a null item
                    // sorts before any string.
                    return string.CompareOrdinal(tests.item, other.item);
                }

                // Two daemon values have no data and compare equal.
                return 0;
            }

            public int CompareTo(object obj)
            {
                // A non-Args object throws InvalidCastException, while null becomes a null Args
                // and returns 1.
                return CompareTo((Args)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer argument is not used.
                return CompareTo((Args)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is Tests tests)
                {
                    int hash = 1;
                    int itemHash = tests.item == null ? 0 : tests.item.GetHashCode();
                    // With hash 1 the shift term is (1 << 6) + (1 >> 2) = 64, so the result is
                    // -1640531527 + itemHash + 64; a null item gives -1640531463.
                    hash = -1640531527 + (itemHash + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                // Daemon values all hash to their tag, 0.
                return Tag;
            }

            public sealed override int GetHashCode()
            {
                // Routes through the comparer overload, which ignores the comparer, so both hash
                // methods agree.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Args other && Equals(other);
            }

            /// <summary>
            /// Argu shows this text as the help line for each case.
            /// </summary>
            string IArgParserTemplate.Usage => this is Tests ? "run tests" : "run albevex as a service";

            public bool Equals(Args obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (Tag != obj.Tag)
                {
                    return false;
                }

                if (this is Tests tests && obj is Tests other)
                {
                    // Ordinal string equality, where two null items count as equal.
                    return string.Equals(tests.item, other.item);
                }

                return true;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Args other && Equals(other);
            }

            internal class _Daemon : Args
            {
                internal _Daemon()
                {
                }
            }

            public class Tests : Args
            {
                /// <summary>
                /// The tests argument value; it is not checked for null.
                /// </summary>
                internal readonly string item;

                internal Tests(string item)
                {
                    this.item = item;
                }

                /// <summary>
                /// Maps this property to field 0 of union case 1.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string Item => item;
            }
        }
    }
}
