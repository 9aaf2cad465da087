using System;
using System.Configuration;
using System.Windows.Forms;

// The members of the VB "My" namespace that the scan list editor's forms use, and its start.
namespace Scanner.My
{
    /// <summary>
    /// The program's settings, read from its settings file (ScanListEditor.exe.config).
    /// </summary>
    internal sealed class MySettings : ApplicationSettingsBase
    {
        private static readonly MySettings defaultInstance = (MySettings)Synchronized(new MySettings());

        public static MySettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The scan list file that Form2 and Lockout load when they open.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("FMP24.scanlist")]
        public string fmp24path
        {
            get { return (string)this["fmp24path"]; }
            set { this["fmp24path"] = value; }
        }
    }

    internal static class MySettingsProperty
    {
        internal static MySettings Settings
        {
            get { return MySettings.Default; }
        }
    }

    internal static class MyProject
    {
        /// <summary>
        /// The forms' default instances: a closed form is made anew when it is asked for again.
        /// </summary>
        internal static class Forms
        {
            private static Form3 form3;

            internal static Form3 Form3
            {
                get
                {
                    if (form3 == null || form3.IsDisposed)
                    {
                        form3 = new Form3();
                    }
                    return form3;
                }
            }
        }
    }

    internal static class MyApplication
    {
        /// <summary>
        /// Opens the form named by the first argument (Form2, Form3 or Lockout); Form2 when none is named.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string name = args.Length > 0 ? args[0] : "Form2";
            Form form;
            if (name == "Form3")
            {
                form = MyProject.Forms.Form3;
            }
            else if (name == "Lockout")
            {
                form = new Lockout();
            }
            else
            {
                form = new Form2();
            }
            Application.Run(form);
        }
    }
}
