using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>The scan list editor's forms, created as its start creates them and driven through their buttons.</summary>
    public class ScanListEditorTests
    {
        static T Control<T>(Form form, string name)
        {
            // Controls are reached by name through non-public instance properties of the form.
            return (T)form.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form, null);
        }

        static void Click(Form form, string button)
        {
            Control<Button>(form, button).PerformClick();
        }

        static object My(string type, string member, object target = null)
        {
            // Reads members of the Scanner.My types; static members take a null target.
            Type t = typeof(Form2).Assembly.GetType("Scanner.My." + type);
            return t.GetProperty(member, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).GetValue(target, null);
        }

        /// <summary>Writes a list file and points the fmp24path setting at it.</summary>
        static void UseList(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "fmp24-" + Guid.NewGuid().ToString("N") + ".scanlist");
            // With no lines no file is written, so the setting points at a path that does not
            // exist.
            if (lines.Length > 0)
            {
                File.WriteAllLines(path, lines);
            }
            object settings = My("MySettingsProperty", "Settings");
            settings.GetType().GetProperty("fmp24path").SetValue(settings, path, null);
        }

        /// <summary>
        /// Clicks a button that opens a file dialog and answers the dialog as a person would: types
        /// the path into its file name box, presses its Open or Save button and answers OK to a
        /// question that follows (the Save dialog of Form2 asks before it creates a file).
        /// </summary>
        static void ClickThroughDialog(Form form, string button, string dialog, string path)
        {
            FileDialog fileDialog = Control<FileDialog>(form, dialog);
            // Reads the private dialog form, file name box and Open/Save button of the FileDialog
            // by field name.
            Func<string, object> part = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fileDialog);
            bool answered = false;
            // Click blocks until the dialog closes, and the dialog's own message loop keeps this
            // timer ticking on the UI thread.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The flag makes the file name typed only once. Later ticks look for a question
                // box.
                if (!answered && ((Form)part("form")).Visible)
                {
                    answered = true;
                    ((ComboBox)part("fileNameComboBox")).Text = path;
                    // Pressed after this tick, so that the timer goes on ticking for a question.
                    form.BeginInvoke(new Action(((Button)part("openSaveButton")).PerformClick));
                    return;
                }
                // Mono's message box puts its OK or Yes button first.
                foreach (Form question in Application.OpenForms)
                {
                    if (question.GetType().Name == "MessageBoxForm")
                    {
                        ((Button)question.Controls[0]).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            Click(form, button);
            // Click has returned, so the dialog and any question are closed.
            timer.Dispose();
        }

        [Fact]
        public void Form2LoadsListAddsAndRemovesEntries()
        {
            // Lines are tab-separated, and the left list shows them as written.
            UseList("146.520\tFM", "155.250\tFM", "460.000\tNFM");
            using (Form2 form = new Form2())
            {
                form.Show();
                ListBox left = Control<ListBox>(form, "scanlistlistitems"), right = Control<ListBox>(form, "newscanlistitems");
                Assert.Equal(3, left.Items.Count);

                left.SetSelected(0, true);
                // Selected entries are copied in their list order, not the order they were
                // selected.
                left.SetSelected(2, true);
                Click(form, "Addscanlist");
                Assert.Equal(new object[] { "146.520\tFM", "460.000\tNFM" }, new object[] { right.Items[0], right.Items[1] });

                right.SelectedIndex = 0;
                Click(form, "Button2");
                Assert.Equal(new object[] { "460.000\tNFM" }, right.Items.Cast());
                string saved = Path.Combine(Path.GetTempPath(), "form2-" + Guid.NewGuid().ToString("N") + ".scanlist");
                ClickThroughDialog(form, "Button1", "savecustom_file", saved);
                Assert.Equal(new[] { "460.000\tNFM" }, File.ReadAllLines(saved));

                left.SelectedIndex = 1;
                // Removes the selected entry from the left list.
                Click(form, "Button4");
                Assert.Equal(2, left.Items.Count);
                Assert.DoesNotContain("155.250\tFM", left.Items.Cast());

                ClickThroughDialog(form, "openfmp24file", "Openscanlist_custom", saved);
                // Opening a file replaces the left list: two entries become one.
                Assert.Equal(new object[] { "460.000\tNFM" }, left.Items.Cast());
            }
        }

        [Fact]
        public void Form2LoadsNothingWithoutTheListFile()
        {
            UseList();
            using (Form2 form = new Form2())
            {
                // The read fails inside Load, which nothing catches; WinForms reports it and the list stays empty.
                form.Show();
                Assert.Empty(Control<ListBox>(form, "scanlistlistitems").Items);
            }
        }

        [Fact]
        public void Form3AddsSortsAndRemovesLines()
        {
            // The default instance kept by MyProject.Forms; two reads give the same form.
            Form3 form = (Form3)My("MyProject+Forms", "Form3");
            Assert.Same(form, My("MyProject+Forms", "Form3"));
            form.Show();
            ListBox list = Control<ListBox>(form, "customscanlist");
            foreach (string[] fields in new[] { new[] { "460.000", "NFM", "1", "Ops" }, new[] { "155.2500", "FM", "2", "Fire" } })
            {
                Control<TextBox>(form, "mifreq").Text = fields[0];
                Control<TextBox>(form, "mimode").Text = fields[1];
                Control<TextBox>(form, "midelay").Text = fields[2];
                Control<TextBox>(form, "miinfo").Text = fields[3];
                Click(form, "addnew");
            }
            // Fields are joined by tabs, and the delay is written as "Delay=<n>".
            Assert.Equal("155.2500\tFM\tDelay=2\tFire", list.Items[1]);

            Click(form, "Bsort");
            Assert.Equal("155.2500\tFM\tDelay=2\tFire", list.Items[0]);

            // With nothing selected, nothing is removed.
            Click(form, "bremove");
            Assert.Equal(2, list.Items.Count);
            list.SelectedIndex = 0;
            Click(form, "bremove");
            Assert.Equal(new object[] { "460.000\tNFM\tDelay=1\tOps" }, list.Items.Cast());

            string saved = Path.Combine(Path.GetTempPath(), "form3-" + Guid.NewGuid().ToString("N") + ".scanlist");
            ClickThroughDialog(form, "bsave", "SaveFile1", saved);
            Assert.Equal(new[] { "460.000\tNFM\tDelay=1\tOps" }, File.ReadAllLines(saved));
            ClickThroughDialog(form, "ofile", "OpenFile1", saved);
            // Opening adds the file's line to the list already there, unlike Form2's open.
            Assert.Equal(2, list.Items.Count);

            Click(form, "close3");
            // Closing drops the default instance, so the next read makes a new form.
            Assert.NotSame(form, My("MyProject+Forms", "Form3"));
        }

        [Fact]
        public void LockoutLocksAndUnlocksTheSelectedEntry()
        {
            UseList("146.520", "155.250");
            using (Lockout form = new Lockout())
            {
                form.Show();
                ListBox list = Control<ListBox>(form, "fmp24list");
                Assert.Equal(2, list.Items.Count);

                list.SelectedIndex = 1;
                // Locking prefixes "'*" and clears the selection.
                Click(form, "Blo");
                Assert.Equal("'*155.250", list.Items[1]);
                Assert.Equal(-1, list.SelectedIndex);
                string saved = Path.Combine(Path.GetTempPath(), "lockout-" + Guid.NewGuid().ToString("N") + ".scanlist");
                ClickThroughDialog(form, "BSaveLO", "SaveFilelo", saved);
                Assert.Equal(new[] { "146.520", "'*155.250" }, File.ReadAllLines(saved));

                Click(form, "Bulo");
                // The selection was cleared, so nothing is unlocked.
                Assert.Equal("'*155.250", list.Items[1]);

                // An entry that is not locked stays as it is.
                list.SelectedIndex = 0;
                Click(form, "Bulo");
                Assert.Equal("146.520", list.Items[0]);

                list.SelectedIndex = 1;
                Click(form, "Bulo");
                Assert.Equal(new object[] { "146.520", "155.250" }, list.Items.Cast());
            }
        }
    }

    static class ListItems
    {
        /// <summary>
        /// Copies the items into an array so xUnit compares them as a sequence.
        /// </summary>
        public static object[] Cast(this ListBox.ObjectCollection items)
        {
            object[] all = new object[items.Count];
            items.CopyTo(all, 0);
            return all;
        }
    }
}
