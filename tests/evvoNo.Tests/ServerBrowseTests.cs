using System.Windows.Forms;
using Xunit;

namespace evvoNo.Tests
{
    public class ServerBrowseTests
    {
        const string Host = "127.0.0.1";

        /// <summary>
        /// The last item of the server list opens ServerListForm; the chosen server is connected.
        /// </summary>
        [Fact]
        public void BrowseForMoreConnectsTheChosenServer()
        {
            // The server listens on 1433, the default SQL Server port, so a bare host name without
            // a port reaches it.
            using (new StandIn(port: 1433))
            using (MainForm form = Window.Open())
            {
                ComboBox servers = Window.Get<ComboBox>(form, "serverComboBox");
                using (Dialogs dialogs = new Dialogs(dialog =>
                {
                    ListBox list = Window.Get<ListBox>(dialog, "serverListBox");
                    // Returning false leaves the form unanswered, so the next 100 ms tick tries
                    // again once the list has items.
                    if (list.Items.Count == 0)
                    {
                        return false;
                    }
                    list.SelectedItem = Host;
                    Window.Get<Button>(dialog, "btnOk").PerformClick();
                    return true;
                }))
                {
                    // Selecting the last item is what opens ServerListForm.
                    servers.SelectedIndex = servers.Items.Count - 1;

                    Assert.StartsWith("ServerListForm: ", dialogs.Texts[0]);
                }

                Assert.Equal(Host, servers.Text);
                Assert.StartsWith("Detected:\nMicrosoft SQL Server 2005", Window.Get<Label>(form, "infoLabel").Text);
            }
        }
    }
}
