/*
 * Checks ConnectionManager.Connect through its dialog. Edit types a connection string and presses
 * a button while Connect runs. After OK, the string comes back without its Provider part, with
 * Initial Catalog set to master and a trailing semicolon.
 */
using evvoNo.Classes;
using Xunit;

namespace evvoNo.Tests
{
    public class ConnectionManagerTests
    {
        static bool Edit(ref string connection, string typed, string button)
        {
            using (new Dialogs(dialog =>
            {
                dialog.Controls["connectionStringTextBox"].Text = typed;
                return Dialogs.Press(dialog, button);
            }))
            {
                return ConnectionManager.Connect(ref connection);
            }
        }

        [Fact]
        public void TheDataLinkResultLosesItsProviderAndOpensMaster()
        {
            string connection = "Data Source=Shop";

            Assert.True(Edit(ref connection, "Provider=SQLOLEDB.1;User ID=sa;Initial Catalog=Sales;Data Source=Shop", "OK"));

            Assert.Equal("User ID=sa;Initial Catalog=master;Data Source=Shop;", connection);
        }
    }
}
