/*
 * Drives MainForm end to end against a StandIn server. Each test opens the window, connects by
 * typing the server name, picks a database and clicks buttons. It then checks labels, enabled
 * states, the files under the server's Root and database properties read back over SQL. Message
 * boxes and file dialogs are answered through Dialogs, whose Texts list records each answered form
 * in order, so an index such as Texts[1] is the second window answered. Tests that need an account
 * other than blank sa first change NTLM_USER_FILE or the saved settings.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace evvoNo.Tests
{
    /// <summary>
    /// The main window's jobs against the SQL Server stand-in, checked on its disk and
    /// catalog; message boxes are answered by the test.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Opens a window, connects to the server and then picks the database, which is the state
        /// most tests start from. Choose comes after Connect because the database list is filled
        /// from the connection.
        /// </summary>
        static MainForm Connected(StandIn server, string database)
        {
            MainForm form = Window.Open();
            Window.Connect(form, server.Name);
            Window.Choose(form, database);
            return form;
        }

        [Fact]
        public void ConnectShowsTheServerAndItsServicePackLink()
        {
            using (StandIn server = new StandIn())
            using (MainForm form = Window.Open())
            {
                Window.Connect(form, server.Name);

                // The info label starts with Detected: and a newline, then the version string the
                // server reports. For build 9.00.1399.06 the log label reads 2005 Express Edition
                // RTM.
                Assert.StartsWith("Detected:\nMicrosoft SQL Server 2005 - 9.00.1399.06", Window.Get<Label>(form, "infoLabel").Text);
                Assert.Equal("2005 Express Edition RTM", Window.Get<Label>(form, "logLabel").Text);
                LinkLabel download = Window.Get<LinkLabel>(form, "downloadLinkLabel");
                // Visible stays false while any parent is hidden, so the link is shown first. The
                // address it opens is kept in Tag and checked here by its family id.
                Window.Show(download);
                Assert.True(download.Visible);
                Assert.Contains("familyid=11350B1F", (string)download.Tag);
            }
        }

        [Fact]
        public void ConnectSignsInThroughTheDataLinkDialogWhenWindowsAndBlankSaFail()
        {
            using (StandIn server = new StandIn("--sa-password Secret1"))
            using (MainForm form = Window.Open())
            {
                // Pointing the logon file at a path under Root that does not exist makes Windows
                // sign-in fail. The sa password makes blank sa fail too, so only the data link
                // dialog is left.
                Environment.SetEnvironmentVariable("NTLM_USER_FILE", Path.Combine(server.Root, "nobody"));
                using (Dialogs dialogs = new Dialogs(dialog =>
                {
                    // The answer fills the dialog's text box with sa and the password Secret1,
                    // then presses OK.
                    dialog.Controls["connectionStringTextBox"].Text = string.Format(
                        "Provider=SQLOLEDB.1;User ID=sa;Password=Secret1;Data Source={0};Initial Catalog=msdb", server.Name);
                    return Dialogs.Press(dialog, "OK");
                }))
                {
                    Window.Connect(form, server.Name);

                    // Dialogs reads a form's text before the answer edits it, so Texts[0] shows
                    // the dialog as first opened. It is prefilled with the SQL Server provider and
                    // Integrated Security=SSPI.
                    Assert.StartsWith("Form: Data Link Properties Provider=Microsoft OLE DB Provider for SQL Server;Integrated Security=SSPI", dialogs.Texts[0]);
                }

                // Once the dialog closes, the connection made from its string detects the server.
                Assert.StartsWith("Detected:", Window.Get<Label>(form, "infoLabel").Text);
            }
        }

        [Fact]
        public void ConnectSignsInWithTheFallbackAccountOfTheSettings()
        {
            using (StandIn server = new StandIn("--sa-password Secret1"))
            using (MainForm form = Window.Open())
            using (Dialogs dialogs = new Dialogs(dialog => Dialogs.Press(dialog, "Cancel")))
            {
                Environment.SetEnvironmentVariable("NTLM_USER_FILE", Path.Combine(server.Root, "nobody"));
                // With the password in the FallbackPassword setting the app signs in without a
                // dialog. The Cancel answer would record any dialog that has a Cancel button, so
                // Texts must stay empty.
                Properties.Settings.Default["FallbackPassword"] = "Secret1";

                Window.Connect(form, server.Name);

                Assert.Empty(dialogs.Texts);
                Assert.StartsWith("Detected:", Window.Get<Label>(form, "infoLabel").Text);
            }
        }

        [Fact]
        public void AnUnknownServerIsNotFound()
        {
            using (MainForm form = Window.Open())
            using (new Dialogs(dialog => Dialogs.Press(dialog, "Cancel")))
            {
                // A one-second timeout keeps the failed attempt short. FreePort gives a port it
                // has just released.
                Window.Get<TextBox>(form, "timeoutTextBox").Text = "1";
                Window.Connect(form, "127.0.0.1," + StandIn.FreePort());

                // On failure the label says so and the action tabs stay disabled.
                Assert.Equal("SQL Server not found!", Window.Get<Label>(form, "infoLabel").Text);
                Assert.False(Window.Get<TabControl>(form, "actionTabControl").Enabled);
            }
        }

        [Fact]
        public void DatabaseListPutsSystemDatabasesLastAndChoosingOneSetsTheTabs()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                using (MainForm form = Connected(server, "Shop"))
                {
                    ComboBox databases = Window.Get<ComboBox>(form, "databaseComboBox");
                    // User databases come first, then the four system databases in name order.
                    Assert.Equal(new[] { "Shop", "master", "model", "msdb", "tempdb" }, Items(databases.Items));
                    // Choosing Shop reads its recovery model, FULL here, and enables log backup.
                    // It also fills the attach boxes with the Windows paths of Shop's data and log
                    // files.
                    Assert.Equal("FULL", Window.Get<ComboBox>(form, "recoveryComboBox").Text);
                    Assert.True(Window.Get<Button>(form, "btnBackupLog").Enabled);
                    Assert.Equal(@"C:\Data\Shop.mdf", Window.Get<TextBox>(form, "attachDataTextBox").Text);
                    Assert.Equal(@"C:\Data\Shop_log.ldf", Window.Get<TextBox>(form, "attachLogTextBox").Text);

                }
            }
        }

        [Fact]
        public void AnUnknownDatabaseNameEnablesAttachOnly()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                using (MainForm form = Window.Open())
                {
                    Window.Connect(form, server.Name);

                    // A name the server does not know enables only Attach. Detach, backup and
                    // running scripts stay off.
                    Window.Type(Window.Get<ComboBox>(form, "databaseComboBox"), "Nowhere");

                    Assert.True(Window.Get<Button>(form, "btnAttach").Enabled);
                    Assert.False(Window.Get<Button>(form, "btnDetach").Enabled);
                    Assert.False(Window.Get<Button>(form, "btnBackupData").Enabled);
                    Assert.False(Window.Get<Button>(form, "btnRunScript").Enabled);
                }
            }
        }

        [Fact]
        public void AttachTakesTheFilesChosenOnTheServer()
        {
            using (StandIn server = new StandIn())
            using (MainForm form = Window.Open())
            {
                // Shop.mdf is created empty and Shop_log.ldf is written beside it, both under Root
                // at their Windows paths, before the window connects.
                server.NewDataFile("Shop");
                File.WriteAllText(server.Local(@"C:\Data\Shop_log.ldf"), "");
                Window.Connect(form, server.Name);
                Window.Type(Window.Get<ComboBox>(form, "databaseComboBox"), "Shop");
                using (Dialogs dialogs = new Dialogs(dialog =>
                {
                    // Message boxes are agreed to; only OpenFileForm is browsed.
                    if (!(dialog is OpenFileForm))
                    {
                        return Dialogs.Agree(dialog);
                    }
                    TreeView tree = (TreeView)dialog.Controls["filesTreeView"];
                    TreeNode drive = tree.Nodes["C:"];
                    drive.Expand();
                    TreeNode folder = drive.Nodes["Data"];
                    folder.Expand();
                    // Only Shop.mdf is listed although Shop_log.ldf sits in the same folder, so
                    // the dialog opened from the data button lists data files only.
                    Assert.Equal("Shop.mdf", Assert.Single(folder.Nodes.Cast<TreeNode>()).Text);
                    tree.SelectedNode = folder.Nodes["Shop.mdf"];
                    return Dialogs.Press(dialog, "OK");
                }))
                {
                    Window.Click(form, "btnAttachOpenData");
                    // Choosing the data file fills the log box with the matching _log.ldf path,
                    // written with forward slashes.
                    Assert.Equal("C:/Data/Shop_log.ldf", Window.Get<TextBox>(form, "attachLogTextBox").Text);

                    Window.Click(form, "btnAttach");

                    // Texts[0] is OpenFileForm, so the attach result is the next window, Texts[1].
                    // The server then reports Shop ONLINE, and the database list puts it first.
                    Assert.Contains("Attached!", dialogs.Texts[1]);
                }

                Assert.Equal("ONLINE", server.Property("Shop", "Status"));
                Assert.Equal("Shop", Window.Get<ComboBox>(form, "databaseComboBox").Items[0]);
            }
        }

        [Fact]
        public void AttachShowsTheRefusalOfALogFileThatAnotherDatabaseUses()
        {
            using (StandIn server = new StandIn())
            {
                // Shop is attached and so uses Shop_log.ldf, while Stock has only an empty data
                // file.
                server.Attach("Shop");
                string stock = server.NewDataFile("Stock");
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(Dialogs.Agree))
                {
                    Window.Type(Window.Get<ComboBox>(form, "databaseComboBox"), "Stock");
                    Window.Get<TextBox>(form, "attachDataTextBox").Text = stock;
                    // Choosing Shop filled the log box with Shop_log.ldf. Setting only the data
                    // box leaves that log in place, so the attach names Shop's log.
                    Window.Click(form, "btnAttach");

                    // The refusal, carrying the server's error text, is the only window shown.
                    Assert.Contains(@"Unable to open the physical file ""C:\Data\Shop_log.ldf"".", Assert.Single(dialogs.Texts));
                }
                // DBNull.Value means the server has no database Stock, so the failed attach left
                // nothing behind.
                Assert.Equal(DBNull.Value, server.Property("Stock", "Status"));
            }
        }

        [Fact]
        public void DisconnectAndDetachEndTheSessionsAndRemoveTheDatabase()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                // This open session on Shop is one that Disconnect must end.
                using (SqlConnection user = server.Open("Shop"))
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(Dialogs.Agree))
                {
                    Window.Click(form, "btnAttachDisconnect");
                    // ExecuteScalar returns null when the query yields no row, so no process is
                    // left in Shop after Disconnect.
                    Assert.Null(server.Scalar("SELECT sp.spid FROM sysprocesses sp WHERE sp.dbid IN (select sd.dbid from sysdatabases sd where sd.[name]=N'Shop')"));

                    Window.Click(form, "btnDetach");

                    // Texts[0] came from Disconnect, so the detach question is Texts[1]. Once it
                    // is agreed to, Shop is unknown to the server and its status reads as DBNull.
                    Assert.Contains("Detach the database?", dialogs.Texts[1]);
                    Assert.Equal(DBNull.Value, server.Property("Shop", "Status"));
                }
            }
        }

        [Fact]
        public void DroppedFilesFillTheAttachBoxes()
        {
            using (StandIn server = new StandIn())
            using (MainForm form = Window.Open())
            {
                Window.Connect(form, server.Name);
                // The FileDrop data holds a data path and a log path, in that order.
                DataObject files = new DataObject(DataFormats.FileDrop, new[] { "/data/Shop.mdf", "/data/Shop_log.ldf" });

                // A drop on the data box fills both boxes and takes the database name from the
                // file name (Shop from Shop.mdf), which enables Attach.
                Window.Raise(Window.Get<TextBox>(form, "attachDataTextBox"), "OnDragDrop", new DragEventArgs(files, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));

                Assert.Equal("/data/Shop_log.ldf", Window.Get<TextBox>(form, "attachLogTextBox").Text);
                Assert.Equal("Shop", Window.Get<ComboBox>(form, "databaseComboBox").Text);
                Assert.True(Window.Get<Button>(form, "btnAttach").Enabled);
            }
        }

        /// <summary>
        /// Answers Yes, but No to "another log file?" unless more logs are to come.
        /// </summary>
        static Func<Form, bool> LastLog(bool more)
        {
            // With more false, the question about another log file is answered No, which ends the
            // restore. Any other window gets Yes, or OK when it has no Yes button. With more true,
            // that question also gets Yes.
            return dialog => Dialogs.Press(dialog, !more && Dialogs.AllText(dialog).Contains("anothet log file") ? "No" : "Yes")
                || Dialogs.Press(dialog, "OK");
        }

        /// <summary>
        /// The button works on the file named in the backup file box, so the path is typed there
        /// first.
        /// </summary>
        static void BackupTo(MainForm form, string file, string button)
        {
            Window.Get<ComboBox>(form, "backupFileComboBox").Text = file;
            Window.Click(form, button);
        }

        [Fact]
        public void BackupAndRestoreOfDatabaseAndLog()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(LastLog(false)))
                {
                    // The inserts mark the restore point: tea goes in before the log backup and
                    // milk after it.
                    BackupTo(form, @"C:\Data\Shop.bak", "btnBackupData");
                    server.Scalar("INSERT INTO item VALUES (1, N'tea')", "Shop");
                    BackupTo(form, @"C:\Data\Shop1.trn", "btnBackupLog");
                    server.Scalar("INSERT INTO item VALUES (2, N'milk')", "Shop");

                    // A full restore leaves Shop RESTORING. Restoring Shop1.trn and answering No
                    // to another log brings it ONLINE with only tea, since milk came after that
                    // log.
                    BackupTo(form, @"C:\Data\Shop.bak", "btnBackupRestoreData");
                    Assert.Equal("RESTORING", server.Property("Shop", "Status"));
                    BackupTo(form, @"C:\Data\Shop1.trn", "btnBackupRestoreLog");

                    Assert.Contains("Database was restored", dialogs.Texts[dialogs.Texts.Count - 1]);
                }
                Assert.Equal("ONLINE", server.Property("Shop", "Status"));
                // group_concat over the single remaining row yields just tea.
                Assert.Equal("tea", server.Scalar("SELECT group_concat(name) FROM item", "Shop"));
            }
        }

        [Fact]
        public void ABackupFileNameTypedInTheDialogIsKeptWhenTheFileTypeChanges()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                using (MainForm form = Connected(server, "Shop"))
                using (new Dialogs(dialog =>
                {
                    if (!(dialog is OpenFileForm))
                    {
                        return Dialogs.Agree(dialog);
                    }
                    TreeView tree = (TreeView)dialog.Controls["filesTreeView"];
                    tree.Nodes["C:"].Expand();
                    tree.SelectedNode = tree.Nodes["C:"].Nodes["Data"];
                    // The name is typed before the file type changes, so the test checks that the
                    // change keeps it.
                    dialog.Controls["fileNameTextBox"].Text = "Shop.bak";
                    ((ComboBox)dialog.Controls["fileTypeComboBox"]).SelectedIndex = 1;
                    // If the type change cleared the name, OK is disabled and Cancel is pressed.
                    // Shop.bak is then not chosen and the file check below fails.
                    return Dialogs.Press(dialog, dialog.Controls["btnOk"].Enabled ? "OK" : "Cancel");
                }))
                {
                    Window.Click(form, "btnBackupOpenFile");
                    Window.Click(form, "btnBackupData");
                }
                // Local maps the Windows path under Root, where the backup must have been written.
                Assert.True(File.Exists(server.Local(@"C:\Data\Shop.bak")));
            }
        }

        [Fact]
        public void RestoringLogsOutOfOrderShowsTheOrderWarning()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                // A full backup and then two log backups, with tea and milk inserted between them,
                // so Shop2.trn follows Shop1.trn.
                server.Scalar(@"BACKUP DATABASE Shop TO DISK = N'C:\Data\Shop.bak'");
                server.Scalar("INSERT INTO item VALUES (1, N'tea')", "Shop");
                server.Scalar(@"BACKUP LOG Shop TO DISK = N'C:\Data\Shop1.trn'");
                server.Scalar("INSERT INTO item VALUES (2, N'milk')", "Shop");
                server.Scalar(@"BACKUP LOG Shop TO DISK = N'C:\Data\Shop2.trn'");
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(LastLog(true)))
                {
                    BackupTo(form, @"C:\Data\Shop.bak", "btnBackupRestoreData");
                    // Restoring Shop2.trn straight after the full backup skips Shop1.trn. The
                    // order warning is the last window shown, and Shop stays RESTORING.
                    BackupTo(form, @"C:\Data\Shop2.trn", "btnBackupRestoreLog");

                    Assert.Contains("ATTENTION: Restore log file in the order they were created.", dialogs.Texts[dialogs.Texts.Count - 1]);
                }
                Assert.Equal("RESTORING", server.Property("Shop", "Status"));
            }
        }

        [Fact]
        public void RunScriptRunsTheBatchesInOneTransaction()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                string script = Path.Combine(server.Root, "prices.sql");
                // These lines split into two batches, since GO and a lowercase go followed by a
                // comment both end a batch.
                File.WriteAllText(script, "CREATE TABLE price (id int, value int)\r\nGO\r\nINSERT INTO price VALUES (1, 5)\r\ngo -- done\r\n");
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(Dialogs.Agree))
                {
                    Window.Get<ComboBox>(form, "scriptComboBox").Text = script;
                    Window.Click(form, "btnRunScript");

                    // The status report is the first window. The value is 5L because the server
                    // returns the integer as a long, and Assert.Equal on objects compares the
                    // types as well.
                    Assert.Contains("Execution status: OK", dialogs.Texts[0]);
                }
                Assert.Equal(5L, server.Scalar("SELECT value FROM price", "Shop"));
            }
        }

        [Fact]
        public void AFailingBatchRollsBackTheScriptAndShowsTheError()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                string script = Path.Combine(server.Root, "prices.sql");
                // The first batch creates a table and the second fails on a table that does not
                // exist.
                File.WriteAllText(script, "CREATE TABLE price (id int)\r\nGO\r\nINSERT INTO nowhere VALUES (1)\r\nGO\r\n");
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(Dialogs.Agree))
                {
                    Window.Get<ComboBox>(form, "scriptComboBox").Text = script;
                    Window.Click(form, "btnRunScript");

                    // The server's error appears in the first window. Counting price in
                    // sqlite_master gives 0, so the created table was rolled back with the failing
                    // batch.
                    Assert.Contains("Invalid object name 'nowhere'.", dialogs.Texts[0]);
                }
                Assert.Equal(0L, server.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'price'", "Shop"));
            }
        }

        [Fact]
        public void RecoveryModelAndShrinkChangeTheDatabase()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                // before is the data file's size after 2,000,000 bytes were inserted and then
                // deleted.
                long before = server.LeaveFreeSpace("Shop");
                using (MainForm form = Connected(server, "Shop"))
                using (Dialogs dialogs = new Dialogs(Dialogs.Agree))
                {
                    ComboBox recovery = Window.Get<ComboBox>(form, "recoveryComboBox");
                    Window.Show(recovery);
                    // Selecting SIMPLE applies at once, without a message box, and turns log
                    // backup off.
                    recovery.SelectedItem = "SIMPLE";

                    Assert.Equal("SIMPLE", server.Property("Shop", "Recovery"));
                    Assert.False(Window.Get<Button>(form, "btnBackupLog").Enabled);

                    Window.Click(form, "btnShrink");

                    // The shrink report is the only window answered.
                    Assert.Contains("Shrinked!", Assert.Single(dialogs.Texts));
                }
                // The file must shrink below a tenth of before, for example from about 2 MB to
                // under about 200 KB.
                Assert.True(new FileInfo(server.Local(@"C:\Data\Shop.mdf")).Length < before / 10);
            }
        }

        [Fact]
        public void LinksHandTheirAddressesToTheSystem()
        {
            // A shell script named xdg-open, placed in a fresh temp folder, appends its arguments
            // as a line to a file named opened. Putting that folder first on PATH makes the app's
            // link launches run it.
            string bin = Path.Combine(Path.GetTempPath(), "evvono-open-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> \"$(dirname \"$0\")/opened\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                using (StandIn server = new StandIn())
                using (MainForm form = Window.Open())
                {
                    Window.Connect(form, server.Name);
                    // Five links and the help button give six launches.
                    foreach (string link in new[] { "downloadLinkLabel", "companyLinkLabel", "mailLinkLabel", "linkLabel2", "linkLabel1" })
                    {
                        LinkLabel label = Window.Get<LinkLabel>(form, link);
                        Window.Raise(label, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(label.Links[0]));
                    }
                    Window.Raise(form, "OnHelpButtonClicked", new System.ComponentModel.CancelEventArgs());

                    string help = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "help.html");
                    string opened = Path.Combine(bin, "opened");
                    // Launches run in other processes, so the test waits up to 100 × 100 ms = 10 s
                    // for six lines.
                    for (int i = 0; i < 100 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 6); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    // Both lists are sorted because launch order is not fixed. The help.html file
                    // beside the executable is expected twice.
                    Assert.Equal(new[] { "http://www.microsoft.com/downloads/details.aspx?familyid=11350B1F-8F44-4DB6-B542-4A4B869C2FF1&displaylang=en",
                        "http://www.vendor.example/evvono.aspx", "mailto:support@vendor.example?subject=evvoNo Support",
                        "http://www.vendor.example/evvono_video.aspx", help, help }.OrderBy(l => l), File.ReadAllLines(opened).OrderBy(l => l));
                }
            }
            finally
            {
                // PATH is restored and the folder deleted even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void PositionServersDatabaseAndFileNamesSurviveARestart()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                string script = Path.Combine(server.Root, "count.sql");
                File.WriteAllText(script, "SELECT COUNT(*) FROM item\r\n");
                using (MainForm form = Connected(server, "Shop"))
                using (new Dialogs(Dialogs.Agree))
                {
                    BackupTo(form, @"C:\Data\Shop.bak", "btnBackupData");
                    Window.Get<ComboBox>(form, "scriptComboBox").Text = script;
                    Window.Click(form, "btnRunScript");
                    // Location, server, database and the backup and script files used are all set
                    // by this point, and closing the window must save them.
                    form.Location = new System.Drawing.Point(210, 140);
                    form.Close();
                }

                // The new window must show the saved position, reconnect to the saved server and
                // reselect Shop. Its file boxes list exactly the one file each that was used
                // before.
                using (MainForm form = Window.Restart())
                {
                    Assert.Equal(new System.Drawing.Point(210, 140), form.Location);
                    Assert.Equal(server.Name, Window.Get<ComboBox>(form, "serverComboBox").Text);
                    Assert.StartsWith("Detected:", Window.Get<Label>(form, "infoLabel").Text);
                    Assert.Equal("Shop", Window.Get<ComboBox>(form, "databaseComboBox").Text);
                    Assert.True(Window.Get<Button>(form, "btnDetach").Enabled);
                    Assert.Equal(new[] { @"C:\Data\Shop.bak" }, Items(Window.Get<ComboBox>(form, "backupFileComboBox").Items));
                    Assert.Equal(new[] { script }, Items(Window.Get<ComboBox>(form, "scriptComboBox").Items));
                }
            }
        }

        /// <summary>
        /// Copies the combo box items into a string array so Assert.Equal can compare them with a
        /// string list.
        /// </summary>
        static string[] Items(System.Collections.IList list)
        {
            string[] items = new string[list.Count];
            list.CopyTo(items, 0);
            return items;
        }
    }
}
