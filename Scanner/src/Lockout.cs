/*
 * A Windows Forms window that loads a text list from the path in the settings value fmp24path,
 * lets the user mark or unmark the selected line, and saves the edited list to a chosen file. Load
 * fills the list box once. The Lock and Unlock click handlers rewrite the selected entry in place
 * by adding or stripping a leading "'*". Save joins the entries, one per line, and writes them
 * out. All three handlers share the one list box, so edits stay in memory until Save is clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Scanner.My;

namespace Scanner
{
	[DesignerGenerated()]
	public class Lockout : Form
	{
		public Lockout()
		{
			// Subscribing before InitializeComponent works because Load is raised only when the
			// form is first shown, after the list box exists.
			Load += Lockout_Load;
			InitializeComponent();
		}

		//Form overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			// The finally block makes the base disposal run even if disposing the designer
			// components throws.
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		//Required by the Windows Form Designer
		private IContainer components;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.fmp24list = new System.Windows.Forms.ListBox();
			this.Blo = new System.Windows.Forms.Button();
			this.BSaveLO = new System.Windows.Forms.Button();
			this.SaveFilelo = new System.Windows.Forms.SaveFileDialog();
			this.Bulo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//fmp24list
			//
			this.fmp24list.FormattingEnabled = true;
			this.fmp24list.Location = new System.Drawing.Point(22, 22);
			this.fmp24list.Name = "fmp24list";
			this.fmp24list.Size = new System.Drawing.Size(469, 459);
			this.fmp24list.TabIndex = 0;
			//
			//Blo
			//
			this.Blo.Location = new System.Drawing.Point(331, 487);
			this.Blo.Name = "Blo";
			this.Blo.Size = new System.Drawing.Size(75, 23);
			this.Blo.TabIndex = 1;
			this.Blo.Text = "Lock";
			this.Blo.UseVisualStyleBackColor = true;
			//
			//BSaveLO
			//
			this.BSaveLO.Location = new System.Drawing.Point(416, 525);
			this.BSaveLO.Name = "BSaveLO";
			this.BSaveLO.Size = new System.Drawing.Size(75, 23);
			this.BSaveLO.TabIndex = 2;
			this.BSaveLO.Text = "Save";
			this.BSaveLO.UseVisualStyleBackColor = true;
			//
			//Bulo
			//
			this.Bulo.Location = new System.Drawing.Point(416, 487);
			this.Bulo.Name = "Bulo";
			this.Bulo.Size = new System.Drawing.Size(75, 23);
			this.Bulo.TabIndex = 3;
			this.Bulo.Text = "Unlock";
			this.Bulo.UseVisualStyleBackColor = true;
			//
			//Lockout
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(516, 548);
			this.Controls.Add(this.Bulo);
			this.Controls.Add(this.BSaveLO);
			this.Controls.Add(this.Blo);
			this.Controls.Add(this.fmp24list);
			this.Name = "Lockout";
			this.Text = "Scanner SDR";
			this.ResumeLayout(false);

		}
		internal virtual System.Windows.Forms.ListBox fmp24list
		{
			get
			{
				return _fmp24list;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_fmp24list = value;
			}
		}
		[AccessedThroughProperty("fmp24list")]
		private System.Windows.Forms.ListBox _fmp24list;
		internal virtual System.Windows.Forms.Button Blo
		{
			get
			{
				return _Blo;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Detaching from the old button before attaching to the new one keeps exactly one
				// click handler per button when the control is reassigned.
				EventHandler handler = Button1_Click;
				if (_Blo != null)
				{
					_Blo.Click -= handler;
				}
				_Blo = value;
				if (_Blo != null)
				{
					_Blo.Click += handler;
				}
			}
		}
		[AccessedThroughProperty("Blo")]
		private System.Windows.Forms.Button _Blo;
		internal virtual System.Windows.Forms.Button BSaveLO
		{
			get
			{
				return _BSaveLO;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = Button2_Click;
				if (_BSaveLO != null)
				{
					_BSaveLO.Click -= handler;
				}
				_BSaveLO = value;
				if (_BSaveLO != null)
				{
					_BSaveLO.Click += handler;
				}
			}
		}
		[AccessedThroughProperty("BSaveLO")]
		private System.Windows.Forms.Button _BSaveLO;
		internal virtual System.Windows.Forms.SaveFileDialog SaveFilelo
		{
			get
			{
				return _SaveFilelo;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_SaveFilelo = value;
			}
		}
		[AccessedThroughProperty("SaveFilelo")]
		private System.Windows.Forms.SaveFileDialog _SaveFilelo;
		internal virtual System.Windows.Forms.Button Bulo
		{
			get
			{
				return _Bulo;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = Bulo_Click;
				if (_Bulo != null)
				{
					_Bulo.Click -= handler;
				}
				_Bulo = value;
				if (_Bulo != null)
				{
					_Bulo.Click += handler;
				}
			}
		}
		[AccessedThroughProperty("Bulo")]
		private System.Windows.Forms.Button _Bulo;
		private void Lockout_Load(object sender, EventArgs e)
		{
			// Each line of the file becomes one list entry, in file order, so the settings path
			// must name a readable file by the time the form loads.
			string[] fmp24items = File.ReadAllLines(Convert.ToString(MySettingsProperty.Settings.fmp24path));
			fmp24list.Items.AddRange(fmp24items);
			fmp24list.Refresh();
			// Clearing the selection after loading leaves no entry pre-selected, so Lock and
			// Unlock do nothing until the user picks one.
			fmp24list.SelectedItem = null;

		}

		private void lockoutfreq()
		{

		}

		private void Button1_Click(object sender, EventArgs e)
		{
			int selectedindex;
			string selstr = "";
			selstr = Convert.ToString(fmp24list.SelectedItem);
			// The marker is prepended to the selected text as it stands, so an entry "X" becomes
			// "'*X".
			selstr = (("'*") + Convert.ToString(fmp24list.SelectedItem));

			selectedindex = fmp24list.SelectedIndex;
			// With nothing selected SelectedIndex is -1, so the handler returns before touching
			// the list.
			if (selectedindex < 0)
				return;
			// Replacing by index keeps the entry in its position, so saving preserves the original
			// line order.
			fmp24list.Items[selectedindex] = selstr;
			fmp24list.SelectedItem = null;
			fmp24list.Refresh();
		}

		private void Button2_Click(object sender, EventArgs e)
		{
			StringBuilder sb = new StringBuilder();

			// AppendLine ends every entry, including the last, with a line break, so entries "A"
			// and "B" are written as "A", break, "B", break.
			foreach (object item in fmp24list.Items)
			{
				sb.AppendLine(Convert.ToString(item));
			}

			SaveFilelo.InitialDirectory = "c:\\";
			SaveFilelo.FileName = "FMP24.scanlist";
			// Cancel leaves the list unsaved. Any other result writes to the chosen path and
			// replaces the contents of an existing file there.
			if (SaveFilelo.ShowDialog() == DialogResult.Cancel)
				return;
			File.WriteAllText(SaveFilelo.FileName, sb.ToString());

		}

		private void Bulo_Click(object sender, EventArgs e)
		{
			int selectedindex;
			string selstr = "";
			selstr = Convert.ToString(fmp24list.SelectedItem);

			// Removes the two-character lock prefix when present; entries that were never
			// locked stay as they are. Strings.Mid is 1-based: "'*146.52" gives "146.52". An empty or
			// null selection gives an empty string, and the negative-index check below stops it
			// being written.
			if (selstr.StartsWith("'*"))
				selstr = Strings.Mid(Convert.ToString(fmp24list.SelectedItem), 3, Strings.Len(selstr));

			selectedindex = fmp24list.SelectedIndex;
			if (selectedindex < 0)
				return;
			// As with Lock, the change is made in memory only, and Save must be clicked to write
			// it.
			fmp24list.Items[selectedindex] = selstr;
			fmp24list.SelectedItem = null;
			fmp24list.Refresh();
		}
	}
}
