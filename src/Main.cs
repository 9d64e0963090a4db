using System;
using System.Runtime.InteropServices;
using System.Text;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("rsmview.Tests")]

/// <summary> The start: the command line as the C runtime hands it to WinMain. </summary>
internal unsafe partial class Module
{
    public static int __argc;
    public static sbyte** __argv;
    public static int argc;
    public static sbyte** argv;
    public static MOUSE_ASSIGN* mouseAssign;

    [STAThread]
    public static int Main(string[] args)
    {
        Module.__argc = args.Length + 1;
        Module.__argv = (sbyte**)Module.malloc((uint)(sizeof(sbyte*) * (args.Length + 2)));
        Module.__argv[0] = Module.NewString(typeof(Module).Assembly.Location);
        for (int i = 0; i < args.Length; i++)
            Module.__argv[i + 1] = Module.NewString(args[i]);
        Module.__argv[args.Length + 1] = null;
        return Module.WinMain(null, null, Module.__argv[Module.__argc - 1], 1);
    }

    /// <summary> A NUL-terminated UTF-8 copy of s, allocated with malloc. </summary>
    public static sbyte* NewString(string s)
    {
        byte[] b = Encoding.UTF8.GetBytes(s);
        sbyte* p = (sbyte*)Module.malloc((uint)b.Length + 1);
        Marshal.Copy(b, 0, (IntPtr)p, b.Length);
        p[b.Length] = 0;
        return p;
    }
}
