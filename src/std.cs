using System.Runtime.InteropServices;

// The C++ standard library types that the template helpers in Module.cs name. Only their sizes
// matter: the helpers reach their members through byte offsets.
namespace std
{
    /// <summary>
    /// Each Size must equal the native object's byte size, or every field placed after an embedded
    /// one shifts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal unsafe struct basic_string<_Elem, _Traits, _Ax> { private fixed byte _Bx[28]; }

    /// <summary>
    /// These appear only as type arguments. An empty C# struct still takes one byte if it is ever
    /// embedded.
    /// </summary>
    internal unsafe struct char_traits<_Elem> { }

    internal unsafe struct allocator<_Ty> { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct vector<_Ty, _Ax>
    {
        private fixed byte _Myval[16];

        /// <summary>
        /// The iterators hold a real pointer, so their size follows the process's pointer width,
        /// unlike the fixed byte blocks.
        /// </summary>
        internal unsafe struct iterator { private void* _Ptr; }

        internal unsafe struct const_iterator { private void* _Ptr; }
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct _Vector_val<_Ty, _Alloc> { private fixed byte _Myval[16]; }

    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal unsafe struct _String_val<_Ty, _Alloc> { private fixed byte _Myval[28]; }

    /// <summary>
    /// An int field keeps this at 4 bytes in both 32-bit and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal unsafe struct _String_base { private int _Myfirst; }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal unsafe struct _Container_base { private int _Myfirst; }

    internal unsafe struct _Scalar_ptr_iterator_tag { }

    internal unsafe struct _Nonscalar_ptr_iterator_tag { }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal unsafe struct exception { private fixed byte _Data[12]; }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal unsafe struct logic_error { private fixed byte _Data[40]; }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal unsafe struct _Lockit { private int _Locktype; }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal unsafe struct locale { private int _Ptr; }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal unsafe struct _Timevec { private int _Timeptr; }
}
