/*
 * Lets the user pick a SQL Server name from a list that is built when the dialog is first shown.
 * The Shown handler fills the list from Odbc.GetServers, then adds the names from
 * Odbc.GetServersFromEnumerator if that call doesn't throw, and AddServers skips names already
 * present. The selection enables OK and is what the caller reads from ServerName after OK.
 */
using System;
using System.Windows.Forms;
using evvoNo.Classes;

namespace evvoNo
{
    /// <summary>
    /// Lists the SQL Servers that can be found; OK hands the chosen name back in ServerName.
    /// </summary>
    public partial class ServerListForm : Form
    {
        #region Constructor

        public ServerListForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The chosen server name.
        /// </summary>
        public string ServerName
        {
            // Null while nothing is selected; the cast holds because AddServers only adds strings.
            get { return (string)serverListBox.SelectedItem; }
        }

        #endregion

        #region Events handler

        private void ServerListForm_Shown(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // This call is outside the inner try, so if it fails the exception leaves the
                // handler with the list empty, and the finally still resets the cursor.
                AddServers(Odbc.GetServers());
                try
                {
                    AddServers(Odbc.GetServersFromEnumerator());
                }
                catch
                {
                    // The enumerator is missing on some platforms (Mono); the ODBC list stands.
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void serverListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // OK starts disabled in the designer, and this keeps it enabled only while an item is
            // selected.
            btnOk.Enabled = serverListBox.SelectedIndex >= 0;
        }

        private void serverListBox_DoubleClick(object sender, EventArgs e)
        {
            if (serverListBox.SelectedIndex >= 0)
            {
                DialogResult = DialogResult.OK;
            }
        }

        #endregion

        #region Private Methods

        private void AddServers(string[] servers)
        {
            foreach (string server in servers)
            {
                // Contains compares strings by value, so a server that both sources report is
                // listed once.
                if (!serverListBox.Items.Contains(server))
                {
                    serverListBox.Items.Add(server);
                }
            }
        }

        #endregion
    }
}
