/*
 * Builds test inputs: archive files in a shared temp folder, RSM model bytes and a small BMP.
 * New-format GRFs start as a header-only file, which is then loaded, filled through Module.AddFile
 * and written back by Module.SaveFileTable. Old archives are laid out byte by byte instead. Load,
 * Add and Read wrap the native calls: each turns the name into a native string and frees it once
 * the call returns.
 */
using System;
using System.IO;
using System.Text;

/// <summary> Small archives and models made for the tests. </summary>
internal static unsafe class TestArchives
{
    /// <summary>
    /// Every test writes into this one folder, so a later call with the same file name overwrites
    /// the earlier file.
    /// </summary>
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "rsmview-tests");

    public static string PathOf(string name)
    {
        // CreateDirectory does nothing when the folder already exists, so each returned path has a
        // parent folder.
        Directory.CreateDirectory(Dir);
        return Path.Combine(Dir, name);
    }

    /// <summary>
    /// The same seed gives the same bytes. Every seventh index from 0 is random, and the rest are i
    /// / 13, so indices 1 to 6 are 0 and indices 13 and 15 to 20 are 1.
    /// </summary>
    public static byte[] Varied(int len, int seed)
    {
        var b = new byte[len];
        var r = new Random(seed);
        for (int i = 0; i < len; i++)
            b[i] = (byte)(i % 7 == 0 ? r.Next(256) : i / 13);
        return b;
    }

    /// <summary> A GRF with the header only: version 0x200 or 0x103. </summary>
    public static string EmptyGrf(string name, uint version)
    {
        // The header is zero apart from the ASCII text at offset 0 and two uint values at 0x26 and
        // 0x2A, written in the host's byte order.
        var h = new byte[0x2E];
        Encoding.ASCII.GetBytes("Master of Magic").CopyTo(h, 0);
        BitConverter.GetBytes(7u).CopyTo(h, 0x26);
        BitConverter.GetBytes(version).CopyTo(h, 0x2A);
        string path = PathOf(name);
        File.WriteAllBytes(path, h);
        return path;
    }

    public static CPAK* Load(string path)
    {
        // The native copy of the path is freed as soon as LoadPak returns.
        sbyte* fn = Module.NewString(path);
        CPAK* a = Module.LoadPak(fn);
        Module.free(fn);
        return a;
    }

    public static void Add(CPAK* a, string name, byte[] data)
    {
        sbyte* fn = Module.NewString(name);
        // The array is pinned only for the duration of the AddFile call.
        fixed (byte* p = data)
            Module.AddFile(a, fn, p, data.Length);
        Module.free(fn);
    }

    public static byte[] Read(CPAK* a, string name)
    {
        int len;
        sbyte* fn = Module.NewString(name);
        byte* d = Module.ReadFileData(a, fn, &len);
        Module.free(fn);
        // A null result from ReadFileData becomes null here. Otherwise the len bytes are copied
        // into a managed array and the native buffer is freed.
        if (d == null)
            return null;
        var b = new byte[len];
        for (int i = 0; i < len; i++)
            b[i] = d[i];
        Module.free(d);
        return b;
    }

    /// <summary> A GRF written through AddFile and SaveFileTable. </summary>
    public static string Grf(string name, uint version, params (string name, byte[] data)[] files)
    {
        string path = EmptyGrf(name, version);
        CPAK* a = Load(path);
        foreach (var f in files)
            Add(a, f.name, f.data);
        // SaveFileTable runs before FreePak, while the archive pointer is still live, so the table
        // reaches the file.
        Module.SaveFileTable(a);
        Module.FreePak(a);
        return path;
    }

    /// <summary> A .pak or an old GRF: literal-only LZ data, the table and its 9-byte tail. </summary>
    public static string OldArchive(string name, bool grf, params (string name, byte[] data)[] files)
    {
        var o = new MemoryStream();
        var table = new MemoryStream();
        var w = new BinaryWriter(table);
        foreach (var f in files)
        {
            int pos = (int)o.Position;
            // Each chunk of up to 8 bytes is preceded by a zero flag byte. For example, 10 bytes
            // are stored as 0, 8 bytes, 0, 2 bytes, which is 12 bytes in all.
            for (int i = 0; i < f.data.Length; i += 8)
            {
                o.WriteByte(0);
                o.Write(f.data, i, Math.Min(8, f.data.Length - i));
            }
            byte[] n = Encoding.ASCII.GetBytes(f.name);
            // For old GRFs each name byte has its nibbles swapped; for example 0x64 becomes 0x46.
            // The byte cast drops the bits shifted past 8.
            if (grf)
                for (int i = 0; i < n.Length; i++)
                    n[i] = (byte)((n[i] << 4) | (n[i] >> 4));
            // Each entry holds a one-byte name length, the byte 1, the data offset, the stored
            // size, the original size, the name and a zero terminator.
            w.Write((byte)n.Length);
            w.Write((byte)1);
            w.Write(pos);
            w.Write((int)o.Position - pos);
            w.Write(f.data.Length);
            w.Write(n);
            w.Write((byte)0);
        }
        // Records where the table begins, just after the last data block.
        int start = (int)o.Position;
        table.WriteTo(o);
        // This writer appends at the stream's end, after the table: start, count and one byte, the
        // 9-byte tail.
        var t = new BinaryWriter(o);
        t.Write(start);
        t.Write(files.Length);
        t.Write((byte)0x12);
        string path = PathOf(name);
        File.WriteAllBytes(path, o.ToArray());
        return path;
    }

    /// <summary>
    /// An RSM 1.4 model of two nodes. Main node "root": scale 2, one triangle (1,1,1) (0,1,1) (1,0,1)
    /// with texture 0. Node "child" of root: offset (1,0,0), position (10,0,0), a quarter turn about
    /// z, one triangle (0,0,0) (0,1,0) (1,0,0).
    /// </summary>
    public static byte[] Model(string texture)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        // The magic and the version bytes 1 and 4 are followed by zeroed fields, a texture count
        // of 1, the texture name, the main node name and a node count of 2.
        w.Write(Encoding.ASCII.GetBytes("GRSM"));
        w.Write((byte)1);
        w.Write((byte)4);
        w.Write(0);
        w.Write(0);
        w.Write((byte)0);
        w.Write(new byte[16]);
        w.Write(1);
        w.Write(Name(texture));
        w.Write(Name("root"));
        w.Write(2);
        Node(w, "root", "", new float[] { 0, 0, 0 }, new float[] { 5, 5, 5 }, 0, 2, new float[] { 1, 1, 1, 0, 1, 1, 1, 0, 1 });
        Node(w, "child", "root", new float[] { 1, 0, 0 }, new float[] { 10, 0, 0 }, (float)Math.PI / 2, 1, new float[] { 0, 0, 0, 0, 1, 0, 1, 0, 0 });
        return m.ToArray();
    }

    /// <summary>
    /// Pads to 40 bytes with zeros. A name longer than 40 bytes makes CopyTo throw
    /// ArgumentException.
    /// </summary>
    private static byte[] Name(string s)
    {
        var b = new byte[40];
        Encoding.ASCII.GetBytes(s).CopyTo(b, 0);
        return b;
    }

    private static void Node(BinaryWriter w, string name, string parent, float[] offset, float[] pos, float angle, float scale, float[] v)
    {
        // Each node holds its name and parent, the ints 1 and 0, an identity 3x3 matrix, offset,
        // position, angle, axis (0,0,1), the scale three times, 3 vertices and 3 texture
        // coordinates. These are followed by one face and three zero counts.
        w.Write(Name(name));
        w.Write(Name(parent));
        w.Write(1);
        w.Write(0);
        foreach (float f in new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 })
            w.Write(f);
        foreach (float f in offset)
            w.Write(f);
        foreach (float f in pos)
            w.Write(f);
        w.Write(angle);
        foreach (float f in new float[] { 0, 0, 1, scale, scale, scale })
            w.Write(f);
        w.Write(3);
        foreach (float f in v)
            w.Write(f);
        w.Write(3);
        for (int i = 0; i < 3; i++)
        {
            // The three coordinate pairs written after the constant are (0,0), (1,0) and (0,1).
            w.Write(0xFFFFFFFFu);
            w.Write(i == 1 ? 1f : 0f);
            w.Write(i == 2 ? 1f : 0f);
        }
        w.Write(1);
        // One face: indices 0,1,2 written twice, then two zero ushorts.
        foreach (ushort u in new ushort[] { 0, 1, 2, 0, 1, 2, 0, 0 })
            w.Write(u);
        w.Write(0);
        w.Write(0);
        w.Write(0);
    }

    /// <summary> An 8-bit BMP, 2 by 2: top row magenta and red, bottom row red and red. </summary>
    public static byte[] Bmp()
    {
        // The file is a 54-byte header, a 1024-byte palette and 8 pixel bytes, so the size is 1086
        // and the pixels start at 1078.
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write((byte)'B');
        w.Write((byte)'M');
        w.Write(54 + 1024 + 8);
        w.Write(0);
        w.Write(54 + 1024);
        w.Write(40);
        w.Write(2);
        w.Write(2);
        w.Write((ushort)1);
        w.Write((ushort)8);
        // These 24 zero bytes fill the rest of the 40-byte info header.
        w.Write(new byte[24]);
        // Palette entries are stored as blue, green, red and a zero byte. Entry 0 is magenta and
        // entry 1 is red; the other 254 entries are zero.
        w.Write(new byte[] { 255, 0, 255, 0, 0, 0, 255, 0 });
        w.Write(new byte[1016]);
        // Rows run bottom-up and are padded to 4 bytes. The first row written (1,1) is the bottom
        // red pair, and the second (0,1) is the top row, magenta and red.
        w.Write(new byte[] { 1, 1, 0, 0, 0, 1, 0, 0 });
        return m.ToArray();
    }
}
