using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public unsafe class ArchiveTests
{
    /// <summary>
    /// Fixed seeds make the data the same on every run. The two sizes differ, so a read of the
    /// wrong entry fails on length.
    /// </summary>
    private static readonly byte[] A = TestArchives.Varied(5000, 1), B = TestArchives.Varied(3000, 2);

    /// <summary>
    /// Each name is read up to its terminating zero.
    /// </summary>
    private static string[] Names(CPAK* a)
    {
        var n = new string[a->filecount];
        for (int i = 0; i < n.Length; i++)
            n[i] = new string(a->filelist[i].name);
        return n;
    }

    [Theory]
    [InlineData(0x200u)]
    [InlineData(0x103u)]
    public void GrfWrittenThroughAddFileReadsBack(uint version)
    {
        string path = TestArchives.Grf("rt" + version + ".grf", version, ("data\\a.gat", A), ("data\\model\\b.rsm", B));
        CPAK* a = TestArchives.Load(path);
        Assert.Equal(version, a->version);
        Assert.Equal(new[] { "data\\a.gat", "data\\model\\b.rsm" }, Names(a));
        Assert.Equal(0, a->filelist[0].cycle);      // first 20 blocks only
        Assert.NotEqual(0, a->filelist[1].cycle);   // mixed
        Assert.Equal(A, TestArchives.Read(a, "data\\a.gat"));
        Assert.Equal(B, TestArchives.Read(a, "data\\model\\b.rsm"));
        // A name that is not in the archive gives null, not an empty array.
        Assert.Null(TestArchives.Read(a, "data\\none.rsm"));
        // a name that is there is replaced, not added
        TestArchives.Add(a, "data\\a.gat", B);
        // The replacement reaches the file only through SaveFileTable; reloading proves it was
        // written.
        Module.SaveFileTable(a);
        Module.FreePak(a);
        a = TestArchives.Load(path);
        Assert.Equal(2, a->filecount);
        Assert.Equal(B, TestArchives.Read(a, "data\\a.gat"));
        Module.FreePak(a);
    }

    [Fact]
    public void GrfV2PlainEntryReadsBack()
    {
        // a plain entry: zlib data and a table entry with the file flag alone
        string path = TestArchives.Grf("plain.grf", 0x200, ("data\\b.rsm", B));
        CPAK* a = TestArchives.Load(path);
        // len goes in as the buffer's capacity and comes back as the compressed size.
        uint len = (uint)A.Length + 100;
        byte* c = (byte*)Module.malloc(len);
        fixed (byte* p = A)
            Module.compress(c, &len, p, (uint)A.Length);
        var bytes = new byte[len];
        for (int i = 0; i < len; i++)
            bytes[i] = c[i];
        using (var f = new FileStream(path, FileMode.Open))
        {
            // Table offsets count from the end of the 0x2E-byte header. This overwrites the old
            // table, which SaveFileTable later writes again further on.
            f.Position = 0x2E + a->tableoffset;
            f.Write(bytes, 0, bytes.Length);
        }
        a->filelist = (FILELIST*)Module.realloc(a->filelist, 2 * 130);
        FILELIST* e = a->filelist + 1;
        *e = a->filelist[0];
        Module.strncpy(e->name, Module.NewString("data\\plain.rsm"), 112);
        e->type = 1;
        e->compsize = e->compsize_aligned = (int)len;
        e->realsize = A.Length;
        e->position = (int)a->tableoffset;
        // The offset moves past the new data, so the table is written after it and not over it.
        a->tableoffset += len;
        a->filecount = 2;
        Module.SaveFileTable(a);
        Module.FreePak(a);
        a = TestArchives.Load(path);
        Assert.Equal(A, TestArchives.Read(a, "data\\plain.rsm"));
        Assert.Equal(B, TestArchives.Read(a, "data\\b.rsm"));
        Module.FreePak(a);
    }

    [Theory]
    [InlineData("old.grf", true, "data/a.rsm")]
    [InlineData("old.pak", false, "data/a.rsm")]
    public void OldArchiveReadsBack(string name, bool grf, string entry)
    {
        CPAK* a = TestArchives.Load(TestArchives.OldArchive(name, grf, (entry, A), ("data/b.txt", B)));
        Assert.Equal(grf ? 0 : 0xFF00, a->version);
        Assert.Equal(new[] { entry, "data/b.txt" }, Names(a));
        Assert.Equal(A, TestArchives.Read(a, entry));
        Assert.Equal(B, TestArchives.Read(a, "data/b.txt"));
        Module.FreePak(a);
    }

    [Fact]
    public void MissingOrForeignFileListsNothing()
    {
        // A missing or junk file still gives an archive, with no entries, and it must still be
        // freed.
        string junk = TestArchives.PathOf("junk.grf");
        File.WriteAllBytes(junk, Encoding.ASCII.GetBytes("this is not an archive at all"));
        foreach (string path in new[] { junk, TestArchives.PathOf("none.grf"), TestArchives.PathOf("none.pak") })
        {
            CPAK* a = TestArchives.Load(path);
            Assert.Equal(0, a->filecount);
            Assert.Null(TestArchives.Read(a, "data\\a.rsm"));
            Module.FreePak(a);
        }
    }

    [Fact]
    public void AddedArchiveWinsForASharedName()
    {
        CPAK* a = TestArchives.Load(TestArchives.Grf("first.grf", 0x200, ("data\\x.rsm", A), ("data\\y.rsm", A)));
        sbyte* fn = Module.NewString(TestArchives.Grf("second.grf", 0x103, ("data\\x.rsm", B)));
        // The name both archives share must resolve to the second one; the name only the first has
        // must still resolve.
        Module.AddPak(a, fn);
        Assert.Equal(B, TestArchives.Read(a, "data\\x.rsm"));
        Assert.Equal(A, TestArchives.Read(a, "data\\y.rsm"));
        Module.FreePak(a);
    }

    /// <summary>
    /// The byte count is clamped to what is left, so a tail shorter than 8 bytes does not throw.
    /// </summary>
    private static string Hex(byte[] b, int at = 0, int n = 8) => BitConverter.ToString(b, at, Math.Min(n, b.Length - at)).Replace("-", " ").ToLowerInvariant();

    [Fact]
    public void BlockTransformKnownAnswer()
    {
        var b = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 };
        fixed (byte* p = b)
        {
            // Running it twice must restore the input, so the block transform is its own inverse.
            Module.DesBlock(p);
            Assert.Equal("04 05 07 17 41 14 52 52", Hex(b));
            Module.DesBlock(p);
        }
        Assert.Equal("00 01 02 03 04 05 06 07", Hex(b));
    }

    [Fact]
    public void MixedEncryptionKnownAnswerAndRoundTrip()
    {
        var d = new byte[320];
        for (int j = 0; j < d.Length; j++)
            d[j] = (byte)((7 * j + 3) % 256);
        var orig = (byte[])d.Clone();
        fixed (byte* p = d)
        {
            Module.EncryptData(null, p, d.Length, false, 3);
            string Block(int i) => Hex(d, i * 8);
            Assert.Equal("02 0a 04 1d 0b 66 79 71", Block(0));
            // With cycle 3, block 21 must come out unchanged while blocks 0, 28 and 30 must not.
            Assert.Equal(Hex(orig, 21 * 8), Block(21));
            Assert.Equal("72 2a 64 2d 2a 46 09 51", Block(28));
            Assert.Equal("a8 af b6 93 9a bd a1 c4", Block(30));
            Module.DecryptData(null, p, d.Length, false, 3);
        }
        Assert.Equal(orig, d);
    }

    [Fact]
    public void SaveFileTableV1EncodesTheNameAsKnown()
    {
        string path = TestArchives.Grf("name.grf", 0x103, ("data\\model\\test.rsm", A));
        byte[] f = File.ReadAllBytes(path);
        // The field at 0x1E is the table offset counted from the end of the header.
        int table = 0x2E + BitConverter.ToInt32(f, 0x1E);
        Assert.Equal(30, BitConverter.ToInt32(f, table));
        Assert.Equal("13 52 13 52 80 86 a3 03 42 82 c0 03 52 63 12 b7 67 37 c7 01 15 50 55 40",
            Hex(f, table + 6, 24));
        // The field at 0x26 holds the file count plus 7, and EmptyGrf writes 7 for no files.
        Assert.Equal(1 + 0 + 7, BitConverter.ToInt32(f, 0x26));
    }
}
