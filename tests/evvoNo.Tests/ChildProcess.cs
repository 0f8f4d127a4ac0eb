using System.IO;
using System.Windows.Forms;
using evvoNo.Properties;

namespace evvoNo.Tests
{
    /// <summary>
    /// Runs what Program.Main runs behind the licence check, in a process of its own, for the jobs
    /// that end or restart their process: the command line (/databaseexist), or with
    /// "/mainform UpdateServerPath" the main window's start, which agrees to the first update offered.
    /// </summary>
    static class ChildProcess
    {
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "/mainform")
            {
                string exe = Application.ExecutablePath;
                Settings.Default["UpdateServerPath"] = args[1];
                using (new Dialogs(form => Dialogs.Press(form, File.Exists(exe + ".bak") ? "No" : "Yes")))
                using (new MainForm())
                {
                }
                File.WriteAllText(exe + ".started", "");
                return 0;
            }
            return ParseCommandString.Proccess(args) ? 0 : 2;
        }
    }
}
