using System.Reflection;
using System.Windows.Forms;
using evvoNo.Properties;

namespace evvoNo.Tests
{
    /// <summary>
    /// The main window as Program.Main opens it behind the licence check, with fresh user settings
    /// and the update server pointed at this machine (nothing answers there).
    /// </summary>
    static class Window
    {
        public static MainForm Open(string lastServer = "")
        {
            Settings.Default.Reset();
            Settings.Default["UpdateServerPath"] = "http://127.0.0.1:9/";
            Settings.Default.LastConnectedSQLServer = lastServer;
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        public static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
