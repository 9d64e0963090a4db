/*
 * Works on string and vector memory directly, reaching string fields through fixed byte offsets.
 * StringAssign copies characters into a string object and replaces its buffer when the stored
 * reserve is too small; the second overload clamps a substring and then calls the first. The fill
 * and copy helpers construct or move runs of elements in place, and the length-error helpers
 * always throw.
 */
using System;
using System.Runtime.InteropServices;
using std;

/// <summary> The template helpers that the other helpers in Module.cs call. </summary>
internal unsafe partial class Module
{
    /// <summary>
    /// Reallocates only when the stored reserve is below _Count, and the reserve then becomes
    /// exactly _Count. Only a reserve of 16 or more marks the old buffer as one to delete.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringAssign(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, sbyte* _Ptr, uint _Count)
    {
        if (*(uint*)((byte*)a + StringResOffset) < _Count)
        {
            sbyte* _Buf = (sbyte*)Module.@new(_Count + 1);
            Module.CharCopy(_Buf, _Ptr, _Count);
            if (16u <= *(uint*)((byte*)a + StringResOffset))
                Module.delete(*(void**)((byte*)a + StringBufOffset));
            *(sbyte**)((byte*)a + StringBufOffset) = _Buf;
            *(int*)((byte*)a + StringResOffset) = (int)_Count;
        }
        else
            Module.CharCopy(Module.StringPtr(a), _Ptr, _Count);
        *(int*)((byte*)a + StringSizeOffset) = (int)_Count;
        // Size and terminator are set on both paths, so a count of 0 leaves an empty, terminated
        // string.
        Module.StringPtr(a)[_Count] = 0;
        return a;
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringAssign(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Right, uint _Roff, uint _Count)
    {
        uint _Size = Module.StringSize(_Right);
        // An offset past the end throws, while a count running past the end is cut: offset 3 with
        // count 10 on a 5-character string copies 2.
        if (_Size < _Roff)
            throw new ArgumentOutOfRangeException("_Roff", "invalid string position");
        if (_Size - _Roff < _Count)
            _Count = _Size - _Roff;
        return Module.StringAssign(a, Module.StringPtr(_Right) + _Roff, _Count);
    }

    public static void VectorLengthError(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        throw new OutOfMemoryException("vector<T> too long");
    }

    public static void VectorLengthError(vector<FILELIST, allocator<FILELIST>>* a)
    {
        throw new OutOfMemoryException("vector<T> too long");
    }

    public static void VectorLengthError(vector<uint, allocator<uint>>* a)
    {
        throw new OutOfMemoryException("vector<T> too long");
    }

    public static void LocaleIncref(int _Ploc)
    {
        // Increments the int at byte 4 of the object at _Ploc; the value 0 means there is no
        // object.
        if (_Ploc != 0)
            ++*(int*)((byte*)(nint)_Ploc + 4);
    }

    public static void UninitFill(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, uint _Count, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Val, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al, _Nonscalar_ptr_iterator_tag __unnamed004)
    {
        // Constructs _Count copies of *_Val, one after another, into storage that holds no
        // elements yet.
        for (; 0 < _Count; --_Count)
        {
            Module.ConstructElement(_First, _Val);
            ++_First;
        }
    }

    /// <summary>
    /// Fills _Count slots by plain struct assignment; the allocator and tag arguments are not used.
    /// </summary>
    public static void UninitFill(FILELIST* _First, uint _Count, FILELIST* _Val, allocator<FILELIST>* _Al, _Nonscalar_ptr_iterator_tag __unnamed004)
    {
        for (; 0 < _Count; --_Count)
        {
            *_First = *_Val;
            ++_First;
        }
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* UninitCopy(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Dest, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al, _Nonscalar_ptr_iterator_tag __unnamed004)
    {
        while ((nint)_First != (nint)_Last)
        {
            Module.ConstructElement(_Dest, _First);
            ++_Dest;
            ++_First;
        }
        return _Dest;
    }

    public static FILELIST* UninitCopy(FILELIST* _First, FILELIST* _Last, FILELIST* _Dest, allocator<FILELIST>* _Al, _Nonscalar_ptr_iterator_tag __unnamed004)
    {
        // The count is in bytes, and the return value is the end of the copied range in _Dest.
        uint _Count = (uint)((nint)_Last - (nint)_First);
        return (FILELIST*)((byte*)Module.memmove(_Dest, _First, _Count) + _Count);
    }

    public static FILELIST* CopyBackward(FILELIST* _First, FILELIST* _Last, FILELIST* _Dest, _Nonscalar_ptr_iterator_tag __unnamed003)
    {
        uint _Count = (uint)((nint)_Last - (nint)_First);
        // Moves [_First, _Last) so that it ends at _Dest and returns its new start; memmove copes
        // with ranges that overlap, as when elements shift right within one vector.
        return ((FILELIST*)Module.memmove((byte*)_Dest - _Count, _First, _Count));
    }
}
