using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace rsmview
{
	/// <summary>
	/// マウスボタンの割り当て: 各ボタンに 回転・移動・2D回転 のどれか一つ。
	/// </summary>
	unsafe public class mbutton_assign_dotNET : Form
	{
		private System.Windows.Forms.GroupBox groupLeft;
		private System.Windows.Forms.GroupBox groupMiddle;
		private System.Windows.Forms.GroupBox groupRight;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		// [ボタン, 操作]: 左・中・右 と 回転・移動・2D回転
		private System.Windows.Forms.RadioButton[,] radio = new System.Windows.Forms.RadioButton[3, 3];
		private int[] mk = { FrmMain.MK_LBUTTON, FrmMain.MK_MBUTTON, FrmMain.MK_RBUTTON };
		private int[] action = new int[3];
		private bool updating = false;

		public mbutton_assign_dotNET()
		{
			InitializeComponent();
			for(int b = 0;b < 3;b++){
				// Action 0 pairs with control and 1 with shift; a button matching neither takes
				// action 2, and normal is never read.
				if(Module.mouseAssign->control == mk[b])
					action[b] = 0;
				else if(Module.mouseAssign->shift == mk[b])
					action[b] = 1;
				else
					action[b] = 2;
				// Setting Checked raises radio_CheckedChanged, but action[b] already equals the
				// chosen index there, so the handler does nothing.
				radio[b, action[b]].Checked = true;
			}
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			string[] buttons = { "左ボタン", "中ボタン", "右ボタン" };
			string[] names = { "Left", "Middle", "Right" };
			string[] actions = { "回転", "移動", "2D回転" };
			string[] actionNames = { "Rotate", "Pan", "Roll" };
			this.groupLeft = new System.Windows.Forms.GroupBox();
			this.groupMiddle = new System.Windows.Forms.GroupBox();
			this.groupRight = new System.Windows.Forms.GroupBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			System.Windows.Forms.GroupBox[] groups = { this.groupLeft, this.groupMiddle, this.groupRight };
			for(int b = 0;b < 3;b++){
				// 
				// groupLeft, groupMiddle, groupRight
				// 
				groups[b].Location = new System.Drawing.Point(8 + b * 96, 8);
				groups[b].Name = "group" + names[b];
				groups[b].Size = new System.Drawing.Size(88, 96);
				groups[b].TabIndex = b;
				groups[b].TabStop = false;
				groups[b].Text = buttons[b];
				for(int a = 0;a < 3;a++){
					this.radio[b, a] = new System.Windows.Forms.RadioButton();
					this.radio[b, a].Location = new System.Drawing.Point(8, 20 + a * 24);
					this.radio[b, a].Name = "radio" + names[b] + actionNames[a];
					this.radio[b, a].Size = new System.Drawing.Size(72, 20);
					this.radio[b, a].TabIndex = a;
					this.radio[b, a].Text = actions[a];
					this.radio[b, a].CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
					groups[b].Controls.Add(this.radio[b, a]);
				}
			}
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(128, 112);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 24);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(208, 112);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(88, 24);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "キャンセル";
			// 
			// mbutton_assign_dotNET
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(304, 144);
			this.Controls.Add(this.groupLeft);
			this.Controls.Add(this.groupMiddle);
			this.Controls.Add(this.groupRight);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "mbutton_assign_dotNET";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "マウスボタン変更";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// A button takes the chosen action; the button that held it takes the freed action.
		/// </summary>
		private void radio_CheckedChanged(object sender, System.EventArgs e)
		{
			int b, a, o;
			// The updating flag drops the event raised by checking the partner's radio; the
			// unchecked radio of each pair is dropped too.
			if(updating || !((RadioButton)sender).Checked)
				return;
			for(b = 0;b < 3;b++){
				for(a = 0;a < 3;a++){
					if(radio[b, a] == sender && action[b] != a){
						for(o = 0;o < 3;o++){
							if(o != b && action[o] == a){
								// Swapping keeps the three actions spread over three buttons.
								// Example: left rotate and middle pan; picking pan on left gives
								// middle rotate.
								action[o] = action[b];
								updating = true;
								radio[o, action[o]].Checked = true;
								updating = false;
							}
						}
						// This has to come after the loop, because the swap reads the old
						// action[b].
						action[b] = a;
					}
				}
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			for(int b = 0;b < 3;b++){
				// Nothing writes mouseAssign before OK, so Cancel leaves it as it was.
				if(action[b] == 0)
					Module.mouseAssign->control = mk[b];
				else if(action[b] == 1)
					Module.mouseAssign->shift = mk[b];
				else
					Module.mouseAssign->normal = mk[b];
			}
			this.DialogResult = DialogResult.OK;
			Close();
		}
	}
}
