/*
 * Starts sqlserver.py under python3 as a separate process for one test, keeping its files in a
 * fresh temp folder, Root, and gives the test direct SQL access to it. The constructor blocks
 * until the process prints a line starting with listening. Each helper then opens its own unpooled
 * sa connection with a blank password. Local maps Windows paths such as C:\Data\Shop.mdf to files
 * under Root, and Dispose kills the process and deletes the folder.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace evvoNo.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in (stubs/sqlserver) on a free port over a new disk for one test,
    /// with the stand-in Windows logon set for SSPI.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        public static readonly string Repository = FindRepository();
        readonly Process process;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "evvono-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;

        public StandIn(string arguments = "", int port = 0)
        {
            // A port of 0 asks FreePort for one; ServerBrowseTests passes 1433.
            Port = port == 0 ? FreePort() : port;
            // Set in this process's environment, so the app under test and the started process
            // inherit them. Tests may later repoint NTLM_USER_FILE to make Windows sign-in fail.
            Environment.SetEnvironmentVariable("ODBCSYSINI", Path.Combine(Repository, "stubs", "odbc", "build"));
            Environment.SetEnvironmentVariable("NTLM_USER_FILE", Path.Combine(Repository, "stubs", "windows", "ntlm_user_file"));
            ProcessStartInfo psi = new ProcessStartInfo("python3", string.Format("\"{0}\" --root \"{1}\" --port {2} {3}",
                Path.Combine(Repository, "stubs", "sqlserver", "sqlserver.py"), Root, Port, arguments));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi);
            // Blocks until the process reports that it is listening, so no connection is tried
            // before that.
            while (!process.StandardOutput.ReadLine().StartsWith("listening"))
            {
            }
        }

        public string Name
        {
            get { return "127.0.0.1," + Port; }
        }

        /// <summary>
        /// Where a Windows path of the stand-in lies on this machine's disk.
        /// </summary>
        public string Local(string windowsPath)
        {
            // The drive letter becomes a folder and the rest follows it: Substring(3) skips C:\,
            // so C:\Data\Shop.mdf maps to Root/C/Data/Shop.mdf.
            return Path.Combine(Root, windowsPath.Substring(0, 1), windowsPath.Substring(3).Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// An empty file is an empty database for the stand-in; returns its Windows path.
        /// </summary>
        public string NewDataFile(string name)
        {
            string path = @"C:\Data\" + name + ".mdf";
            Directory.CreateDirectory(Path.GetDirectoryName(Local(path)));
            File.WriteAllBytes(Local(path), new byte[0]);
            return path;
        }

        /// <summary>
        /// Attaches a new empty database with a table item (id, name).
        /// </summary>
        public void Attach(string database)
        {
            // sp_attach_db gets the name and the empty .mdf from NewDataFile. The table is then
            // created in that database rather than in master.
            Scalar(string.Format("EXEC sp_attach_db N'{0}', N'{1}'", database, NewDataFile(database)));
            Scalar("CREATE TABLE item (id int PRIMARY KEY, name nvarchar(50))", database);
        }

        /// <summary>
        /// Fills the database's table item with 2 MB and empties it again; returns the data file's size.
        /// </summary>
        public long LeaveFreeSpace(string database)
        {
            // A recursive CTE makes 20 rows of 100000 zero bytes each, 2,000,000 bytes in all.
            // Deleting them leaves the space inside the file.
            Scalar("WITH RECURSIVE n(v) AS (SELECT 1 UNION ALL SELECT v + 1 FROM n WHERE v < 20) INSERT INTO item SELECT v, zeroblob(100000) FROM n", database);
            Scalar("DELETE FROM item", database);
            return new FileInfo(Local(@"C:\Data\" + database + ".mdf")).Length;
        }

        public object Property(string database, string property)
        {
            // ExecuteScalar hands back SQL NULL as DBNull.Value, which tests read as an unknown
            // database.
            return Scalar(string.Format("SELECT DATABASEPROPERTYEX(N'{0}', '{1}')", database, property));
        }

        public object Scalar(string sql, string database = "master")
        {
            using (SqlConnection connection = Open(database))
            {
                SqlCommand command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public SqlConnection Open(string database = "master")
        {
            // Pooling=false makes each Open a separate session and leaves no pooled connection
            // behind to the killed process.
            SqlConnection connection = new SqlConnection(string.Format("Data Source={0};User ID=sa;Password=;Initial Catalog={1};Pooling=false", Name, database));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Port 0 lets the system choose a loopback port, which is read back and then released.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Walks up from the test's output folder until one holds stubs/sqlserver/sqlserver.py.
        /// </summary>
        static string FindRepository()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "sqlserver", "sqlserver.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public void Dispose()
        {
            // Pools are cleared before the kill, and the wait ensures the process has exited
            // before Root is deleted.
            SqlConnection.ClearAllPools();
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
