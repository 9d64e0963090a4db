/*
 * Gives the rest of the program raw-memory helpers for three jobs: native string and vector
 * containers, a packed archive file table, and an orthographic OpenGL model view. Every helper
 * works on a caller's pointer plus fixed byte offsets, so all shared state lives in the caller's
 * memory. The offset constants and the element sizes of 28 bytes per string, 130 per file entry
 * and 4 per uint must agree across every method. Archive calls branch on the high byte of a
 * version word to versioned table and add routines, and file data passes through compression,
 * encryption and nibble swapping. For drawing, SetBoundingBox fills the box that ResetCamera
 * reads, and RenderScene calls ApplyCamera each frame after InitView has set the viewport and
 * blending.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using std;

internal unsafe partial class Module
{
    /// <summary>
    /// String layout: characters sit inline at offset 4 while the capacity at offset 24 is below
    /// 16, and otherwise offset 4 holds a heap pointer. The size is at offset 20, and the whole
    /// object spans 28 bytes, which is the stride every string vector helper uses.
    /// </summary>
    private const int StringBufOffset = 4;
    private const int StringSizeOffset = 20;
    private const int StringResOffset = 24;
    /// <summary>
    /// Vector layout: three pointer-sized ints mark the first element, one past the last element
    /// and one past the end of the block. All three are zero when the vector owns no block.
    /// </summary>
    private const int VectorFirstOffset = 4;
    private const int VectorLastOffset = 8;
    private const int VectorEndOffset = 12;
    /// <summary>
    /// A logic_error keeps its message as an embedded string starting 12 bytes in, so the string
    /// offsets above apply from that point.
    /// </summary>
    private const int LogicErrorMessageOffset = 12;
    /// <summary>
    /// View layout: model handle, viewport width and height in pixels, three-float direction,
    /// right, up and target vectors, camera distance, the 24-float bounding box, render mode and a
    /// three-float background color.
    /// </summary>
    private const int ViewModelOffset = 8;
    private const int ViewWidthOffset = 12;
    private const int ViewHeightOffset = 16;
    private const int ViewDirOffset = 44;
    private const int ViewRightOffset = 56;
    private const int ViewUpOffset = 68;
    private const int ViewTargetOffset = 80;
    private const int ViewDistanceOffset = 92;
    private const int ViewBoxOffset = 132;
    private const int ViewRenderModeOffset = 232;
    private const int ViewBackColorOffset = 236;
    /// <summary>
    /// Archive header offsets 21, 57 and 81 are not multiples of four, so these fields are read
    /// unaligned from a packed header. The version is a 16-bit word whose high byte selects the
    /// table format.
    /// </summary>
    private const int PakVersionOffset = 21;
    private const int PakFileCountOffset = 57;
    private const int PakFileListOffset = 81;
    /// <summary>
    /// Layout of one 130-byte file entry: a 112-byte name at the start, then three int sizes, a
    /// one-byte type, an unaligned int position at 125 and a one-byte cycle at 129, which closes
    /// the record.
    /// </summary>
    private const int EntryNameLength = 112;
    private const int EntryCompressedSizeOffset = 112;
    private const int EntryAlignedSizeOffset = 116;
    private const int EntryRealSizeOffset = 120;
    private const int EntryTypeOffset = 124;
    private const int EntryPositionOffset = 125;
    private const int EntryCycleOffset = 129;

    /// <summary>
    /// memmove takes a 32-bit byte count, so copies through it are limited to that range. It allows
    /// the source and destination to overlap, and CharCopy and the uint CopyBackward depend on
    /// that.
    /// </summary>
    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* memmove(void* p0, void* p1, uint p2);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void LockitDestroy(_Lockit* p0);

    [SpecialName, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern _Lockit* LockitConstruct(_Lockit* p0, int p1);

    /// <summary>
    /// Windows-style device and GL context calls are bound to librsmstubs.so, not to a Windows
    /// system library.
    /// </summary>
    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int SwapBuffers(HDC__* p0);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int wglMakeCurrent(HDC__* p0, HGLRC__* p1);

    /// <summary>
    /// The gettext family is bound from libc under its real entry names, and GetText, TextDomain
    /// and BindTextDomain below only forward to these.
    /// </summary>
    [DllImport("libc", EntryPoint = "gettext")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* libintl_gettext(sbyte* p0);

    [DllImport("libc", EntryPoint = "textdomain")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* libintl_textdomain(sbyte* p0);

    [DllImport("libc", EntryPoint = "bindtextdomain")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* libintl_bindtextdomain(sbyte* p0, sbyte* p1);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void free(void* p0);

    [DllImport("libc", EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void delete(void* p0);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern HGLRC__* wglCreateContext(HDC__* p0);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int SetPixelFormat(HDC__* p0, int p1, tagPIXELFORMATDESCRIPTOR* p2);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ChoosePixelFormat(HDC__* p0, tagPIXELFORMATDESCRIPTOR* p1);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern HDC__* GetDC(HWND__* p0);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int wglDeleteContext(HGLRC__* p0);

    [DllImport("libc", EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* @new(uint p0);

    [DllImport("librsmstubs.so")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint GetFullPathNameA(sbyte* p0, uint p1, sbyte* p2, sbyte** p3);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* malloc(uint p0);

    [DllImport("libc", EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* NewArray(uint p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint strlen(sbyte* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* realloc(void* p0, uint p1);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int strcmp(sbyte* p0, sbyte* p1);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* strcat(sbyte* p0, sbyte* p1);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* getenv(sbyte* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* setlocale(int p0, sbyte* p1);

    /// <summary>
    /// _chdir and _getcwd, like strnicmp and stricmp further down, are aliases for the POSIX chdir,
    /// getcwd, strncasecmp and strcasecmp.
    /// </summary>
    [DllImport("libc", EntryPoint = "chdir")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int _chdir(sbyte* p0);

    [DllImport("libc", EntryPoint = "getcwd")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* _getcwd(sbyte* p0, int p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void StringLengthError(_String_base* p0);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int __CxxQueryExceptionSize();

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int __CxxDetectRethrow(void* p0);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void StringRangeError(_String_base* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* strchr(sbyte* p0, int p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* strrev(sbyte* p0);

    [DllImport("libc", EntryPoint = "strncasecmp")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int strnicmp(sbyte* p0, sbyte* p1, uint p2);

    /// <summary>
    /// OpenGL and GLU calls bind to the versioned libGL.so.1 and libGLU.so.1 objects and act on the
    /// GL context current on the calling thread.
    /// </summary>
    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glEnable(uint p0);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glEnd();

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glVertex3f(float p0, float p1, float p2);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glColor3ub(byte p0, byte p1, byte p2);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glBegin(uint p0);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glDisable(uint p0);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glFlush();

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glPolygonMode(uint p0, uint p1);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glBlendFunc(uint p0, uint p1);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glClear(uint p0);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glClearColor(float p0, float p1, float p2, float p3);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glOrtho(double p0, double p1, double p2, double p3, double p4, double p5);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glLoadIdentity();

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glMatrixMode(uint p0);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glViewport(int p0, int p1, int p2, int p3);

    [DllImport("libGLU.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void gluLookAt(double p0, double p1, double p2, double p3, double p4, double p5, double p6, double p7, double p8);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glDepthMask(byte p0);

    [DllImport("libc", EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void DeleteArray(void* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int fclose(_iobuf* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int fseek(_iobuf* p0, int p1, int p2);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int strncmp(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern sbyte* strrchr(sbyte* p0, int p1);

    /// <summary>
    /// compress and uncompress use the compress32 and uncompress32 exports, which take their
    /// lengths as pointers to 32-bit unsigned values. CompressFileData reads the compressed size
    /// back from that pointer after the call.
    /// </summary>
    [DllImport("librsmstubs.so", EntryPoint = "compress32")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int compress(byte* p0, uint* p1, byte* p2, uint p3);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ftell(_iobuf* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void exit(int p0);

    [DllImport("librsmstubs.so", EntryPoint = "uncompress32")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int uncompress(byte* p0, uint* p1, byte* p2, uint p3);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void ExceptionDestroy(exception* p0);

    [SpecialName, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern exception* ExceptionConstruct(exception* p0, exception* p1);

    [SpecialName, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern exception* ExceptionConstruct(exception* p0);

    [DllImport("libc", EntryPoint = "strcasecmp")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int stricmp(sbyte* p0, sbyte* p1);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glDeleteTextures(int p0, uint* p1);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glColor3f(float p0, float p1, float p2);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glLineWidth(float p0);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glTexCoord2f(float p0, float p1);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glColor4f(float p0, float p1, float p2, float p3);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glBindTexture(uint p0, uint p1);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glTexEnvf(uint p0, uint p1, float p2);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glTexParameterf(uint p0, uint p1, float p2);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glTexImage2D(uint p0, int p1, int p2, int p3, int p4, int p5, uint p6, uint p7, void* p8);

    [DllImport("libGL.so.1")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void glGenTextures(int p0, uint* p1);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int memcmp(void* p0, void* p1, uint p2);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint _WinMainCRTStartup();

    public static void CharAssign(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Copies _Count bytes with memmove, so overlapping ranges are handled. It returns _First1,
    /// since memmove returns its destination.
    /// </summary>
    public static sbyte* CharCopy(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*)Module.memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// The container base carries no state here, so construction only hands the pointer back.
    /// </summary>
    [SpecialName]
    public static _Container_base* ContainerBaseConstruct(_Container_base* a, _Container_base* __unnamed000)
    {
        return a;
    }

    /// <summary>
    /// Moves the first int from _Right into a and then zeroes it in _Right, so only a keeps the
    /// value afterwards.
    /// </summary>
    [SpecialName]
    public static _Timevec* TimevecConstruct(_Timevec* a, _Timevec* _Right)
    {
        *((int*)a) = *((int*)_Right);
        *((int*)_Right) = 0;
        return a;
    }

    /// <summary>
    /// Same transfer as TimevecConstruct, but into an object that already exists. Whatever a held
    /// before is overwritten without being released.
    /// </summary>
    public static _Timevec* TimevecAssign(_Timevec* a, _Timevec* _Right)
    {
        *((int*)a) = *((int*)_Right);
        *((int*)_Right) = 0;
        return a;
    }

    /// <summary>
    /// Copies the implementation pointer and passes it to LocaleIncref, so both locales share one
    /// implementation.
    /// </summary>
    [SpecialName]
    public static locale* LocaleConstruct(locale* a, locale* _Right)
    {
        int _Ploc = *((int*)_Right);
        *((int*)a) = _Ploc;
        LocaleIncref(_Ploc);
        return a;
    }

    /// <summary>
    /// Looks up the translation of __msgid in the current text domain through libc gettext.
    /// </summary>
    public static sbyte* GetText(sbyte* __msgid)
    {
        return Module.libintl_gettext(__msgid);
    }

    /// <summary>
    /// Sets the current text domain that later GetText calls search, and returns the name libc
    /// reports.
    /// </summary>
    public static sbyte* TextDomain(sbyte* __domainname)
    {
        return Module.libintl_textdomain(__domainname);
    }

    /// <summary>
    /// Tells gettext which directory holds the message catalogs for __domainname.
    /// </summary>
    public static sbyte* BindTextDomain(sbyte* __domainname, sbyte* __dirname)
    {
        return Module.libintl_bindtextdomain(__domainname, __dirname);
    }

    /// <summary>
    /// Entry point: it prepares the calling thread and then runs the main form until it closes. The
    /// result is always 0.
    /// </summary>
    public static int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow)
    {
        // Windows Forms needs a single-threaded apartment for features such as the clipboard and
        // common dialogs, so the thread is switched before any form is created.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA) Thread.CurrentThread.ApartmentState = ApartmentState.STA;
        // Application.Run blocks until FrmMain closes, and only then does WinMain return.
        Application.Run(new rsmview.FrmMain());
        return 0;
    }

    /// <summary>
    /// Copy constructor: it first sets a to the empty inline state (capacity 15, size 0, terminator
    /// at the buffer start) so StringAssign sees a valid target with nothing to free. It then
    /// copies from position 0 with count 4294967295, the largest uint, which takes the whole of
    /// _Right.
    /// </summary>
    [SpecialName]
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringConstruct(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Right)
    {
        *(int*)((byte*)a + StringResOffset) = 15;
        *(int*)((byte*)a + StringSizeOffset) = 0;
        *((sbyte*)a + StringBufOffset) = 0;
        Module.StringAssign(a, _Right, 0u, 4294967295u);
        return a;
    }

    /// <summary>
    /// Reads the size field, which does not count the terminating zero.
    /// </summary>
    public static uint StringSize(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a)
    {
        return unchecked((uint)*(int*)((byte*)a + StringSizeOffset));
    }

    /// <summary>
    /// Chooses the buffer by capacity: at 16 or more the field at offset 4 is a heap pointer, and
    /// below 16 the characters are inline there. Example: a 10-character string has capacity 15 and
    /// returns a + 4, while a 40-character one returns the stored pointer.
    /// </summary>
    public static sbyte* StringCStr(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a)
    {
        return (16u <= *(uint*)((byte*)a + StringResOffset) ? *(sbyte**)((byte*)a + StringBufOffset) : (sbyte*)a + StringBufOffset);
    }

    [SpecialName]
    public static _String_val<sbyte, allocator<sbyte>>* StringValConstruct(_String_val<sbyte, allocator<sbyte>>* a, allocator<sbyte>* _Al)
    {
        return a;
    }

    [SpecialName]
    public static allocator<sbyte>* AllocatorConstruct(allocator<sbyte>* a, allocator<sbyte>* __unnamed000)
    {
        return a;
    }

    /// <summary>
    /// Stores the vector's first-element pointer in the caller's iterator b and returns b, so an
    /// empty vector yields a null iterator.
    /// </summary>
    public static vector<uint, allocator<uint>>.iterator* VectorBegin(vector<uint, allocator<uint>>* a, vector<uint, allocator<uint>>.iterator* b)
    {
        *((uint**)b) = *(uint**)((byte*)a + VectorFirstOffset);
        return b;
    }

    /// <summary>
    /// An iterator here is a bare element pointer, so dereferencing just reads it.
    /// </summary>
    public static uint* IteratorDeref(vector<uint, allocator<uint>>.iterator* a)
    {
        return *((uint**)a);
    }

    /// <summary>
    /// Same inline-or-heap choice as StringCStr; the two return the same address.
    /// </summary>
    public static sbyte* StringData(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a)
    {
        return (16u <= *(uint*)((byte*)a + StringResOffset) ? *(sbyte**)((byte*)a + StringBufOffset) : (sbyte*)a + StringBufOffset);
    }

    /// <summary>
    /// Frees with libc free and ignores the count, since free needs none.
    /// </summary>
    public static void Deallocate(allocator<sbyte>* a, sbyte* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    [SpecialName]
    public static vector<uint, allocator<uint>>.iterator* IteratorConstruct(vector<uint, allocator<uint>>.iterator* a, uint* _Ptr)
    {
        *((uint**)a) = _Ptr;
        return a;
    }

    /// <summary>
    /// Moves the iterator by _Off elements. Pointer arithmetic on uint* scales by 4, so an offset
    /// of 3 moves 12 bytes.
    /// </summary>
    public static vector<uint, allocator<uint>>.iterator* IteratorAdvance(vector<uint, allocator<uint>>.iterator* a, int _Off)
    {
        *((uint**)a) = *((uint**)a) + _Off;
        return a;
    }

    public static uint* IteratorDeref(vector<uint, allocator<uint>>.const_iterator* a)
    {
        return *((uint**)a);
    }

    /// <summary>
    /// One below 4294967295, the count that the assign calls here pass to mean the whole string.
    /// </summary>
    public static uint StringMaxSize(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a)
    {
        return 4294967294u;
    }

    [SpecialName]
    public static vector<uint, allocator<uint>>.const_iterator* IteratorConstruct(vector<uint, allocator<uint>>.const_iterator* a, uint* _Ptr)
    {
        *((uint**)a) = _Ptr;
        return a;
    }

    /// <summary>
    /// Allocates _Count bytes through malloc, one byte per char.
    /// </summary>
    public static sbyte* Allocate(allocator<sbyte>* a, uint _Count)
    {
        return ((sbyte*)Module.@new(_Count));
    }

    /// <summary>
    /// Allocator limit for chars: one byte each, so the full 32-bit range.
    /// </summary>
    public static uint AllocatorMaxSize(allocator<sbyte>* a)
    {
        return 4294967295u;
    }

    /// <summary>
    /// Raw char allocation of _Count bytes, with the second argument used only to pick this
    /// overload.
    /// </summary>
    public static sbyte* AllocateElements(uint _Count, sbyte* __unnamed001)
    {
        return ((sbyte*)Module.@new(_Count));
    }

    /// <summary>
    /// Float absolute value through Math.Abs; fabs below does the same.
    /// </summary>
    public static float fabsf(float _X)
    {
        return Math.Abs(_X);
    }

    /// <summary>
    /// Float square root, computed in double by Math.Sqrt and narrowed back; sqrt below is
    /// identical.
    /// </summary>
    public static float sqrtf(float _X)
    {
        return (float)Math.Sqrt(_X);
    }

    public static float fabs(float _X)
    {
        return Math.Abs(_X);
    }

    public static float sqrt(float _X)
    {
        return (float)Math.Sqrt(_X);
    }

    /// <summary>
    /// Applies the Vec constructor to seven three-float vectors at byte offsets 0, 12, 24, 36, 52,
    /// 64 and 76; bytes 48 to 51 are not a Vec. The one-argument VecConstruct does nothing, so no
    /// memory is written.
    /// </summary>
    [SpecialName]
    public static CAM_STATE* CamStateConstruct(CAM_STATE* a)
    {
        Module.VecConstruct((Vec*)a);
        Module.VecConstruct((Vec*)((byte*)a + 12));
        Module.VecConstruct((Vec*)((byte*)a + 24));
        Module.VecConstruct((Vec*)((byte*)a + 36));
        Module.VecConstruct((Vec*)((byte*)a + 52));
        Module.VecConstruct((Vec*)((byte*)a + 64));
        Module.VecConstruct((Vec*)((byte*)a + 76));
        return a;
    }

    /// <summary>
    /// Walks eight corners of 12 bytes each, 96 bytes in all, with the one-argument Vec
    /// constructor. The floats are left as they were.
    /// </summary>
    [SpecialName]
    public static BOX* BoxConstruct(BOX* a)
    {
        uint i = 8;
        byte* corner = (byte*)a;
        do
        {
            Module.VecConstruct((Vec*)corner);
            corner += 12;
            --i;
        } while (i > 0);
        return a;
    }

    /// <summary>
    /// Stores the eight corners of an axis-aligned box as 24 floats. Corners 0 to 3 form the zmin
    /// face in the order (xmin,ymin), (xmax,ymin), (xmax,ymax), (xmin,ymax), and corners 4 to 7
    /// repeat that order at zmax. ResetCamera depends on this order: it reads xmin from box[0],
    /// xmax from box[3], ymin from box[4], ymax from box[7] and zmax from box[14].
    /// </summary>
    public static void SetBoundingBox(CRsmview* a, float xmin, float xmax, float ymin, float ymax, float zmin, float zmax)
    {
        float* box = (float*)((byte*)a + ViewBoxOffset);
        box[0] = xmin;
        box[1] = ymin;
        box[2] = zmin;
        box[3] = xmax;
        box[4] = ymin;
        box[5] = zmin;
        box[6] = xmax;
        box[7] = ymax;
        box[8] = zmin;
        box[9] = xmin;
        box[10] = ymax;
        box[11] = zmin;
        box[12] = xmin;
        box[13] = ymin;
        box[14] = zmax;
        box[15] = xmax;
        box[16] = ymin;
        box[17] = zmax;
        box[18] = xmax;
        box[19] = ymax;
        box[20] = zmax;
        box[21] = xmin;
        box[22] = ymax;
        box[23] = zmax;
    }

    /// <summary>
    /// Writes x, y and z into v; the view a is not read.
    /// </summary>
    public static void SetVec(CRsmview* a, Vec* v, float x, float y, float z)
    {
        *((float*)v) = x;
        *((float*)v + 1) = y;
        *((float*)v + 2) = z;
    }

    /// <summary>
    /// Draws one frame. It clears the buffers and, when a model is loaded, sets the camera and
    /// draws by render mode. Mode 0 draws only filled polygons, mode 1 draws filled polygons and
    /// then a white wireframe, 2 or more draws only the wireframe, and a negative mode acts like 0.
    /// The overlay comes last, after the model.
    /// </summary>
    public static void RenderScene(CRsmview* a)
    {
        // 16640 is GL_COLOR_BUFFER_BIT combined with GL_DEPTH_BUFFER_BIT, so both buffers are
        // cleared every frame, even with no model.
        Module.glClear(16640u);
        // The model is held as a 32-bit value, and zero means nothing is loaded, which leaves only
        // the cleared frame.
        int model = *(int*)((byte*)a + ViewModelOffset);
        if (model != 0)
        {
            Module.ApplyCamera(a);
            int renderMode = *(int*)((byte*)a + ViewRenderModeOffset);
            if (renderMode <= 1)
            {
                // GL_FRONT_AND_BACK with GL_FILL. The first DrawModel call runs with depth writes
                // off and the second with them on, so the first pass leaves no depth values
                // behind.
                Module.glPolygonMode(1032u, 6914u);
                Module.glDepthMask(0);
                Module.DrawModel(model, true);
                Module.glDepthMask(1);
                Module.DrawModel(model, false);
            }
            if (renderMode >= 1)
            {
                // GL_FRONT_AND_BACK with GL_LINE turns the same model into outlines, and
                // glColor3ub fixes them to white before drawing.
                Module.glPolygonMode(1032u, 6913u);
                Module.glColor3ub(255, 255, 255);
                Module.DrawModelWire(model);
            }
            Module.DrawOverlay(a);
        }
    }

    /// <summary>
    /// Sets up GL state for a view of width by height pixels. It installs a pixel-sized
    /// orthographic projection with depth -10 to 10 and the stored background color with alpha 1.
    /// It enables alpha blending with source alpha and one minus source alpha, turns on alpha
    /// testing and selects filled polygons. ApplyCamera replaces this projection before the model
    /// is drawn.
    /// </summary>
    public static void InitView(CRsmview* a)
    {
        int width = *(int*)((byte*)a + ViewWidthOffset);
        int height = *(int*)((byte*)a + ViewHeightOffset);
        float* backColor = (float*)((byte*)a + ViewBackColorOffset);
        Module.glViewport(0, 0, width, height);
        // 5889 is GL_PROJECTION and 5888 below is GL_MODELVIEW, so the ortho call lands in the
        // projection matrix and modelview is left current.
        Module.glMatrixMode(5889u);
        Module.glLoadIdentity();
        Module.glOrtho(0, width, 0, height, -10, 10);
        Module.glMatrixMode(5888u);
        Module.glClearColor(backColor[0], backColor[1], backColor[2], 1f);
        Module.glClear(16640u);
        // 770 and 771 are GL_SRC_ALPHA and GL_ONE_MINUS_SRC_ALPHA; 3042 enables GL_BLEND and 3008
        // enables GL_ALPHA_TEST.
        Module.glBlendFunc(770u, 771u);
        Module.glEnable(3042u);
        Module.glEnable(3008u);
        Module.glPolygonMode(1032u, 6914u);
        Module.glFlush();
    }

    /// <summary>
    /// Points the camera down the negative Z axis at the middle of the box's X and Y range, in the
    /// box's zmax plane, with up along +Y and right along +X. With distchange set, the distance
    /// becomes half the larger of the X and Y extents; without it the old distance, and so the
    /// zoom, is kept. Example: x from -2 to 6 and y from 0 to 4 give target (2, 2, zmax) and
    /// distance 4. SetBoundingBox must have run first, since every value read here comes from the
    /// box.
    /// </summary>
    public static void ResetCamera(CRsmview* a, [MarshalAs(UnmanagedType.U1)] bool distchange)
    {
        float* box = (float*)((byte*)a + ViewBoxOffset);
        float* dir = (float*)((byte*)a + ViewDirOffset);
        float* right = (float*)((byte*)a + ViewRightOffset);
        float* up = (float*)((byte*)a + ViewUpOffset);
        float* target = (float*)((byte*)a + ViewTargetOffset);
        dir[0] = 0f;
        dir[1] = 0f;
        dir[2] = -1f;
        target[0] = (float)((box[0] + box[3]) * 0.5);
        target[1] = (float)((box[4] + box[7]) * 0.5);
        target[2] = box[14];
        up[0] = 0f;
        up[1] = 1f;
        up[2] = 0f;
        right[0] = 1f;
        right[1] = 0f;
        right[2] = 0f;
        if (distchange)
        {
            float* distance = (float*)((byte*)a + ViewDistanceOffset);
            float sizeX = Math.Abs(box[0] - box[3]);
            float sizeY = Math.Abs(box[4] - box[7]);
            if (sizeX > sizeY)
                *distance = (float)(sizeX * 0.5);
            else
                *distance = (float)(sizeY * 0.5);
        }
    }

    /// <summary>
    /// Builds an orthographic projection whose half-width is twice the camera distance and whose
    /// half-height is that value divided by the width-to-height ratio. It then places the eye
    /// distance units back from the target along dir. Example: distance 4 in an 800 by 600 view
    /// gives aspect 1.333, x from -8 to 8, y from -6 to 6, and with dir (0,0,-1) an eye at target
    /// plus (0,0,4). Under an orthographic projection the distance only changes the zoom.
    /// </summary>
    public static void ApplyCamera(CRsmview* a)
    {
        // The matrix mode is not switched back before gluLookAt, so the look-at transform is
        // multiplied into the projection matrix and the modelview matrix keeps whatever it held.
        Module.glMatrixMode(5889u);
        Module.glLoadIdentity();
        float distance = *(float*)((byte*)a + ViewDistanceOffset);
        float right = distance * 2f;
        // Width and height are converted to float before dividing, so odd sizes keep their
        // fraction, for example 800 / 600 = 1.333.
        float aspect = (float)*(int*)((byte*)a + ViewWidthOffset) / (float)*(int*)((byte*)a + ViewHeightOffset);
        float left = distance * -2f;
        Module.glOrtho(left, right, left / aspect, right / aspect, -5000, 5000);
        float* target = (float*)((byte*)a + ViewTargetOffset);
        float* dir = (float*)((byte*)a + ViewDirOffset);
        float* up = (float*)((byte*)a + ViewUpOffset);
        float targetX = target[0];
        float targetY = target[1];
        float targetZ = target[2];
        // Eye = target minus dir times distance, looking at the target with the stored up vector;
        // right is not used here.
        Module.gluLookAt(targetX - dir[0] * distance, targetY - dir[1] * distance, targetZ - dir[2] * distance, targetX, targetY, targetZ, up[0], up[1], up[2]);
    }

    /// <summary>
    /// Placement form: it allocates nothing and returns _Where so the caller can construct there.
    /// The matching two-pointer delete below does nothing.
    /// </summary>
    public static void* @new(uint __unnamed000, void* _Where)
    {
        return _Where;
    }

    public static void delete(void* __unnamed000, void* __unnamed001)
    {
    }

    public static uint CharLength(sbyte* _First)
    {
        return Module.strlen(_First);
    }

    /// <summary>
    /// Tag for plain uint pointers; it selects the memmove-based copy and fill overloads that take
    /// _Scalar_ptr_iterator_tag.
    /// </summary>
    public static _Scalar_ptr_iterator_tag PointerCategory(uint* __unnamed000, uint* __unnamed001)
    {
        return default(_Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Returns the message text. The embedded string starts 12 bytes into the error object, and the
    /// capacity rule picks its inline or heap buffer.
    /// </summary>
    public static sbyte* LogicErrorWhat(logic_error* a)
    {
        byte* _Ptr = (byte*)a + LogicErrorMessageOffset;
        return (16u <= *(uint*)(_Ptr + StringResOffset) ? *(sbyte**)(_Ptr + StringBufOffset) : (sbyte*)(_Ptr + StringBufOffset));
    }

    /// <summary>
    /// Reads the file table in one of three formats. A pak caller skips the version check and reads
    /// format 0 with false. Otherwise the version's high byte picks the reader: for example, 0x0102
    /// masked with 65280 gives 256, which goes to ReadFileTableV1. A high byte other than 0, 1 or 2
    /// reads no table.
    /// </summary>
    public static void ReadFileTable(CPAK* a, _iobuf* fp, [MarshalAs(UnmanagedType.U1)] bool pak)
    {
        uint version;
        if (pak)
            Module.ReadFileTableV0(a, fp, false);
        else
        {
            version = Module.ReadVersion(a, fp) & 65280;
            if (version == 0)
                Module.ReadFileTableV0(a, fp, true);
            else if (version == 256)
                Module.ReadFileTableV1(a, fp);
            else if (version == 512)
                Module.ReadFileTableV2(a, fp);
        }
    }

    /// <summary>
    /// Linear, case-sensitive search for an exact name. Entries are 130 bytes apart, with each name
    /// at the start of its entry. Returns the index of the first match, or -1 when nothing matches
    /// or the count is zero or negative.
    /// </summary>
    public static int FindFile(CPAK* a, sbyte* fn)
    {
        int count = *(int*)((byte*)a + PakFileCountOffset);
        if (0 < count)
        {
            // The list pointer is read unaligned from offset 81 of the packed header.
            sbyte* name = *(sbyte**)((byte*)a + PakFileListOffset);
            for (int i = 0; i < count; ++i)
            {
                if (Module.strcmp(fn, name) == 0)
                    return i;
                name += 130;
            }
        }
        return -1;
    }

    /// <summary>
    /// Copies one entry field by field. The name goes through strncpy with a 112-byte limit, which
    /// pads shorter names with zeros up to the full field.
    /// </summary>
    public static void CopyFileEntry(CPAK* a, FILELIST* to, FILELIST* from)
    {
        byte* dest = (byte*)to;
        byte* source = (byte*)from;
        *(int*)(dest + EntryCompressedSizeOffset) = *(int*)(source + EntryCompressedSizeOffset);
        *(int*)(dest + EntryAlignedSizeOffset) = *(int*)(source + EntryAlignedSizeOffset);
        *(int*)(dest + EntryRealSizeOffset) = *(int*)(source + EntryRealSizeOffset);
        *(int*)(dest + EntryPositionOffset) = *(int*)(source + EntryPositionOffset);
        *(dest + EntryTypeOffset) = *(source + EntryTypeOffset);
        Module.strncpy((sbyte*)to, (sbyte*)from, (uint)EntryNameLength);
        *(dest + EntryCycleOffset) = *(source + EntryCycleOffset);
    }

    /// <summary>
    /// Swaps the two 4-bit halves of each byte in place, stopping at the first zero byte or after
    /// len bytes, whichever comes first; for example 0x4A becomes 0xA4. Zero maps to zero, and
    /// applying the swap twice restores the input. Returns str.
    /// </summary>
    public static sbyte* SwapNibblesInString(CPAK* a, sbyte* str, int len)
    {
        byte _Tmp;
        int _I = 0;
        if (0 < len)
        {
            do
            {
                _Tmp = *((byte*)str + _I);
                if (_Tmp == 0)
                    break;
                else
                {
                    *((byte*)str + _I) = (byte)((_Tmp << 4) | (_Tmp >> 4));
                    ++_I;
                }
            } while (_I < len);
        }
        return str;
    }

    /// <summary>
    /// Same nibble swap over exactly len bytes, processing zero bytes like any other. A len of zero
    /// or less changes nothing.
    /// </summary>
    public static void SwapNibbles(CPAK* a, byte* src, int len)
    {
        uint _Count;
        if (0 < len)
        {
            _Count = (uint)len;
            do
            {
                byte _Tmp = *src;
                *src = (byte)((_Tmp << 4) | (_Tmp >> 4));
                ++src;
            } while (--_Count > 0);
        }
    }

    /// <summary>
    /// Dispatches on the high byte of the 16-bit version at offset 21: 1 goes to AddFileV1 and 2 to
    /// AddFileV2. Any other version adds nothing.
    /// </summary>
    public static void AddFile(CPAK* a, sbyte* filename, byte* dat, int len)
    {
        switch (*(ushort*)((byte*)a + PakVersionOffset) & 65280)
        {
            case 256:
                Module.AddFileV1(a, filename, dat, len);
                break;
            case 512:
                Module.AddFileV2(a, filename, dat, len);
                break;
        }
    }

    /// <summary>
    /// Compresses srclen bytes of src into dest, chooses a cycle value, pads the length, then
    /// encrypts the padded block in place. The cycle is 0 when GetEncryptMode returns 0 for
    /// filename; otherwise it is the number of decimal digits in the compressed size.
    /// </summary>
    public static void CompressFileData(CPAK* a, sbyte* filename, byte* dest, int* dlen_ali, int* dlen, byte* src, int srclen, [MarshalAs(UnmanagedType.U1)] bool patch)
    {
        int cycle;
        int _Count, _Result;
        // dlen carries the compressed size out, and the cycle and padding below are both computed
        // from it.
        Module.compress(dest, (uint*)dlen, src, (uint)srclen);
        if (Module.GetEncryptMode(a, filename) == 0)
            cycle = 0;
        else
        {
            // Digit count trace: a compressed size of 1234 passes 10, 100 and 1000 and stops at
            // 10000, giving cycle 4. Sizes 0 to 9 keep cycle 1.
            cycle = 1;
            _Result = 10;
            _Count = *dlen;
            if (10 <= _Count)
            {
                do
                {
                    ++cycle;
                    _Result *= 10;
                } while (_Result <= _Count);
            }
        }
        // The padded size is always the next multiple of 8 strictly above the compressed size:
        // 1234 gives 1240, and 1232, already a multiple, also gives 1240. dest must hold that many
        // bytes, because EncryptData works on the padded length.
        _Count = *dlen;
        _Result = _Count - _Count % 8 + 8;
        *dlen_ali = _Result;
        // EncryptData receives true when cycle is 0, together with cycle narrowed to a byte.
        Module.EncryptData(a, dest, _Result, cycle == 0, (byte)cycle);
    }

    /// <summary>
    /// Writes the table in the format named by the version's high byte, 1 or 2; any other version
    /// writes nothing.
    /// </summary>
    public static void SaveFileTable(CPAK* a)
    {
        switch (*(ushort*)((byte*)a + PakVersionOffset) & 65280)
        {
            case 256:
                Module.SaveFileTableV1(a);
                break;
            case 512:
                Module.SaveFileTableV2(a);
                break;
        }
    }

    /// <summary>
    /// Checks two buffers for byte-wise equality, comparing 4 bytes at a time and then the leftover
    /// tail. Buffers of different lengths are unequal without either being read, and two empty
    /// buffers are equal. Example: two 10-byte buffers compare two ints, then bytes 8 and 9.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DataEquals(CPAK* a, byte* datA, byte* datB, int lenA, int lenB)
    {
        if (lenA != lenB)
            return false;
        int words = lenA / 4;
        for (int i = 0; i < words; ++i)
        {
            if (*((int*)datA + i) != *((int*)datB + i))
                return false;
        }
        int rest = lenA % 4;
        byte* tailA = datA + words * 4;
        byte* tailB = datB + words * 4;
        for (int i = 0; i < rest; ++i)
        {
            if (tailA[i] != tailB[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Copies the name byte by byte up to and including its zero terminator, with no length limit,
    /// then copies the other fields. Unlike CopyFileEntry, it leaves the name bytes after the
    /// terminator in to as they were.
    /// </summary>
    public static void DuplicateFileEntry(CPAK* a, FILELIST* to, FILELIST* from)
    {
        sbyte _Val;
        sbyte* source = (sbyte*)from;
        sbyte* dest = (sbyte*)to;
        do
        {
            _Val = *source;
            *dest = _Val;
            ++source;
            ++dest;
        } while (_Val != 0);
        *(int*)((byte*)to + EntryCompressedSizeOffset) = *(int*)((byte*)from + EntryCompressedSizeOffset);
        *(int*)((byte*)to + EntryAlignedSizeOffset) = *(int*)((byte*)from + EntryAlignedSizeOffset);
        *(int*)((byte*)to + EntryRealSizeOffset) = *(int*)((byte*)from + EntryRealSizeOffset);
        *((byte*)to + EntryTypeOffset) = *((byte*)from + EntryTypeOffset);
        *(int*)((byte*)to + EntryPositionOffset) = *(int*)((byte*)from + EntryPositionOffset);
        *((byte*)to + EntryCycleOffset) = *((byte*)from + EntryCycleOffset);
    }

    /// <summary>
    /// Decodes an LZ stream from cdat into ddat. Each flag byte governs up to eight tokens, lowest
    /// bit first: a clear bit copies one literal byte, and a set bit reads two bytes as a back
    /// reference. Decoding stops when the output is full, the input runs out, or a reference points
    /// before the start of the output. Unwritten bytes in ddat keep their old contents, and the
    /// count produced is not returned.
    /// </summary>
    public static void DecompressLz(CPAK* a, byte* ddat, int declen, byte* cdat, int clen)
    {
        byte* dataend = cdat + clen;
        byte* destbegin = ddat;
        byte* destend = ddat + declen;
        if (cdat < dataend)
        {
            while (ddat < destend)
            {
                byte flags = *cdat;
                ++cdat;
                for (int bit = 0; bit < 8; ++bit)
                {
                    if ((flags & 1) != 0)
                    {
                        // A back reference needs both of its bytes, so a truncated one ends
                        // decoding.
                        if (dataend - cdat < 2)
                            return;
                        uint distance = *cdat;
                        ++cdat;
                        byte length = *cdat;
                        ++cdat;
                        // The distance is 12 bits: the first byte plus the low nibble of the
                        // second times 256. The length is the high nibble plus 2, so 2 to 17
                        // bytes. Example: bytes 0x34, 0x52 give distance 2*256+52 = 564 and length
                        // 5+2 = 7.
                        distance = (length & 15u) * 256u + distance;
                        length = (byte)((length >> 4) + 2);
                        // A copy that would run past the output end is shortened to fit.
                        if (ddat + length > destend)
                            length = unchecked((byte)(destend - ddat));
                        // A reference reaching before the first output byte ends decoding.
                        if (distance > (uint)(ddat - destbegin))
                            return;
                        byte* source = ddat - distance;
                        // Copies one byte at a time moving forward, so a distance smaller than the
                        // length repeats recent output: distance 1 with length 5 writes the last
                        // byte five more times.
                        for (int i = 0; i < length; ++i)
                            ddat[i] = source[i];
                        ddat += length;
                    }
                    else
                    {
                        if (cdat >= dataend)
                            return;
                        *ddat = *cdat;
                        ++ddat;
                        ++cdat;
                    }
                    if (ddat >= destend)
                        return;
                    flags >>= 1;
                }
                // Checked after each full flag byte, so the next flag byte is read only while
                // input remains.
                if (cdat >= dataend)
                    break;
            }
        }
    }

    /// <summary>
    /// qsort-style comparator: the name is at offset 0 of each entry, so strcmp orders entries by
    /// name.
    /// </summary>
    public static int FListCompareFuncFN(void* a, void* b)
    {
        return Module.strcmp((sbyte*)a, (sbyte*)b);
    }

    /// <summary>
    /// Orders entries by their unsigned position field in ascending order, returning 0 when the
    /// positions are equal.
    /// </summary>
    public static int FListCompareFuncSP(void* a, void* b)
    {
        uint ap = *((uint*)((byte*)a + EntryPositionOffset));
        uint bp = *((uint*)((byte*)b + EntryPositionOffset));
        if (ap < bp)
            return -1;
        if (ap > bp)
            return 1;
        return 0;
    }

    /// <summary>
    /// C-string constructor: it starts from the empty inline state and copies strlen(_Ptr)
    /// characters.
    /// </summary>
    [SpecialName]
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringConstruct(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, sbyte* _Ptr)
    {
        *(int*)((byte*)a + StringResOffset) = 15;
        *(int*)((byte*)a + StringSizeOffset) = 0;
        *((sbyte*)a + StringBufOffset) = 0;
        uint _Count = Module.strlen(_Ptr);
        Module.StringAssign(a, _Ptr, _Count);
        return a;
    }

    /// <summary>
    /// Frees the heap buffer when the capacity is 16 or more, then resets to the empty inline state
    /// with capacity 15, so a second call frees nothing.
    /// </summary>
    public static void StringTidy(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a)
    {
        if (16u <= *(uint*)((byte*)a + StringResOffset))
            Module.delete(*(void**)((byte*)a + StringBufOffset));
        *(int*)((byte*)a + StringResOffset) = 15;
        *(int*)((byte*)a + StringSizeOffset) = 0;
        *((sbyte*)a + StringBufOffset) = 0;
    }

    public static sbyte* StringPtr(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a)
    {
        return (16u <= *(uint*)((byte*)a + StringResOffset) ? *(sbyte**)((byte*)a + StringBufOffset) : (sbyte*)a + StringBufOffset);
    }

    /// <summary>
    /// Starts empty with all three pointers zero; no block exists until VectorBuy.
    /// </summary>
    [SpecialName]
    public static vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* VectorConstruct(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
        return a;
    }

    /// <summary>
    /// Resets each string from first to last, which frees its heap buffer, then frees the block and
    /// zeroes the pointers. Slots between last and end hold no strings and are skipped.
    /// </summary>
    public static void VectorDestroy(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First = *(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)((byte*)a + VectorFirstOffset);
        if (_First != null)
        {
            _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
            Module.DestroyRange(_First, *(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)((byte*)a + VectorLastOffset), (allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>*)a, _Iter_cat_tag);
            Module.delete(*(void**)((byte*)a + VectorFirstOffset));
        }
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// Does the same work as VectorDestroy, so the capacity drops to zero along with the size.
    /// </summary>
    public static void VectorClear(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First = *(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)((byte*)a + VectorFirstOffset);
        if (_First != null)
        {
            _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
            Module.DestroyRange(_First, *(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)((byte*)a + VectorLastOffset), (allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>*)a, _Iter_cat_tag);
            Module.delete(*(void**)((byte*)a + VectorFirstOffset));
        }
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    [SpecialName]
    public static vector<FILELIST, allocator<FILELIST>>* VectorConstruct(vector<FILELIST, allocator<FILELIST>>* a)
    {
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
        return a;
    }

    /// <summary>
    /// File entries are plain bytes, so destroying the vector only frees the block.
    /// </summary>
    public static void VectorDestroy(vector<FILELIST, allocator<FILELIST>>* a)
    {
        void* _First = *(void**)((byte*)a + VectorFirstOffset);
        if (_First != null)
            Module.delete(_First);
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// The entry count is the byte span from first to last divided by 130, and a null first pointer
    /// counts as empty. Example: 390 bytes gives 3 entries.
    /// </summary>
    public static uint VectorSize(vector<FILELIST, allocator<FILELIST>>* a)
    {
        uint _First = *(uint*)((byte*)a + VectorFirstOffset);
        int _Conv = _First == 0u ? 0 : (*(int*)((byte*)a + VectorLastOffset) - (int)_First) / 130;
        return unchecked((uint)_Conv);
    }

    /// <summary>
    /// Frees the block as well, so the capacity drops to zero along with the size.
    /// </summary>
    public static void VectorClear(vector<FILELIST, allocator<FILELIST>>* a)
    {
        void* _First = *(void**)((byte*)a + VectorFirstOffset);
        if (_First != null)
            Module.delete(_First);
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    [SpecialName]
    public static vector<uint, allocator<uint>>* VectorConstruct(vector<uint, allocator<uint>>* a)
    {
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
        return a;
    }

    public static void VectorDestroy(vector<uint, allocator<uint>>* a)
    {
        void* _First = *(void**)((byte*)a + VectorFirstOffset);
        if (_First != null)
            Module.delete(_First);
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// Frees the uint block as well, so the capacity drops to zero along with the size.
    /// </summary>
    public static void VectorClear(vector<uint, allocator<uint>>* a)
    {
        void* _First = *(void**)((byte*)a + VectorFirstOffset);
        if (_First != null)
            Module.delete(_First);
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// Assigns from a C string, using its strlen length as the count.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringAssign(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, sbyte* _Ptr)
    {
        uint _Count = Module.strlen(_Ptr);
        return Module.StringAssign(a, _Ptr, _Count);
    }

    [SpecialName]
    public static allocator<sbyte>* AllocatorConstruct(allocator<sbyte>* a)
    {
        return a;
    }

    /// <summary>
    /// Capacity is the byte span from first to end divided by 28, the size of one string.
    /// </summary>
    public static uint VectorCapacity(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        uint _First = *(uint*)((byte*)a + VectorFirstOffset);
        int _Result = _First == 0u ? 0 : (*(int*)((byte*)a + VectorEndOffset) - (int)_First) / 28;
        return unchecked((uint)_Result);
    }

    public static vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* VectorBegin(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* b)
    {
        *((int*)b) = *(int*)((byte*)a + VectorFirstOffset);
        return b;
    }

    /// <summary>
    /// The end iterator is the one-past-last pointer, not the end of the allocation.
    /// </summary>
    public static vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* VectorEnd(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* b)
    {
        *((int*)b) = *(int*)((byte*)a + VectorLastOffset);
        return b;
    }

    public static uint VectorSize(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        uint _First = *(uint*)((byte*)a + VectorFirstOffset);
        int _Result = _First == 0u ? 0 : (*(int*)((byte*)a + VectorLastOffset) - (int)_First) / 28;
        return unchecked((uint)_Result);
    }

    /// <summary>
    /// Clears the pointers without freeing, so a caller must release any old block first. It then
    /// allocates room for _Capacity strings. A zero capacity leaves the vector empty and returns
    /// false. A count above 153391689, the largest whose size times 28 fits in 32 bits, is handed
    /// to VectorLengthError before the multiply. Example: 3 strings take 84 bytes, with first and
    /// last at the start and end 84 bytes later.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool VectorBuy(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, uint _Capacity)
    {
        int _Memory;
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
        if (_Capacity == 0)
            return false;
        if (153391689u < _Capacity)
            Module.VectorLengthError(a);
        uint _Count = _Capacity * 28;
        _Memory = (int)Module.@new(_Count);
        *(int*)((byte*)a + VectorFirstOffset) = _Memory;
        *(int*)((byte*)a + VectorLastOffset) = _Memory;
        *(int*)((byte*)a + VectorEndOffset) = (int)_Count + _Memory;
        return true;
    }

    /// <summary>
    /// Same release path as VectorDestroy for a string vector.
    /// </summary>
    public static void VectorTidy(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First = *(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)((byte*)a + VectorFirstOffset);
        if (_First != null)
        {
            _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
            Module.DestroyRange(_First, *(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)((byte*)a + VectorLastOffset), (allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>*)a, _Iter_cat_tag);
            Module.delete(*(void**)((byte*)a + VectorFirstOffset));
        }
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// Copy-constructs _Count strings from _Val at _Ptr and returns the address just past them, 28
    /// bytes per string.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* VectorFill(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr, uint _Count, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Val)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        Module.UninitFill(_Ptr, _Count, _Val, (allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>*)a, _Iter_cat_tag);
        return (basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>*)((byte*)_Ptr + _Count * 28);
    }

    [SpecialName]
    public static _Vector_val<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* VectorValConstruct(_Vector_val<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al)
    {
        return a;
    }

    [SpecialName]
    public static allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* AllocatorConstruct(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a)
    {
        return a;
    }

    /// <summary>
    /// Capacity in entries is the span from first to end divided by 130.
    /// </summary>
    public static uint VectorCapacity(vector<FILELIST, allocator<FILELIST>>* a)
    {
        uint _First = *(uint*)((byte*)a + VectorFirstOffset);
        int _Result = _First == 0u ? 0 : (*(int*)((byte*)a + VectorEndOffset) - (int)_First) / 130;
        return unchecked((uint)_Result);
    }

    public static vector<FILELIST, allocator<FILELIST>>.iterator* VectorBegin(vector<FILELIST, allocator<FILELIST>>* a, vector<FILELIST, allocator<FILELIST>>.iterator* b)
    {
        *((int*)b) = *(int*)((byte*)a + VectorFirstOffset);
        return b;
    }

    public static vector<FILELIST, allocator<FILELIST>>.iterator* VectorEnd(vector<FILELIST, allocator<FILELIST>>* a, vector<FILELIST, allocator<FILELIST>>.iterator* b)
    {
        *((int*)b) = *(int*)((byte*)a + VectorLastOffset);
        return b;
    }

    /// <summary>
    /// Same steps as the string VectorBuy with 130-byte entries; 33038209 is the largest count
    /// whose byte size fits in 32 bits. Example: 10 entries take 1300 bytes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool VectorBuy(vector<FILELIST, allocator<FILELIST>>* a, uint _Capacity)
    {
        int _Memory;
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
        if (_Capacity == 0)
            return false;
        if (33038209u < _Capacity)
            Module.VectorLengthError(a);
        uint _Count = _Capacity * 130;
        _Memory = (int)Module.@new(_Count);
        *(int*)((byte*)a + VectorFirstOffset) = _Memory;
        *(int*)((byte*)a + VectorLastOffset) = _Memory;
        *(int*)((byte*)a + VectorEndOffset) = (int)_Count + _Memory;
        return true;
    }

    public static void VectorTidy(vector<FILELIST, allocator<FILELIST>>* a)
    {
        void* _First = *(void**)((byte*)a + VectorFirstOffset);
        if (_First != null)
            Module.delete(_First);
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// Copies _Val into _Count consecutive entries and returns the address 130 times _Count bytes
    /// later.
    /// </summary>
    public static FILELIST* VectorFill(vector<FILELIST, allocator<FILELIST>>* a, FILELIST* _Ptr, uint _Count, FILELIST* _Val)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        Module.UninitFill(_Ptr, _Count, _Val, (allocator<FILELIST>*)a, _Iter_cat_tag);
        return (FILELIST*)((byte*)_Ptr + _Count * 130);
    }

    [SpecialName]
    public static _Vector_val<FILELIST, allocator<FILELIST>>* VectorValConstruct(_Vector_val<FILELIST, allocator<FILELIST>>* a, allocator<FILELIST>* _Al)
    {
        return a;
    }

    [SpecialName]
    public static allocator<FILELIST>* AllocatorConstruct(allocator<FILELIST>* a)
    {
        return a;
    }

    /// <summary>
    /// The shift by 2 divides the byte span by 4, the size of a uint.
    /// </summary>
    public static uint VectorCapacity(vector<uint, allocator<uint>>* a)
    {
        uint _First = *(uint*)((byte*)a + VectorFirstOffset);
        int _Result = _First == 0u ? 0 : (*(int*)((byte*)a + VectorEndOffset) - (int)_First) >> 2;
        return unchecked((uint)_Result);
    }

    public static vector<uint, allocator<uint>>.iterator* VectorEnd(vector<uint, allocator<uint>>* a, vector<uint, allocator<uint>>.iterator* b)
    {
        *((uint**)b) = *(uint**)((byte*)a + VectorLastOffset);
        return b;
    }

    public static uint VectorSize(vector<uint, allocator<uint>>* a)
    {
        uint _First = *(uint*)((byte*)a + VectorFirstOffset);
        int _Result = _First == 0u ? 0 : (*(int*)((byte*)a + VectorLastOffset) - (int)_First) >> 2;
        return unchecked((uint)_Result);
    }

    /// <summary>
    /// 1073741823 is the largest count whose size times 4 fits in 32 bits. Example: 5 values take
    /// 20 bytes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool VectorBuy(vector<uint, allocator<uint>>* a, uint _Capacity)
    {
        int _Memory;
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
        if (_Capacity == 0)
            return false;
        if (1073741823u < _Capacity)
            Module.VectorLengthError(a);
        uint _Count = _Capacity * 4;
        _Memory = (int)Module.@new(_Count);
        *(int*)((byte*)a + VectorFirstOffset) = _Memory;
        *(int*)((byte*)a + VectorLastOffset) = _Memory;
        *(int*)((byte*)a + VectorEndOffset) = (int)_Count + _Memory;
        return true;
    }

    public static void VectorTidy(vector<uint, allocator<uint>>* a)
    {
        void* _First = *(void**)((byte*)a + VectorFirstOffset);
        if (_First != null)
            Module.delete(_First);
        *(int*)((byte*)a + VectorFirstOffset) = 0;
        *(int*)((byte*)a + VectorLastOffset) = 0;
        *(int*)((byte*)a + VectorEndOffset) = 0;
    }

    /// <summary>
    /// Fills _Count uint slots with *_Val and returns the slot just past them.
    /// </summary>
    public static uint* VectorFill(vector<uint, allocator<uint>>* a, uint* _Ptr, uint _Count, uint* _Val)
    {
        _Scalar_ptr_iterator_tag _Iter_cat_tag = default(_Scalar_ptr_iterator_tag);
        Module.UninitFill(_Ptr, _Count, _Val, (allocator<uint>*)a, _Iter_cat_tag);
        return (uint*)((byte*)_Ptr + _Count * 4);
    }

    [SpecialName]
    public static _Vector_val<uint, allocator<uint>>* VectorValConstruct(_Vector_val<uint, allocator<uint>>* a, allocator<uint>* _Al)
    {
        return a;
    }

    [SpecialName]
    public static allocator<uint>* AllocatorConstruct(allocator<uint>* a)
    {
        return a;
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* IteratorDeref(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* a)
    {
        return *((basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)a);
    }

    public static FILELIST* IteratorDeref(vector<FILELIST, allocator<FILELIST>>.iterator* a)
    {
        return *((FILELIST**)a);
    }

    /// <summary>
    /// Matches AllocatorMaxSize for strings: 4294967295 divided by 28, rounded down.
    /// </summary>
    public static uint VectorMaxSize(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a)
    {
        return 153391689u;
    }

    public static void VectorDestroyRange(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        Module.DestroyRange(_First, _Last, (allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>*)a, _Iter_cat_tag);
    }

    [SpecialName]
    public static allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* AllocatorConstruct(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* __unnamed000)
    {
        return a;
    }

    public static void Deallocate(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Allocates _Count strings of 28 bytes each, raw and not constructed.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* Allocate(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a, uint _Count)
    {
        return ((basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>*)Module.@new(_Count * 28));
    }

    public static uint VectorMaxSize(vector<FILELIST, allocator<FILELIST>>* a)
    {
        return 33038209u;
    }

    /// <summary>
    /// File entries need no cleanup, so destroying a range does nothing.
    /// </summary>
    public static void VectorDestroyRange(vector<FILELIST, allocator<FILELIST>>* a, FILELIST* _First, FILELIST* _Last)
    {
    }

    [SpecialName]
    public static allocator<FILELIST>* AllocatorConstruct(allocator<FILELIST>* a, allocator<FILELIST>* __unnamed000)
    {
        return a;
    }

    public static void Deallocate(allocator<FILELIST>* a, FILELIST* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Allocates _Count raw 130-byte entries.
    /// </summary>
    public static FILELIST* Allocate(allocator<FILELIST>* a, uint _Count)
    {
        return ((FILELIST*)Module.@new(_Count * 130));
    }

    public static uint VectorMaxSize(vector<uint, allocator<uint>>* a)
    {
        return 1073741823u;
    }

    /// <summary>
    /// uint elements need no cleanup, so destroying a range does nothing.
    /// </summary>
    public static void VectorDestroyRange(vector<uint, allocator<uint>>* a, uint* _First, uint* _Last)
    {
    }

    [SpecialName]
    public static allocator<uint>* AllocatorConstruct(allocator<uint>* a, allocator<uint>* __unnamed000)
    {
        return a;
    }

    public static void Deallocate(allocator<uint>* a, uint* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Shifting left by 2 multiplies by 4, giving the byte size of _Count uints.
    /// </summary>
    public static uint* Allocate(allocator<uint>* a, uint _Count)
    {
        return ((uint*)Module.@new(_Count << 2));
    }

    [SpecialName]
    public static vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* IteratorConstruct(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr)
    {
        *((basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)a) = _Ptr;
        return a;
    }

    /// <summary>
    /// Moves forward by _Off strings, 28 bytes each, working on the stored pointer as an int.
    /// </summary>
    public static vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* IteratorAdvance(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.iterator* a, int _Off)
    {
        *((int*)a) = *((int*)a) + _Off * 28;
        return a;
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* IteratorDeref(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.const_iterator* a)
    {
        return *((basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)a);
    }

    [SpecialName]
    public static vector<FILELIST, allocator<FILELIST>>.iterator* IteratorConstruct(vector<FILELIST, allocator<FILELIST>>.iterator* a, FILELIST* _Ptr)
    {
        *((FILELIST**)a) = _Ptr;
        return a;
    }

    /// <summary>
    /// Moves forward by _Off entries, 130 bytes each.
    /// </summary>
    public static vector<FILELIST, allocator<FILELIST>>.iterator* IteratorAdvance(vector<FILELIST, allocator<FILELIST>>.iterator* a, int _Off)
    {
        *((int*)a) = *((int*)a) + _Off * 130;
        return a;
    }

    public static FILELIST* IteratorDeref(vector<FILELIST, allocator<FILELIST>>.const_iterator* a)
    {
        return *((FILELIST**)a);
    }

    /// <summary>
    /// Tells whether _Ptr points into this string's current characters, the half-open range from
    /// the data start to start plus size. The terminator's position counts as outside.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool StringInside(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, sbyte* _Ptr)
    {
        sbyte* _Start = 16u <= *(uint*)((byte*)a + StringResOffset) ? *(sbyte**)((byte*)a + StringBufOffset) : (sbyte*)a + StringBufOffset;
        if (!(_Ptr < _Start))
        {
            if (!(_Start + *(int*)((byte*)a + StringSizeOffset) <= _Ptr))
                return true;
        }
        return false;
    }

    public static uint AllocatorMaxSize(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a)
    {
        return 153391689u;
    }

    public static uint AllocatorMaxSize(allocator<FILELIST>* a)
    {
        return 33038209u;
    }

    public static uint AllocatorMaxSize(allocator<uint>* a)
    {
        return 1073741823u;
    }

    [SpecialName]
    public static vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.const_iterator* IteratorConstruct(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.const_iterator* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr)
    {
        *((basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>**)a) = _Ptr;
        return a;
    }

    /// <summary>
    /// Distance in strings: the unsigned byte difference of the stored pointers, cast to int before
    /// dividing by 28. A negative distance still comes out negative; for example, 28 bytes behind
    /// gives -1.
    /// </summary>
    public static int IteratorDistance(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.const_iterator* a, vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>.const_iterator* _Right)
    {
        return (int)(*((uint*)a) - (*((uint*)_Right))) / 28;
    }

    [SpecialName]
    public static vector<FILELIST, allocator<FILELIST>>.const_iterator* IteratorConstruct(vector<FILELIST, allocator<FILELIST>>.const_iterator* a, FILELIST* _Ptr)
    {
        *((FILELIST**)a) = _Ptr;
        return a;
    }

    /// <summary>
    /// Same distance rule with the 130-byte entry size.
    /// </summary>
    public static int IteratorDistance(vector<FILELIST, allocator<FILELIST>>.const_iterator* a, vector<FILELIST, allocator<FILELIST>>.const_iterator* _Right)
    {
        return (int)(*((uint*)a) - (*((uint*)_Right))) / 130;
    }

    public static int IteratorDistance(vector<uint, allocator<uint>>.const_iterator* a, vector<uint, allocator<uint>>.const_iterator* _Right)
    {
        // Byte difference shifted by 2, giving the distance in uints.
        return (*((int*)a) - *((int*)_Right)) >> 2;
    }

    public static void UninitFill(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, uint _Count, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Val, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        Module.UninitFill(_First, _Count, _Val, _Al, _Iter_cat_tag);
    }

    public static void UninitFill(FILELIST* _First, uint _Count, FILELIST* _Val, allocator<FILELIST>* _Al)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        Module.UninitFill(_First, _Count, _Val, _Al, _Iter_cat_tag);
    }

    public static void UninitFill(uint* _First, uint _Count, uint* _Val, allocator<uint>* _Al)
    {
        _Scalar_ptr_iterator_tag _Iter_cat_tag = default(_Scalar_ptr_iterator_tag);
        Module.UninitFill(_First, _Count, _Val, _Al, _Iter_cat_tag);
    }

    public static void DestroyRange(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        Module.DestroyRange(_First, _Last, _Al, _Iter_cat_tag);
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* VectorCopyUninit(vector<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        return Module.UninitCopy(_First, _Last, _Ptr, (allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>*)a, _Iter_cat_tag);
    }

    /// <summary>
    /// Assigns the whole of _Val to each string in [_First, _Last).
    /// </summary>
    public static void Fill(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Val)
    {
        while ((nint)_First != (nint)_Last)
        {
            Module.StringAssign(_First, _Val, 0u, 4294967295u);
            ++_First;
        }
    }

    /// <summary>
    /// Forwards to the backward string copy below.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* CopyBackward(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Dest)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        return Module.CopyBackward(_First, _Last, _Dest, _Iter_cat_tag);
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* AllocateElements(uint _Count, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* __unnamed001)
    {
        return ((basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>*)Module.@new(_Count * 28));
    }

    public static void DestroyRange(FILELIST* _First, FILELIST* _Last, allocator<FILELIST>* _Al)
    {
    }

    public static FILELIST* VectorCopyUninit(vector<FILELIST, allocator<FILELIST>>* a, FILELIST* _First, FILELIST* _Last, FILELIST* _Ptr)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        return Module.UninitCopy(_First, _Last, _Ptr, (allocator<FILELIST>*)a, _Iter_cat_tag);
    }

    /// <summary>
    /// Forwards to the entry overload with the non-scalar tag; that overload is outside this class
    /// part.
    /// </summary>
    public static FILELIST* CopyBackward(FILELIST* _First, FILELIST* _Last, FILELIST* _Dest)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        return Module.CopyBackward(_First, _Last, _Dest, _Iter_cat_tag);
    }

    public static FILELIST* AllocateElements(uint _Count, FILELIST* __unnamed001)
    {
        return ((FILELIST*)Module.@new(_Count * 130));
    }

    public static void DestroyRange(uint* _First, uint* _Last, allocator<uint>* _Al)
    {
    }

    public static uint* VectorCopyUninit(vector<uint, allocator<uint>>* a, uint* _First, uint* _Last, uint* _Ptr)
    {
        _Scalar_ptr_iterator_tag _Iter_cat_tag = default(_Scalar_ptr_iterator_tag);
        return Module.UninitCopy(_First, _Last, _Ptr, (allocator<uint>*)a, _Iter_cat_tag);
    }

    /// <summary>
    /// Writes *_Val into every uint slot in [_First, _Last).
    /// </summary>
    public static void Fill(uint* _First, uint* _Last, uint* _Val)
    {
        while ((nint)_First != (nint)_Last)
        {
            *((int*)_First) = *((int*)_Val);
            ++_First;
        }
    }

    public static uint* CopyBackward(uint* _First, uint* _Last, uint* _Dest)
    {
        _Scalar_ptr_iterator_tag _Iter_cat_tag = default(_Scalar_ptr_iterator_tag);
        return Module.CopyBackward(_First, _Last, _Dest, _Iter_cat_tag);
    }

    public static uint* AllocateElements(uint _Count, uint* __unnamed001)
    {
        return ((uint*)Module.@new(_Count << 2));
    }

    /// <summary>
    /// Assignment copies the whole of _Right, from position 0 with the largest uint count.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringAssignOperator(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Right)
    {
        return Module.StringAssign(a, _Right, 0u, 4294967295u);
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* StringAssign(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Right)
    {
        return Module.StringAssign(a, _Right, 0u, 4294967295u);
    }

    /// <summary>
    /// Strings and file entries get the non-scalar tag, so they go through element-wise copy and
    /// fill routines, not memmove.
    /// </summary>
    public static _Nonscalar_ptr_iterator_tag PointerCategory(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>** __unnamed000, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>** __unnamed001)
    {
        return default(_Nonscalar_ptr_iterator_tag);
    }

    public static _Nonscalar_ptr_iterator_tag PointerCategory(FILELIST** __unnamed000, FILELIST** __unnamed001)
    {
        return default(_Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Writes *_Val into _Count consecutive slots; a count of 0 writes nothing.
    /// </summary>
    public static void UninitFill(uint* _First, uint _Count, uint* _Val, allocator<uint>* __unnamed003, _Scalar_ptr_iterator_tag __unnamed004)
    {
        uint _Left;
        uint* _Next = _First;
        if (0 < _Count)
        {
            _Left = _Count;
            do
            {
                *((int*)_Next) = *((int*)_Val);
                ++_Next;
            } while (--_Left > 0);
        }
    }

    /// <summary>
    /// Destroys each string in [_First, _Last) by freeing any heap buffer and resetting it to the
    /// empty inline state. The raw storage is left for the caller to free.
    /// </summary>
    public static void DestroyRange(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al, _Nonscalar_ptr_iterator_tag __unnamed003)
    {
        while ((nint)_First != (nint)_Last)
        {
            if (16u <= *(uint*)((byte*)_First + StringResOffset))
                Module.delete(*(void**)((byte*)_First + StringBufOffset));
            *(int*)((byte*)_First + StringResOffset) = 15;
            *(int*)((byte*)_First + StringSizeOffset) = 0;
            *((sbyte*)_First + StringBufOffset) = 0;
            ++_First;
        }
    }

    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* UninitCopy(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Dest, allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* _Al)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        return Module.UninitCopy(_First, _Last, _Dest, _Al, _Iter_cat_tag);
    }

    /// <summary>
    /// Assigns from the back, so a destination range that overlaps the source further on in memory
    /// reads each source before overwriting it. _Dest is one past the end of the target, and the
    /// return value is the new start. Example: shifting three strings one slot right copies the
    /// last one first.
    /// </summary>
    public static basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* CopyBackward(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _First, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Last, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Dest, _Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                --_Last;
                --_Dest;
                Module.StringAssign(_Dest, _Last, 0u, 4294967295u);
            } while ((nint)_Last != (nint)_First);
        }
        return _Dest;
    }

    public static void DestroyRange(FILELIST* _First, FILELIST* _Last, allocator<FILELIST>* _Al, _Nonscalar_ptr_iterator_tag __unnamed003)
    {
    }

    public static FILELIST* UninitCopy(FILELIST* _First, FILELIST* _Last, FILELIST* _Dest, allocator<FILELIST>* _Al)
    {
        _Nonscalar_ptr_iterator_tag _Iter_cat_tag = default(_Nonscalar_ptr_iterator_tag);
        return Module.UninitCopy(_First, _Last, _Dest, _Al, _Iter_cat_tag);
    }

    public static void DestroyRange(uint* _First, uint* _Last, allocator<uint>* _Al, _Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    public static uint* UninitCopy(uint* _First, uint* _Last, uint* _Dest, allocator<uint>* _Al)
    {
        _Scalar_ptr_iterator_tag _Iter_cat_tag = default(_Scalar_ptr_iterator_tag);
        return Module.UninitCopy(_First, _Last, _Dest, _Al, _Iter_cat_tag);
    }

    /// <summary>
    /// The byte count is the element count times 4. memmove copies that block so it ends at _Dest,
    /// allowing overlap, and returns its start. Example: 3 uints move 12 bytes to _Dest minus 12.
    /// </summary>
    public static uint* CopyBackward(uint* _First, uint* _Last, uint* _Dest, _Scalar_ptr_iterator_tag __unnamed003)
    {
        uint _Count = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
        return ((uint*)Module.memmove((byte*)_Dest - _Count, _First, _Count));
    }

    /// <summary>
    /// Constructs a copy of _Val in the raw slot _Ptr.
    /// </summary>
    public static void AllocatorConstructAt(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Val)
    {
        Module.ConstructElement(_Ptr, _Val);
    }

    /// <summary>
    /// Frees the heap buffer if there is one and resets the string to the empty inline state; the
    /// slot itself is not freed.
    /// </summary>
    public static void AllocatorDestroyAt(allocator<basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>>* a, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr)
    {
        if (16u <= *(uint*)((byte*)_Ptr + StringResOffset))
            Module.delete(*(void**)((byte*)_Ptr + StringBufOffset));
        *(int*)((byte*)_Ptr + StringResOffset) = 15;
        *(int*)((byte*)_Ptr + StringSizeOffset) = 0;
        *((sbyte*)_Ptr + StringBufOffset) = 0;
    }

    public static void AllocatorDestroyAt(allocator<FILELIST>* a, FILELIST* _Ptr)
    {
    }

    /// <summary>
    /// Writes *_Val into _Count slots starting at _First; a count of 0 writes nothing.
    /// </summary>
    public static void FillN(uint* _First, uint _Count, uint* _Val)
    {
        if (0 < _Count)
        {
            uint n = _Count;
            do
            {
                *((int*)_First) = *((int*)_Val);
                ++_First;
            } while (--n > 0);
        }
    }

    /// <summary>
    /// Copies the source uints to _Dest with memmove and returns the address just past the copied
    /// bytes.
    /// </summary>
    public static uint* UninitCopy(uint* _First, uint* _Last, uint* _Dest, allocator<uint>* __unnamed003, _Scalar_ptr_iterator_tag __unnamed004)
    {
        uint _Count = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
        return (uint*)((byte*)Module.memmove(_Dest, _First, _Count) + _Count);
    }

    /// <summary>
    /// Copy-constructs a string in raw storage. A null _Ptr does nothing; otherwise it sets the
    /// empty inline state and assigns the whole of _Val.
    /// </summary>
    public static void ConstructElement(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr, basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Val)
    {
        basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr_Copy = _Ptr;
        bool _Ok_to_destroy = false;
        try
        {
            if (_Ptr == null)
            {
                _Ok_to_destroy = true;
                return;
            }

            *(int*)((byte*)_Ptr + StringResOffset) = 15;
            *(int*)((byte*)_Ptr + StringSizeOffset) = 0;
            *((sbyte*)_Ptr + StringBufOffset) = 0;
            Module.StringAssign(_Ptr, _Val, 0u, 4294967295u);
            _Ok_to_destroy = true;
            return;
        }
        finally
        {
            // When StringAssign does not return normally, this calls the two-pointer delete, which
            // does nothing.
            if (!_Ok_to_destroy)
                Module.delete(_Ptr_Copy, _Ptr);
        }
    }

    /// <summary>
    /// Frees the heap buffer if there is one and resets the string; it does not release the
    /// string's own slot.
    /// </summary>
    public static void DestroyElement(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* _Ptr)
    {
        if (16u <= *(uint*)((byte*)_Ptr + StringResOffset))
            Module.delete(*(void**)((byte*)_Ptr + StringBufOffset));
        *(int*)((byte*)_Ptr + StringResOffset) = 15;
        *(int*)((byte*)_Ptr + StringSizeOffset) = 0;
        *((sbyte*)_Ptr + StringBufOffset) = 0;
    }

    public static void DestroyElement(FILELIST* _Ptr)
    {
    }

    /// <summary>
    /// Resets the string and frees its heap buffer, and when bit 0 of b is set it also frees the
    /// string object itself. Returns a either way.
    /// </summary>
    public static void* StringDeletingDestroy(basic_string<sbyte, char_traits<sbyte>, allocator<sbyte>>* a, uint b)
    {
        if (16u <= *(uint*)((byte*)a + StringResOffset))
            Module.delete(*(void**)((byte*)a + StringBufOffset));
        *(int*)((byte*)a + StringResOffset) = 15;
        *(int*)((byte*)a + StringSizeOffset) = 0;
        *((sbyte*)a + StringBufOffset) = 0;
        if ((b & 1) != 0)
            Module.delete(a);
        return a;
    }

    /// <summary>
    /// qsort-style comparator on the first float of each element, putting larger values first. It
    /// never returns 0, so equal values compare as 1.
    /// </summary>
    public static int zsortfunc(void* arg1, void* arg2)
    {
        int result;
        if (*((float*)arg1) > (*((float*)arg2)))
            result = -1;
        else
            result = 1;
        return result;
    }

    /// <summary>
    /// Rounds a size up to a power of two between 64 and 1024: 300 gives 512 and 40 gives 64. Sizes
    /// above 1024 still give 1024.
    /// </summary>
    public static int Get2NSize(int size)
    {
        if (size <= 64)
            return 64;
        if (size <= 128)
            return 128;
        if (size <= 256)
            return 256;
        if (size <= 512)
            return 512;
        return 1024;
    }

    public static float cosf(float _X)
    {
        return (float)Math.Cos(_X);
    }

    public static float sinf(float _X)
    {
        return (float)Math.Sin(_X);
    }

    public static float cos(float _X)
    {
        return (float)Math.Cos(_X);
    }

    public static float sin(float _X)
    {
        return (float)Math.Sin(_X);
    }

    [SpecialName]
    public static Vec* VecConstruct(Vec* a)
    {
        return a;
    }

    /// <summary>
    /// Sets the three components in x, y, z order and returns e.
    /// </summary>
    [SpecialName]
    public static Vec* VecConstruct(Vec* e, float a, float b, float c)
    {
        *((float*)e) = a;
        *((float*)e + 1) = b;
        *((float*)e + 2) = c;
        return e;
    }

    [SpecialName]
    public static Vec* VecConstruct(Vec* a, Vec* v)
    {
        *((float*)a) = *((float*)v);
        *((float*)a + 1) = *((float*)v + 1);
        *((float*)a + 2) = *((float*)v + 2);
        return a;
    }

    public static Vec* VecAssign(Vec* a, Vec* v)
    {
        *((float*)a) = *((float*)v);
        *((float*)a + 1) = *((float*)v + 1);
        *((float*)a + 2) = *((float*)v + 2);
        return a;
    }

    /// <summary>
    /// Dot product computed in float and widened to double on return, with the terms summed z, y,
    /// x.
    /// </summary>
    public static double VecDot(Vec* a, Vec* b)
    {
        return *((float*)a + 2) * *((float*)b + 2) + *((float*)a + 1) * *((float*)b + 1) + *((float*)a) * *((float*)b);
    }

    public static float VecLength(Vec* a)
    {
        float z = *((float*)a + 2);
        float y = *((float*)a + 1);
        float x = *((float*)a);
        // Euclidean length, taking the square root in double and narrowing it to float.
        return (float)Math.Sqrt(x * x + y * y + z * z);
    }

    /// <summary>
    /// Scales the vector to unit length: for example, (3, 4, 0) has length 5 and becomes (0.6, 0.8,
    /// 0).
    /// </summary>
    public static void VecNormalize(Vec* a)
    {
        float z = *((float*)a + 2);
        float y = *((float*)a + 1);
        float x = *((float*)a);
        float length = (float)Math.Sqrt(x * x + y * y + z * z);
        float scale = 1f / length;
        *((float*)a) = scale * *((float*)a);
        *((float*)a + 1) = scale * *((float*)a + 1);
        *((float*)a + 2) = scale * *((float*)a + 2);
    }

    /// <summary>
    /// Squared distance between two points, skipping the square root; swapping a and b gives the
    /// same result.
    /// </summary>
    public static float VecDistanceSquared(Vec* b, Vec* a)
    {
        float dz = *((float*)a + 2) - *((float*)b + 2);
        float dy = *((float*)a + 1) - *((float*)b + 1);
        float dx = *((float*)a) - *((float*)b);
        return dx * dx + dy * dy + dz * dz;
    }
}
