/*
 * Runs SQL Server maintenance from command-line switches. Proccess builds an instance whose
 * constructor parses the arguments into fields, then calls Run on it. Parse matches switches
 * case-insensitively and takes the next argument as the value of a valued switch. It then clears
 * every database operation when no /database is given, defaults the server to "(local)" and drops
 * a /runsql path that does not exist locally. Run handles /startsql on its own. Otherwise it opens
 * an SQLServerUtility and works in a fixed order, whatever order the switches were typed in:
 * existence check, script, disconnect, attach, backups, restores, shrink, detach.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Collections.Specialized;

namespace evvoNo
{
    class ParseCommandString
    {
        //1) Start SQL Server Service: /startsql
        //   e.g. evvoNo.exe /startsql /server InstanceName
        //2) Is Database Exist: /databaseexist
        //   Exit code: 1=Exist, 0=Not Exist
        //   e.g. evvoNo.exe /databaseexist /server ServerName /database TestDB
        //3) Attach Database: /attach
        //   e.g. evvoNo.exe /attach /server ServerName /database TestDB /mdfpath C:\TestDB.mdf /ldfpath C:\TestDB_new.ldf
        //4) Detach Database: /detach
        //   e.g. evvoNo.exe /detach /server ServerName /database TestDB
        //5) Disconnect All SQL User: /disconnectdb
        //   This command will disconnect all existing User from database, including those who run in SSMS.
        //6) evvoNo.exe /server ServerName /database TestDB /disconnectdb /backupdb C:\backupdb.bak /backuplog backuplog.trn /detach
        //7) Shrink Database: /shrink
        //8) Backup Database: /backupdb
        //9) Backup Log File: /backuplog
        //10) Restore Database: /restoredb
        //11) Restore Log File: /restorelog or /rl (may be repeated)
        //12) Run SQL Script: /runsql "SQL Script File Path"

        internal const string cParse = "1vC2eJOuc1t42I31xO0AN1S7F3025TtUj1c27391xILoZ26OaYK1owawe1WOjJf1269SW1TlilB1A7dGG1OVoUG0N2BQy12205D20eE242agD3R2cIsj80TQWHL1wK0IG1PZGiX1nx7o122gQWl1WyXJC1nDXST1TkePE1B4FUB1qVskV1Be1";


        #region Private Field

        /// <summary>
        /// Fields filled only by Parse; Run reads and may blank some of them, such as file paths
        /// that fail the existence check.
        /// </summary>
        private bool StartSQL;
        private string SQLServerName;
        private string DatabaseName;
        private string MDFPath;
        private string LDFPath;
        private bool Detach;
        private bool Attach;
        private bool DatabaseExist;
        private bool DisconnectDB;
        /// <summary>
        /// Path-valued options; null or empty means the operation was not requested.
        /// </summary>
        private string BackupDB;
        private string BackupLog;
        private string RestoreDB;
        /// <summary>
        /// Log backups in command-line order; Run restores them in this order and applies recovery
        /// only to the last one.
        /// </summary>
        private StringCollection RestoreLog;
        private string RunSQL;
        private bool Shrink;

        #endregion


        #region Public Methods


        #region Process

        /// <summary>
        /// Returns false for null or empty args and for any exception, otherwise Run's result; with
        /// /databaseexist the process ends with an exit code instead of returning.
        /// </summary>
        public static bool Proccess(string[] args)
        {
            if (args == null || args.Length == 0)
                return false;
            try
            {                
                ParseCommandString reader = new ParseCommandString(args);
                return reader.Run();
            }
            catch
            {
                return false;
            }
        }

        #endregion


        #region Parse 

        void Parse(string[] args)
        {
            // Unrecognised arguments are ignored; a valued switch given last with no value moves i
            // past the end and leaves its field unset.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLower())
                {
                    case "/startsql":
                        StartSQL = true;
                        break;
                    case "/server":
                        i = i + 1;
                        if (i < args.Length)
                            SQLServerName = args[i];
                        break;
                    case "/database":
                        i = i + 1;
                        if (i < args.Length)
                            DatabaseName = args[i];
                        break;
                    case "/mdfpath":
                        i = i + 1;
                        if (i < args.Length)
                            MDFPath = args[i];
                        break;
                    case "/ldfpath":
                        i = i + 1;
                        if (i < args.Length)
                            LDFPath = args[i];
                        break;
                    case "/detach":
                        Detach = true;
                        break;
                    case "/attach":
                        Attach = true;
                        break;
                    case "/databaseexist":
                        DatabaseExist = true;
                        break;
                    case "/disconnectdb":
                        DisconnectDB = true;
                        break;
                    case "/backupdb":
                        i = i + 1;
                        if (i < args.Length)
                            BackupDB = args[i];
                        break;
                    case "/backuplog":
                        i = i + 1;
                        if (i < args.Length)
                            BackupLog = args[i];
                        break;
                    case "/restoredb":
                        i = i + 1;
                        if (i < args.Length)
                            RestoreDB = args[i];
                        break;
                    case "/restorelog":
                    // /restorelog and /rl share this case and may repeat; each value is appended,
                    // so "/rl a.trn /rl b.trn" restores a.trn then b.trn.
                    case "/rl":
                        i = i + 1;
                        if (i < args.Length)
                        {
                            if (RestoreLog == null)
                                RestoreLog = new StringCollection();
                            RestoreLog.Add(args[i]);
                        }
                        break;
                    case "/runsql":
                        i = i + 1;
                        if (i < args.Length)
                            RunSQL = args[i];
                        break;
                    case "/shrink":
                        Shrink = true;
                        break;
                }
            }
            // Without a database name every database operation is cancelled, leaving only
            // /startsql and /runsql able to act.
            if (string.IsNullOrEmpty(DatabaseName))
            {
                Detach = false;
                Attach = false;
                DatabaseExist = false;
                DisconnectDB = false;
                Shrink = false;
                BackupDB = string.Empty;
                BackupLog = string.Empty;
                RestoreDB = string.Empty;
                RestoreLog = null;
            }
            if (string.IsNullOrEmpty(SQLServerName))
            {
                // "(local)" is also what StartSQLServer maps to the default service name.
                SQLServerName = "(local)";
            }
            // The script path is checked on the local file system here, whereas MDF, LDF and
            // restore paths are checked later through sql.IsFileExists.
            if (!string.IsNullOrEmpty(RunSQL))
            {
                if (!File.Exists(RunSQL))
                {
                    RunSQL = string.Empty;
                }
            }
        }

        #endregion


        #endregion


        #region Constructor

        private ParseCommandString(string[] args)
        {
            Parse(args);
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Starts a SQL Server Windows service with "net start". "(local)" maps to mssqlserver and
        /// any other name to mssql$Name, for example "SQLEXPRESS" gives "net start
        /// mssql$SQLEXPRESS". It waits about 26 seconds for net to finish, then kills the process
        /// if it is still running; all exceptions are swallowed.
        /// </summary>
        void StartSQLServer(string SQLServerName)
        {
            try
            {
                // The name is spliced into the net argument string, so a name containing a space,
                // tab, quote or slash is refused rather than passed on as extra arguments.
                if (SQLServerName.IndexOfAny(new char[] { ' ', '\t', '"', '/' }) >= 0)
                {
                    return;
                }
                if (SQLServerName.ToLower() == "(local)")
                {
                    SQLServerName = "mssqlserver";
                }
                else
                {
                    SQLServerName = string.Format("mssql${0}", SQLServerName);
                }
                ProcessStartInfo psi = new ProcessStartInfo("net", string.Format("start {0}", SQLServerName));
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                Process process = Process.Start(psi);
                int i = 0;
                while (!process.HasExited)
                {                    
                    // Integer division: the test is true once i reaches 260 before the increment,
                    // so at most 260 sleeps of 100 ms, about 26 seconds, happen before giving up.
                    if (i++ / 10 > 25)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Performs the parsed operations and returns true when at least one ran; /startsql returns
        /// true after starting the service without opening a database connection.
        /// </summary>
        bool Run()
        {
            if (StartSQL)
            {
                StartSQLServer(SQLServerName);
                return true;
            }
            // Starts as DatabaseExist, but that path ends the process, so in practice result
            // starts false and becomes true as each step actually runs.
            bool result = DatabaseExist;
            try
            {
                using (SQLServerUtility sql = new SQLServerUtility(SQLServerName))
                {
                    if (DatabaseExist)
                    {
                        if (sql.IsDatabaseExists(DatabaseName))
                        {
                            // Exit code 1 means the database exists and 0 means it does not;
                            // Environment.Exit ends the process here.
                            Environment.Exit(1);
                        }
                        else
                        {
                            Environment.Exit(0);
                        }
                        return true;
                    }
                    // A valid script is run against DatabaseName, which may be empty because Parse
                    // never clears RunSQL, and Run returns at once, so every other database switch
                    // is ignored.
                    if (!string.IsNullOrEmpty(RunSQL))
                    {
                        string scriptString;
                        using (StreamReader sr = File.OpenText(RunSQL))
                        {
                            scriptString = sr.ReadToEnd().Trim();
                            sr.Close();
                        }
                        return sql.RunScript(DatabaseName, scriptString);
                    }
                    if (!string.IsNullOrEmpty(DatabaseName))
                    {
                        // Existence is read once, before any step runs; a database attached later
                        // in this same run still counts as absent for backup, shrink and detach.
                        bool isExists = sql.IsDatabaseExists(DatabaseName);
                        #region Disconnect DB
                        if (DisconnectDB)
                        {
                            // 將所有user中斷連線
                            if (isExists)
                            {
                                sql.KillSessionPIDs(DatabaseName);
                                result = true;
                            }
                        }
                        #endregion
                        #region Check file exist
                        // A path that the utility reports as missing is blanked, so later steps
                        // treat it as not given; an MDF blanked here turns Attach off below.
                        if (!string.IsNullOrEmpty(MDFPath))
                        {
                            if (!sql.IsFileExists(MDFPath))
                            {
                                MDFPath = string.Empty;
                            }
                        }
                        if (!string.IsNullOrEmpty(LDFPath))
                        {
                            if (!sql.IsFileExists(LDFPath))
                            {
                                LDFPath = string.Empty;
                            }
                        }
                        if (!string.IsNullOrEmpty(RestoreDB))
                        {
                            if (!sql.IsFileExists(RestoreDB))
                            {
                                RestoreDB = string.Empty;
                            }
                        }
                        // Keeps only the log files that exist, in their original order; if none
                        // are left the list becomes null, so the restore below runs with recovery.
                        if (RestoreLog != null && RestoreLog.Count > 0)
                        {
                            StringCollection bkTemp = new StringCollection();
                            foreach (string s in RestoreLog)
                            {
                                if (sql.IsFileExists(s))
                                {
                                    bkTemp.Add(s);
                                }
                            }
                            if (bkTemp.Count > 0)
                            {
                                RestoreLog = bkTemp;
                            }
                            else
                            {
                                RestoreLog = null;
                            }
                        }
                        #endregion
                        #region Attach Database
                        // Attaching needs an MDF path; the LDF path may be empty.
                        if (string.IsNullOrEmpty(MDFPath))
                        {
                            Attach = false;
                        }
                        if (Attach)
                        {
                            sql.AttachDatabase(DatabaseName, MDFPath, LDFPath);
                            result = true;
                        }
                        #endregion
                        #region BackupDB
                        if (!string.IsNullOrEmpty(BackupDB))
                        {
                            if (isExists)
                            {
                                sql.BackupDatabase(DatabaseName, BackupDB);
                                result = true;
                            }
                        }
                        #endregion 
                        #region BackupLog
                        if (!string.IsNullOrEmpty(BackupLog))
                        {
                            if (isExists)
                            {
                                sql.BackupLog(DatabaseName, BackupLog);
                                result = true;
                            }
                        }
                        #endregion
                        #region Restore DB
                        if (!string.IsNullOrEmpty(RestoreDB))
                        {
                            // With log backups to follow, the full backup is restored without
                            // recovery so the logs can still be applied; otherwise the database is
                            // recovered at once.
                            if (RestoreLog != null && RestoreLog.Count > 0)
                            {
                                sql.RestoreDatabaseNoRecovery(DatabaseName, RestoreDB);
                            }
                            else
                            {
                                sql.RestoreDatabase(DatabaseName, RestoreDB);
                            }
                            result = true;
                        }
                        #endregion
                        #region Restore log
                        if (!string.IsNullOrEmpty(RestoreDB) && RestoreLog != null && RestoreLog.Count > 0)
                        {
                            // Every log except the last is restored without recovery and the last
                            // one with recovery; for example a, b, c gives NoRecovery for a and b,
                            // then RestoreLog for c.
                            for(int i = 0; i< RestoreLog.Count - 1; i++)
                            {
                                sql.RestoreLogNoRecovery(DatabaseName,RestoreLog[i]);
                            }
                            sql.RestoreLog(DatabaseName, RestoreLog[RestoreLog.Count - 1]);
                            result = true;
                        }
                        #endregion
                        #region Shrink database
                        if (Shrink)
                        {
                            if (isExists)
                            {
                                sql.ShrinkDatabase(DatabaseName);
                                result = true;
                            }
                        }
                        #endregion
                        // Detach comes last so every earlier step still works on the attached
                        // database.
                        if (Detach)
                        {
                            if (isExists)
                            {
                                sql.DetachDatabase(DatabaseName);
                                result = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // An exception keeps whatever result earlier steps produced, so a run that
                // completed a backup before failing still returns true.
                return result;
            }
            return result;
        }

        #endregion
    }
}
