/*
 * Reads and writes the entry tables of several archive layouts and extracts file bytes from them.
 * LoadPak opens a file and fills a CPAK's filelist through ReadFileTable, and AddPak chains
 * further archives onto it. ReadFileData walks that chain from the last archive back, then reads,
 * decrypts and decompresses the chosen entry. Encryption is a one-round DES-like block transform
 * (DesBlock) plus a byte shuffle, and running either again with the mirrored option undoes it.
 * Adding a file writes its compressed data where the table began, so SaveFileTableV1 or
 * SaveFileTableV2 has to run afterwards to write a table and header back.
 */
using System;
using System.Runtime.InteropServices;

/// <summary> The archives: GRF/GPF with a header (0x1xx, 0x200), old GRF and .pak. </summary>
internal unsafe partial class Module
{
    private const int GrfHeaderSize = 0x2E;
    /// <summary>
    /// CryptData is skipped for entries with this cycle, and SetEntry forces it on any entry whose
    /// type lacks bit 0.
    /// </summary>
    private const byte CycleNone = 255;     // a plain entry
    /// <summary>
    /// The high byte of this value is neither 0x01 nor 0x02, so IsGrf is false for .pak archives
    /// and they use '/' as separator and LZ decompression.
    /// </summary>
    private const ushort PakVersion = 0xFF00;
    /// <summary>
    /// ReadVersion compares this with the first 16 bytes of the file, and WriteFileTable copies it
    /// into each header it writes.
    /// </summary>
    private static readonly sbyte* GrfMagic = Module.NewString("Master of Magic");
    private static readonly sbyte* ReadMode = Module.NewString("rb");
    private static readonly sbyte* UpdateMode = Module.NewString("r+b");
    private static readonly sbyte* PakExtension = Module.NewString(".pak");

    /// <summary>
    /// The permutation tables hold 1-based bit positions, counted from the top bit of the first
    /// byte, which is how DesPermute reads them.
    /// </summary>
    private static readonly byte[] DesIP = {
        58, 50, 42, 34, 26, 18, 10, 2, 60, 52, 44, 36, 28, 20, 12, 4, 62, 54, 46, 38, 30, 22, 14, 6, 64, 56, 48, 40, 32, 24, 16, 8,
        57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35, 27, 19, 11, 3, 61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31, 23, 15, 7 };
    private static readonly byte[] DesFP = {
        40, 8, 48, 16, 56, 24, 64, 32, 39, 7, 47, 15, 55, 23, 63, 31, 38, 6, 46, 14, 54, 22, 62, 30, 37, 5, 45, 13, 53, 21, 61, 29,
        36, 4, 44, 12, 52, 20, 60, 28, 35, 3, 43, 11, 51, 19, 59, 27, 34, 2, 42, 10, 50, 18, 58, 26, 33, 1, 41, 9, 49, 17, 57, 25 };
    private static readonly byte[] DesE = {
        32, 1, 2, 3, 4, 5, 4, 5, 6, 7, 8, 9, 8, 9, 10, 11, 12, 13, 12, 13, 14, 15, 16, 17,
        16, 17, 18, 19, 20, 21, 20, 21, 22, 23, 24, 25, 24, 25, 26, 27, 28, 29, 28, 29, 30, 31, 32, 1 };
    private static readonly byte[] DesP = {
        16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10, 2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25 };
    /// <summary>
    /// Eight boxes of 64 entries each, laid out as four rows of sixteen; DesBlock indexes k * 64 +
    /// row * 16 + column.
    /// </summary>
    private static readonly byte[] DesS = {
        14, 4, 13, 1, 2, 15, 11, 8, 3, 10, 6, 12, 5, 9, 0, 7, 0, 15, 7, 4, 14, 2, 13, 1, 10, 6, 12, 11, 9, 5, 3, 8,
        4, 1, 14, 8, 13, 6, 2, 11, 15, 12, 9, 7, 3, 10, 5, 0, 15, 12, 8, 2, 4, 9, 1, 7, 5, 11, 3, 14, 10, 0, 6, 13,
        15, 1, 8, 14, 6, 11, 3, 4, 9, 7, 2, 13, 12, 0, 5, 10, 3, 13, 4, 7, 15, 2, 8, 14, 12, 0, 1, 10, 6, 9, 11, 5,
        0, 14, 7, 11, 10, 4, 13, 1, 5, 8, 12, 6, 9, 3, 2, 15, 13, 8, 10, 1, 3, 15, 4, 2, 11, 6, 7, 12, 0, 5, 14, 9,
        10, 0, 9, 14, 6, 3, 15, 5, 1, 13, 12, 7, 11, 4, 2, 8, 13, 7, 0, 9, 3, 4, 6, 10, 2, 8, 5, 14, 12, 11, 15, 1,
        13, 6, 4, 9, 8, 15, 3, 0, 11, 1, 2, 12, 5, 10, 14, 7, 1, 10, 13, 0, 6, 9, 8, 7, 4, 15, 14, 3, 11, 5, 2, 12,
        7, 13, 14, 3, 0, 6, 9, 10, 1, 2, 8, 5, 11, 12, 4, 15, 13, 8, 11, 5, 6, 15, 0, 3, 4, 7, 2, 12, 1, 10, 14, 9,
        10, 6, 9, 0, 12, 11, 7, 13, 15, 1, 3, 14, 5, 2, 8, 4, 3, 15, 0, 6, 10, 1, 13, 8, 9, 4, 5, 11, 12, 7, 2, 14,
        2, 12, 4, 1, 7, 10, 11, 6, 8, 5, 3, 15, 13, 0, 14, 9, 14, 11, 2, 12, 4, 7, 13, 1, 5, 0, 15, 10, 3, 9, 8, 6,
        4, 2, 1, 11, 10, 13, 7, 8, 15, 9, 12, 5, 6, 3, 0, 14, 11, 8, 12, 7, 1, 14, 2, 13, 6, 15, 0, 9, 10, 4, 5, 3,
        12, 1, 10, 15, 9, 2, 6, 8, 0, 13, 3, 4, 14, 7, 5, 11, 10, 15, 4, 2, 7, 12, 9, 5, 6, 1, 13, 14, 0, 11, 3, 8,
        9, 14, 15, 5, 2, 8, 12, 3, 7, 0, 4, 10, 1, 13, 11, 6, 4, 3, 2, 12, 9, 5, 15, 10, 11, 14, 1, 7, 6, 0, 8, 13,
        4, 11, 2, 14, 15, 0, 8, 13, 3, 12, 9, 7, 5, 10, 6, 1, 13, 0, 11, 7, 4, 9, 1, 10, 14, 3, 5, 12, 2, 15, 8, 6,
        1, 4, 11, 13, 12, 3, 7, 14, 10, 15, 6, 8, 0, 5, 9, 2, 6, 11, 13, 8, 1, 4, 10, 7, 9, 5, 0, 15, 14, 2, 3, 12,
        13, 2, 8, 4, 6, 15, 11, 1, 10, 9, 3, 14, 5, 0, 12, 7, 1, 15, 13, 8, 10, 3, 7, 4, 12, 5, 6, 11, 0, 14, 9, 2,
        7, 11, 4, 1, 9, 12, 14, 2, 0, 6, 10, 13, 15, 3, 5, 8, 2, 1, 14, 7, 4, 10, 8, 13, 15, 12, 9, 0, 3, 5, 6, 11 };
    /// <summary>
    /// Values pair up at even and odd indices, and ShuffleBlock replaces the last byte with its
    /// partner, so the same swap undoes itself.
    /// </summary>
    private static readonly byte[] ShuffleSwap = { 0x00, 0x2B, 0x01, 0x68, 0x48, 0x77, 0x60, 0xFF, 0x6C, 0x80, 0xB9, 0xC0, 0xEB, 0xFE };

    /// <summary>
    /// Output bit i becomes source bit table[i], for bits output bits; dest is cleared first
    /// because bits are only ever ORed in.
    /// </summary>
    private static void DesPermute(byte* src, byte* dest, byte[] table, int bits)
    {
        for (int i = 0; i < bits / 8; ++i)
            dest[i] = 0;
        for (int i = 0; i < bits; ++i)
        {
            // Entries are 1-based and bit 0 is the top bit of src[0], so position 10 gives b = 9,
            // which is byte 1 with mask 0x40.
            int b = table[i] - 1;
            if ((src[b >> 3] & (0x80 >> (b & 7))) != 0)
                dest[i >> 3] |= (byte)(0x80 >> (i & 7));
        }
    }

    /// <summary> The block transform: DES IP, one Feistel step with a zero key, DES FP. </summary>
    public static void DesBlock(byte* blk)
    {
        byte* t = stackalloc byte[8];
        byte* e = stackalloc byte[6];
        byte* s = stackalloc byte[4];
        byte* p = stackalloc byte[4];
        Module.DesPermute(blk, t, DesIP, 64);
        // Expands the right half (bytes 4..7 after the initial permutation) from 32 to 48 bits.
        Module.DesPermute(t + 4, e, DesE, 48);
        for (int k = 0; k < 8; ++k)
        {
            // Gathers the k-th 6-bit group, most significant bit first.
            int v = 0;
            for (int j = 0; j < 6; ++j)
            {
                int b = k * 6 + j;
                v = (v << 1) | ((e[b >> 3] >> (7 - (b & 7))) & 1);
            }
            // The two outer bits choose the row and the middle four the column: v = 0b100001 gives
            // row 3, column 0, so entry k * 64 + 48.
            int n = DesS[k * 64 + (((v >> 4) & 2) | (v & 1)) * 16 + ((v >> 1) & 15)];
            // Two 4-bit results share a byte, with the even-numbered box in the high nibble.
            if ((k & 1) == 0)
                s[k >> 1] = (byte)(n << 4);
            else
                s[k >> 1] |= (byte)n;
        }
        Module.DesPermute(s, p, DesP, 32);
        // Only the left half is changed, by a function of the untouched right half, and there is
        // no half swap while FP undoes IP. A second DesBlock therefore restores the block, which
        // is why decryption and encryption both call it.
        for (int i = 0; i < 4; ++i)
            t[i] ^= p[i];
        Module.DesPermute(t, blk, DesFP, 64);
    }

    /// <summary>
    /// Permutes bytes 0..6 and swaps byte 7 through ShuffleSwap. The decode mapping is the inverse
    /// of the encode one: encode moves o[5], o[6] and o[2] to slots 2, 5 and 6, and decode moves
    /// them back. A byte 7 that is not in the table keeps its value.
    /// </summary>
    private static void ShuffleBlock(byte* b, bool encode)
    {
        byte* o = stackalloc byte[8];
        // The copy is needed because the block is rewritten in place from its old bytes.
        for (int i = 0; i < 8; ++i)
            o[i] = b[i];
        b[0] = o[3];
        b[1] = o[4];
        b[2] = encode ? o[5] : o[6];
        b[3] = o[0];
        b[4] = o[1];
        b[5] = encode ? o[6] : o[2];
        b[6] = encode ? o[2] : o[5];
        for (int i = 0; i < ShuffleSwap.Length; ++i)
        {
            if (o[7] == ShuffleSwap[i])
            {
                b[7] = ShuffleSwap[i ^ 1];
                break;
            }
        }
    }

    /// <summary>
    /// Only whole 8-byte blocks are processed; a tail shorter than 8 bytes is left as it is.
    /// </summary>
    private static void CryptData(byte* data, int len, bool headerOnly, byte cycle, bool encode)
    {
        // Sets the spacing of the extra DES blocks. A cycle below 3 gives 3, 3 and 4 give cycle +
        // 1, 5 and 6 give cycle + 9, and 7 or more give cycle + 15; for example, cycle 5 gives 14.
        int step = cycle < 3 ? 3 : cycle < 5 ? cycle + 1 : cycle < 7 ? cycle + 9 : cycle + 15;
        int count = 0;
        for (int i = 0; i < len / 8; ++i)
        {
            byte* blk = data + i * 8;
            // The first 20 blocks are always transformed. headerOnly stops there; otherwise every
            // step-th block is transformed as well.
            if (i < 20 || (!headerOnly && i % step == 0))
                Module.DesBlock(blk);
            else if (!headerOnly)
            {
                // Among the remaining blocks, the counter makes the 8th one shuffled, then every
                // 7th after it (15th, 22nd, ...).
                if (count == 7)
                {
                    Module.ShuffleBlock(blk, encode);
                    count = 0;
                }
                ++count;
            }
        }
    }

    /// <summary>
    /// Neither wrapper reads the CPAK argument; the direction matters only to ShuffleBlock.
    /// </summary>
    public static void EncryptData(CPAK* a, byte* data, int len, [MarshalAs(UnmanagedType.U1)] bool headerOnly, byte cycle)
    {
        Module.CryptData(data, len, headerOnly, cycle, true);
    }

    public static void DecryptData(CPAK* a, byte* data, int len, [MarshalAs(UnmanagedType.U1)] bool headerOnly, byte cycle)
    {
        Module.CryptData(data, len, headerOnly, cycle, false);
    }

    /// <summary> 0 for the names encrypted in their first 20 blocks only, 1 for mixed. </summary>
    public static int GetEncryptMode(CPAK* a, sbyte* filename)
    {
        // Compares the last four characters case-insensitively; names shorter than four characters
        // count as mixed.
        uint len = Module.strlen(filename);
        if (len >= 4)
        {
            string ext = new string(filename + len - 4).ToLowerInvariant();
            if (ext == ".gnd" || ext == ".gat" || ext == ".act" || ext == ".str")
                return 0;
        }
        return 1;
    }

    /// <summary> The cycle byte of an encrypted entry: 0, or the digit count of its compressed size. </summary>
    private static byte GetCycle(CPAK* a, sbyte* filename, int compsize)
    {
        // A compressed size of 12345 gives cycle 5, which CryptData turns into a step of 14.
        return Module.GetEncryptMode(a, filename) == 0 ? (byte)0 : Module.DigitCount(compsize);
    }

    private static byte DigitCount(int n)
    {
        // Zero and negative values count as one digit, since the loop only runs while n is at
        // least 10.
        byte digits = 1;
        for (; n >= 10; n /= 10)
            ++digits;
        return digits;
    }

    private static bool IsGrf(CPAK* a)
    {
        // Only the high byte decides: 0x01xx and 0x02xx are GRF, while anything else, including
        // the .pak value 0xFF00 and 0, is not.
        int v = a->version & 0xFF00;
        return v == 0x100 || v == 0x200;
    }

    /// <summary> The path separator inside the archive. </summary>
    public static sbyte GetSeparator(CPAK* a)
    {
        // ReadFileData rewrites both kinds of slash in a lookup name to this character before
        // calling FindFile.
        return (sbyte)(Module.IsGrf(a) ? '\\' : '/');
    }

    private static int FileSize(_iobuf* fp)
    {
        // Seeks to the end (origin 2) and leaves the stream there; each caller seeks again before
        // it reads.
        Module.fseek(fp, 0, 2);
        return Module.ftell(fp);
    }

    /// <summary> count bytes at pos, in a buffer of malloc; null where the file is shorter. </summary>
    private static byte* ReadBlock(_iobuf* fp, int pos, int count)
    {
        // Rejects negative positions (such as size - 9 for a file under 9 bytes) and counts above
        // 0x10000000; one byte more than count is allocated.
        if (pos < 0 || count < 0 || count > 0x10000000)
            return null;
        byte* buf = (byte*)Module.malloc((uint)count + 1);
        Module.fseek(fp, pos, 0);
        // On a short read the buffer is freed, so callers get null rather than a partly filled
        // block.
        if (Module.fread(buf, 1, (uint)count, fp) != (uint)count)
        {
            Module.free(buf);
            return null;
        }
        return buf;
    }

    private static void SetEntry(CPAK* a, int index, sbyte* name, int compsize, int aligned, int realsize, byte type, int position, byte cycle)
    {
        FILELIST e = default(FILELIST);
        // The name is cut to EntryNameLength - 1 characters, and the zeroed struct keeps it
        // terminated.
        Module.strncpy(e.name, name, (uint)EntryNameLength - 1);
        e.compsize = compsize;
        e.compsize_aligned = aligned;
        e.realsize = realsize;
        e.type = type;
        e.position = position;
        // An entry whose type lacks bit 0 never keeps a cycle, and ReadFileData treats it as
        // missing.
        e.cycle = (type & 1) != 0 ? cycle : CycleNone;
        Module.DuplicateFileEntry(a, a->filelist + index, &e);
    }

    public static uint ReadVersion(CPAK* a, _iobuf* fp)
    {
        // The header holds a 16-byte magic, the table offset at 0x1E, the seed at 0x22, a value
        // derived from the file count at 0x26 and the version at 0x2A, 0x2E bytes in all.
        byte* h = Module.ReadBlock(fp, 0, GrfHeaderSize);
        uint version = 0;
        // Without the magic, tableoffset and seed keep their earlier values and the version is 0.
        if (h != null && Module.memcmp(h, GrfMagic, 16) == 0)
        {
            a->tableoffset = *(uint*)(h + 0x1E);
            a->seed = *(uint*)(h + 0x22);
            version = *(uint*)(h + 0x2A);
        }
        // Only the low 16 bits are stored, while the full value is returned.
        a->version = (ushort)version;
        Module.free(h);
        return version;
    }

    /// <summary> The table of a .pak (grf false) or an old GRF: from its start to the last 9 bytes. </summary>
    public static void ReadFileTableV0(CPAK* a, _iobuf* fp, [MarshalAs(UnmanagedType.U1)] bool grf)
    {
        // The archive ends in a 9-byte trailer: a 4-byte table start, four more bytes, then a
        // marker byte that must be 0x12.
        int size = Module.FileSize(fp);
        byte* tail = Module.ReadBlock(fp, size - 9, 9);
        if (tail == null)
            return;
        int start = *(int*)tail;
        // The start has to lie before the trailer, so the table length computed below is never
        // negative.
        bool ok = tail[8] == 0x12 && start >= 0 && start <= size - 9;
        Module.free(tail);
        byte* table = ok ? Module.ReadBlock(fp, start, size - 9 - start) : null;
        if (table == null)
            return;
        byte* p = table;
        byte* end = table + (size - 9 - start);
        // Every entry takes at least 15 bytes, so len / 15 + 1 slots of 130 bytes are enough; 130
        // is the same stride that AddFileData's realloc uses.
        a->filelist = (FILELIST*)Module.malloc((uint)((end - p) / 15 + 1) * 130);
        // Each entry holds the name length, type, position, compressed size (also used as the
        // aligned size), real size, then the name and one more byte.
        while (p + 14 < end)
        {
            int n = p[0];
            if (p + 15 + n > end)
                break;
            sbyte* name = (sbyte*)p + 14;
            // This overwrites the byte after the name, which lies inside the entry because of the
            // bound check above.
            name[n] = 0;
            // Old GRF names go through SwapNibblesInString, while .pak names are stored plain.
            if (grf)
                Module.SwapNibblesInString(a, name, n);
            Module.SetEntry(a, a->filecount++, name, *(int*)(p + 6), *(int*)(p + 6), *(int*)(p + 10), p[1], *(int*)(p + 2), CycleNone);
            p += 15 + n;
        }
        Module.free(table);
    }

    public static void ReadFileTableV1(CPAK* a, _iobuf* fp)
    {
        int size = Module.FileSize(fp);
        // The table offset counts from the end of the header, and the table runs from there to the
        // end of the file.
        int start = GrfHeaderSize + (int)a->tableoffset;
        byte* table = Module.ReadBlock(fp, start, size - start);
        if (table == null)
            return;
        byte* p = table;
        byte* end = table + (size - start);
        a->filelist = (FILELIST*)Module.malloc((uint)((end - p) / 29 + 1) * 130);
        byte* name = stackalloc byte[EntryNameLength];
        while (p + 4 <= end)
        {
            // Each entry starts with l, the length of two zero bytes, the encrypted name and four
            // zero bytes, as SaveFileTableV1 writes them.
            int l = *(int*)p;
            p += 4;
            // Stops at a short or oversized l, or at a record that runs past the end; the name
            // limit keeps name[n] inside the stack buffer.
            if (l < 6 || l - 6 > EntryNameLength - 8 || p + l + 17 > end)
                break;
            // Only whole 8-byte blocks of the name are used, and SaveFileTableV1 pads names to a
            // multiple of 8 with at least one zero byte.
            int n = (l - 6) & ~7;
            for (int i = 0; i < n; ++i)
                name[i] = p[2 + i];
            name[n] = 0;
            // Undoes SaveFileTableV1 in reverse order, since that writer runs DesBlock and then
            // SwapNibbles.
            Module.SwapNibbles(a, name, n);
            for (int i = 0; i < n; i += 8)
                Module.DesBlock(name + i);
            p += l;
            int realsize = *(int*)(p + 8);
            // SaveFileTableV1 stores the sizes with fixed amounts added: compsize 1000 with
            // realsize 3000 is stored as 4715 and read back as 4715 - 3000 - 715 = 1000.
            int compsize = *(int*)p - realsize - 715;
            Module.SetEntry(a, a->filecount++, (sbyte*)name, compsize, *(int*)(p + 4) - 37579, realsize, p[12], *(int*)(p + 13),
                Module.GetCycle(a, (sbyte*)name, compsize));
            p += 17;
        }
        Module.free(table);
    }

    public static void ReadFileTableV2(CPAK* a, _iobuf* fp)
    {
        // The table is preceded by its compressed and uncompressed lengths, and the compressed
        // bytes follow right after those 8 bytes.
        byte* h = Module.ReadBlock(fp, GrfHeaderSize + (int)a->tableoffset, 8);
        if (h == null)
            return;
        uint compsize = *(uint*)h, realsize = *(uint*)(h + 4);
        Module.free(h);
        byte* c = Module.ReadBlock(fp, GrfHeaderSize + (int)a->tableoffset + 8, (int)compsize);
        // Uncompressed sizes of 0x10000000 or more are refused, matching ReadBlock's limit.
        byte* table = c != null && realsize < 0x10000000 ? (byte*)Module.malloc(realsize + 1) : null;
        uint len = realsize;
        // uncompress is zlib's function; any nonzero result leaves the archive with no entries.
        if (table != null && Module.uncompress(table, &len, c, compsize) == 0)
        {
            byte* p = table;
            byte* end = table + len;
            // Each entry needs at least 18 bytes (a terminating zero plus 17), so len / 18 + 1
            // slots are enough.
            a->filelist = (FILELIST*)Module.malloc(len / 18 * 130 + 130);
            while (p < end)
            {
                sbyte* name = (sbyte*)p;
                // The name is used in place, ended by the zero that this scan stops on.
                while (p < end && *p != 0)
                    ++p;
                p += 1;
                if (p + 17 > end)
                    break;
                byte flags = p[12];
                // Flag 2 gives a mixed entry, whose cycle is the digit count of its compressed
                // size, and flag 4 gives a header-only entry with cycle 0. AddFileV2 writes the
                // types 3 and 5 that match these flags.
                byte cycle = (flags & 2) != 0 ? Module.DigitCount(*(int*)p) : (flags & 4) != 0 ? (byte)0 : CycleNone;
                Module.SetEntry(a, a->filecount++, name, *(int*)p, *(int*)(p + 4), *(int*)(p + 8), flags, *(int*)(p + 13), cycle);
                p += 17;
            }
        }
        Module.free(table);
        Module.free(c);
    }


    /// <summary> A CPAK for the archive file fn, its table read; with no entries where fn is none. </summary>
    public static CPAK* LoadPak(sbyte* fn)
    {
        // The CPAK is zeroed so that filecount, next and filelist start empty; it is returned even
        // when the file cannot be opened.
        CPAK* a = (CPAK*)Module.malloc((uint)sizeof(CPAK));
        *a = default(CPAK);
        // The path is kept because ReadFileData, AddFileData and WriteFileTable reopen the file by
        // it.
        Module.strncpy(a->path, fn, 259);
        _iobuf* fp = Module.fopen(fn, ReadMode);
        if (fp != null)
        {
            uint len = Module.strlen(fn);
            // The extension is matched case-insensitively, and the version is set before the table
            // is read.
            bool pak = len >= 4 && Module.stricmp(fn + len - 4, PakExtension) == 0;
            if (pak)
                a->version = PakVersion;
            Module.ReadFileTable(a, fp, pak);
            Module.fclose(fp);
        }
        return a;
    }

    /// <summary> The archive fn joins a; its names win over a's. </summary>
    public static void AddPak(CPAK* a, sbyte* fn)
    {
        // Appends at the end of the chain; ReadFileData consults the chain from the end back,
        // which is why names in later archives win.
        while (a->next != null)
            a = a->next;
        a->next = Module.LoadPak(fn);
    }

    public static void FreePak(CPAK* a)
    {
        // Frees the whole chain from a onward, each archive together with its entry list.
        while (a != null)
        {
            CPAK* next = a->next;
            Module.free(a->filelist);
            Module.free(a);
            a = next;
        }
    }

    /// <summary>
    /// The bytes of the file fn (its path with either separator), from the archive added last that
    /// holds it, in a buffer of malloc; null where no archive holds it or it cannot be read.
    /// </summary>
    public static byte* ReadFileData(CPAK* a, sbyte* fn, int* len)
    {
        if (a == null)
            return null;
        // Recursing to the end of the chain first means a hit in a later archive is returned
        // before this one is searched.
        byte* data = Module.ReadFileData(a->next, fn, len);
        sbyte* name = stackalloc sbyte[(int)Module.strlen(fn) + 1];
        for (int k = 0; (name[k] = fn[k]) != 0; ++k)
            if (name[k] == '\\' || name[k] == '/')
                name[k] = Module.GetSeparator(a);     // each archive is searched with its own separator
        // FindFile is asked only when no later archive had the file.
        int i = data == null ? Module.FindFile(a, name) : -1;
        // Entries without type bit 0 are treated as missing.
        if (i < 0 || (a->filelist[i].type & 1) == 0)
            return data;
        FILELIST* e = a->filelist + i;
        _iobuf* fp = Module.fopen(a->path, ReadMode);
        if (fp == null)
            return null;
        // GRF positions count from the end of the header, .pak positions from the file start. The
        // whole aligned size is read because decryption works on 8-byte blocks.
        byte* c = Module.ReadBlock(fp, (Module.IsGrf(a) ? GrfHeaderSize : 0) + e->position, e->compsize_aligned);
        Module.fclose(fp);
        if (c == null || e->realsize < 0 || e->compsize > e->compsize_aligned)
        {
            Module.free(c);
            return null;
        }
        if (e->cycle != CycleNone)
            Module.DecryptData(a, c, e->compsize_aligned, e->cycle == 0, e->cycle);
        data = (byte*)Module.malloc((uint)e->realsize + 1);
        uint size = (uint)e->realsize;
        // Pak entries go through DecompressLz. GRF entries go through zlib, where a result size
        // other than realsize counts as a failure.
        if (!Module.IsGrf(a))
            Module.DecompressLz(a, data, e->realsize, c, e->compsize);
        else if (Module.uncompress(data, &size, c, (uint)e->compsize) != 0 || size != (uint)e->realsize)
        {
            Module.free(data);
            data = null;
        }
        Module.free(c);
        *len = e->realsize;
        return data;
    }

    /// <summary> Stores the file at the end of the data and adds or replaces its entry. </summary>
    private static void AddFileData(CPAK* a, sbyte* filename, byte* dat, int len, byte mixedType, byte headerType)
    {
        // Estimates the output room as len + 1% + 64, so 1000 input bytes give 1074, and allocates
        // 8 spare bytes beyond that, all zeroed first.
        int dlen = len + len / 100 + 64, aligned;
        byte* dest = (byte*)Module.malloc((uint)dlen + 8);
        for (int i = 0; i < dlen + 8; ++i)
            dest[i] = 0;
        Module.CompressFileData(a, filename, dest, &aligned, &dlen, dat, len, false);
        _iobuf* fp = Module.fopen(a->path, UpdateMode);
        if (fp != null)
        {
            // The data goes where the table currently begins and overwrites it, so the table has
            // to be written again with SaveFileTableV1 or SaveFileTableV2 afterwards.
            Module.fseek(fp, GrfHeaderSize + (int)a->tableoffset, 0);
            Module.fwrite(dest, 1, (uint)aligned, fp);
            Module.fclose(fp);
            // A name already present is replaced in its slot, and its earlier data bytes stay
            // where they were in the file.
            int i = Module.FindFile(a, filename);
            if (i < 0)
            {
                a->filelist = (FILELIST*)Module.realloc(a->filelist, (uint)(a->filecount + 1) * 130);
                i = a->filecount++;
            }
            // The cycle comes from the compressed size dlen as CompressFileData returned it, which
            // matches what the table readers derive from compsize.
            byte cycle = Module.GetCycle(a, filename, dlen);
            // The position is relative to the header end, since ReadFileData adds GrfHeaderSize
            // back for GRF archives.
            Module.SetEntry(a, i, filename, dlen, aligned, len, cycle == 0 ? headerType : mixedType, (int)a->tableoffset, cycle);
            // The table start moves past the data just written.
            a->tableoffset += (uint)aligned;
        }
        Module.free(dest);
    }

    public static void AddFileV1(CPAK* a, sbyte* filename, byte* dat, int len)
    {
        // Version 1 tables use type 1 for both cases, because ReadFileTableV1 works out the cycle
        // from the name rather than from flags.
        Module.AddFileData(a, filename, dat, len, 1, 1);
    }

    public static void AddFileV2(CPAK* a, sbyte* filename, byte* dat, int len)
    {
        // Types 3 and 5 set bit 0 plus the flag 2 or 4 that ReadFileTableV2 turns into a mixed or
        // header-only cycle.
        Module.AddFileData(a, filename, dat, len, 3, 5);
    }

    /// <summary> Writes the table after the data and the header that points at it. </summary>
    private static void WriteFileTable(CPAK* a, byte* table, int len)
    {
        _iobuf* fp = Module.fopen(a->path, UpdateMode);
        if (fp == null)
            return;
        // The header is rebuilt from zero on every write, from the CPAK's current table offset,
        // seed, file count and version.
        byte* h = stackalloc byte[GrfHeaderSize];
        for (int i = 0; i < GrfHeaderSize; ++i)
            h[i] = 0;
        // strncpy pads the rest of the 16 magic bytes with zeros.
        Module.strncpy((sbyte*)h, GrfMagic, 16);
        *(uint*)(h + 0x1E) = a->tableoffset;
        *(uint*)(h + 0x22) = a->seed;
        *(uint*)(h + 0x26) = (uint)a->filecount + a->seed + 7;
        *(uint*)(h + 0x2A) = a->version;
        // The header is written at the start in r+b mode, so the rest of the file keeps its bytes.
        Module.fwrite(h, 1, GrfHeaderSize, fp);
        // The table goes at the header end plus tableoffset, right after the data, which is where
        // ReadFileTableV1 and ReadFileTableV2 look for it.
        Module.fseek(fp, GrfHeaderSize + (int)a->tableoffset, 0);
        Module.fwrite(table, 1, (uint)len, fp);
        Module.fclose(fp);
    }

    public static void SaveFileTableV1(CPAK* a)
    {
        // A record takes n + 27 bytes and n is at most EntryNameLength + 7, so this per-entry size
        // always suffices.
        byte* table = (byte*)Module.malloc((uint)a->filecount * (EntryNameLength + 8 + 27) + 1);
        byte* p = table;
        for (int i = 0; i < a->filecount; ++i)
        {
            FILELIST* e = a->filelist + i;
            // Pads the name to the next multiple of 8 with at least one zero: length 5 gives 8,
            // and length 8 gives 16.
            int len = (int)Module.strlen(e->name), n = (len + 8) & ~7;
            *(int*)p = n + 6;
            // Writes the two zero bytes before the name, which the reader skips.
            p[4] = p[5] = 0;
            byte* name = p + 6;
            // Writes n name bytes and then four zero bytes, so l = n + 6 covers the padding on
            // both sides.
            for (int j = 0; j < n + 4; ++j)
                name[j] = j < len ? (byte)e->name[j] : (byte)0;
            // Encrypts in the reverse order of ReadFileTableV1's decryption.
            for (int j = 0; j < n; j += 8)
                Module.DesBlock(name + j);
            Module.SwapNibbles(a, name, n);
            // Skips the 4-byte length and the l = n + 6 bytes it counts.
            p += n + 10;
            *(int*)p = e->compsize + e->realsize + 715;
            *(int*)(p + 4) = e->compsize_aligned + 37579;
            *(int*)(p + 8) = e->realsize;
            p[12] = e->type;
            *(int*)(p + 13) = e->position;
            p += 17;
        }
        Module.WriteFileTable(a, table, (int)(p - table));
        Module.free(table);
    }

    public static void SaveFileTableV2(CPAK* a)
    {
        int len = 0;
        // Each record is the name, its zero and 17 bytes of sizes, type and position.
        for (int i = 0; i < a->filecount; ++i)
            len += (int)Module.strlen(a->filelist[i].name) + 18;
        byte* table = (byte*)Module.malloc((uint)len + 1);
        byte* p = table;
        for (int i = 0; i < a->filecount; ++i)
        {
            FILELIST* e = a->filelist + i;
            int n = (int)Module.strlen(e->name) + 1;
            Module.memmove(p, e->name, (uint)n);
            p += n;
            *(int*)p = e->compsize;
            *(int*)(p + 4) = e->compsize_aligned;
            *(int*)(p + 8) = e->realsize;
            p[12] = e->type;
            *(int*)(p + 13) = e->position;
            p += 17;
        }
        // Uses the same room estimate as AddFileData. The first 8 bytes then hold the compressed
        // and uncompressed lengths that ReadFileTableV2 reads first.
        uint clen = (uint)(len + len / 100 + 64);
        byte* c = (byte*)Module.malloc(clen + 8);
        Module.compress(c + 8, &clen, table, (uint)len);
        *(uint*)c = clen;
        *(uint*)(c + 4) = (uint)len;
        // Saving writes the length prefix and the compressed table but leaves the table offset
        // unchanged.
        Module.WriteFileTable(a, c, (int)clen + 8);
        Module.free(c);
        Module.free(table);
    }
}
