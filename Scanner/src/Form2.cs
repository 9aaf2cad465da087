/*
 * Lets a user build a new scanlist text file by picking lines from an existing one. On load the
 * left list box is filled with every line of the file whose path is held in the fmp24path setting,
 * and the "..." button replaces that content with the lines of a file picked in an open dialog.
 * ADD copies selected left-hand lines to the right list, while Remove and Button4 each take one
 * selected line out of one side. Save writes the right list, one entry per line, to a file chosen
 * in a save dialog. The two list boxes are the only shared state, and nothing reaches disk until
 * Save completes.
 */
using System.Diagnostics;
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;
using Scanner.My;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;

namespace Scanner
{
    [DesignerGenerated()]
    public partial class Form2 : Form
    {
        /// <summary>
        /// Disposes the designer container when it exists, and the finally block makes sure the
        /// base form still releases its handle and child controls even if that throws.
        /// </summary>
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Builds and lays out every control between SuspendLayout and ResumeLayout so the layout
        /// runs once at the end. Each control is assigned through its property, and the property
        /// setters below are what attach the Click and SelectedIndexChanged handlers. Both list
        /// boxes use MultiExtended, so Shift and Ctrl clicks can select several lines at once.
        /// </summary>
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            scanlistlistitems = new ListBox();
            newscanlistitems = new ListBox();
            savecustom_file = new SaveFileDialog();
            Addscanlist = new Button();
            Button2 = new Button();
            Button1 = new Button();
            L1 = new Label();
            L2 = new Label();
            Label3 = new Label();
            Label1 = new Label();
            Label2 = new Label();
            Label4 = new Label();
            TextBox1 = new TextBox();
            openfmp24file = new Button();
            Openscanlist_custom = new OpenFileDialog();
            Button3 = new Button();
            Button4 = new Button();
            SuspendLayout();
            // 
            // scanlistlistitems
            // 
            scanlistlistitems.FormattingEnabled = true;
            scanlistlistitems.HorizontalScrollbar = true;
            scanlistlistitems.Location = new Point(12, 44);
            scanlistlistitems.Name = "scanlistlistitems";
            scanlistlistitems.ScrollAlwaysVisible = true;
            scanlistlistitems.SelectionMode = SelectionMode.MultiExtended;
            scanlistlistitems.Size = new Size(378, 329);
            scanlistlistitems.TabIndex = 0;
            // 
            // newscanlistitems
            // 
            newscanlistitems.FormattingEnabled = true;
            newscanlistitems.HorizontalScrollbar = true;
            newscanlistitems.Location = new Point(458, 44);
            newscanlistitems.Name = "newscanlistitems";
            newscanlistitems.ScrollAlwaysVisible = true;
            newscanlistitems.SelectionMode = SelectionMode.MultiExtended;
            newscanlistitems.Size = new Size(362, 329);
            newscanlistitems.TabIndex = 1;
            // 
            // savecustom_file
            // 
            savecustom_file.AddExtension = false;
            savecustom_file.CreatePrompt = true;
            savecustom_file.InitialDirectory = @"c:\";
            savecustom_file.Title = "Open";
            // 
            // Addscanlist
            // 
            Addscanlist.Location = new Point(396, 196);
            Addscanlist.Name = "Addscanlist";
            Addscanlist.Size = new Size(56, 23);
            Addscanlist.TabIndex = 2;
            Addscanlist.Text = "ADD ->>";
            Addscanlist.UseVisualStyleBackColor = true;
            // 
            // Button2
            // 
            Button2.Location = new Point(458, 375);
            Button2.Name = "Button2";
            Button2.Size = new Size(66, 23);
            Button2.TabIndex = 3;
            Button2.Text = "Remove";
            Button2.UseVisualStyleBackColor = true;
            // 
            // Button1
            // 
            Button1.Location = new Point(756, 375);
            Button1.Name = "Button1";
            Button1.Size = new Size(66, 23);
            Button1.TabIndex = 4;
            Button1.Text = "Save";
            Button1.UseVisualStyleBackColor = true;
            // 
            // L1
            // 
            L1.AutoSize = true;
            L1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            L1.Location = new Point(71, 1);
            L1.Name = "L1";
            L1.Size = new Size(647, 13);
            L1.TabIndex = 5;
            L1.Text = "Select item(s) and move to the right side to create a new FMP24 scanlist file. This does change your original file.";
            // 
            // L2
            // 
            L2.AutoSize = true;
            L2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            L2.Location = new Point(71, 477);
            L2.Name = "L2";
            L2.Size = new Size(647, 13);
            L2.TabIndex = 6;
            L2.Text = "Select item(s) and move to the right side to create a new FMP24 scanlist file. This does change your original file.";
            // 
            // Label3
            // 
            Label3.AutoSize = true;
            Label3.Location = new Point(557, 379);
            Label3.Name = "Label3";
            Label3.Size = new Size(175, 13);
            Label3.TabIndex = 7;
            Label3.Text = "Removes item from this section only";
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new Point(117, 27);
            Label1.Name = "Label1";
            Label1.Size = new Size(141, 13);
            Label1.TabIndex = 8;
            Label1.Text = "FMP24 Scanlist Backup FIle";
            // 
            // Label2
            // 
            Label2.AutoSize = true;
            Label2.Location = new Point(528, 27);
            Label2.Name = "Label2";
            Label2.Size = new Size(81, 13);
            Label2.TabIndex = 9;
            Label2.Text = "FMP24 Scanlist";
            // 
            // Label4
            // 
            Label4.AutoSize = true;
            Label4.Location = new Point(8, 379);
            Label4.Name = "Label4";
            Label4.Size = new Size(95, 13);
            Label4.TabIndex = 10;
            Label4.Text = "Open Scanlist File:";
            // 
            // TextBox1
            // 
            TextBox1.Location = new Point(101, 376);
            TextBox1.Name = "TextBox1";
            TextBox1.Size = new Size(288, 20);
            TextBox1.TabIndex = 11;
            // 
            // openfmp24file
            // 
            openfmp24file.Location = new Point(367, 376);
            openfmp24file.Name = "openfmp24file";
            openfmp24file.Size = new Size(23, 19);
            openfmp24file.TabIndex = 12;
            openfmp24file.Text = "...";
            openfmp24file.UseVisualStyleBackColor = true;
            // 
            // Openscanlist_custom
            // 
            Openscanlist_custom.FileName = "OpenFileDialog1";
            // 
            // Button3
            // 
            Button3.Location = new Point(754, 466);
            Button3.Name = "Button3";
            Button3.Size = new Size(66, 23);
            Button3.TabIndex = 13;
            Button3.Text = "Close";
            Button3.UseVisualStyleBackColor = true;
            // 
            // Button4
            // 
            Button4.Location = new Point(315, 402);
            Button4.Name = "Button4";
            Button4.Size = new Size(75, 23);
            Button4.TabIndex = 14;
            Button4.Text = "Button4";
            Button4.UseVisualStyleBackColor = true;
            // 
            // Form2
            // 
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(832, 492);
            Controls.Add(Button4);
            Controls.Add(Button3);
            Controls.Add(openfmp24file);
            Controls.Add(TextBox1);
            Controls.Add(Label4);
            Controls.Add(Label2);
            Controls.Add(Label1);
            Controls.Add(Button2);
            Controls.Add(Label3);
            Controls.Add(L2);
            Controls.Add(L1);
            Controls.Add(Button1);
            Controls.Add(Addscanlist);
            Controls.Add(newscanlistitems);
            Controls.Add(scanlistlistitems);
            Name = "Form2";
            Text = "Custom FMP24 Scanlist";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Backing field for the list box shown on the left, which holds the lines of the source
        /// scanlist.
        /// </summary>
        private ListBox _scanlistlistitems;

        /// <summary>
        /// The setter moves the SelectedIndexChanged handler from the old list box to the new one,
        /// so replacing the control never leaves two subscriptions. The Synchronized attribute
        /// makes each set take a lock on the form instance.
        /// </summary>
        internal virtual ListBox scanlistlistitems
        {
            get
            {
                return _scanlistlistitems;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A new delegate for the same method and target compares equal to the one added
                // earlier, which is why the -= below can remove the earlier subscription.
                EventHandler value_SelectedIndexChanged = new EventHandler(scanlistlistitems_SelectedIndexChanged);
                if (_scanlistlistitems is object)
                {
                    _scanlistlistitems.SelectedIndexChanged -= value_SelectedIndexChanged;
                }

                // The old control is unhooked before the field changes and the new one is hooked
                // afterwards; assigning null just unhooks.
                _scanlistlistitems = value;
                if (_scanlistlistitems is object)
                {
                    _scanlistlistitems.SelectedIndexChanged += value_SelectedIndexChanged;
                }
            }
        }

        private ListBox _newscanlistitems;

        internal virtual ListBox newscanlistitems
        {
            get
            {
                return _newscanlistitems;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value_SelectedIndexChanged = new EventHandler(newscanlistitems_SelectedIndexChanged);
                if (_newscanlistitems is object)
                {
                    _newscanlistitems.SelectedIndexChanged -= value_SelectedIndexChanged;
                }

                _newscanlistitems = value;
                if (_newscanlistitems is object)
                {
                    _newscanlistitems.SelectedIndexChanged += value_SelectedIndexChanged;
                }
            }
        }

        private SaveFileDialog _savecustom_file;

        internal virtual SaveFileDialog savecustom_file
        {
            get
            {
                return _savecustom_file;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _savecustom_file = value;
            }
        }

        private Button _Addscanlist;

        internal virtual Button Addscanlist
        {
            get
            {
                return _Addscanlist;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value_Click = new EventHandler(Addscanlist_Click);
                if (_Addscanlist is object)
                {
                    _Addscanlist.Click -= value_Click;
                }

                _Addscanlist = value;
                if (_Addscanlist is object)
                {
                    _Addscanlist.Click += value_Click;
                }
            }
        }

        private Button _Button2;

        internal virtual Button Button2
        {
            get
            {
                return _Button2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value_Click = new EventHandler(Button2_Click);
                if (_Button2 is object)
                {
                    _Button2.Click -= value_Click;
                }

                _Button2 = value;
                if (_Button2 is object)
                {
                    _Button2.Click += value_Click;
                }
            }
        }

        private Button _Button1;

        internal virtual Button Button1
        {
            get
            {
                return _Button1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value_Click = new EventHandler(Button1_Click);
                if (_Button1 is object)
                {
                    _Button1.Click -= value_Click;
                }

                _Button1 = value;
                if (_Button1 is object)
                {
                    _Button1.Click += value_Click;
                }
            }
        }

        private Label _L1;

        internal virtual Label L1
        {
            get
            {
                return _L1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _L1 = value;
            }
        }

        private Label _L2;

        internal virtual Label L2
        {
            get
            {
                return _L2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _L2 = value;
            }
        }

        private Label _Label3;

        internal virtual Label Label3
        {
            get
            {
                return _Label3;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label3 = value;
            }
        }

        private Label _Label1;

        internal virtual Label Label1
        {
            get
            {
                return _Label1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        private Label _Label2;

        internal virtual Label Label2
        {
            get
            {
                return _Label2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }

        private Label _Label4;

        internal virtual Label Label4
        {
            get
            {
                return _Label4;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label4 = value;
            }
        }

        private TextBox _TextBox1;

        internal virtual TextBox TextBox1
        {
            get
            {
                return _TextBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox1 = value;
            }
        }

        private Button _openfmp24file;

        internal virtual Button openfmp24file
        {
            get
            {
                return _openfmp24file;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The "..." button is wired to Button3_Click, the method that loads a source file.
                // The Close button uses Button3_Click_1 instead.
                EventHandler value_Click = new EventHandler(Button3_Click);
                if (_openfmp24file is object)
                {
                    _openfmp24file.Click -= value_Click;
                }

                _openfmp24file = value;
                if (_openfmp24file is object)
                {
                    _openfmp24file.Click += value_Click;
                }
            }
        }

        private OpenFileDialog _Openscanlist_custom;

        internal virtual OpenFileDialog Openscanlist_custom
        {
            get
            {
                return _Openscanlist_custom;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Openscanlist_custom = value;
            }
        }

        private Button _Button3;

        internal virtual Button Button3
        {
            get
            {
                return _Button3;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value_Click = new EventHandler(Button3_Click_1);
                if (_Button3 is object)
                {
                    _Button3.Click -= value_Click;
                }

                _Button3 = value;
                if (_Button3 is object)
                {
                    _Button3.Click += value_Click;
                }
            }
        }

        private Button _Button4;

        internal virtual Button Button4
        {
            get
            {
                return _Button4;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value_Click = new EventHandler(Button4_Click_1);
                if (_Button4 is object)
                {
                    _Button4.Click -= value_Click;
                }

                _Button4 = value;
                if (_Button4 is object)
                {
                    _Button4.Click += value_Click;
                }
            }
        }

        /// <summary>
        /// Load is subscribed before the controls exist, but it only fires when the form is first
        /// shown, and by then InitializeComponent has run.
        /// </summary>
        public Form2()
        {
            Load += new EventHandler(Form2_Load);
            InitializeComponent();
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            string[] backupscanlist5;
            // ReadAllLines splits the file on line breaks, so each line becomes one list entry. A
            // missing or unreadable path throws, and the form's load fails.
            backupscanlist5 = File.ReadAllLines(Conversions.ToString(My.MySettingsProperty.Settings.fmp24path));
            scanlistlistitems.Items.AddRange(backupscanlist5);
            newscanlistitems.Refresh();
            // Clears any selection so nothing starts out ready to be added.
            scanlistlistitems.SelectedItem = null;
        }

        private void Addscanlist_Click(object sender, EventArgs e)
        {
            // Items are copied, not moved: they stay in the left list, and pressing ADD twice adds
            // them to the right list twice. With lines "A", "B" and "C" in the left list and A and
            // C selected, the right list gains "A" then "C", in list order.
            foreach (object item in scanlistlistitems.SelectedItems)
                newscanlistitems.Items.Add(Conversions.ToString(item));
            newscanlistitems.Refresh();
            // Clears the left selection so the next ADD starts from a fresh selection.
            scanlistlistitems.SelectedItem = null;
            scanlistlistitems.Refresh();
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            // Only one item goes, even when several are selected: SelectedItem is the first
            // selected entry. Remove matches by value, so if two identical lines exist, the
            // earlier one is removed.
            newscanlistitems.Items.Remove(newscanlistitems.SelectedItem);
            newscanlistitems.Refresh();
            scanlistlistitems.SelectedItem = null;
            scanlistlistitems.Refresh();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // Collects the right-hand list as text, one entry per line in display order.
            // AppendLine also ends the last entry with a line break, and an empty list gives an
            // empty string.
            var _WithEndSub3 = new System.Text.StringBuilder();
            foreach (var newscanlists in newscanlistitems.Items)
                _WithEndSub3.AppendLine(Conversions.ToString(newscanlists));
            savecustom_file.InitialDirectory = @"c:\";
            // The proposed file name is reset on every save. AddExtension is false, so the name is
            // used exactly as typed, and CreatePrompt asks before creating a file that does not
            // exist yet.
            savecustom_file.FileName = "FMP24old.scanlist";
            // Cancelling leaves disk untouched. Any other result writes the file, replacing its
            // contents if it already exists.
            if (savecustom_file.ShowDialog() == DialogResult.Cancel)
                return;
            File.WriteAllText(savecustom_file.FileName, _WithEndSub3.ToString());
        }

        private void Button3_Click(object sender, EventArgs e)
        {
            Openscanlist_custom.InitialDirectory = @"c:\";
            Openscanlist_custom.FileName = "FMP24.*";
            // The left list is emptied before the dialog opens, so cancelling leaves it empty
            // rather than keeping the previous lines.
            scanlistlistitems.Items.Clear();
            // The preset name "FMP24.*" appears in the file name box when the dialog opens.
            if (Openscanlist_custom.ShowDialog() == DialogResult.Cancel)
                return;
            string[] backupscanlist3;
            // Lines are appended to the now-empty left list. The right list is kept, so lines from
            // several source files can be combined before saving.
            backupscanlist3 = File.ReadAllLines(Conversions.ToString(Openscanlist_custom.FileName));
            scanlistlistitems.Items.AddRange(backupscanlist3);
            newscanlistitems.Refresh();
            scanlistlistitems.SelectedItem = null;
        }

        private void TextBox3_TextChanged(object sender, EventArgs e)
        {
        }

        private void Button4_Click(object sender, EventArgs e)
        {
            My.MyProject.Forms.Form3.Show();
        }

        private void Button3_Click_1(object sender, EventArgs e)
        {
            // Disposing the form closes its window and runs the Dispose override above.
            Dispose();
        }

        private void Button4_Click_1(object sender, EventArgs e)
        {
            // Removes the first selected left-hand line from the list only; the source file on
            // disk is not touched. Like Remove on the right side, it matches by value, so with
            // duplicate lines the earliest equal entry goes.
            scanlistlistitems.Items.Remove(scanlistlistitems.SelectedItem);
            scanlistlistitems.Refresh();
            scanlistlistitems.SelectedItem = null;
            scanlistlistitems.Refresh();
        }

        private void newscanlistitems_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void scanlistlistitems_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
