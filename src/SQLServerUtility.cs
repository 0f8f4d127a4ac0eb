using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using evvoNo.Classes;

namespace evvoNo
{
    /// <summary>
    /// General Class that is used to interact and perform general tasks against a SQL Server instance.
    /// </summary>
    class SQLServerUtility : IDisposable
    {
        #region Globals

        /// <summary>
        /// Owned by this instance, replaced by ChangeSQLServer and closed by Dispose.
        /// GetSqlConnection hands out this same object, so a caller that closes it breaks every
        /// method here.
        /// </summary>
        protected SqlConnection sqlConnection;

        /// <summary>
        /// Built from the server version, so it must stay in step with sqlConnection.
        /// </summary>
        protected SQLQueries sqlQueries;


        /// <summary>
        /// Gets the Sql Connection object in use.
        /// </summary>
        /// <returns>A SqlConnection object.</returns>
        public SqlConnection GetSqlConnection()
        {
            return sqlConnection;
        }

        public String ServerVersion
        {
            get
            {
                // Throws once the connection is closed, for example after Dispose.
                return sqlConnection.ServerVersion;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SQLServerUtility class.
        /// </summary>
        /// <param name="SQLServerName">The name of the SQL Server instance.</param>
        public SQLServerUtility(String SQLServerName)
        {
            // No Initial Catalog or Connect Timeout is given, so the login's default database and
            // the default 15 second timeout apply, and only integrated security is tried.
            sqlConnection = new SqlConnection(String.Format("Integrated Security=SSPI;Persist Security Info=False;Data Source={0}", SQLServerName));

            sqlConnection.Open();

            // Open must come first, because ServerVersion needs an open connection. The queries
            // are chosen by that version.
            sqlQueries = new SQLQueries(sqlConnection.ServerVersion);
        }


        /// <summary>
        /// Creates and opens a connection to the master database of a SQL Server instance.
        /// </summary>
        /// <param name="SQLServerName">The name of the SQL Server instance.</param>
        /// <param name="TimeOut">Connection time out in seconds.</param>
        private SqlConnection CreateConnection(String SQLServerName, int TimeOut)
        {
            SqlConnection connection;

            // Three attempts in order: integrated security, then the fallback account from
            // settings, then whatever ConnectionManager supplies. Each later attempt runs only
            // when the earlier one threw.
            try
            {
                connection = new SqlConnection(String.Format("Integrated Security=SSPI;Persist Security Info=False;Data Source={0};Initial Catalog=master;Connect Timeout={1}", SQLServerName, TimeOut));

                connection.Open();
            }
            catch
            {
                //try again with the fallback account of the settings (by default the sa user and a blank password)
                try
                {
                    // The password is wrapped in double quotes inside the connection string, and
                    // Persist Security Info is True here, unlike the other attempts.
                    connection = new SqlConnection(String.Format("Persist Security Info=True;User ID={2};Password=\"{3}\";Data Source={0};Initial Catalog=master;Connect Timeout={1}", SQLServerName, TimeOut,
                        Properties.Settings.Default.FallbackUserID, Properties.Settings.Default.FallbackPassword));

                    connection.Open();
                }
                catch
                {
                    //try again with username / password from Connection Manager 
                    String connString = String.Format("Integrated Security=SSPI;Persist Security Info=False;Data Source={0};Initial Catalog=master;Connect Timeout={1}", SQLServerName, TimeOut);

                    // connString is passed by ref, so the third attempt uses whatever string
                    // Connect leaves in it, not necessarily the integrated one built above. When
                    // Connect returns false, the bare throw rethrows the exception from the
                    // fallback account attempt, not the first one. An exception from the third
                    // Open propagates as is.
                    if (ConnectionManager.Connect(ref connString))
                    {
                        connection = new SqlConnection(connString);

                        connection.Open();
                    }
                    else
                        throw;  //rethrow the exception
                }
            }

            return connection;
        }


        /// <summary>
        /// Initializes a new instance of the SQLServerUtility class.
        /// </summary>
        /// <param name="SQLServerName">The name of the SQL Server instance.</param>
        /// <param name="TimeOut">Connection time out in seconds.</param>
        public SQLServerUtility(String SQLServerName, int TimeOut)
        {
            sqlConnection = CreateConnection(SQLServerName, TimeOut);

            sqlQueries = new SQLQueries(sqlConnection.ServerVersion);
        }

        /// <summary>
        /// Changes the current SQLServerUtility Object to a different SQL Server Instance
        /// </summary>
        /// <param name="SQLServerName">The name of the SQL Server instance.</param>
        /// <param name="TimeOut">Connection time out in seconds.</param>
        public void ChangeSQLServer(String SQLServerName, int TimeOut)
        {
            // The new connection is opened before the old one is closed, so a failed connect
            // throws and leaves this object on its previous server.
            SqlConnection sqlConn = CreateConnection(SQLServerName, TimeOut);

            // Compared while both connections are open, since ServerVersion throws on a closed
            // SqlConnection. SQLQueries is rebuilt only when the version string differs, because
            // it is built from that string.
            if (sqlConn.ServerVersion != sqlConnection.ServerVersion)
                sqlQueries = new SQLQueries(sqlConn.ServerVersion);

            sqlConnection.Close();

            sqlConnection = sqlConn;
        }

        #endregion

        #region Public Functions


        /// <summary>
        /// Returns the version of the connected SQL Server.
        /// </summary>
        /// <returns>A string that represents the version of the connected SQL Server .</returns>
        public String GetSQLServerVersion()
        {
            String SQLServerVersion = String.Empty;

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = sqlQueries.GetSQLServerVersion;

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                // No row leaves the result as String.Empty.
                if (reader.Read())
                {
                    SQLServerVersion = reader[0].ToString();
                }
            }
            finally
            {
                reader.Close();
            }

            return SQLServerVersion;
        }

        public int GetYearServerVersion()
        {
            try
            {

                // ServerVersion looks like "11.00.2100", so the text before the first dot is the
                // major version. A closed connection or a null version throws, and the catch turns
                // that into 0.
                string majorVersion = sqlConnection.ServerVersion.Split('.')[0];

                int result;

                // Majors 10 to 17 index the table at major minus 10, e.g. "13" gives index 3 and
                // returns 2016. Majors outside 8 to 17 come back unchanged, and an unparsable
                // major returns 0.
                if (Int32.TryParse(majorVersion, out result))
                {
                    if (result == 8)
                        return 2000;
                    else if (result == 9)
                        return 2005;
                    else if (result >= 10 && result <= 17)
                        return new int[] { 2008, 2012, 2014, 2016, 2017, 2019, 2022, 2025 }[result - 10];
                    else
                        return result;
                }
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the ProductLevel (RTM, SP1, SP2, etc) of the SQL Server.
        /// </summary>
        /// <returns>A string that represents the ProductLevel of the SQL Server.</returns>
        public String GetSQLServerProductLevel()
        {
            String SQLServerLevel = String.Empty;

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = sqlQueries.GetSQLServerProductLevel;

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                // No row leaves the result as String.Empty.
                if (reader.Read())
                {
                    SQLServerLevel = reader[0].ToString();
                }
            }
            finally
            {
                reader.Close();
            }

            return SQLServerLevel;
        }

        /// <summary>
        /// Returns the Edition (Standard, Enterprise, Web, Express, Developer) of the SQL Server.
        /// </summary>
        /// <returns>A string that represents the Edition of the SQL Server.</returns>
        public String GetSQLServerEdition()
        {
            String SQLServerEdition = String.Empty;

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = sqlQueries.GetSQLServerEdition;

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                // No row leaves the result as String.Empty.
                if (reader.Read())
                {
                    SQLServerEdition = reader[0].ToString();
                }
            }
            finally
            {
                reader.Close();
            }

            return SQLServerEdition;
        }

        /// <summary>
        /// Returns the names of the databases, with the system databases listed last.
        /// </summary>
        /// <returns>A StringCollection containing the database names.</returns>
        public StringCollection GetDatabases()
        {
            StringCollection dbs = new StringCollection();

            StringCollection sdbs = new StringCollection();

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = sqlQueries.GetDatabases;

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                while (reader.Read())
                {
                    String dbn = reader["name"].ToString();

                    // The four system databases are held back and appended after the user
                    // databases. The name match is case-sensitive, and both groups keep the order
                    // the query returned.
                    if (dbn == "master" || dbn == "tempdb" || dbn == "model" || dbn == "msdb")
                        sdbs.Add(dbn);
                    else
                        dbs.Add(dbn);
                }
            }
            finally
            {
                reader.Close();
            }

            foreach (String dbn in sdbs)
            {
                dbs.Add(dbn);
            }

            return dbs;
        }

        /// <summary>
        /// Checks to see if a database exists.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <returns>True if the database exists, False otherwise.</returns>
        public Boolean IsDatabaseExists(String DatabaseName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.GetDatabaseBID, DatabaseName);

            // Starts as null because ExecuteReader runs inside the try, so the finally must not
            // close a reader that was never created.
            SqlDataReader reader = null;

            try
            {
                reader = cmd.ExecuteReader();
                // Any returned row counts as the database existing.
                return reader.Read();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

        }


        /// <summary>
        /// Checks to see if a File exists. File can be a file or a directory.
        /// C:/SQLBANK.bak or C:/Program Files/Common Files
        /// </summary>
        /// <param name="FileName">The File Path.</param>
        /// <returns>True if the File exists, False otherwise.</returns>
        public Boolean IsFileExists(String FileName)
        {
            // Null or empty paths return false without querying the server.
            if (String.IsNullOrEmpty(FileName))
                return false;

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.FileExists, FileName);

            SqlDataReader reader = null;

            try
            {
                reader = cmd.ExecuteReader();
                // Only a first column equal to "1" counts as existing. No row gives false.
                return reader.Read() && reader[0].ToString().Equals("1", StringComparison.InvariantCultureIgnoreCase);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

        }

        /// <summary>
        /// Returns the number of users connected to a database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <returns>The number of users connected.</returns>
        public int GetConnectionCount(String DatabaseName)
        {
            int count = 0;
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.GetConnectionCount, DatabaseName);

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                if (reader.Read())
                {
                    // No row or a non-numeric value leaves the count at 0.
                    Int32.TryParse(reader["Connections"].ToString(), out count);
                }
            }
            finally
            {
                reader.Close();
            }

            return count;
        }


        /// <summary>
        /// Kill Session Process IDs against a SQL Database. It kills all user SPIDS (Session Process IDs)
        /// </summary>
        /// <param name="DatabaseName">The name of the database to perform the operation.</param>
        public void KillSessionPIDs(String DatabaseName)
        {
            List<object> spids = new List<object>();

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.GetSessionPIDs, DatabaseName);

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                while (reader.Read())
                {
                    spids.Add(reader["spid"]);
                }
            }
            finally
            {
                reader.Close();
            }

            // The SPIDs are collected first and killed only after the reader closes, because a
            // SqlConnection without MARS allows no other command while a reader is open. The same
            // command object is reused for each kill.
            foreach (object spid in spids)
            {
                cmd.CommandText = String.Format(sqlQueries.KillSessionPID, spid);
                // Each kill failure is ignored, so one failing KILL does not stop the remaining
                // ones.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Get the physical filenames of a database. It returns the filenames or an empty values if data or log files are not found.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <returns>A StringCollection containing the Data File which had index = 0 and Log File which has index = 1.</returns>
        public StringCollection GetDatabaseFiles(String DatabaseName)
        {
            StringCollection filenames = new StringCollection();

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.GetDatabaseInfo, DatabaseName);

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                // The first result set is skipped, and file rows are read from the second one.
                if (reader.NextResult())
                {
                    while (reader.Read())
                    {
                        // Only the first "data only" row is taken, then the first "log only" row
                        // after it. A log row seen before any data row is ignored. The result can
                        // hold zero, one or two names.
                        if (filenames.Count == 0 && reader["usage"].ToString() == "data only")
                        {
                            filenames.Add(reader["filename"].ToString());
                        }
                        else if (filenames.Count == 1 && reader["usage"].ToString() == "log only")
                        {
                            filenames.Add(reader["filename"].ToString());
                            break;
                        }
                    }

                }
            }
            finally
            {
                reader.Close();
            }

            return filenames;
        }


        /// <summary>
        /// Attaches a database from a physical file. It issues the sp_attach_db command ( attach the data file and log file ). 
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName1">The path to the main ( data ) file.</param>
        /// <param name="FileName2">The path to the log file ot could be and empty string.</param>
        public void AttachDatabase(String DatabaseName, String FileName1, String FileName2)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            // A null or empty log path selects the single-file attach form.
            cmd.CommandText = (String.IsNullOrEmpty(FileName2) ? String.Format(sqlQueries.AttachDatabase1, DatabaseName, FileName1) :
                                                                 String.Format(sqlQueries.AttachDatabase2, DatabaseName, FileName1, FileName2));

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Detaches a database. 
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        public void DetachDatabase(String DatabaseName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.DetachDatabase, DatabaseName);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Backs up a database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path where the backup will take place.</param>
        public void BackupDatabase(String DatabaseName, String FileName)
        {
            // Uses a 60 second command timeout.
            BackupDatabase(DatabaseName, FileName, 60);
        }

        /// <summary>
        /// Backs up a database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path where the backup will take place.</param>
        /// <param name="TimeOut">Command time out in seconds.</param>
        public void BackupDatabase(String DatabaseName, String FileName, int TimeOut)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.BackupDatabase, DatabaseName, FileName);

            // Values of 30 or less keep the SqlCommand default of 30 seconds, so this can only
            // raise the timeout.
            if (TimeOut > 30)
                cmd.CommandTimeout = TimeOut;

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Restores a database backup.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path of the database backup file.</param>
        public void RestoreDatabase(String DatabaseName, String FileName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.RestoreDatabase, DatabaseName, FileName);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Backs up a database log file. 
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path where the backup will take place.</param>
        public void BackupLog(String DatabaseName, String FileName)
        {
            // Uses a 60 second command timeout.
            BackupLog(DatabaseName, FileName, 60);
        }

        /// <summary>
        /// Backs up a database log file. 
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path where the backup will take place.</param>
        /// <param name="TimeOut">Command time out in seconds.</param>
        public void BackupLog(String DatabaseName, String FileName, int TimeOut)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.BackupLog, DatabaseName, FileName);

            // As in BackupDatabase, only values above 30 change the timeout.
            if (TimeOut > 30)
                cmd.CommandTimeout = TimeOut;

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Restores a database log backup.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path of the database log backup file.</param>
        public void RestoreLog(String DatabaseName, String FileName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.RestoreLog, DatabaseName, FileName);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Restores a database with no recovery stating.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path of the database backup file.</param>
        public void RestoreDatabaseNoRecovery(String DatabaseName, String FileName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.RestoreDatabaseNoRecovery, DatabaseName, FileName);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Restores a database log backup with no recovery stating.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="FileName">The path of the database log backup file.</param>
        public void RestoreLogNoRecovery(String DatabaseName, String FileName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.RestoreLogNoRecovery, DatabaseName, FileName);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Truncates the database log.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        public void TruncateLog(String DatabaseName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.TruncateLog, DatabaseName);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Execute a Script against a SQL Server Database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="SQLText">The script text to execute.</param>
        /// <returns>TRUE on Execution Success, False otherwise.</returns>
        public Boolean RunScript(String DatabaseName, String SQLText)
        {
            // Returns false only for null or empty text. Any execution failure throws instead of
            // returning false.
            if (String.IsNullOrEmpty(SQLText))
                return false;

            String[] scripts = ScriptParser.ParseScript(SQLText);

            // If the parser yields nothing, the whole text runs as a single batch.
            if (scripts == null || scripts.Length == 0)
                scripts = new String[] { SQLText };

            // A separate connection built from the same connection string keeps the transaction
            // and the ChangeDatabase call away from the shared sqlConnection.
            SqlConnection conn = new SqlConnection(sqlConnection.ConnectionString);

            try
            {
                conn.Open();

                if (!String.IsNullOrEmpty(DatabaseName))
                    conn.ChangeDatabase(DatabaseName);

                // All batches run in one transaction, so either every batch commits or none does.
                SqlTransaction t = conn.BeginTransaction();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.Transaction = t;

                    foreach (String script in scripts)
                    {
                        cmd.CommandText = script;

                        cmd.ExecuteNonQuery();
                    }

                    t.Commit();
                }
                catch
                {
                    // A failed rollback is swallowed so that the bare throw below still reports
                    // the batch error.
                    try
                    {
                        t.Rollback();
                    }
                    catch
                    { }

                    throw;
                }
            }
            finally
            {
                conn.Close();
            }

            return true;
        }

        /// <summary>
        /// Returns the Recovery Model (Simple, Bulk-Logged, Full) of a SQL Server Database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <returns>A string that represents the Recovery Model of the SQL Database.</returns>
        public String GetRecoveryModel(String DatabaseName)
        {
            String RecoveryModel = String.Empty;

            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.GetRecoveryModel, DatabaseName);

            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                // No row, for example an unknown database name, leaves the result as String.Empty.
                if (reader.Read())
                {
                    RecoveryModel = reader[0].ToString();
                }
            }
            finally
            {
                reader.Close();
            }

            return RecoveryModel;
        }

        /// <summary>
        /// Sets the Recovery Model of a SQL Server Database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        /// <param name="RecoveryModel">The recovery model to set. Possible Values: SIMPLE, BULK_LOGGED, FULL.</param>
        public void SetRecoveryModel(String DatabaseName, String RecoveryModel)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.SetRecoveryModel, DatabaseName, RecoveryModel);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Shrinks a database.
        /// </summary>
        /// <param name="DatabaseName">The name of the database.</param>
        public void ShrinkDatabase(String DatabaseName)
        {
            SqlCommand cmd = sqlConnection.CreateCommand();

            cmd.CommandText = String.Format(sqlQueries.ShrinkDatabase, DatabaseName);

            cmd.ExecuteNonQuery();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only closes the current connection. After ChangeSQLServer the earlier connection is
            // already closed.
            sqlConnection.Close();
        }

        #endregion
    }
}
