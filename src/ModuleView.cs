/*
 * Turns RSM model files from the archives into flat vertex, face and texture arrays, draws them
 * with OpenGL and moves a CRsmview's camera in answer to mouse drags. LoadModel reads the file
 * through ReadFileData, ParseRsm checks its layout and PlaceNode bakes each node's transform into
 * the vertices, after which the textures are decoded and uploaded. Models live in a growing table
 * and are named by 1-based handles. The view operations share the camera's target, direction,
 * right and up vectors: a press sets the pick point and possibly the rotation centre, and each
 * drag changes the camera by the move from oldx/oldy to newx/newy.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

/// <summary> The model view: RSM models, their textures, drawing and the camera operations. </summary>
internal unsafe partial class Module
{
    private const uint GL_TRIANGLES = 4;
    private const uint GL_LINES = 1;
    private const uint GL_DEPTH_TEST = 0x0B71;
    private const uint GL_TEXTURE_2D = 0x0DE1;

    /// <summary>
    /// The compare function is handed to the C qsort and kept in a static field, so the delegate
    /// stays alive for as long as native code can call it.
    /// </summary>
    public delegate int ZSortFunc(void* arg1, void* arg2);
    private static readonly ZSortFunc ZSort = Module.zsortfunc;

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void qsort(void* p0, nuint p1, nuint p2, ZSortFunc p3);

    /// <summary>
    /// Handle h lives at models[h - 1]; a freed slot stays null and is not reused.
    /// </summary>
    private static RSMMODEL** models;
    private static int nummodels;

    public static RSMMODEL* GetModel(int model)
    {
        // Handle 0 and any out-of-range value give null, and every caller checks for it.
        return model > 0 && model <= nummodels ? models[model - 1] : null;
    }

    public static void FreeModel(int model)
    {
        RSMMODEL* m = Module.GetModel(model);
        if (m == null)
            return;
        // The GL textures are deleted before the arrays, because texname holds their names.
        if (m->ntexture > 0)
            Module.glDeleteTextures(m->ntexture, m->texname);
        Module.free(m->vertex);
        Module.free(m->face);
        Module.free(m->uv);
        Module.free(m->facetex);
        Module.free(m->texname);
        Module.free(m->texfile);
        Module.free(m);
        // Clearing the slot makes a second FreeModel on the same handle do nothing.
        models[model - 1] = null;
    }

    /// <summary>
    /// Reads the model fn from the view's archives, places its vertices, makes its textures (the GL
    /// context is current) and shows it in place of the previous one; no model where fn is none.
    /// </summary>
    public static void LoadModel(CRsmview* a, sbyte* fn)
    {
        int len;
        // The previous model is freed first, even when the new one cannot be read.
        Module.FreeModel(a->model);
        a->model = 0;
        byte* data = Module.ReadFileData(a->pak, fn, &len);
        RSMMODEL* m = data != null ? Module.ParseRsm(data, len) : null;
        Module.free(data);
        if (m == null)
            return;
        m->view = a;
        // Handles only grow: each load appends a slot instead of reusing a freed one.
        models = (RSMMODEL**)Module.realloc(models, (uint)(nummodels + 1) * (uint)sizeof(RSMMODEL*));
        models[nummodels++] = m;
        a->model = nummodels;
        // Texture names in the file are fixed 40-byte fields.
        for (int i = 0; i < m->ntexture; ++i)
            m->texname[i] = Module.LoadTexture(a->pak, m->texfile + i * 40);
        float* b = stackalloc float[6];
        for (int i = 0; i < 3; ++i)
        {
            // Bounds start at the float extremes so the first vertex sets them; a model without
            // vertices gets an all-zero box.
            b[i] = m->nvertex > 0 ? float.MaxValue : 0;
            b[i + 3] = m->nvertex > 0 ? float.MinValue : 0;
        }
        for (int i = 0; i < m->nvertex; ++i)
        {
            float* v = (float*)(m->vertex + i);
            for (int j = 0; j < 3; ++j)
            {
                b[j] = Math.Min(b[j], v[j]);
                b[j + 3] = Math.Max(b[j + 3], v[j]);
            }
        }
        // SetBoundingBox takes x, y and z as min-max pairs.
        Module.SetBoundingBox(a, b[0], b[3], b[1], b[4], b[2], b[5]);
    }

    /// <summary>
    /// Reserves n bytes at p: at gets their start and p moves past them. A negative n, or one
    /// beyond end, fails and leaves p where it was.
    /// </summary>
    private static bool Take(ref byte* p, byte* end, long n, out byte* at)
    {
        at = p;
        if (n < 0 || end - p < n)
            return false;
        p += n;
        return true;
    }

    /// <summary> Row-major 3x4 affine matrices: r = l · r. </summary>
    private static void MatMul(float* l, float* r)
    {
        // The product goes into t because r is both input and output. The implied bottom row 0 0 0
        // 1 means l's fourth column adds only to the translation column.
        float* t = stackalloc float[12];
        for (int i = 0; i < 3; ++i)
            for (int j = 0; j < 4; ++j)
                t[i * 4 + j] = l[i * 4] * r[j] + l[i * 4 + 1] * r[4 + j] + l[i * 4 + 2] * r[8 + j] + (j == 3 ? l[i * 4 + 3] : 0);
        for (int i = 0; i < 12; ++i)
            r[i] = t[i];
    }

    /// <summary>
    /// The arguments are the 3x3 part row by row, then the translation x, y, z that goes in column
    /// 3.
    /// </summary>
    private static void MatSet(float* m, float a, float b, float c, float d, float e, float f, float g, float h, float i, float x, float y, float z)
    {
        m[0] = a; m[1] = b; m[2] = c; m[3] = x;
        m[4] = d; m[5] = e; m[6] = f; m[7] = y;
        m[8] = g; m[9] = h; m[10] = i; m[11] = z;
    }

    /// <summary> The node's chain: position (not the main node's), rotation, scale, from the main node down. </summary>
    private static void NodeMatrix(byte** nodes, int count, int n, float* m, int depth)
    {
        // the 3x3 matrix and the offset come first, then position, angle, axis and scale
        float* t = (float*)(nodes[n] + 84 + *(int*)(nodes[n] + 80) * 4) + 12;
        float* r = stackalloc float[12];
        // Starts from the node's scale on the diagonal.
        Module.MatSet(m, t[7], 0, 0, 0, t[8], 0, 0, 0, t[9], 0, 0, 0);
        // A zero axis leaves out the rotation; otherwise the rotation by angle t[3] about the
        // normalised axis goes in front, giving m = R · S.
        float len = (float)Math.Sqrt(t[4] * t[4] + t[5] * t[5] + t[6] * t[6]);
        if (len > 0)
        {
            float x = t[4] / len, y = t[5] / len, z = t[6] / len, c = Module.cosf(t[3]), s = Module.sinf(t[3]), k = 1 - c;
            // Axis-angle (Rodrigues) rotation matrix with c = cos, s = sin and k = 1 - c.
            Module.MatSet(r, x * x * k + c, x * y * k - z * s, x * z * k + y * s, y * x * k + z * s, y * y * k + c, y * z * k - x * s,
                z * x * k - y * s, z * y * k + x * s, z * z * k + c, 0, 0, 0);
            Module.MatMul(r, m);
        }
        int parent = -1;
        // The parent is the node whose 40-byte name equals this node's parent name at offset 40.
        // With several matches the last one wins, and an empty parent name gives no parent.
        for (int i = 0; i < count && *(sbyte*)(nodes[n] + 40) != 0; ++i)
        {
            if (i != n && Module.strncmp((sbyte*)nodes[i], (sbyte*)(nodes[n] + 40), 40) == 0)
                parent = i;
        }
        // Only a node with a parent gets its position applied. A depth beyond count ends chains of
        // nodes that name each other.
        if (parent < 0 || depth > count)
            return;
        Module.MatSet(r, 1, 0, 0, 0, 1, 0, 0, 0, 1, t[0], t[1], t[2]);
        Module.MatMul(r, m);
        // Builds the parent's full matrix into r and puts it in front, giving world = parent · T ·
        // R · S.
        Module.NodeMatrix(nodes, count, parent, r, depth + 1);
        Module.MatMul(r, m);
    }

    /// <summary> An RSM 1.1 to 1.5 model with its vertices placed; null for anything else. </summary>
    public static RSMMODEL* ParseRsm(byte* data, int len)
    {
        byte* p = data, end = data + len, at;
        // Accepts the magic GRSM with major version 1 and minor version 1 to 5.
        if (len < 6 || data[0] != 'G' || data[1] != 'R' || data[2] != 'S' || data[3] != 'M' || data[4] != 1 || data[5] < 1 || data[5] > 5)
            return null;
        int minor = data[5];
        // Takes the fixed header fields, with one more byte from minor 4 on; the texture count is
        // the last 4 bytes taken.
        if (!Module.Take(ref p, end, 6 + 8 + (minor >= 4 ? 1 : 0) + 16 + 4, out at))
            return null;
        int ntex = *(int*)(p - 4);
        byte* texnames;
        // Counts are widened to long before multiplying, so a huge count fails Take instead of
        // wrapping.
        if (ntex < 0 || !Module.Take(ref p, end, ntex * 40L, out texnames) || !Module.Take(ref p, end, 44, out at))
            return null;
        // The 44 bytes end with the node count.
        int count = *(int*)(p - 4);
        // A node count above the file length cannot fit, and rejecting it keeps the nodes
        // allocation bounded.
        if (count < 0 || count > len)
            return null;
        byte** nodes = (byte**)Module.malloc((uint)(count + 1) * (uint)sizeof(byte*));
        int nvertex = 0, nface = 0;
        bool ok = true;
        // From minor 2 on, texture vertices take 12 bytes instead of 8 and faces 24 instead of 20.
        int tvsize = minor >= 2 ? 12 : 8, facesize = minor >= 2 ? 24 : 20;
        // This first pass only checks sizes and totals the vertices and faces. PlaceNode later
        // walks the same bytes without checks and relies on it.
        for (int i = 0; i < count && ok; ++i)
        {
            // The first 84 bytes hold the name, the parent name and the texture-index count. The
            // next Take covers those indices, the 22 transform floats and the vertex count.
            ok = Module.Take(ref p, end, 84, out nodes[i]);
            ok = ok && Module.Take(ref p, end, *(int*)(p - 4) * 4L + 22 * 4 + 4, out at);
            int nv = ok ? *(int*)(p - 4) : 0;
            ok = ok && Module.Take(ref p, end, nv * 12L + 4, out at);
            ok = ok && Module.Take(ref p, end, *(int*)(p - 4) * (long)tvsize + 4, out at);
            int nf = ok ? *(int*)(p - 4) : 0;
            ok = ok && Module.Take(ref p, end, nf * (long)facesize, out at);
            // Minor 5 adds a counted block of 16-byte records, and every version ends a node with
            // a counted block of 20-byte records.
            ok = ok && (minor < 5 || Module.Take(ref p, end, 4, out at) && Module.Take(ref p, end, *(int*)(p - 4) * 16L, out at));
            ok = ok && Module.Take(ref p, end, 4, out at) && Module.Take(ref p, end, *(int*)(p - 4) * 20L, out at);
            nvertex += nv;
            nface += nf;
        }
        RSMMODEL* m = null;
        if (ok)
        {
            m = (RSMMODEL*)Module.malloc((uint)sizeof(RSMMODEL));
            *m = default(RSMMODEL);
            // The arrays are sized from the totals plus a few spare bytes, so an empty model still
            // gets real allocations.
            m->vertex = (Vec*)Module.malloc((uint)(nvertex * 12 + 4));
            m->face = (int*)Module.malloc((uint)(nface * 12 + 4));
            m->uv = (float*)Module.malloc((uint)(nface * 24 + 4));
            m->facetex = (int*)Module.malloc((uint)(nface * 4 + 4));
            m->texname = (uint*)Module.malloc((uint)(ntex * 4 + 4));
            m->texfile = (sbyte*)Module.malloc((uint)(ntex * 40 + 1));
            Module.memmove(m->texfile, texnames, (uint)ntex * 40);
            m->ntexture = ntex;
            for (int i = 0; i < ntex; ++i)
            {
                m->texname[i] = 0;
                // Forces a terminator into each 40-byte name.
                m->texfile[i * 40 + 39] = 0;
            }
            // mat is scratch space that NodeMatrix rewrites in full for each node.
            float* mat = stackalloc float[12];
            for (int i = 0; i < count; ++i)
                Module.PlaceNode(m, nodes, count, i, mat, tvsize, facesize);
        }
        Module.free(nodes);
        return m;
    }

    private static void PlaceNode(RSMMODEL* m, byte** nodes, int count, int n, float* mat, int tvsize, int facesize)
    {
        byte* p = nodes[n] + 80;
        int ntex = *(int*)p;
        int* tex = (int*)(p + 4);
        // t holds the 3x3 matrix in t[0..8] and the offset in t[9..11], followed by the fields
        // that NodeMatrix reads.
        float* t = (float*)(p + 4 + ntex * 4);
        Module.NodeMatrix(nodes, count, n, mat, 0);
        p = (byte*)(t + 22);
        int nv = *(int*)p;
        float* v = (float*)(p + 4);
        p += 4 + nv * 12;
        int ntv = *(int*)p;
        byte* tv = p + 4;
        p += 4 + ntv * tvsize;
        int nf = *(int*)p;
        p += 4;
        // Face indices in the file are local to the node, so they are shifted by the number of
        // vertices placed before it.
        int first = m->nvertex;
        for (int i = 0; i < nv; ++i, v += 3)
        {
            // Applies the node-local transform first and then the chain from NodeMatrix.
            float x = t[0] * v[0] + t[1] * v[1] + t[2] * v[2] + t[9];
            float y = t[3] * v[0] + t[4] * v[1] + t[5] * v[2] + t[10];
            float z = t[6] * v[0] + t[7] * v[1] + t[8] * v[2] + t[11];
            Module.VecConstruct(m->vertex + m->nvertex++, mat[0] * x + mat[1] * y + mat[2] * z + mat[3],
                mat[4] * x + mat[5] * y + mat[6] * z + mat[7], mat[8] * x + mat[9] * y + mat[10] * z + mat[11]);
        }
        for (int i = 0; i < nf; ++i, p += facesize)
        {
            ushort* f = (ushort*)p;
            // A face naming a vertex outside this node is dropped without taking a slot, so nface
            // can end below the total that ParseRsm counted.
            if (f[0] >= nv || f[1] >= nv || f[2] >= nv)
                continue;
            for (int j = 0; j < 3; ++j)
            {
                m->face[m->nface * 3 + j] = first + f[j];
                // UVs are the last 8 bytes of each texture vertex, which skips the extra 4 bytes
                // of 12-byte entries; an out-of-range index gives 0, 0.
                float* uv = f[3 + j] < ntv ? (float*)(tv + f[3 + j] * tvsize + tvsize - 8) : null;
                m->uv[m->nface * 6 + j * 2] = uv != null ? uv[0] : 0;
                m->uv[m->nface * 6 + j * 2 + 1] = uv != null ? uv[1] : 0;
            }
            // f[6] picks the node's texture slot, which maps to a model texture index; anything
            // out of range gives -1, which is drawn untextured.
            m->facetex[m->nface++] = f[6] < ntex && tex[f[6]] >= 0 && tex[f[6]] < m->ntexture ? tex[f[6]] : -1;
        }
    }

    /// <summary>
    /// A BMP (8 or 24 bit) or 32-bit TGA as RGBA rows from the top, scaled to the sizes Get2NSize
    /// gives, near-magenta pixels transparent; null for anything else.
    /// </summary>
    public static byte* DecodeTexture(byte* d, int len, int* width, int* height)
    {
        int w, h, bpp, stride, pixels;
        byte* palette = null;
        bool topdown;
        if (len >= 54 && d[0] == 'B' && d[1] == 'M')
        {
            // Reads the BMP fields: pixel data offset, width, height (negative means rows run top
            // down) and bits per pixel.
            pixels = *(int*)(d + 10);
            w = *(int*)(d + 18);
            h = *(int*)(d + 22);
            bpp = *(ushort*)(d + 28);
            topdown = h < 0;
            h = Math.Abs(h);
            // The palette follows the info header, whose size is its first field.
            palette = d + 14 + *(int*)(d + 14);
            // Rows are padded to 4 bytes: width 10 at 24 bits gives (240 + 31) / 32 * 4 = 32
            // bytes.
            stride = (w * bpp + 31) / 32 * 4;
            if (bpp != 8 && bpp != 24 || bpp == 8 && palette + 1024 > d + len)
                return null;
        }
        else if (len >= 18 && d[1] == 0 && d[2] == 2 && d[16] == 32)
        {
            // Only uncompressed true-colour TGA (type 2, no colour map) at 32 bits is accepted.
            // Pixels start after the 18-byte header and the ID field of length d[0].
            w = *(ushort*)(d + 12);
            h = *(ushort*)(d + 14);
            bpp = 32;
            pixels = 18 + d[0];
            // Descriptor bit 5 set means the first stored row is the top.
            topdown = (d[17] & 0x20) != 0;
            stride = w * 4;
        }
        else
            return null;
        // The whole pixel area has to fit in the data; the size is computed in long so that large
        // values cannot wrap.
        if (w <= 0 || h <= 0 || pixels < 0 || (long)pixels + (long)stride * h > len)
            return null;
        int tw = Module.Get2NSize(w), th = Module.Get2NSize(h);
        byte* rgba = (byte*)Module.malloc((uint)(tw * th * 4));
        for (int y = 0; y < th; ++y)
        {
            // Scales by nearest neighbour: with h = 3 and th = 4, output rows 0, 1, 2, 3 sample
            // rows 0, 0, 1, 2.
            int sy = y * h / th;
            // Bottom-up images are read from the last stored row, so the output always starts at
            // the top.
            byte* row = d + pixels + (long)stride * (topdown ? sy : h - 1 - sy);
            for (int x = 0; x < tw; ++x)
            {
                int sx = x * w / tw;
                byte* o = rgba + (y * tw + x) * 4;
                byte* px = bpp == 8 ? palette + row[sx] * 4 : row + sx * (bpp / 8);
                // The stored byte order is blue, green, red, and it is written out as red, green,
                // blue, alpha; alpha is opaque unless the source is 32-bit.
                o[0] = px[2];
                o[1] = px[1];
                o[2] = px[0];
                o[3] = bpp == 32 ? px[3] : (byte)255;
                // Near-magenta pixels (red and blue above 0xF0, green below 0x10) become fully
                // transparent black.
                if (o[0] > 0xF0 && o[2] > 0xF0 && o[1] < 0x10)
                    o[0] = o[1] = o[2] = o[3] = 0;
            }
        }
        *width = tw;
        *height = th;
        return rgba;
    }

    /// <summary> The GL texture of data\texture\name; 0 where it is missing or unreadable. </summary>
    private static uint LoadTexture(CPAK* pak, sbyte* name)
    {
        int len, w = 0, h = 0;
        uint tex = 0;
        // Textures are looked up under data\texture\ with the name exactly as the model gives it.
        sbyte* fn = Module.NewString("data\\texture\\" + new string(name));
        byte* data = Module.ReadFileData(pak, fn, &len);
        byte* rgba = data != null ? Module.DecodeTexture(data, len, &w, &h) : null;
        if (rgba != null)
        {
            Module.glGenTextures(1, &tex);
            Module.glBindTexture(GL_TEXTURE_2D, tex);
            // The filters are set on the bound texture before the RGBA upload, and the texture
            // stays bound afterwards.
            Module.glTexParameterf(GL_TEXTURE_2D, 0x2801, 0x2601);
            Module.glTexParameterf(GL_TEXTURE_2D, 0x2800, 0x2601);
            Module.glTexImage2D(GL_TEXTURE_2D, 0, 0x1908, w, h, 0, 0x1908, 0x1401, rgba);
        }
        // Both buffers are freed on every path, since GL keeps its own copy after glTexImage2D.
        Module.free(rgba);
        Module.free(data);
        Module.free(fn);
        return tex;
    }

    private static void FaceVertices(RSMMODEL* m, int f, bool textured)
    {
        for (int j = 0; j < 3; ++j)
        {
            // Texture coordinates are sent only for textured faces.
            float* v = (float*)(m->vertex + m->face[f * 3 + j]);
            if (textured)
                Module.glTexCoord2f(m->uv[f * 6 + j * 2], m->uv[f * 6 + j * 2 + 1]);
            Module.glVertex3f(v[0], v[1], v[2]);
        }
    }

    /// <summary> Every triangle textured; with sorted, far to near along the view direction. </summary>
    public static void DrawModel(int model, [MarshalAs(UnmanagedType.U1)] bool sorted)
    {
        RSMMODEL* m = Module.GetModel(model);
        if (m == null)
            return;
        // a depth and a face index a face, sorted by zsortfunc on the depth
        float* order = (float*)Module.malloc((uint)(m->nface * 8 + 8));
        // Depth is measured along the owning view's camera direction.
        Vec* dir = &m->view->cam.dir;
        for (int f = 0; f < m->nface; ++f)
        {
            Vec c = default(Vec);
            for (int j = 0; j < 3; ++j)
            {
                Vec* v = m->vertex + m->face[f * 3 + j];
                c.x += v->x;
                c.y += v->y;
                c.z += v->z;
            }
            // The sum of the three vertices is three times the centroid, and that factor does not
            // change the order.
            order[f * 2] = (float)Module.VecDot(&c, dir);
            ((int*)order)[f * 2 + 1] = f;
        }
        if (sorted)
            Module.qsort(order, (nuint)m->nface, 8, ZSort);
        Module.glEnable(GL_DEPTH_TEST);
        Module.glTexEnvf(0x2300, 0x2200, 0x2100);
        Module.glColor4f(1f, 1f, 1f, 1f);
        for (int i = 0; i < m->nface; ++i)
        {
            int f = ((int*)order)[i * 2 + 1];
            // A face with texture -1, or whose texture failed to load (name 0), is drawn
            // untextured.
            uint tex = m->facetex[f] >= 0 ? m->texname[m->facetex[f]] : 0;
            if (tex != 0)
            {
                Module.glEnable(GL_TEXTURE_2D);
                Module.glBindTexture(GL_TEXTURE_2D, tex);
            }
            else
                Module.glDisable(GL_TEXTURE_2D);
            // Each face gets its own begin and end because the bound texture can change between
            // faces.
            Module.glBegin(GL_TRIANGLES);
            Module.FaceVertices(m, f, tex != 0);
            Module.glEnd();
        }
        // Texturing is left off for the other drawing functions.
        Module.glDisable(GL_TEXTURE_2D);
        Module.free(order);
    }

    /// <summary> Every triangle's outline in the view's line colour. </summary>
    public static void DrawModelWire(int model)
    {
        RSMMODEL* m = Module.GetModel(model);
        if (m == null)
            return;
        // With texturing and depth testing off, every triangle is drawn regardless of depth, in
        // the colour of the owning view.
        Module.glDisable(GL_TEXTURE_2D);
        Module.glDisable(GL_DEPTH_TEST);
        Module.glColor3f(m->view->lncol[0], m->view->lncol[1], m->view->lncol[2]);
        Module.glBegin(GL_TRIANGLES);
        for (int f = 0; f < m->nface; ++f)
            Module.FaceVertices(m, f, false);
        Module.glEnd();
    }

    /// <summary> While rotating or rolling, a small red cross at the centre of the operation. </summary>
    public static void DrawOverlay(CRsmview* a)
    {
        // Rotation marks the rotation centre and roll marks the pick point; other buttons draw
        // nothing.
        Vec* c = a->button == rsmview.FrmMain.BTN_ROTATE ? &a->cam.center : a->button == rsmview.FrmMain.BTN_ROLL ? &a->cam.pick : null;
        if (c == null)
            return;
        // Each arm reaches 5% of the camera distance along right and up, so the cross lies in the
        // view plane and grows with distance.
        float size = a->cam.distance * 0.05f;
        Module.glDisable(GL_TEXTURE_2D);
        Module.glDisable(GL_DEPTH_TEST);
        Module.glColor3ub(255, 0, 0);
        Module.glBegin(GL_LINES);
        Module.glVertex3f(c->x - a->cam.right.x * size, c->y - a->cam.right.y * size, c->z - a->cam.right.z * size);
        Module.glVertex3f(c->x + a->cam.right.x * size, c->y + a->cam.right.y * size, c->z + a->cam.right.z * size);
        Module.glVertex3f(c->x - a->cam.up.x * size, c->y - a->cam.up.y * size, c->z - a->cam.up.z * size);
        Module.glVertex3f(c->x + a->cam.up.x * size, c->y + a->cam.up.y * size, c->z + a->cam.up.z * size);
        Module.glEnd();
    }

    /// <summary> World units a pixel, as ApplyCamera's projection spans the view. </summary>
    private static float PixelSize(CRsmview* a)
    {
        // Camera distance 10 in an 800-pixel-wide view gives 10 * 4 / 800 = 0.05 units per pixel.
        return a->cam.distance * 4f / a->cx;
    }

    /// <summary> v = c + v' where v' is (v - c) turned by angle about the unit axis k. </summary>
    private static void RotateAbout(Vec* v, Vec* c, Vec k, float angle)
    {
        Vec d;
        Module.VecConstruct(&d, v->x - c->x, v->y - c->y, v->z - c->z);
        // Rodrigues' formula, d cos + (k × d) sin + k (k · d)(1 - cos), which needs k to be of
        // unit length.
        float cs = Module.cosf(angle), sn = Module.sinf(angle), kd = (float)Module.VecDot(&k, &d) * (1 - cs);
        Module.VecConstruct(v, c->x + d.x * cs + (k.y * d.z - k.z * d.y) * sn + k.x * kd,
            c->y + d.y * cs + (k.z * d.x - k.x * d.z) * sn + k.y * kd,
            c->z + d.z * cs + (k.x * d.y - k.y * d.x) * sn + k.z * kd);
    }

    private static void TurnCamera(CRsmview* a, Vec* c, Vec axis, float angle)
    {
        Vec zero = default(Vec);
        // The direction vectors turn about the origin, and the target turns about c.
        Module.RotateAbout(&a->cam.dir, &zero, axis, angle);
        Module.RotateAbout(&a->cam.right, &zero, axis, angle);
        Module.RotateAbout(&a->cam.up, &zero, axis, angle);
        Module.RotateAbout(&a->cam.target, c, axis, angle);
        // Normalising again stops rounding from shrinking or stretching the basis over many drags.
        Module.VecNormalize(&a->cam.dir);
        Module.VecNormalize(&a->cam.right);
        Module.VecNormalize(&a->cam.up);
    }

    /// <summary> On every press: the point under the cursor on the plane through the target. </summary>
    public static void PickOperationCenter(CRsmview* a)
    {
        // Converts the press offset from the window centre to world units, flipping y because
        // window rows grow downward. In an 800 by 600 view, a press at 500, 200 gives 100 s right
        // and 100 s up.
        float s = Module.PixelSize(a), ox = (a->oldx - a->cx * 0.5f) * s, oy = (a->cy * 0.5f - a->oldy) * s;
        Module.VecConstruct(&a->cam.pick, a->cam.target.x + a->cam.right.x * ox + a->cam.up.x * oy,
            a->cam.target.y + a->cam.right.y * ox + a->cam.up.y * oy, a->cam.target.z + a->cam.right.z * ox + a->cam.up.z * oy);
    }

    /// <summary> The rotation centre: where the ray through the press point first meets the model. </summary>
    public static void PickRotateCenter(CRsmview* a)
    {
        // With no model, or no face hit, the centre stays at the pick point.
        Module.VecAssign(&a->cam.center, &a->cam.pick);
        RSMMODEL* m = Module.GetModel(a->model);
        float best = float.MaxValue;
        Vec* o = &a->cam.pick, d = &a->cam.dir;
        for (int f = 0; m != null && f < m->nface; ++f)
        {
            Vec* v0 = m->vertex + m->face[f * 3], v1 = m->vertex + m->face[f * 3 + 1], v2 = m->vertex + m->face[f * 3 + 2];
            Vec e1, e2, pv, tv, qv;
            Module.VecConstruct(&e1, v1->x - v0->x, v1->y - v0->y, v1->z - v0->z);
            Module.VecConstruct(&e2, v2->x - v0->x, v2->y - v0->y, v2->z - v0->z);
            // Möller–Trumbore intersection: pv = dir × e2, and a near-zero determinant means the
            // ray runs parallel to the face.
            Module.VecConstruct(&pv, d->y * e2.z - d->z * e2.y, d->z * e2.x - d->x * e2.z, d->x * e2.y - d->y * e2.x);
            float det = (float)Module.VecDot(&e1, &pv);
            if (Math.Abs(det) < 1e-12f)
                continue;
            Module.VecConstruct(&tv, o->x - v0->x, o->y - v0->y, o->z - v0->z);
            float u = (float)Module.VecDot(&tv, &pv) / det;
            Module.VecConstruct(&qv, tv.y * e1.z - tv.z * e1.y, tv.z * e1.x - tv.x * e1.z, tv.x * e1.y - tv.y * e1.x);
            float w = (float)Module.VecDot(d, &qv) / det, t = (float)Module.VecDot(&e2, &qv) / det;
            // u and w are barycentric coordinates that must lie inside the triangle; the hit with
            // the smallest t along dir is kept, with no lower bound on t.
            if (u < 0 || w < 0 || u + w > 1 || t >= best)
                continue;
            best = t;
            Module.VecConstruct(&a->cam.center, o->x + d->x * t, o->y + d->y * t, o->z + d->z * t);
        }
    }

    /// <summary> Dragging right turns the model right, dragging up tips it up, about the rotation centre. </summary>
    public static void RotateView(CRsmview* a)
    {
        // A drag across the whole width turns by π, so 400 pixels in an 800-wide view give π/2.
        float yaw = (a->newx - a->oldx) * (float)Math.PI / a->cx, pitch = (a->newy - a->oldy) * (float)Math.PI / a->cy;
        // The angles are negated because turning the camera one way makes the model appear to turn
        // the other.
        Module.TurnCamera(a, &a->cam.center, a->cam.up, -yaw);
        Module.TurnCamera(a, &a->cam.center, a->cam.right, -pitch);
    }

    /// <summary> The distance follows the vertical movement; the press point stays on screen. </summary>
    public static void ZoomView(CRsmview* a)
    {
        float s = Module.PixelSize(a);
        // A drag down one whole view height triples the distance; a drag up half a height would
        // reach zero, so the distance is held at 0.001.
        a->cam.distance = Math.Max(a->cam.distance * (1f + 2f * (a->newy - a->oldy) / a->cy), 0.001f);
        // k is the change in pixel size, and moving the target by the press offset times k keeps
        // the point under olddwx, olddwy where it was.
        float k = s - Module.PixelSize(a), ox = (a->olddwx - a->cx * 0.5f) * k, oy = (a->cy * 0.5f - a->olddwy) * k;
        a->cam.target.x += a->cam.right.x * ox + a->cam.up.x * oy;
        a->cam.target.y += a->cam.right.y * ox + a->cam.up.y * oy;
        a->cam.target.z += a->cam.right.z * ox + a->cam.up.z * oy;
    }

    /// <summary> The model follows the pointer. </summary>
    public static void PanView(CRsmview* a)
    {
        float s = Module.PixelSize(a), dx = (a->newx - a->oldx) * s, dy = (a->newy - a->oldy) * s;
        // Dragging right moves the target left, and dragging down moves it up, so the model moves
        // with the pointer.
        a->cam.target.x += a->cam.up.x * dy - a->cam.right.x * dx;
        a->cam.target.y += a->cam.up.y * dy - a->cam.right.y * dx;
        a->cam.target.z += a->cam.up.z * dy - a->cam.right.z * dx;
    }

    /// <summary> The view rolls about its direction around the press point with the horizontal movement. </summary>
    public static void RollView(CRsmview* a)
    {
        // Uses the same scale as yaw: a full-width drag rolls by π about the view direction
        // through the pick point.
        Module.TurnCamera(a, &a->cam.pick, a->cam.dir, (a->newx - a->oldx) * (float)Math.PI / a->cx);
    }

    /// <summary> The model as a DirectX .x text file: its placed vertices and its triangles. </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool SaveAsX(int model, sbyte* fn)
    {
        RSMMODEL* m = Module.GetModel(model);
        _iobuf* fp = m != null ? Module.fopen(fn, Module.NewString("wb")) : null;
        if (fp == null)
            return false;
        // Writes the text .x header, then one mesh whose vertex and face list items end in commas,
        // with a semicolon after the last.
        StringBuilder x = new StringBuilder("xof 0303txt 0032\n\nMesh rsm {\n");
        x.Append(m->nvertex).Append(";\n");
        for (int i = 0; i < m->nvertex; ++i)
            x.AppendFormat(CultureInfo.InvariantCulture, "{0:R};{1:R};{2:R};{3}\n", m->vertex[i].x, m->vertex[i].y, m->vertex[i].z, i + 1 < m->nvertex ? "," : ";");
        x.Append(m->nface).Append(";\n");
        // Indices refer to the placed, flattened vertex array, in the order the vertices were just
        // written.
        for (int i = 0; i < m->nface; ++i)
            x.AppendFormat("3;{0},{1},{2};{3}\n", m->face[i * 3], m->face[i * 3 + 1], m->face[i * 3 + 2], i + 1 < m->nface ? "," : ";");
        x.Append("}\n");
        byte[] b = Encoding.ASCII.GetBytes(x.ToString());
        fixed (byte* p = b)
            Module.fwrite(p, 1, (uint)b.Length, fp);
        Module.fclose(fp);
        return true;
    }
}
