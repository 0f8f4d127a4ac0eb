using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace evvoNo.Tests
{
    /// <summary>
    /// The command-line jobs through ParseCommandString.Proccess, as Program.Main calls it
    /// behind the licence check, against the SQL Server stand-in.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Returns what Proccess returns; Program.Main skips the main window when this is true, and
        /// these tests expect true once a job has run.
        /// </summary>
        static bool Run(params string[] args)
        {
            return ParseCommandString.Proccess(args);
        }

        [Fact]
        public void StartSqlStartsTheNamedInstance()
        {
            // A fresh folder name for each run keeps this run's catalog and pid files apart from
            // those of other runs.
            string root = Path.Combine(Path.GetTempPath(), "evvono-net-" + Guid.NewGuid().ToString("N"));
            int port = StandIn.FreePort();
            string path = Environment.GetEnvironmentVariable("PATH");
            // With stubs/bin first on PATH, the process that /startsql starts is found there; the
            // two variables set the root folder and the port that the checks below use.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(StandIn.Repository, "stubs", "bin") + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("EVVONO_SQLSERVER_ROOT", root);
            Environment.SetEnvironmentVariable("EVVONO_SQLSERVER_PORT", port.ToString());
            try
            {
                Assert.True(Run("/startsql", "/server", "EVVTEST"));

                using (SqlConnection connection = new SqlConnection("Data Source=127.0.0.1," + port + ";User ID=sa;Password=;Pooling=false"))
                {
                    connection.Open();
                    // Connecting on that port and reading this version proves that the named
                    // instance is up, not just that Run returned true.
                    Assert.Equal("09.00.1399", connection.ServerVersion);
                }
                Assert.True(File.Exists(Path.Combine(root, "catalog.EVVTEST.json")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                // The started instance outlives the call, so it is killed through the pid it wrote
                // under the root; PATH is restored first so that a failure here doesn't leave it
                // changed.
                Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(root, "EVVTEST.pid")).Trim())).Kill();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DatabaseExistAnswersInTheExitCode()
        {
            using (StandIn server = new StandIn())
            {
                Func<string, int> exitCode = database =>
                {
                    // Runs ChildProcess.Main from this test assembly under mono, because
                    // /databaseexist ends its process with the answer as the exit code;
                    // ChildProcess returns 2 when Proccess returns false.
                    ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" /databaseexist /server {1} {2}",
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "evvoNo.Tests.exe"), server.Name, database));
                    psi.UseShellExecute = false;
                    using (Process child = Process.Start(psi))
                    {
                        child.WaitForExit();
                        return child.ExitCode;
                    }
                };

                // Exit code 1 means the database exists and 0 means it doesn't: msdb exists,
                // Nowhere doesn't.
                Assert.Equal(1, exitCode("/database msdb"));
                Assert.Equal(0, exitCode("/database Nowhere"));
                // Without /database the switch is dropped and Program.Main goes on to the main window.
                Assert.Equal(2, exitCode(""));
            }
        }

        [Fact]
        public void AttachAttachesTheDataFileWithANewLog()
        {
            using (StandIn server = new StandIn())
            {
                // NewDataFile gives a data file that isn't attached yet; attaching with only
                // /mdfpath leaves the server to create Shop_log.ldf next to it.
                string data = server.NewDataFile("Shop");

                Assert.True(Run("/attach", "/server", server.Name, "/database", "Shop", "/mdfpath", data));

                Assert.Equal("ONLINE", server.Property("Shop", "Status"));
                Assert.True(File.Exists(server.Local(@"C:\Data\Shop_log.ldf")));
            }
        }

        [Fact]
        public void DetachRemovesTheDatabaseAndKeepsItsFiles()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");

                Assert.True(Run("/detach", "/server", server.Name, "/database", "Shop"));

                // DBNull here means the server no longer reports Shop after the detach, while its
                // .mdf stays on disk.
                Assert.Equal(DBNull.Value, server.Property("Shop", "Status"));
                Assert.True(File.Exists(server.Local(@"C:\Data\Shop.mdf")));
            }
        }

        [Fact]
        public void DisconnectDbEndsTheSessionsOfTheDatabase()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                // This open session is the one /disconnectdb must end; the query that follows
                // proves the connection is dead and not just idle.
                using (SqlConnection user = server.Open("Shop"))
                {
                    Assert.True(Run("/disconnectdb", "/server", server.Name, "/database", "Shop"));

                    // No sysprocesses row is left for Shop's dbid, so Scalar returns null.
                    Assert.Null(server.Scalar("SELECT sp.spid FROM sysprocesses sp WHERE sp.dbid IN (select sd.dbid from sysdatabases sd where sd.[name]=N'Shop')"));
                    SqlCommand command = user.CreateCommand();
                    command.CommandText = "SELECT COUNT(*) FROM item";
                    Assert.ThrowsAny<Exception>(() => command.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void BackupDbWritesABackupThatRestores()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                server.Scalar("INSERT INTO item VALUES (1, N'tea')", "Shop");

                // The file path comes right after /backupdb and is a path as the server sees it;
                // Local maps it to the test's file.
                Assert.True(Run("/backupdb", @"C:\Data\Shop.bak", "/server", server.Name, "/database", "Shop"));

                Assert.True(File.Exists(server.Local(@"C:\Data\Shop.bak")));
                // Deleting the row after the backup means tea can only come back through the
                // restore.
                server.Scalar("DELETE FROM item", "Shop");
                server.Scalar(@"RESTORE DATABASE Shop FROM DISK = N'C:\Data\Shop.bak'");
                Assert.Equal("tea", server.Scalar("SELECT name FROM item", "Shop"));
            }
        }

        [Fact]
        public void BackupLogWritesTheStatementsSinceTheLastLogBackup()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                server.Scalar("INSERT INTO item VALUES (1, N'tea')", "Shop");

                Assert.True(Run("/backuplog", @"C:\Data\Shop1.trn", "/server", server.Name, "/database", "Shop"));

                Assert.Contains("INSERT INTO item VALUES (1, N'tea')", File.ReadAllText(server.Local(@"C:\Data\Shop1.trn")));
            }
        }

        /// <summary>
        /// Backs up Shop, then two logs; a third change is never backed up.
        /// </summary>
        static void BackupChain(StandIn server)
        {
            server.Attach("Shop");
            server.Scalar(@"BACKUP DATABASE Shop TO DISK = N'C:\Data\Shop.bak'");
            server.Scalar("INSERT INTO item VALUES (1, N'tea')", "Shop");
            server.Scalar(@"BACKUP LOG Shop TO DISK = N'C:\Data\Shop1.trn'");
            server.Scalar("INSERT INTO item VALUES (2, N'milk')", "Shop");
            server.Scalar(@"BACKUP LOG Shop TO DISK = N'C:\Data\Shop2.trn'");
            // The cake row comes after the last log backup, so no restore of this chain can bring
            // it back.
            server.Scalar("INSERT INTO item VALUES (3, N'cake')", "Shop");
        }

        [Fact]
        public void RestoreDbAppliesTheLogsInOrderAndRecovers()
        {
            using (StandIn server = new StandIn())
            {
                BackupChain(server);

                // /restorelog and /rl both name a log; the logs follow the full backup in the
                // order given, and the database is recovered at the end.
                Assert.True(Run("/restoredb", @"C:\Data\Shop.bak", "/restorelog", @"C:\Data\Shop1.trn", "/rl", @"C:\Data\Shop2.trn",
                    "/server", server.Name, "/database", "Shop"));

                Assert.Equal("ONLINE", server.Property("Shop", "Status"));
                // tea comes from Shop1.trn and milk from Shop2.trn, and cake is missing because it
                // was written after Shop2.trn.
                Assert.Equal("tea,milk", server.Scalar("SELECT group_concat(name) FROM (SELECT name FROM item ORDER BY id)", "Shop"));
            }
        }

        [Fact]
        public void RestoreLogOutOfOrderLeavesTheDatabaseRestoring()
        {
            using (StandIn server = new StandIn())
            {
                BackupChain(server);

                // The result isn't checked: with Shop2 before Shop1 the chain is broken, and only
                // the missing recovery is checked.
                Run("/restoredb", @"C:\Data\Shop.bak", "/rl", @"C:\Data\Shop2.trn", "/rl", @"C:\Data\Shop1.trn", "/server", server.Name, "/database", "Shop");

                Assert.Equal("RESTORING", server.Property("Shop", "Status"));
            }
        }

        [Fact]
        public void ShrinkGivesBackFreeSpace()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                // before is the size of the data file with free space left in it, and the shrink
                // must cut it below a tenth, so 10 MB must end under 1 MB.
                long before = server.LeaveFreeSpace("Shop");

                Assert.True(Run("/shrink", "/server", server.Name, "/database", "Shop"));

                Assert.True(new FileInfo(server.Local(@"C:\Data\Shop.mdf")).Length < before / 10);
            }
        }

        [Fact]
        public void RunSqlRunsTheScriptInTheDatabase()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                string script = Path.Combine(server.Root, "script.sql");
                // Two batches split by GO lines with CRLF endings; the second inserts 5 and 7, so
                // the sum read back is 12, as a long.
                File.WriteAllText(script, "CREATE TABLE price (id int, value int)\r\nGO\r\nINSERT INTO price VALUES (1, 5)\r\nINSERT INTO price VALUES (2, 7)\r\nGO\r\n");

                Assert.True(Run("/runsql", script, "/server", server.Name, "/database", "Shop"));

                Assert.Equal(12L, server.Scalar("SELECT SUM(value) FROM price", "Shop"));
            }
        }

        [Fact]
        public void SeveralSwitchesRunInOrder()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                using (SqlConnection user = server.Open("Shop"))
                {
                    // /server and /database come before the jobs here; both the backup and the
                    // detach take effect even though /detach is listed before /backupdb and a
                    // session is open.
                    Assert.True(Run("/server", server.Name, "/database", "Shop", "/detach", "/backupdb", @"C:\Data\Shop.bak", "/disconnectdb"));
                }

                Assert.True(File.Exists(server.Local(@"C:\Data\Shop.bak")));
                Assert.Equal(DBNull.Value, server.Property("Shop", "Status"));
            }
        }

        /// <summary>
        /// A missing data file drops the attach, and the restore after it still runs.
        /// </summary>
        [Fact]
        public void AMissingFileClearsItsAction()
        {
            using (StandIn server = new StandIn())
            {
                server.Attach("Shop");
                server.Scalar(@"BACKUP DATABASE Shop TO DISK = N'C:\Data\Shop.bak'");
                server.Scalar("EXEC sp_detach_db N'Shop'");

                // The missing .mdf drops only the attach; Shop was detached just before, so ONLINE
                // can only come from the /restoredb that follows.
                Assert.True(Run("/attach", "/mdfpath", @"C:\Data\Missing.mdf", "/restoredb", @"C:\Data\Shop.bak", "/server", server.Name, "/database", "Shop"));

                Assert.Equal("ONLINE", server.Property("Shop", "Status"));
            }
        }
    }
}
