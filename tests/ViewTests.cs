/*
 * xUnit tests drive the viewer through FrmMain and Module directly. Start sets a fake process
 * command line before building the form, and SelectModel selects tree nodes and returns the model
 * that the selection loaded. The camera tests run Module's camera functions on a CRsmview held on
 * the stack. Module's static state (argv, nummodels, mouseAssign) and the static view pointer
 * persist from one test to the next.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using rsmview;
using Xunit;

public unsafe class ViewTests
{
    /// <summary>
    /// Reads a private instance field by name. A wrong name makes GetField return null, and the
    /// GetValue call then throws.
    /// </summary>
    private static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    /// <summary> FrmMain as Main makes it, with the command line given, shown. </summary>
    internal static FrmMain Start(params string[] args)
    {
        // argc counts a program name ahead of the arguments. The array has room for args + 2
        // pointers of 8 bytes each.
        Module.__argc = args.Length + 1;
        Module.__argv = (sbyte**)Module.malloc((uint)(8 * (args.Length + 2)));
        // Slot 0 holds the test assembly's path in the place of a program name. Both values are
        // set before FrmMain is constructed.
        Module.__argv[0] = Module.NewString(typeof(Module).Assembly.Location);
        for (int i = 0; i < args.Length; i++)
            Module.__argv[i + 1] = Module.NewString(args[i]);
        var form = new FrmMain();
        form.Show();
        // DoEvents lets the messages from Show, the first paint among them, run before the form is
        // handed back.
        Application.DoEvents();
        return form;
    }

    /// <summary>
    /// dir\m.rsm finds its texture, dir\n.rsm names a texture that is absent, and o.rsm is three
    /// bytes that are not a model.
    /// </summary>
    internal static string ModelArchive() => TestArchives.Grf("model.grf", 0x200,
        ("data\\model\\dir\\m.rsm", TestArchives.Model("t.bmp")), ("data\\model\\dir\\n.rsm", TestArchives.Model("none.bmp")),
        ("data\\model\\o.rsm", new byte[] { 1, 2, 3 }), ("data\\texture\\t.bmp", TestArchives.Bmp()));

    // Mono's reflection misreads the form's pointer fields: the view is reached through its model.
    private static CRsmview* view;

    internal static RSMMODEL* SelectModel(FrmMain form, params string[] path)
    {
        // The count is read before selecting, so the loaded model is expected at number last + 1.
        // The test asserts null there for nodes that load nothing.
        int last = (int)typeof(Module).GetField("nummodels", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        TreeNodeCollection nodes = ((TreeView)Field(form, "treeView1")).Nodes;
        TreeNode node = null;
        foreach (string label in path)
        {
            // Single throws when a label is missing or repeated at that level of the tree.
            node = nodes.Cast<TreeNode>().Single(n => n.Text == label);
            nodes = node.Nodes;
        }
        form.TreeViewSelect(node.Handle.ToInt32());
        RSMMODEL* m = Module.GetModel(last + 1);
        // view changes only when a model was returned, so after a selection that loads nothing it
        // still points at the previous view.
        if (m != null)
            view = m->view;
        return m;
    }

    [Fact]
    public void StartShowsTheWindowAndCloses()
    {
        FrmMain form = Start();
        Assert.Equal("RSMviewer", form.Text);
        Assert.False(((MenuItem)Field(form, "menuAddPak")).Enabled);
        // Compares pointers, not string contents.
        Assert.True(Module.argv == Module.__argv);
        form.Close();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void TreeListsTheModelsAndALeafLoadsPlaced()
    {
        // a .pak added on the command line: its models find their textures in it and in the GRF
        string pak = TestArchives.OldArchive("tex.pak", false, ("data/model/p.rsm", TestArchives.Model("w.bmp")),
            ("data/model/q.rsm", TestArchives.Model("t.bmp")), ("data/texture/w.bmp", TestArchives.Bmp()));
        FrmMain form = Start(ModelArchive(), pak);
        Assert.True(((MenuItem)Field(form, "menuAddPak")).Enabled);
        // built by the form's first paint once it is shown, also under a window manager
        TreeNode data = ((TreeView)Field(form, "treeView1")).Nodes.Cast<TreeNode>().Single();
        Assert.Equal("data", data.Text);
        TreeNode model = data.Nodes.Cast<TreeNode>().Single();
        Assert.Equal(new[] { "dir", "o", "p", "q" }, model.Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.NotEqual(0u, SelectModel(form, "data", "model", "p")->texname[0]);
        Assert.NotEqual(0u, SelectModel(form, "data", "model", "q")->texname[0]);
        Assert.Equal(new[] { "m", "n" }, model.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

        RSMMODEL* m = SelectModel(form, "data", "model", "dir", "m");
        Assert.NotEqual(0u, m->texname[0]);
        // Root's triangle is scaled by 2. The child's vertex (0,1,0) plus offset (1,0,0) gives
        // (1,1,0); the quarter turn about z gives (-1,1,0); adding position (10,0,0) gives
        // (9,1,0); the root's scale 2 then gives (18,2,0).
        var expected = new float[] { 2, 2, 2, 0, 2, 2, 2, 0, 2, 20, 2, 0, 18, 2, 0, 20, 4, 0 };
        Assert.Equal(6, m->nvertex);
        Assert.Equal(2, m->nface);
        for (int i = 0; i < expected.Length; i++)
            Assert.Equal(expected[i], ((float*)m->vertex)[i], 4);
        CRsmview* v = view;
        // The box spans the minimum and maximum of those six vertices: x 0 to 20, y 0 to 4, z 0 to
        // 2.
        Assert.Equal(new float[] { 0, 0, 0, 20, 4, 2 }, new[] { v->box.v0.x, v->box.v0.y, v->box.v0.z, v->box.v6.x, v->box.v6.y, v->box.v6.z });
        Assert.Equal(10f, v->cam.distance);

        // a model that is not RSM 1.x, or a directory: nothing shown
        Assert.True(SelectModel(form, "data", "model", "o") == null);
        // The data that is not a model leaves the view without a model.
        Assert.Equal(0, v->model);
        SelectModel(form, "data", "model", "dir", "n");     // its texture is missing
        Assert.True(SelectModel(form, "data", "model", "dir") == null);
        // A model whose texture is missing still loads, and selecting a directory leaves it shown.
        Assert.NotEqual(0, v->model);
        form.Close();
    }

    [Fact]
    public void BmpDecodesWithMagentaTransparent()
    {
        int w, h;
        byte[] bmp = TestArchives.Bmp();
        byte* rgba;
        fixed (byte* p = bmp)
            rgba = Module.DecodeTexture(p, bmp.Length, &w, &h);
        // The 2 by 2 image comes back as 64 by 64. tr is pixel 63 of the top row, and bl is pixel
        // 0 of row 63.
        Assert.Equal(64, w);
        Assert.Equal(64, h);
        Assert.Equal(new byte[] { 0, 0, 0, 0 }, new[] { rgba[0], rgba[1], rgba[2], rgba[3] });        // top left
        int tr = 63 * 4, bl = 63 * 64 * 4;
        Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { rgba[tr], rgba[tr + 1], rgba[tr + 2], rgba[tr + 3] });
        Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { rgba[bl], rgba[bl + 1], rgba[bl + 2], rgba[bl + 3] });
        Module.free(rgba);
    }

    private static CRsmview Camera()
    {
        // A 100 by 100 viewport, with a box 20 wide in x and y centred on the origin. The target
        // is moved to the origin after the reset.
        var v = default(CRsmview);
        v.cx = v.cy = 100;
        Module.SetBoundingBox(&v, -10, 10, -10, 10, 0, 0);
        Module.ResetCamera(&v, true);
        Module.VecConstruct(&v.cam.target, 0, 0, 0);
        return v;
    }

    private static void Move(CRsmview* v, int x0, int y0, int x1, int y1)
    {
        // The old and olddw positions are both set to the press point before the pick, so each
        // operation sees a single drag from (x0,y0) to (x1,y1).
        v->oldx = v->olddwx = x0;
        v->oldy = v->olddwy = y0;
        Module.PickOperationCenter(v);
        v->newx = x1;
        v->newy = y1;
    }

    private static void Near(Vec v, float x, float y, float z)
    {
        Assert.Equal(x, v.x, 4);
        Assert.Equal(y, v.y, 4);
        Assert.Equal(z, v.z, 4);
    }

    [Fact]
    public void CameraOperationsForKnownMovements()
    {
        CRsmview v = Camera();      // distance 10 over 100 pixels: 0.4 a pixel
        Move(&v, 75, 25, 85, 25);
        Near(v.cam.pick, 10, 10, 0);
        Module.PanView(&v);
        // A drag of 10 pixels to the right moves the target 4 units the opposite way.
        Near(v.cam.target, -4, 0, 0);

        v = Camera();
        Move(&v, 75, 50, 75, 100);
        Module.ZoomView(&v);
        // A drag of 50 pixels down doubles the distance from 10 to 20.
        Assert.Equal(20f, v.cam.distance, 4);
        Near(v.cam.target, -10, 0, 0);      // the press point stays at x = 10
        v.newy = -1000;
        Module.ZoomView(&v);
        // Even a very large upward drag keeps the distance above zero.
        Assert.True(v.cam.distance > 0);

        v = Camera();
        Move(&v, 50, 50, 100, 50);
        Module.PickRotateCenter(&v);        // no model: the press point
        Module.RotateView(&v);
        Near(v.cam.dir, 1, 0, 0);           // the model's front turned right
        Near(v.cam.right, 0, 0, 1);
        v = Camera();
        Move(&v, 50, 50, 50, 0);
        Module.RotateView(&v);
        Near(v.cam.up, 0, 0, 1);            // its front tipped up

        v = Camera();
        Move(&v, 60, 50, 110, 50);
        Module.RollView(&v);
        // A drag of 50 pixels to the right is a quarter turn.
        Near(v.cam.up, 1, 0, 0);
        Near(v.cam.dir, 0, 0, -1);
        Near(v.cam.target, 4, 4, 0);        // turned about the press point (4, 0, 0)
    }

    [Fact]
    public void SavedXFileHoldsTheModel()
    {
        FrmMain form = Start(ModelArchive());
        form.BuildTree();
        RSMMODEL* m = SelectModel(form, "data", "model", "dir", "m");
        string path = TestArchives.PathOf("m.x");
        sbyte* fn = Module.NewString(path);
        Assert.True(Module.SaveAsX(view->model, fn));
        string[] lines = File.ReadAllLines(path);
        Assert.Equal("xof 0303txt 0032", lines[0]);
        // at points to the vertex count line. Each vertex line ends with ";," except the last,
        // which ends with ";;".
        int at = Array.IndexOf(lines, "Mesh rsm {") + 1;
        Assert.Equal(m->nvertex + ";", lines[at]);
        for (int i = 0; i < m->nvertex; i++)
        {
            // Parsed with the invariant culture because the file writes '.' as the decimal mark.
            float[] c = lines[at + 1 + i].Split(';').Take(3).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(new[] { m->vertex[i].x, m->vertex[i].y, m->vertex[i].z }, c);
            Assert.EndsWith(i + 1 < m->nvertex ? ";," : ";;", lines[at + 1 + i]);
        }
        at += 1 + m->nvertex;
        Assert.Equal(m->nface + ";", lines[at]);
        for (int i = 0; i < m->nface; i++)
            Assert.Equal($"3;{m->face[i * 3]},{m->face[i * 3 + 1]},{m->face[i * 3 + 2]};" + (i + 1 < m->nface ? "," : ";"), lines[at + 1 + i]);
        Assert.Equal("}", lines[at + 1 + m->nface]);
        form.Close();
    }

    [Fact]
    public void MouseDialogWritesTheAssignmentOnOkOnly()
    {
        FrmMain form = Start();
        // Known values go into all three fields before any dialog opens.
        Module.mouseAssign->control = 0x01;
        Module.mouseAssign->shift = 0x10;
        Module.mouseAssign->normal = 0x02;
        var dlg = new mbutton_assign_dotNET();
        dlg.Show();
        ((RadioButton)dlg.Controls.Find("radioLeftPan", true)[0]).Checked = true;
        Assert.True(((RadioButton)dlg.Controls.Find("radioMiddleRotate", true)[0]).Checked);
        ((Button)dlg.Controls.Find("buttonCancel", true)[0]).PerformClick();
        dlg.Close();
        // Cancel leaves the values untouched even though a radio button was changed.
        Assert.Equal(0x01, Module.mouseAssign->control);

        dlg = new mbutton_assign_dotNET();
        dlg.Show();
        ((RadioButton)dlg.Controls.Find("radioLeftPan", true)[0]).Checked = true;
        ((RadioButton)dlg.Controls.Find("radioRightRotate", true)[0]).Checked = true;     // takes it from the middle
        ((Button)dlg.Controls.Find("buttonOK", true)[0]).PerformClick();
        Assert.Equal(DialogResult.OK, dlg.DialogResult);
        // After OK all three fields are rewritten: control, shift and normal now hold the values
        // that were in normal, control and shift before.
        Assert.Equal(0x02, Module.mouseAssign->control);
        Assert.Equal(0x01, Module.mouseAssign->shift);
        Assert.Equal(0x10, Module.mouseAssign->normal);
        form.Close();
    }
}
