using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using evvoNo.Properties;

namespace evvoNo.Tests
{
    /// <summary>
    /// The main window as Program.Main opens it behind the licence check, for a new user (no user
    /// settings saved yet) and with the update server pointed at this machine (nothing answers there),
    /// and a user's input: typing, Enter, clicks, links and dropped files raise the control's own events.
    /// </summary>
    static class Window
    {
        public static MainForm Open(string updateServer = "http://127.0.0.1:9/")
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            foreach (string company in Directory.GetDirectories(Directory.CreateDirectory(data).FullName))
            {
                foreach (string saved in Directory.GetDirectories(company, typeof(Window).Assembly.GetName().Name + "_*"))
                {
                    Directory.Delete(saved, true);
                }
            }
            return Restart(updateServer);
        }

        /// <summary>
        /// Opens the window again on the settings saved so far, as the next start of the program does.
        /// </summary>
        public static MainForm Restart(string updateServer = "http://127.0.0.1:9/")
        {
            Settings.Default.Reload();
            Settings.Default["UpdateServerPath"] = updateServer;
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        public static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Type(Control control, string text)
        {
            control.Text = text;
            Raise(control, "OnKeyPress", new KeyPressEventArgs('\r'));
        }

        public static void Connect(MainForm form, string server)
        {
            Type(Get<ComboBox>(form, "serverComboBox"), server);
        }

        public static void Choose(MainForm form, string database)
        {
            ComboBox databases = Get<ComboBox>(form, "databaseComboBox");
            databases.SelectedIndex = databases.Items.IndexOf(database);
        }

        /// <summary>
        /// Clicks a button on its tab, as a user does after choosing the tab.
        /// </summary>
        public static void Click(MainForm form, string name)
        {
            Button button = Get<Button>(form, name);
            Show(button);
            button.PerformClick();
        }

        public static void Show(Control control)
        {
            TabPage tab = control.Parent as TabPage;
            if (tab != null)
            {
                ((TabControl)tab.Parent).SelectedTab = tab;
            }
        }

        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }
    }
}
