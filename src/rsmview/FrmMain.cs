/*
 * Main window of a viewer that lists the .rsm models found in one or more archives and draws the
 * selected one with OpenGL in a picture box, working through native calls on Module. An archive
 * given on the command line is opened before the window shows. The tree and the GL context are
 * built on the first paint of the form. BuildTree walks the file list of every archive in the pak1
 * chain and builds ltree, a flat array of nodes linked by first-child (pno), next-sibling (next)
 * and parent indices, each tied to a TreeView node by its handle. Selecting a leaf rebuilds its
 * path and loads the model into the rsmview state. Mouse presses choose a rotate, zoom, pan or
 * roll mode that later moves apply, and each draw makes the context current and releases it
 * afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace rsmview
{
	/// <summary>
	/// FrmMain の概要の説明です。
	/// </summary>
	unsafe public partial class FrmMain : Form
	{
		/// <summary>
		/// These bit values are stored in Module.mouseAssign, and MouseDown compares them with the
		/// value for the pressed button.
		/// </summary>
		internal const int MK_LBUTTON = 0x0001;
		internal const int MK_RBUTTON = 0x0002;
		internal const int MK_MBUTTON = 0x0010;

		/// <summary>
		/// Modes kept in rsmview-&gt;button: MouseDown sets one, MouseMove acts on it, and MouseUp
		/// sets BTN_MOUSEUP so later moves only track the position.
		/// </summary>
		private const int BTN_MOUSEUP = 0;
		internal const int BTN_ROTATE = 1;
		private const int BTN_ZOOM = 2;
		private const int BTN_PAN = 3;
		internal const int BTN_ROLL = 4;

		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuDispChange;
		private System.Windows.Forms.MenuItem menuAddPak;
		private System.Windows.Forms.MenuItem menuViewReset;

		/// <summary>
		/// Set when a command-line archive was opened and again by BuildTree; it decides whether
		/// the first paint builds the tree and whether MainClose frees ltree.
		/// </summary>
		private bool pakread = false;
		private bool firstpaint = true;
		/// <summary>
		/// Both stay null until SetupOpenGLWin runs on the first paint.
		/// </summary>
		private HGLRC__*	hglrc = null;
		private HDC__*		hdc= null;

		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuSaveAsX;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;

		/// <summary>
		/// pak1 heads the archive chain that BuildTree walks through next; rsmview is allocated in
		/// OpenPak and freed in ClosePak.
		/// </summary>
		private CPAK*	pak1 = null;
		private CRsmview* rsmview;
		/// <summary>
		/// Updated from the tree view's key events, because FrmMain_Paint keeps the focus on
		/// treeView1.
		/// </summary>
		private bool shiftState = false;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuChangeBGCol;
		private System.Windows.Forms.MenuItem menuChangeLineCol;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.MenuItem menuMouseAssign;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.ComponentModel.Container components;


		/// <summary>
		/// Grown one entry at a time with realloc. Index 0 is the "data" root, pno and next are -1
		/// when there is no child or no further sibling, and roottm is the TreeView handle used to
		/// find a node again.
		/// </summary>
		private LOCALTREE* ltree;
		private int numltree = 0;
	
		/// <summary>
		/// Runs on Closed. It frees both strings of every node and the array, then the mouse-assign
		/// block made in InitLocalValues.
		/// </summary>
		private void MainClose(){
			int i;
			if(pakread){
				for(i = 0;i < numltree;i++){		// ローカルツリー
					Module.delete(ltree[i].roottmname);	// 確保分の解放
					Module.delete(ltree[i].tmname);
				}
				Module.free(ltree);				// 確保分の解放
			}
			Module.delete(Module.mouseAssign);			// 確保分の解放
		}

		/// <summary>
		/// Runs after InitializeComponent so that OpenPak can read pictureBox1's size and enable
		/// the menus.
		/// </summary>
		private void InitLocalValues()
		{

			// The copies let OpenPak consume the extra arguments and set argc to 1.
			Module.argc = Module.__argc;
			Module.argv = Module.__argv;

			firstpaint = true;
			shiftState = false;
			hglrc = null;
			hdc = null;

			// By default the left button rotates, the middle button pans and the right button
			// rolls.
			Module.mouseAssign = (MOUSE_ASSIGN*)Module.@new((uint)sizeof(MOUSE_ASSIGN));
			Module.mouseAssign->control = MK_LBUTTON;
			Module.mouseAssign->shift = MK_MBUTTON;
			Module.mouseAssign->normal = MK_RBUTTON;

			ltree = null;
            numltree = 0;
            pak1 = null;
            rsmview = null;

			// The first argument is opened here; OpenPak adds the rest as further archives.
			pakread = Module.__argc > 1;
			// Binds the message catalog before BuildTree translates labels on the first paint.
			SetTextDomain(Module.argv[0]);
			if(pakread){
				OpenPak(Module.argv[1]);
			}
		}


		/// <summary>
		/// Reading Handle creates the native node; its value is the key that later lookups by
		/// roottm use.
		/// </summary>
		private int SetRootTree()
		{
			TreeNode node = new TreeNode("data");
			treeView1.Nodes.Add(node);
			return node.Handle.ToInt32();
		}

		/// <summary>
		/// The parent is found by its handle, and the return value is the handle of the node just
		/// added, which is the parent's LastNode.
		/// </summary>
		private int AddTreeItem(int parent, sbyte *name)
		{
			TreeNode pnode, node;
			pnode = TreeNode.FromHandle(treeView1, new IntPtr(parent));
			node = new TreeNode(new string(name));
			pnode.Nodes.Add(node);
			return pnode.LastNode.Handle.ToInt32();
		}
	
		/// <summary>
		/// Searches the children of node lno for one whose tmname equals ch_n, using a
		/// case-sensitive strcmp, and writes that child's handle and index through the out
		/// pointers. Example: if node 0 has children 1 ("texture") and 5 ("model") and ch_n is
		/// "model", node 1 fails, next leads to 5, and *lno_c becomes 5.
		/// </summary>
		private bool SetItemMakeBranchIsExist(int handle, int *c_handle, int lno, int *lno_c, sbyte *ch_n)
		{
			LOCALTREE* lt;
			int lno_ne;
			if(handle == 0){
				return false;
			}
			else if(ltree[lno].pno == -1){
				return false;
			}
			lt = ltree + ltree[lno].pno;
			if(Module.strcmp(lt->tmname, ch_n) == 0){
				*c_handle = lt->roottm;
				*lno_c = ltree[lno].pno;
				return true;
			}
			else if(lt->next != -1){
				lno_ne = lt->next;
				do{		// 兄弟ノード
					lt = ltree + lno_ne;
					if(Module.strcmp(lt->tmname, ch_n) == 0){
						*c_handle = lt->roottm;
						*lno_c = lno_ne;
						return true;
					}
				}while((lno_ne = lt->next) != -1);
			}
			return false;
		}

		// 描画 /////////////////////////////////////////////////////////////
		private void Draw()
		{
			Module.wglMakeCurrent(hdc, hglrc);
			if(rsmview != null)
				Module.RenderScene(rsmview);
			Module.SwapBuffers(hdc);
			Module.wglMakeCurrent(hdc, null);
		}

		/// <summary>
		/// Does nothing until a view exists; otherwise it copies the picture box size into the view
		/// and redraws.
		/// </summary>
		private void OGLResize()
		{
			if(rsmview != null){
				rsmview->cx = pictureBox1.Width;
				rsmview->cy = pictureBox1.Height;
				Module.wglMakeCurrent(hdc, hglrc);
				Module.InitView(rsmview);
				Module.ResetCamera(rsmview, false);
				Module.RenderScene(rsmview);
				Module.SwapBuffers(hdc);
				Module.wglMakeCurrent(hdc, null);
			}
		}

		public FrmMain()
		{
			InitializeComponent();
			InitLocalValues();
		}

		/// <summary> 使用されているリソースに後処理を実行します。 </summary>
		protected override void Dispose(bool disposing )
		{
			if( disposing ){
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuAddPak = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuSaveAsX = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuViewReset = new System.Windows.Forms.MenuItem();
			this.menuDispChange = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuChangeBGCol = new System.Windows.Forms.MenuItem();
			this.menuChangeLineCol = new System.Windows.Forms.MenuItem();
			this.menuMouseAssign = new System.Windows.Forms.MenuItem();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem3,
																					  this.menuMouseAssign});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuOpen,
																					  this.menuAddPak,
																					  this.menuItem2,
																					  this.menuSaveAsX,
																					  this.menuItem4,
																					  this.menuExit});
			this.menuItem1.Text = "ファイル(&F)";
			// 
			// menuOpen
			// 
			this.menuOpen.Index = 0;
			this.menuOpen.Text = "開く...(&O)";
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuAddPak
			// 
			this.menuAddPak.Enabled = false;
			this.menuAddPak.Index = 1;
			this.menuAddPak.Text = "追加...";
			this.menuAddPak.Click += new System.EventHandler(this.menuAddPak_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "-";
			// 
			// menuSaveAsX
			// 
			this.menuSaveAsX.Enabled = false;
			this.menuSaveAsX.Index = 3;
			this.menuSaveAsX.Text = "X形式で保存...";
			this.menuSaveAsX.Click += new System.EventHandler(this.menuSaveAsX_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 4;
			this.menuItem4.Text = "-";
			// 
			// menuExit
			// 
			this.menuExit.Index = 5;
			this.menuExit.Text = "終了(&X)";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuViewReset,
																					  this.menuDispChange,
																					  this.menuItem5,
																					  this.menuChangeBGCol,
																					  this.menuChangeLineCol});
			this.menuItem3.Text = "表示(&V)";
			// 
			// menuViewReset
			// 
			this.menuViewReset.Index = 0;
			this.menuViewReset.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
			this.menuViewReset.Text = "リセット";
			this.menuViewReset.Click += new System.EventHandler(this.menuViewReset_Click);
			// 
			// menuDispChange
			// 
			this.menuDispChange.Index = 1;
			this.menuDispChange.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.menuDispChange.Text = "線・面";
			this.menuDispChange.Click += new System.EventHandler(this.menuDispChange_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "-";
			// 
			// menuChangeBGCol
			// 
			this.menuChangeBGCol.Index = 3;
			this.menuChangeBGCol.Text = "背景色変更...";
			this.menuChangeBGCol.Click += new System.EventHandler(this.menuChangeBGCol_Click);
			// 
			// menuChangeLineCol
			// 
			this.menuChangeLineCol.Index = 4;
			this.menuChangeLineCol.Text = "線色変更...";
			this.menuChangeLineCol.Click += new System.EventHandler(this.menuChangeLineCol_Click);
			// 
			// menuMouseAssign
			// 
			this.menuMouseAssign.Index = 2;
			this.menuMouseAssign.Text = "マウスボタン変更(&M)";
			this.menuMouseAssign.Click += new System.EventHandler(this.menuMouseAssign_Click);
			// 
			// treeView1
			// 
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(0, 0);
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(121, 159);
			this.treeView1.TabIndex = 0;
			this.treeView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyDown);
			this.treeView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyUp);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter1.Location = new System.Drawing.Point(121, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(5, 159);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Location = new System.Drawing.Point(126, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(166, 159);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Resize += new System.EventHandler(this.pictureBox1_Resize);
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
			// 
			// FrmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(292, 159);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.treeView1);
			this.Menu = this.mainMenu1;
			this.Name = "FrmMain";
			this.Text = "RSMviewer";
			this.Closed += new System.EventHandler(this.FrmMain_Closed);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FrmMain_Paint);
			this.Shown += new System.EventHandler(this.FrmMain_Shown);
			this.ResumeLayout(false);
		}
		#endregion

		private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Draw();
		}

		private void pictureBox1_Resize(object sender, System.EventArgs e)
		{
			OGLResize();
		}

		/// <summary>
		/// On the first paint, the tree is built if a command-line archive was read, then the GL
		/// context is created. Every paint returns the focus to the tree so that Shift, Escape and
		/// Z reach its key handlers.
		/// </summary>
		private void FrmMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(firstpaint){
				if(pakread)			 // PAKファイルが正しくロードされた場合
					BuildTree();
				SetupOpenGLWin();
				firstpaint = false;
			}
			treeView1.Focus();
		}

		/// <summary>
		/// Under a window manager Mono raises no Paint for the form when it is mapped, because its
		/// children cover it; the first paint is asked for here.
		/// </summary>
		private void FrmMain_Shown(object sender, System.EventArgs e)
		{
			Invalidate();
		}

		private void FrmMain_Closed(object sender, System.EventArgs e)
		{
			MainClose();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Close ();
		}

		private void menuMouseAssign_Click(object sender, System.EventArgs e)
		{
			mbutton_assign_dotNET	sf = new mbutton_assign_dotNET();
			sf.ShowDialog();
			sf.Dispose();
		}

		/// <summary>
		/// newx/newy are set before the view operation and copied into oldx/oldy after it, so each
		/// move works on the step since the last event. For example, from (100,50) to (104,50) the
		/// step is 4 in x.
		/// </summary>
		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(rsmview != null){
				rsmview->newx = e.X;
				rsmview->newy = e.Y;
				switch(rsmview->button){
					case BTN_ROTATE:
						Module.RotateView(rsmview);
						Draw();
						break;
					case BTN_PAN:
						Module.PanView(rsmview);
						Draw();
						break;
					case BTN_ZOOM:
						Module.ZoomView(rsmview);
						Draw();
						break;
					case BTN_ROLL:
						Module.RollView(rsmview);
						Draw();
						break;
					default:
						break;
				}
				rsmview->oldx = rsmview->newx;
				rsmview->oldy = rsmview->newy;
			}
		}

		/// <summary>
		/// olddwx/olddwy keep the press point, while oldx/oldy follow each move. If the button
		/// matches no assignment, button keeps its value, which is BTN_MOUSEUP after the last
		/// release.
		/// </summary>
		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int b = 0;
			if(rsmview != null){
				rsmview->oldx = e.X;
				rsmview->olddwx = rsmview->oldx;
				rsmview->oldy = e.Y;
				rsmview->olddwy = rsmview->oldy;
				Module.PickOperationCenter(rsmview);
				switch(e.Button){
					case MouseButtons.Left:
						b = MK_LBUTTON;
						break;
					case MouseButtons.Right:
						b = MK_RBUTTON;
						break;
					case MouseButtons.Middle:
						b = MK_MBUTTON;
						break;
					default:
						break;
				}

				// Shift is checked only at press time, so pressing or releasing Shift mid-drag
				// does not switch between zoom and rotate.
				if(Module.mouseAssign->control == b){		// 制御ボタン
					if(shiftState)
						rsmview->button = BTN_ZOOM;	
					else
						rsmview->button = BTN_ROTATE;		
					// Only the control button picks a rotate center.
					Module.PickRotateCenter(rsmview);
				}
				else if(Module.mouseAssign->shift == b){		// シフトボタン
					rsmview->button = BTN_PAN;		
				}
				else if(Module.mouseAssign->normal == b){	// 通常ボタン
					rsmview->button = BTN_ROLL;		
				}
			}

		}

		private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(rsmview != null){
				rsmview->button = BTN_MOUSEUP;	
				Draw();
			}
		}

		private void treeView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// All keys are ignored until a view exists. Z resets the camera in the same way as
			// menuViewReset.
			if(this.rsmview != null){
				switch(e.KeyCode){
					case Keys.ShiftKey:
						shiftState = true;
						break;
					case Keys.Escape:
						menuExit_Click(null, null);
						break;
					case Keys.Z:
						Module.ResetCamera(rsmview, true);
						Draw();
						break;
				}
			}
		}

		private void treeView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.ShiftKey)
				shiftState = false;
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeViewSelect(treeView1.SelectedNode.Handle.ToInt32());
		}

		private void menuDispChange_Click(object sender, System.EventArgs e)
		{
			if(rsmview == null)
				return;
			// Cycles 0, 1, 2, then back to 0.
			rsmview->surface_chg++;
			if(rsmview->surface_chg == 3)
				rsmview->surface_chg = 0;
			Draw();
		}

		private void menuViewReset_Click(object sender, System.EventArgs e)
		{
			if(rsmview == null)
				return;
			Module.ResetCamera(rsmview, true);
			Draw();
		}

		private void menuChangeBGCol_Click(object sender, System.EventArgs e)
		{
			if(rsmview != null && rsmview->pak != null){
				if(colorDialog1.ShowDialog() == DialogResult.OK){
					// Maps a byte to 0..1, for example 191 gives about 0.749. InitView runs again
					// before rendering, whereas the line color only redraws.
					rsmview->bgcol[0] = (float)colorDialog1.Color.R * 1/255;
					rsmview->bgcol[1] = (float)colorDialog1.Color.G * 1/255;
					rsmview->bgcol[2] = (float)colorDialog1.Color.B * 1/255;
					Module.wglMakeCurrent(hdc, hglrc);
					Module.InitView(rsmview);
					Module.RenderScene(rsmview);
					Module.SwapBuffers(hdc);
					Module.wglMakeCurrent(hdc, null);
				}
			}
		}
		/// <summary>
		/// Requests a 24-bit color, 16-bit depth, double-buffered RGBA format on the picture box's
		/// DC, which is kept for the life of the window.
		/// </summary>
		private void SetupOpenGLWin()
		{
			tagPIXELFORMATDESCRIPTOR pfd = new tagPIXELFORMATDESCRIPTOR();
			int format;
			pfd.nSize = (ushort)sizeof(tagPIXELFORMATDESCRIPTOR);
			pfd.nVersion = 1;
			pfd.dwFlags = 0x25;		// PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER
			pfd.iPixelType = 0;		// PFD_TYPE_RGBA
			pfd.cColorBits = 24;
			pfd.cDepthBits = 16;
			hdc = Module.GetDC((HWND__*)pictureBox1.Handle.ToPointer());
			format = Module.ChoosePixelFormat(hdc, &pfd);
			Module.SetPixelFormat(hdc, format, &pfd);
			hglrc = Module.wglCreateContext(hdc);
			if(rsmview != null)
				OGLResize();
			else
				Draw();
		}

		/// <summary>
		/// Returns a malloc'd 1024-byte buffer that the caller frees. When GetFullPathNameA fails
		/// (0) or needs more room (1024 or more), the raw path is copied instead, cut to 1023
		/// bytes, and the last byte is always zero.
		/// </summary>
		private static sbyte* FullPath(sbyte* path)
		{
			sbyte* full = (sbyte*)Module.malloc(1024);
			uint len = Module.GetFullPathNameA(path, 1024, full, null);
			if(len == 0 || len >= 1024)
				Module.strncpy(full, path, 1023);
			full[1023] = 0;
			return full;
		}

		/// <summary>
		/// Reads the archive and binds a view to it; the further command-line arguments are added
		/// as archives once.
		/// </summary>
		internal void OpenPak(sbyte* path)
		{
			// The view block is zeroed before any field is set. argc is set to 1 afterwards, so
			// the extra arguments are added only on the first open, even when a menu opens another
			// archive later.
			int i;
			sbyte* full = FullPath(path);
			pak1 = Module.LoadPak(full);
			Module.free(full);
			rsmview = (CRsmview*)Module.malloc((uint)sizeof(CRsmview));
			*rsmview = default(CRsmview);
			rsmview->pak = pak1;
			for(i = 0;i < 3;i++){
				rsmview->bgcol[i] = 0.75f;		// 背景色
				rsmview->lncol[i] = 1.0f;		// 線色
			}
			rsmview->surface_chg = 0;
			rsmview->cx = pictureBox1.Width;
			rsmview->cy = pictureBox1.Height;
			for(i = 2;i < Module.argc;i++){
				full = FullPath(Module.argv[i]);
				Module.AddPak(pak1, full);
				Module.free(full);
			}
			Module.argc = 1;
			menuSaveAsX.Enabled = true;
			menuAddPak.Enabled = true;
		}

		/// <summary>
		/// FreeModel runs while the context is current. Both pointers are nulled so that later
		/// handlers see no view.
		/// </summary>
		private void ClosePak()
		{
			if(rsmview != null){
				Module.wglMakeCurrent(hdc, hglrc);
				Module.FreeModel(rsmview->model);
				Module.wglMakeCurrent(hdc, null);
				Module.free(rsmview);
			}
			Module.FreePak(pak1);
			rsmview = null;
			pak1 = null;
		}

		/// <summary>
		/// Empties ltree so that BuildTree starts with the root at index 0.
		/// </summary>
		private void FreeTree()
		{
			int i;
			for(i = 0;i < numltree;i++){
				Module.delete(ltree[i].roottmname);
				Module.delete(ltree[i].tmname);
			}
			Module.free(ltree);
			ltree = null;
			numltree = 0;
		}

		/// <summary>
		/// The copy is made with new, so FreeTree and MainClose release it with delete.
		/// </summary>
		private static sbyte* NewCopy(sbyte* str)
		{
			uint len = Module.strlen(str);
			sbyte* s = (sbyte*)Module.@new(len + 1);
			Module.strncpy(s, str, len + 1);
			return s;
		}

		/// <summary>
		/// Adds a node below parent: label is shown through the message catalog, name is kept
		/// for the archive path. Returns its index in ltree.
		/// </summary>
		private int AddTreeNode(int parent, sbyte* name, sbyte* label)
		{
			LOCALTREE* lt;
			int i;
			label = Module.GetText(label);
			ltree = (LOCALTREE*)Module.realloc(ltree, (uint)((numltree + 1) * sizeof(LOCALTREE)));
			lt = ltree + numltree;
			lt->roottm = parent < 0 ? SetRootTree() : AddTreeItem(ltree[parent].roottm, label);
			lt->roottmname = NewCopy(label);
			lt->tmname = NewCopy(name);
			lt->pno = -1;
			lt->next = -1;
			lt->parent = parent;
			if(parent >= 0){
				if(ltree[parent].pno == -1)
					ltree[parent].pno = numltree;
				else{
					for(i = ltree[parent].pno;ltree[i].next != -1;i = ltree[i].next)
						;
					ltree[i].next = numltree;
				}
			}
			return numltree++;
		}

		/// <summary>
		/// The tree of the .rsm models of every archive: "data" at the root, a node for each
		/// directory below it and a leaf for each model.
		/// </summary>
		internal void BuildTree()
		{
			CPAK* p;
			FILELIST* fl;
			int i, lno, lc, handle, ch;
			uint len;
			sbyte* name = stackalloc sbyte[112];
			sbyte* label = stackalloc sbyte[112];
			sbyte* s, e;
			sbyte sep;
			FreeTree();
			treeView1.Nodes.Clear();
			// The 5 bytes include the terminator.
			Module.strncpy(name, Module.NewString("data"), 5);
			AddTreeNode(-1, name, name);
			for(p = pak1;p != null;p = p->next){
				sep = Module.GetSeparator(p);
				for(i = 0;i < p->filecount;i++){
					fl = p->filelist + i;
					len = Module.strlen(fl->name);
					if((fl->type & 1) == 0 || len < 4 || new string(fl->name + len - 4).ToLowerInvariant() != ".rsm")
						continue;
					Module.strncpy(name, fl->name, 112);
					s = Module.strchr(name, sep);		// "data" の下
					lno = 0;
					handle = ltree[0].roottm;
					while(s != null){
						// Moves past the separator; the component is then cut off in place at the
						// next one.
						s++;
						e = Module.strchr(s, sep);
						if(e != null)
							*e = 0;
						if(!SetItemMakeBranchIsExist(handle, &ch, lno, &lc, s)){
							Module.strncpy(label, s, 112);
							// Only the last component is a file, so only its label loses the
							// extension.
							if(e == null)
								*Module.strrchr(label, '.') = 0;		// 拡張子なし
							lc = AddTreeNode(lno, s, label);
							ch = ltree[lc].roottm;
						}
						// Descends into the found or new node for the next component.
						lno = lc;
						handle = ch;
						s = e;
					}
				}
			}
			pakread = true;
		}

		/// <summary>
		/// The archive path of node lno: its ancestors' names joined by \, which ReadFileData turns
		/// into the separator of each archive it searches.
		/// </summary>
		internal void MakeTreePath(int lno, sbyte* path)
		{
			sbyte* sep = stackalloc sbyte[] { (sbyte)'\\', 0 };
			if(ltree[lno].parent < 0)
				*path = 0;
			else{
				MakeTreePath(ltree[lno].parent, path);
				Module.strcat(path, sep);
			}
			Module.strcat(path, ltree[lno].tmname);
		}

		/// <summary> A leaf's model is read, shown and fitted into the view; other nodes do nothing. </summary>
		internal void TreeViewSelect(int handle)
		{
			// A linear search for the node with this handle.
			int i, lno = -1;
			sbyte* path = stackalloc sbyte[1024];
			for(i = 0;i < numltree;i++){
				if(ltree[i].roottm == handle)
					lno = i;
			}
			// lno <= 0 rules out a handle that was not found (-1) and the root, and pno != -1
			// rules out directories.
			if(lno <= 0 || ltree[lno].pno != -1 || rsmview == null)
				return;
			MakeTreePath(lno, path);
			Module.wglMakeCurrent(hdc, hglrc);
			Module.LoadModel(rsmview, path);
			Module.ResetCamera(rsmview, true);
			Module.wglMakeCurrent(hdc, null);
			OGLResize();
		}

		/// <summary> The locale from LANG and the catalog "rsmview" from TEXTDOMAINDIR or share/locale beside the program. </summary>
		private void SetTextDomain(sbyte* argv0)
		{
			sbyte* domain = Module.NewString("rsmview");
			sbyte* dir = Module.getenv(Module.NewString("TEXTDOMAINDIR"));
			sbyte* lang = Module.getenv(Module.NewString("LANG"));
			sbyte* path = null;
			sbyte* file;
			uint len;
			if(lang != null)
				Module.setlocale(6, lang);		// LC_ALL
			if(dir == null){
				path = (sbyte*)Module.malloc(1024);
				len = Module.GetFullPathNameA(argv0, 1000, path, &file);
				if(len != 0 && len < 1000){
					*file = 0;
					Module.strcat(path, Module.NewString("share/locale"));
					dir = path;
				}
			}
			if(dir != null)
				Module.BindTextDomain(domain, dir);
			Module.TextDomain(domain);
			Module.free(path);
		}

		/// <summary>
		/// Order matters: the old archive and view go first, OpenPak makes the new ones, and the
		/// tree and view are rebuilt.
		/// </summary>
		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			sbyte* fn;
			openFileDialog1.Filter = "GRF (*.grf)|*.grf|GPF (*.gpf)|*.gpf|PAK (*.pak)|*.pak|すべてのファイル (*.*)|*.*";
			if(openFileDialog1.ShowDialog() == DialogResult.OK){
				ClosePak();
				fn = Module.NewString(openFileDialog1.FileName);
				OpenPak(fn);
				Module.free(fn);
				BuildTree();
				OGLResize();
			}
		}

		/// <summary>
		/// The added archive joins pak1's chain, so the whole tree is rebuilt.
		/// </summary>
		private void menuAddPak_Click(object sender, System.EventArgs e)
		{
			sbyte* fn, full;
			if(pak1 != null && openFileDialog1.ShowDialog() == DialogResult.OK){
				fn = Module.NewString(openFileDialog1.FileName);
				full = FullPath(fn);
				Module.AddPak(pak1, full);
				Module.free(full);
				Module.free(fn);
				BuildTree();
			}
		}

		private void menuSaveAsX_Click(object sender, System.EventArgs e)
		{
			sbyte* fn;
			// Saving needs a loaded model.
			if(rsmview == null || rsmview->model == 0)
				return;
			saveFileDialog1.Filter = "DirectX X形式 (*.x)|*.x";
			if(saveFileDialog1.ShowDialog() == DialogResult.OK){
				fn = Module.NewString(saveFileDialog1.FileName);
				Module.SaveAsX(rsmview->model, fn);
				Module.free(fn);
			}
		}

		private void menuChangeLineCol_Click(object sender, System.EventArgs e)
		{
			if(rsmview != null && rsmview->pak != null){
				if(colorDialog1.ShowDialog() == DialogResult.OK){
					rsmview->lncol[0] = (float)colorDialog1.Color.R * 1/255;
					rsmview->lncol[1] = (float)colorDialog1.Color.G * 1/255;
					rsmview->lncol[2] = (float)colorDialog1.Color.B * 1/255;
					Draw();
				}
			}
		}
	}
}
