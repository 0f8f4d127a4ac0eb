using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace evvoNo
{
    /// <summary>
    /// Starts evvoNo: the licence check, then the command line, then the main window.
    /// </summary>
    static class Program
    {
        const string caption = "evvoNo";

        /// <summary>
        /// The main entry point. Nothing runs unless the licence check passes.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (!CheckCommandLineMode.IsProcessCommandLine())
            {
                return;
            }
            if (!ParseCommandString.Proccess(args))
            {
                Application.Run(new MainForm());
            }
        }

        /// <summary>
        /// Hands a URL, mail address or file to the system. Mono's shell execute on Linux fails
        /// before it reaches xdg-open, so there xdg-open is called directly.
        /// </summary>
        public static void Open(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", "\"" + target + "\"");
            }
            else
            {
                Process.Start(target);
            }
        }

        #region Messages

        public static void ShowMessage(string caption, string text)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Asks a Yes/No question; true on Yes.
        /// </summary>
        public static bool ShowWarning(string text)
        {
            return ShowWarning(caption, text);
        }

        /// <summary>
        /// Asks a Yes/No question; true on Yes.
        /// </summary>
        public static bool ShowWarning(string caption, string text)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        public static void ShowError(string text)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowError(Exception ex)
        {
            ShowError(ex.Message);
        }

        #endregion
    }
}
