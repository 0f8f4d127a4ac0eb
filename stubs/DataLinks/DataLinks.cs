// Stand-in for Windows' OLE DB data link dialog (ADODB.Connection and MSDASC.DataLinks, COM
// components that can't be had on these machines): a small dialog to edit the connection string.
using System.Drawing;
using System.Windows.Forms;

namespace ADODB
{
    /// <summary>
    /// An ADO connection, reduced to the connection string that the data link dialog edits.
    /// </summary>
    public class Connection
    {
        public string ConnectionString { get; set; }
    }
}

namespace MSDASC
{
    public interface IDataSourceLocator
    {
        bool PromptEdit(ref object ppADOConnection);
    }

    /// <summary>
    /// Shows the connection's ConnectionString to edit; OK stores it and answers true.
    /// </summary>
    public class DataLinks : IDataSourceLocator
    {
        public bool PromptEdit(ref object ppADOConnection)
        {
            ADODB.Connection connection = (ADODB.Connection)ppADOConnection;
            using (Form form = new Form())
            {
                TextBox textBox = new TextBox();
                Button ok = new Button();
                Button cancel = new Button();
                form.Text = "Data Link Properties";
                form.ClientSize = new Size(460, 80);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                textBox.Name = "connectionStringTextBox";
                textBox.Bounds = new Rectangle(10, 12, 440, 20);
                textBox.Text = connection.ConnectionString;
                ok.Text = "OK";
                ok.Bounds = new Rectangle(294, 44, 75, 23);
                ok.DialogResult = DialogResult.OK;
                cancel.Text = "Cancel";
                cancel.Bounds = new Rectangle(375, 44, 75, 23);
                cancel.DialogResult = DialogResult.Cancel;
                form.Controls.AddRange(new Control[] { textBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                connection.ConnectionString = textBox.Text;
                return true;
            }
        }
    }
}
