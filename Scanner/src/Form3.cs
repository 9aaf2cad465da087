/*
 * Builds a radio scan list as tab-separated text lines held in a list box. The user types a
 * frequency, mode, delay and info text into the lower panel, and Add joins them into one line
 * appended to the list. Lines can also be loaded from a file, appended after whatever is already
 * listed, then removed one at a time, sorted, and saved one per line. The list box Items
 * collection is the only store of entries, and every handler reads or changes it directly. Click
 * handlers are attached in the control property setters, so InitializeComponent must assign each
 * control through its property for its clicks to reach a handler.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Scanner
{
    /// <summary>
    /// Designer-style form whose controls are created in InitializeComponent and exposed as
    /// internal virtual properties over private backing fields.
    /// </summary>
    [DesignerGenerated()]
    public class Form3 : System.Windows.Forms.Form
    {
        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The Load handler is attached before InitializeComponent builds the controls. This works
        /// because Load only fires when the form is first shown, by which time customscanlist
        /// exists.
        /// </summary>
        public Form3()
        {
            Load += new System.EventHandler(Form3_Load);
            // This call is required by the designer.
            InitializeComponent();
        }

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base.Dispose still runs even if disposing the component
            // container throws.
            try
            {
                // components only tracks non-control designer components. Controls placed in
                // Controls are disposed by the base Form, so a null container is simply skipped.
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

        // Required by the Windows Form Designer
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            Title = new Label();
            Pbottom = new Panel();
            midelay = new TextBox();
            mimode = new TextBox();
            lmanual = new Label();
            close3 = new Button();
            lmode1 = new Label();
            lfreqid = new Label();
            ldelay = new Label();
            lmode = new Label();
            lfrequency = new Label();
            addnew = new Button();
            miinfo = new TextBox();
            mifreq = new TextBox();
            ptop = new Panel();
            Bsort = new Button();
            bsave = new Button();
            ofile = new Button();
            ofilepath = new TextBox();
            lopenfile = new Label();
            bremove = new Button();
            bedit = new Button();
            bnew = new Button();
            customscanlist = new ListBox();
            OpenFile1 = new OpenFileDialog();
            SaveFile1 = new SaveFileDialog();
            Pbottom.SuspendLayout();
            ptop.SuspendLayout();
            this.SuspendLayout();
            //
            // Title
            //
            Title.AutoSize = true;
            Title.FlatStyle = FlatStyle.System;
            Title.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            Title.Location = new System.Drawing.Point(194, 4);
            Title.Name = "Title";
            Title.Size = new System.Drawing.Size(221, 13);
            Title.TabIndex = 27;
            Title.Text = "Scanner-SDR FMP24 Scanlist Creator";
            Title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // Pbottom
            //
            Pbottom.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Pbottom.BorderStyle = BorderStyle.FixedSingle;
            Pbottom.Controls.Add(midelay);
            Pbottom.Controls.Add(mimode);
            Pbottom.Controls.Add(lmanual);
            Pbottom.Controls.Add(close3);
            Pbottom.Controls.Add(lmode1);
            Pbottom.Controls.Add(lfreqid);
            Pbottom.Controls.Add(ldelay);
            Pbottom.Controls.Add(lmode);
            Pbottom.Controls.Add(lfrequency);
            Pbottom.Controls.Add(addnew);
            Pbottom.Controls.Add(miinfo);
            Pbottom.Controls.Add(mifreq);
            Pbottom.Location = new System.Drawing.Point(12, 314);
            Pbottom.Name = "Pbottom";
            Pbottom.Size = new System.Drawing.Size(578, 123);
            Pbottom.TabIndex = 0;
            //
            // midelay
            //
            midelay.BorderStyle = BorderStyle.FixedSingle;
            midelay.Location = new System.Drawing.Point(271, 29);
            midelay.Name = "midelay";
            midelay.Size = new System.Drawing.Size(53, 20);
            midelay.TabIndex = 2;
            //
            // mimode
            //
            mimode.BorderStyle = BorderStyle.FixedSingle;
            mimode.Location = new System.Drawing.Point(117, 29);
            mimode.Name = "mimode";
            mimode.Size = new System.Drawing.Size(109, 20);
            mimode.TabIndex = 1;
            //
            // lmanual
            //
            lmanual.AutoSize = true;
            lmanual.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            lmanual.Location = new System.Drawing.Point(10, 2);
            lmanual.Name = "lmanual";
            lmanual.Size = new System.Drawing.Size(84, 13);
            lmanual.TabIndex = 47;
            lmanual.Text = "Manual input ";
            //
            // close3
            //
            close3.Location = new System.Drawing.Point(494, 91);
            close3.Name = "close3";
            close3.Size = new System.Drawing.Size(75, 23);
            close3.TabIndex = 5;
            close3.Text = "Close";
            close3.UseVisualStyleBackColor = true;
            //
            // lmode1
            //
            lmode1.AutoSize = true;
            lmode1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            lmode1.Location = new System.Drawing.Point(122, 65);
            lmode1.Name = "lmode1";
            lmode1.Size = new System.Drawing.Size(116, 13);
            lmode1.TabIndex = 45;
            lmode1.Text = "(FM,P25,DMR, etc)";
            //
            // lfreqid
            //
            lfreqid.AutoSize = true;
            lfreqid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            lfreqid.Location = new System.Drawing.Point(393, 52);
            lfreqid.Name = "lfreqid";
            lfreqid.Size = new System.Drawing.Size(119, 13);
            lfreqid.TabIndex = 44;
            lfreqid.Text = "Frequency Name ID";
            //
            // ldelay
            //
            ldelay.AutoSize = true;
            ldelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            ldelay.Location = new System.Drawing.Point(225, 32);
            ldelay.Name = "ldelay";
            ldelay.Size = new System.Drawing.Size(46, 13);
            ldelay.TabIndex = 43;
            ldelay.Text = "Delay=";
            //
            // lmode
            //
            lmode.AutoSize = true;
            lmode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            lmode.Location = new System.Drawing.Point(151, 52);
            lmode.Name = "lmode";
            lmode.Size = new System.Drawing.Size(42, 13);
            lmode.TabIndex = 42;
            lmode.Text = "Mode ";
            //
            // lfrequency
            //
            lfrequency.AutoSize = true;
            lfrequency.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            lfrequency.Location = new System.Drawing.Point(38, 52);
            lfrequency.Name = "lfrequency";
            lfrequency.Size = new System.Drawing.Size(66, 13);
            lfrequency.TabIndex = 41;
            lfrequency.Text = "Frequency";
            //
            // addnew
            //
            addnew.Location = new System.Drawing.Point(415, 91);
            addnew.Name = "addnew";
            addnew.Size = new System.Drawing.Size(78, 23);
            addnew.TabIndex = 4;
            addnew.Text = "Add";
            addnew.UseVisualStyleBackColor = true;
            //
            // miinfo
            //
            miinfo.BorderStyle = BorderStyle.FixedSingle;
            miinfo.Location = new System.Drawing.Point(326, 29);
            miinfo.Name = "miinfo";
            miinfo.Size = new System.Drawing.Size(239, 20);
            miinfo.TabIndex = 3;
            //
            // mifreq
            //
            mifreq.BorderStyle = BorderStyle.FixedSingle;
            mifreq.Location = new System.Drawing.Point(13, 29);
            mifreq.Name = "mifreq";
            mifreq.Size = new System.Drawing.Size(100, 20);
            mifreq.TabIndex = 0;
            mifreq.WordWrap = false;
            //
            // ptop
            //
            ptop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ptop.BorderStyle = BorderStyle.FixedSingle;
            ptop.Controls.Add(Bsort);
            ptop.Controls.Add(bsave);
            ptop.Controls.Add(ofile);
            ptop.Controls.Add(ofilepath);
            ptop.Controls.Add(lopenfile);
            ptop.Controls.Add(bremove);
            ptop.Controls.Add(bedit);
            ptop.Controls.Add(bnew);
            ptop.Controls.Add(customscanlist);
            ptop.Location = new System.Drawing.Point(12, 22);
            ptop.Name = "ptop";
            ptop.Size = new System.Drawing.Size(578, 286);
            ptop.TabIndex = 2;
            //
            // Bsort
            //
            Bsort.Location = new System.Drawing.Point(504, 97);
            Bsort.Name = "Bsort";
            Bsort.Size = new System.Drawing.Size(65, 23);
            Bsort.TabIndex = 40;
            Bsort.Text = "Sort";
            Bsort.UseVisualStyleBackColor = true;
            //
            // bsave
            //
            bsave.Location = new System.Drawing.Point(510, 225);
            bsave.Name = "bsave";
            bsave.Size = new System.Drawing.Size(59, 23);
            bsave.TabIndex = 4;
            bsave.Text = "Save";
            bsave.UseVisualStyleBackColor = true;
            //
            // ofile
            //
            ofile.Location = new System.Drawing.Point(481, 258);
            ofile.Name = "ofile";
            ofile.Size = new System.Drawing.Size(21, 20);
            ofile.TabIndex = 6;
            ofile.Text = "...";
            ofile.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            ofile.UseVisualStyleBackColor = true;
            //
            // ofilepath
            //
            ofilepath.Location = new System.Drawing.Point(182, 259);
            ofilepath.Name = "ofilepath";
            ofilepath.Size = new System.Drawing.Size(320, 20);
            ofilepath.TabIndex = 5;
            //
            // lopenfile
            //
            lopenfile.AutoSize = true;
            lopenfile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            lopenfile.Location = new System.Drawing.Point(5, 262);
            lopenfile.Name = "lopenfile";
            lopenfile.Size = new System.Drawing.Size(178, 13);
            lopenfile.TabIndex = 39;
            lopenfile.Text = "Open existing FMP24 scanlist ";
            //
            // bremove
            //
            bremove.Location = new System.Drawing.Point(508, 68);
            bremove.Name = "bremove";
            bremove.Size = new System.Drawing.Size(59, 23);
            bremove.TabIndex = 3;
            bremove.Text = "Remove";
            bremove.UseVisualStyleBackColor = true;
            //
            // bedit
            //
            bedit.Location = new System.Drawing.Point(510, 39);
            bedit.Name = "bedit";
            bedit.Size = new System.Drawing.Size(59, 23);
            bedit.TabIndex = 2;
            bedit.Text = "Edit";
            bedit.UseVisualStyleBackColor = true;
            //
            // bnew
            //
            bnew.Location = new System.Drawing.Point(508, 10);
            bnew.Name = "bnew";
            bnew.Size = new System.Drawing.Size(59, 23);
            bnew.TabIndex = 1;
            bnew.Text = "New";
            bnew.UseVisualStyleBackColor = true;
            //
            // customscanlist
            //
            customscanlist.FormattingEnabled = true;
            customscanlist.HorizontalScrollbar = true;
            customscanlist.Location = new System.Drawing.Point(51, 10);
            customscanlist.Name = "customscanlist";
            customscanlist.Size = new System.Drawing.Size(451, 238);
            customscanlist.TabIndex = 0;
            //
            // OpenFile1
            //
            OpenFile1.FileName = "OpenFileDialog1";
            //
            // Form3
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(602, 442);
            this.Controls.Add(ptop);
            this.Controls.Add(Pbottom);
            this.Controls.Add(Title);
            Name = "Form3";
            this.Text = "Scanlist Creator";
            TopMost = true;
            Pbottom.ResumeLayout(false);
            Pbottom.PerformLayout();
            ptop.ResumeLayout(false);
            ptop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Each control uses the same pattern: a private field plus a property. For controls with
        /// no event wiring, the setter only stores the value.
        /// </summary>
        private Label _Title;

        internal virtual Label Title
        {
            get
            {
                return _Title;
            }

            // Synchronized makes the setter hold a lock on the form instance for the duration of
            // the assignment.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Title = value;
            }
        }

        private Panel _Pbottom;

        internal virtual Panel Pbottom
        {
            get
            {
                return _Pbottom;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Pbottom = value;
            }
        }

        private Label _lmanual;

        internal virtual Label lmanual
        {
            get
            {
                return _lmanual;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lmanual = value;
            }
        }

        private Button _close3;

        internal virtual Button close3
        {
            get
            {
                return _close3;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A fresh delegate is built on every set. Removing it from the old button still
                // works because delegates compare equal when they have the same target and method.
                // The handler therefore moves from the old button to the new one, and assigning
                // null just detaches it.
                System.EventHandler _close3_ClickEventHandler = new System.EventHandler(close3_Click);
                if (_close3 != null)
                {
                    _close3.Click -= _close3_ClickEventHandler;
                }

                _close3 = value;
                if (_close3 != null)
                {
                    _close3.Click += _close3_ClickEventHandler;
                }
            }
        }

        private Label _lmode1;

        internal virtual Label lmode1
        {
            get
            {
                return _lmode1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lmode1 = value;
            }
        }

        private Label _lfreqid;

        internal virtual Label lfreqid
        {
            get
            {
                return _lfreqid;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lfreqid = value;
            }
        }

        private Label _ldelay;

        internal virtual Label ldelay
        {
            get
            {
                return _ldelay;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ldelay = value;
            }
        }

        private Label _lmode;

        internal virtual Label lmode
        {
            get
            {
                return _lmode;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lmode = value;
            }
        }

        private Label _lfrequency;

        internal virtual Label lfrequency
        {
            get
            {
                return _lfrequency;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lfrequency = value;
            }
        }

        private Button _addnew;

        internal virtual Button addnew
        {
            get
            {
                return _addnew;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The Add button is wired to Button1_Click_1, which is the variant that writes the
                // Delay= label into the line.
                System.EventHandler _addnew_ClickEventHandler = new System.EventHandler(Button1_Click_1);
                if (_addnew != null)
                {
                    _addnew.Click -= _addnew_ClickEventHandler;
                }

                _addnew = value;
                if (_addnew != null)
                {
                    _addnew.Click += _addnew_ClickEventHandler;
                }
            }
        }

        private TextBox _miinfo;

        internal virtual TextBox miinfo
        {
            get
            {
                return _miinfo;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _miinfo = value;
            }
        }

        private TextBox _midelay;

        internal virtual TextBox midelay
        {
            get
            {
                return _midelay;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _midelay = value;
            }
        }

        private TextBox _mimode;

        internal virtual TextBox mimode
        {
            get
            {
                return _mimode;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _mimode = value;
            }
        }

        private TextBox _mifreq;

        internal virtual TextBox mifreq
        {
            get
            {
                return _mifreq;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _mifreq = value;
            }
        }

        private Panel _ptop;

        internal virtual Panel ptop
        {
            get
            {
                return _ptop;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ptop = value;
            }
        }

        private Label _lopenfile;

        internal virtual Label lopenfile
        {
            get
            {
                return _lopenfile;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lopenfile = value;
            }
        }

        private Button _bremove;

        internal virtual Button bremove
        {
            get
            {
                return _bremove;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The same detach-then-attach pattern as close3, so the Remove handler follows
                // whichever button is assigned.
                System.EventHandler _bremove_ClickEventHandler = new System.EventHandler(bremove_Click);
                if (_bremove != null)
                {
                    _bremove.Click -= _bremove_ClickEventHandler;
                }

                _bremove = value;
                if (_bremove != null)
                {
                    _bremove.Click += _bremove_ClickEventHandler;
                }
            }
        }

        private Button _bedit;

        internal virtual Button bedit
        {
            get
            {
                return _bedit;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _bedit = value;
            }
        }

        private Button _bnew;

        internal virtual Button bnew
        {
            get
            {
                return _bnew;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _bnew = value;
            }
        }

        private ListBox _customscanlist;

        internal virtual ListBox customscanlist
        {
            get
            {
                return _customscanlist;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _customscanlist = value;
            }
        }

        private TextBox _ofilepath;

        internal virtual TextBox ofilepath
        {
            get
            {
                return _ofilepath;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ofilepath = value;
            }
        }

        private Button _ofile;

        internal virtual Button ofile
        {
            get
            {
                return _ofile;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Assigning the "..." button here is what connects it to the file-loading handler.
                System.EventHandler _ofile_ClickEventHandler = new System.EventHandler(ofile_Click);
                if (_ofile != null)
                {
                    _ofile.Click -= _ofile_ClickEventHandler;
                }

                _ofile = value;
                if (_ofile != null)
                {
                    _ofile.Click += _ofile_ClickEventHandler;
                }
            }
        }

        private OpenFileDialog _OpenFile1;

        internal virtual OpenFileDialog OpenFile1
        {
            get
            {
                return _OpenFile1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _OpenFile1 = value;
            }
        }

        private SaveFileDialog _SaveFile1;

        internal virtual SaveFileDialog SaveFile1
        {
            get
            {
                return _SaveFile1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _SaveFile1 = value;
            }
        }

        private Button _bsave;

        internal virtual Button bsave
        {
            get
            {
                return _bsave;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The Save button gets its handler only through this setter.
                System.EventHandler _bsave_ClickEventHandler = new System.EventHandler(bsave_Click);
                if (_bsave != null)
                {
                    _bsave.Click -= _bsave_ClickEventHandler;
                }

                _bsave = value;
                if (_bsave != null)
                {
                    _bsave.Click += _bsave_ClickEventHandler;
                }
            }
        }

        private Button _Bsort;

        internal virtual Button Bsort
        {
            get
            {
                return _Bsort;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The Sort button gets its handler only through this setter.
                System.EventHandler _Bsort_ClickEventHandler = new System.EventHandler(Bsort_Click);
                if (_Bsort != null)
                {
                    _Bsort.Click -= _Bsort_ClickEventHandler;
                }

                _Bsort = value;
                if (_Bsort != null)
                {
                    _Bsort.Click += _Bsort_ClickEventHandler;
                }
            }
        }

        /// <summary>
        /// Joins the four input boxes with tabs, without any label. For example, 155.250, FM, 2 and
        /// Dispatch produce "155.250\tFM\t2\tDispatch".
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            string scanlistline;
            scanlistline = mifreq.Text + "\t" + mimode.Text + "\t" + midelay.Text + "\t" + miinfo.Text;
            customscanlist.Items.Add(scanlistline);
        }

        private void Button1_Click_1(object sender, EventArgs e)
        {
            string scanlistline;
            // The input is not validated, so empty boxes give empty fields. With the same inputs
            // the line is "155.250\tFM\tDelay=2\tDispatch". With all boxes empty it is
            // "\t\tDelay=\t".
            scanlistline = mifreq.Text + "\t" + mimode.Text + "\tDelay=" + midelay.Text + "\t" + miinfo.Text;
            customscanlist.Items.Add(scanlistline);
        }

        private void ofile_Click(object sender, EventArgs e)
        {
            // Each time, the dialog starts at c:\ with "*.*" placed in its file-name box.
            OpenFile1.InitialDirectory = "c:\\";
            OpenFile1.FileName = "*.*";
            // Cancel leaves the list and path box untouched. Any other result goes on to read the
            // chosen file.
            if (OpenFile1.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }

            object sTemp;
            // The chosen path is kept as an object and converted back to a string for both the
            // path box and the read.
            sTemp = OpenFile1.FileName;
            ofilepath.Text = Conversions.ToString(sTemp);
            string[] sTem1;
            // The whole file is read at once, and each text line becomes one list item. AddRange
            // appends after the current items, so opening the same file twice lists every line
            // twice. Read errors are not handled in this method.
            sTem1 = System.IO.File.ReadAllLines(Conversions.ToString(sTemp));
            customscanlist.Items.AddRange(sTem1);
            // Clears any selection after the load, so a later Remove acts only on an item the user
            // picks afterwards.
            customscanlist.SelectedItem = null;
            customscanlist.Refresh();
        }

        private void close3_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Form3_Load(object sender, EventArgs e)
        {
            // Without this line, focus would start in the bottom panel: Pbottom has TabIndex 0 and
            // mifreq is 0 inside it. Setting ActiveControl puts focus on the list instead.
            this.ActiveControl = this.customscanlist;
        }

        private void Bsort_Click(object sender, EventArgs e)
        {
            // Sorted orders items as strings and keeps later additions in order as well. Nothing
            // here sets it back to false. Because the comparison is textual, "460.000" sorts
            // before "99.000".
            customscanlist.Sorted = true;
            customscanlist.Refresh();
        }

        private void bremove_Click(object sender, EventArgs e)
        {
            // Remove looks the selected value up by equality and removes the first match. If two
            // lines are identical, selecting the later copy removes the earlier one.
            customscanlist.Items.Remove(customscanlist.SelectedItem);
            customscanlist.SelectedItem = null;
            customscanlist.Refresh();
        }

        private void bsave_Click(object sender, EventArgs e)
        {
            // The text is built before the dialog opens. AppendLine ends every line, including the
            // last, with Environment.NewLine. A saved file therefore reads back through
            // ReadAllLines into the same lines with no extra empty item.
            var strbuilder = new System.Text.StringBuilder();
            foreach (var item in customscanlist.Items)
            {
                object sTemp = item;
                strbuilder.AppendLine(Conversions.ToString(sTemp));
            }
            SaveFile1.InitialDirectory = "c:\\";
            // Suggests a default file name inside c:\ each time Save is pressed.
            SaveFile1.FileName = "FMP24old.scanlist";
            // Cancel discards the built text, and nothing is written.
            if (SaveFile1.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }

            // WriteAllText replaces any existing file at the chosen path and writes the lines as
            // UTF-8 without a byte-order mark.
            System.IO.File.WriteAllText(SaveFile1.FileName, strbuilder.ToString());
        }
    }
}
