/*
 * Models a peer filesystem operation as a tagged union of five cases (move, copy, delete, create
 * and set-length), plus a two-case entry kind, file or folder, that the move, delete and create
 * cases carry. Each PeerPathOperations value stores an integer tag in the shared base. The New*
 * factories build the case class that matches that tag, and the Is* properties and Tag read it
 * back. Ordering compares tags first and then, within one case, compares that case's fields in
 * order: ordinal comparison for paths, numeric comparison for lengths, and PeerEntryType's own
 * comparison for entry kinds. Hashing seeds with the tag and folds in the same fields, and text
 * output goes through F# structured printf formatting.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.FSharp.Core;


namespace WelsaRen
{
  public static partial class CoreTypes
  {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class PeerPathOperations : IEquatable<PeerPathOperations>, IStructuralEquatable, IComparable<PeerPathOperations>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Case discriminator: 0 Move, 1 Copy, 2 Delete, 3 Create, 4 SetLength, matching the
      /// factories and Is* properties. Comparison casts obj to this instance's case class once the
      /// two tags are equal, so a given tag must always go with the same case class.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      /// <summary>
      /// Internal, so only code in this assembly can set a tag. Code that does must keep the
      /// tag-to-case pairing listed on _tag.
      /// </summary>
      [DebuggerNonUserCode]
      internal PeerPathOperations(int _tag)
      {
        this._tag = _tag;
      }
      /// <summary>
      /// Move values are ordered by entry kind, then source path, then destination path. A file
      /// move and a folder move between the same paths are therefore distinct.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static PeerPathOperations NewMove(CoreTypes.PeerEntryType _entryType, string _pathFrom, string _pathTo)
      {
        return new PeerPathOperations.Move(_entryType, _pathFrom, _pathTo);
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMove
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 0;
        }
      }
      /// <summary>
      /// Copy has no entry kind. Two copies with the same source and destination compare equal and
      /// hash alike, whatever kind of entry was meant.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static PeerPathOperations NewCopy(string _pathFrom, string _pathTo)
      {
        return new PeerPathOperations.Copy(_pathFrom, _pathTo);
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsCopy
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 1;
        }
      }
      /// <summary>
      /// Delete values are ordered by entry kind first and then by path, so every file delete sorts
      /// before every folder delete.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static PeerPathOperations NewDelete(CoreTypes.PeerEntryType _entryType, string _path)
      {
        return new PeerPathOperations.Delete(_entryType, _path);
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsDelete
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 2;
        }
      }
      /// <summary>
      /// Create orders the same way as Delete: entry kind, then path.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      public static PeerPathOperations NewCreate(CoreTypes.PeerEntryType _entryType, string _path)
      {
        return new PeerPathOperations.Create(_entryType, _path);
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsCreate
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 3;
        }
      }
      /// <summary>
      /// The length is a long and is not range-checked here. SetLength values with the same path
      /// are ordered by this length.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      public static PeerPathOperations NewSetLength(string _path, long _length)
      {
        return new PeerPathOperations.SetLength(_path, _length);
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsSetLength
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 4;
        }
      }
      /// <summary>
      /// Raw discriminator in the range 0 to 4, usable in a switch instead of chained Is* tests.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }
      /// <summary>
      /// Called by the DebuggerDisplay attribute on the class; the "nq" there stops the debugger
      /// from wrapping the result in quotes.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerPathOperations, string>>(new PrintfFormat<FSharpFunc<PeerPathOperations,string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      /// <summary>
      /// "%+A" prints the case name followed by its field values in F# structured layout.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerPathOperations, string>>(new PrintfFormat<FSharpFunc<PeerPathOperations,string>, Unit, string, string, PeerPathOperations>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Returns negative, zero or positive. A null sorts before any instance and two nulls are
      /// equal. Different cases are ordered by tag difference: Move against SetLength gives 0 - 4 =
      /// -4, so every Move sorts ahead of every SetLength whatever their paths. Within one case the
      /// fields are compared left to right, and the first non-zero result wins.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(PeerPathOperations obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Tags are read first so that a case mismatch is settled without any cast.
            int thisTag = _tag;
            int objTag = obj._tag;
            if (thisTag == objTag)
            {
              // The type tests pick the case. SetLength is reached by elimination in the final
              // else.
              if (this is Move)
              {
                Move thisMove = (Move)this;
                Move objMove = (Move)obj;
                int ret;
                // PeerEntryType compares by tag, so here File (0) sorts before Folder (1).
                ret = thisMove._entryType.CompareTo(objMove._entryType, LanguagePrimitives.GenericComparer);
                if (ret < 0)
                {
                  return ret;
                }
                if (ret > 0)
                {
                  return ret;
                }
                // Ordinal comparison uses UTF-16 code units, so it is case-sensitive and
                // culture-independent: "B" sorts before "a", and a null path sorts before any
                // non-null one.
                ret = System.String.CompareOrdinal(thisMove._pathFrom, objMove._pathFrom);
                if (ret < 0)
                {
                  return ret;
                }
                if (ret > 0)
                {
                  return ret;
                }
                // The destination path only decides the order when the entry kind and source path
                // are both equal.
                return System.String.CompareOrdinal(thisMove._pathTo, objMove._pathTo);
              }
              else
              {
                if (this is Copy)
                {
                  Copy thisCopy = (Copy)this;
                  Copy objCopy = (Copy)obj;
                  int ret;
                  ret = System.String.CompareOrdinal(thisCopy._pathFrom, objCopy._pathFrom);
                  if (ret < 0)
                  {
                    return ret;
                  }
                  if (ret > 0)
                  {
                    return ret;
                  }
                  return System.String.CompareOrdinal(thisCopy._pathTo, objCopy._pathTo);
                }
                else
                {
                  if (this is Delete)
                  {
                    Delete thisDelete = (Delete)this;
                    Delete objDelete = (Delete)obj;
                    int ret;
                    ret = thisDelete._entryType.CompareTo(objDelete._entryType, LanguagePrimitives.GenericComparer);
                    if (ret < 0)
                    {
                      return ret;
                    }
                    if (ret > 0)
                    {
                      return ret;
                    }
                    return System.String.CompareOrdinal(thisDelete._path, objDelete._path);
                  }
                  else
                  {
                    if (this is Create)
                    {
                      Create thisCreate = (Create)this;
                      Create objCreate = (Create)obj;
                      int ret;
                      ret = thisCreate._entryType.CompareTo(objCreate._entryType, LanguagePrimitives.GenericComparer);
                      if (ret < 0)
                      {
                        return ret;
                      }
                      if (ret > 0)
                      {
                        return ret;
                      }
                      return System.String.CompareOrdinal(thisCreate._path, objCreate._path);
                    }
                    else
                    {
                      // Only tag 4 reaches this point, because the four earlier type tests have
                      // failed.
                      SetLength thisSetLength = (SetLength)this;
                      SetLength objSetLength = (SetLength)obj;
                      int ret;
                      ret = System.String.CompareOrdinal(thisSetLength._path, objSetLength._path);
                      if (ret < 0)
                      {
                        return ret;
                      }
                      if (ret > 0)
                      {
                        return ret;
                      }
                      long thisLength = thisSetLength._length;
                      long objLength = objSetLength._length;
                      // A three-way test avoids narrowing a long difference into an int result.
                      // With equal paths and lengths 10 and 20 it returns -1.
                      return thisLength < objLength ? -1 : (thisLength > objLength ? 1 : 0);
                    }
                  }
                }
              }
            }
            else
            {
              // With tags 0 to 4 the result lies between -4 and 4, so the subtraction cannot
              // overflow.
              return thisTag - objTag;
            }
          }
          else
          {
            // Any instance sorts after null.
            return 1;
          }
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }
      /// <summary>
      /// The cast throws InvalidCastException when obj is some other type. A null obj passes
      /// through and yields 1.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj)
      {
        return CompareTo((PeerPathOperations)obj);
      }
      /// <summary>
      /// Structural comparison. The comparer only reaches the entry-kind comparisons; paths stay
      /// ordinal and lengths stay numeric whatever comparer is supplied.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast happens before the null checks, so an object of the wrong type throws rather
        // than being ordered.
        PeerPathOperations objTemp = (PeerPathOperations)obj;
        if (this != null)
        {
          if ((PeerPathOperations)obj != null)
          {
            int thisTag = _tag;
            int objTag = objTemp._tag;
            if (thisTag == objTag)
            {
              if (this is Move)
              {
                Move thisMove = (Move)this;
                Move objMove = (Move)objTemp;
                int ret;
                // PeerEntryType's comparer overload ignores comp, so this still orders File before
                // Folder.
                ret = thisMove._entryType.CompareTo(objMove._entryType, comp);
                if (ret < 0)
                {
                  return ret;
                }
                if (ret > 0)
                {
                  return ret;
                }
                ret = System.String.CompareOrdinal(thisMove._pathFrom, objMove._pathFrom);
                if (ret < 0)
                {
                  return ret;
                }
                if (ret > 0)
                {
                  return ret;
                }
                return System.String.CompareOrdinal(thisMove._pathTo, objMove._pathTo);
              }
              else
              {
                if (this is Copy)
                {
                  Copy thisCopy = (Copy)this;
                  Copy objCopy = (Copy)objTemp;
                  int ret;
                  ret = System.String.CompareOrdinal(thisCopy._pathFrom, objCopy._pathFrom);
                  if (ret < 0)
                  {
                    return ret;
                  }
                  if (ret > 0)
                  {
                    return ret;
                  }
                  return System.String.CompareOrdinal(thisCopy._pathTo, objCopy._pathTo);
                }
                else
                {
                  if (this is Delete)
                  {
                    Delete thisDelete = (Delete)this;
                    Delete objDelete = (Delete)objTemp;
                    int ret;
                    ret = thisDelete._entryType.CompareTo(objDelete._entryType, comp);
                    if (ret < 0)
                    {
                      return ret;
                    }
                    if (ret > 0)
                    {
                      return ret;
                    }
                    return System.String.CompareOrdinal(thisDelete._path, objDelete._path);
                  }
                  else
                  {
                    if (this is Create)
                    {
                      Create thisCreate = (Create)this;
                      Create objCreate = (Create)objTemp;
                      int ret;
                      ret = thisCreate._entryType.CompareTo(objCreate._entryType, comp);
                      if (ret < 0)
                      {
                        return ret;
                      }
                      if (ret > 0)
                      {
                        return ret;
                      }
                      return System.String.CompareOrdinal(thisCreate._path, objCreate._path);
                    }
                    else
                    {
                      SetLength thisSetLength = (SetLength)this;
                      SetLength objSetLength = (SetLength)objTemp;
                      int ret;
                      ret = System.String.CompareOrdinal(thisSetLength._path, objSetLength._path);
                      if (ret < 0)
                      {
                        return ret;
                      }
                      if (ret > 0)
                      {
                        return ret;
                      }
                      long thisLength = thisSetLength._length;
                      long objLength = objSetLength._length;
                      return thisLength < objLength ? -1 : (thisLength > objLength ? 1 : 0);
                    }
                  }
                }
              }
            }
            else
            {
              return thisTag - objTag;
            }
          }
          else
          {
            return 1;
          }
        }
        else
        {
          if ((PeerPathOperations)obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }
      /// <summary>
      /// Starts from the tag, then folds in each field as hash = -1640531527 + (fieldHash + (hash
      /// &lt;&lt; 6) + (hash &gt;&gt; 2)), taking the fields last to first. For Copy the seed is 1,
      /// so the first step adds pathTo's hash plus 64 (1 &lt;&lt; 6) plus 0 (1 &gt;&gt; 2) to the
      /// constant, and pathFrom is mixed into that. A null string contributes 0. Because the tag is
      /// the seed, different cases with identical field values usually hash differently.
      /// </summary>
      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int hash = 0;
          // Only the entry kind receives comp; strings use their own GetHashCode.
          if (this is Move)
          {
            Move move = (Move)this;
            hash = 0;
            hash = -1640531527 + ((move._pathTo == null ? 0 : move._pathTo.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((move._pathFrom == null ? 0 : move._pathFrom.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            // The entry kind is folded in last, which mirrors comparison, where it is checked
            // first.
            hash = -1640531527 + (move._entryType.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            return hash;
          }
          else
          {
            if (this is Copy)
            {
              Copy copy = (Copy)this;
              hash = 1;
              hash = -1640531527 + ((copy._pathTo == null ? 0 : copy._pathTo.GetHashCode()) + ((hash << 6) + (hash >> 2)));
              hash = -1640531527 + ((copy._pathFrom == null ? 0 : copy._pathFrom.GetHashCode()) + ((hash << 6) + (hash >> 2)));
              return hash;
            }
            else
            {
              if (this is Delete)
              {
                Delete delete = (Delete)this;
                hash = 2;
                hash = -1640531527 + ((delete._path == null ? 0 : delete._path.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (delete._entryType.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
              }
              else
              {
                if (this is Create)
                {
                  Create create = (Create)this;
                  hash = 3;
                  hash = -1640531527 + ((create._path == null ? 0 : create._path.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                  hash = -1640531527 + (create._entryType.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                  return hash;
                }
                else
                {
                  SetLength setLength = (SetLength)this;
                  hash = 4;
                  long length = setLength._length;
                  // Folds the 64-bit length into 32 bits by XORing its low and high halves. A
                  // length of 2^32 + 5 gives 5 ^ 1 = 4.
                  hash = -1640531527 + (((int)length ^ (int)(length >> 32)) + ((hash << 6) + (hash >> 2)));
                  hash = -1640531527 + ((setLength._path == null ? 0 : setLength._path.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                  return hash;
                }
              }
            }
          }
        }
        else
        {
          // A null value hashes to 0.
          return 0;
        }
      }
      /// <summary>
      /// Uses F# generic equality hashing. Sealed, so no case class can replace it.
      /// </summary>
      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
    }
    /// <summary>
    /// A two-case union used as an entry kind: File has tag 0 and Folder has tag 1, and each is
    /// exposed as one shared static instance. Equality, ordering and hashing all work on the tag
    /// alone rather than on references. An instance built internally with tag 0 therefore equals
    /// File even though it is a different object.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class PeerEntryType : IEquatable<PeerEntryType>, IStructuralEquatable, IComparable<PeerEntryType>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      /// <summary>
      /// Created once during type initialization; the File property hands back this same object on
      /// every call.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly PeerEntryType _unique_File = new PeerEntryType(0);
      /// <summary>
      /// Internal, so outside code can only obtain File and Folder through the static properties.
      /// </summary>
      [DebuggerNonUserCode]
      internal PeerEntryType(int _tag)
      {
        this._tag = _tag;
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static PeerEntryType File
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return _unique_File;
        }
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsFile
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 0;
        }
      }
      /// <summary>
      /// The Folder singleton, created the same way as _unique_File.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly PeerEntryType _unique_Folder = new PeerEntryType(1);
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static PeerEntryType Folder
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return _unique_Folder;
        }
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsFolder
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag == 1;
        }
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerEntryType, string>>(new PrintfFormat<FSharpFunc<PeerEntryType,string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerEntryType, string>>(new PrintfFormat<FSharpFunc<PeerEntryType,string>, Unit, string, string, PeerEntryType>("%+A")).Invoke(this);
      }
      /// <summary>
      /// File against Folder gives 0 - 1 = -1, so files sort first. Null handling matches
      /// PeerPathOperations: null sorts before any instance.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(PeerEntryType obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int thisTag = _tag;
            int objTag = obj._tag;
            if (thisTag == objTag)
            {
              return 0;
            }
            else
            {
              return thisTag - objTag;
            }
          }
          else
          {
            return 1;
          }
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }
      /// <summary>
      /// Throws InvalidCastException for a non-PeerEntryType argument; null yields 1.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj)
      {
        return CompareTo((PeerEntryType)obj);
      }
      /// <summary>
      /// comp is never used, so this returns what the one-argument overload would.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj, IComparer comp)
      {
        PeerEntryType objTemp = (PeerEntryType)obj;
        if (this != null)
        {
          if ((PeerEntryType)obj != null)
          {
            int thisTag = _tag;
            int objTag = objTemp._tag;
            if (thisTag == objTag)
            {
              return 0;
            }
            else
            {
              return thisTag - objTag;
            }
          }
          else
          {
            return 1;
          }
        }
        else
        {
          if ((PeerEntryType)obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }
      /// <summary>
      /// The hash is just the tag: File gives 0 and Folder gives 1. The two cases never collide,
      /// and comp plays no part.
      /// </summary>
      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int _ = 0;
          return _ + _tag;
        }
        else
        {
          return 0;
        }
      }
      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// A null obj or one of another type yields false, and comp is unused. Two values are equal
      /// exactly when their tags match.
      /// </summary>
      [DebuggerNonUserCode]
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          PeerEntryType localPeerEntryType = obj as PeerEntryType;
          if (localPeerEntryType != null)
          {
            int thisTag = _tag;
            int objTag = localPeerEntryType._tag;
            return thisTag == objTag;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return obj == null;
        }
      }
      /// <summary>
      /// Typed equality on tags, consistent with CompareTo returning 0 for equal tags.
      /// </summary>
      [DebuggerNonUserCode]
      public bool Equals(PeerEntryType obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int thisTag = _tag;
            int objTag = obj._tag;
            return thisTag == objTag;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return obj == null;
        }
      }
      /// <summary>
      /// Uses "as", so an argument of the wrong type yields false instead of throwing as
      /// CompareTo(object) does.
      /// </summary>
      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj)
      {
        PeerEntryType localPeerEntryType = obj as PeerEntryType;
        if (localPeerEntryType != null)
        {
          return Equals(localPeerEntryType);
        }
        else
        {
          return false;
        }
      }
    }
  }
}
