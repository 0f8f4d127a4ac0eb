/*
 * Supplies the T-SQL command templates the program runs against SQL Server, chosen for a given
 * server version string. The constructor first tries to load them from the embedded SQLQueries XML
 * resource. In that resource, each SQLServer element carries a version attribute and child
 * elements named after the query fields. If loading throws, the constructor assigns a built-in set
 * of templates instead. Templates from the resource have their #NAME# markers turned into numbered
 * format placeholders, so both sources yield the same shape. A separate static property lazily
 * builds and caches a fixed string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace evvoNo
{
    /// <summary>
    /// Each instance holds one version-specific set of templates; nothing in this class changes the
    /// fields after the constructor returns.
    /// </summary>
    class SQLQueries
    {
        internal const string step01 = "sVCIO";
        internal const string step02 = "4aK04";
        internal const string step03 = "C39De";
        internal const string step04 = "Foj7U";
        internal const string step05 = "ee9Fb";
        internal const string step06 = "Aq78r";

        /// <summary>
        /// Query templates are filled once by the constructor and use composite format placeholders
        /// {0}, {1} and {2}. In the built-in defaults, {0} is mostly the database name and {1} a
        /// disk file path.
        /// </summary>
        public string GetSQLServerVersion;
        public string GetSQLServerProductLevel;
        public string GetSQLServerEdition;
        public string GetDatabases;
        public string GetDatabaseInfo;
        public string AttachDatabase1;
        public string AttachDatabase2;
        public string DetachDatabase;
        public string GetConnectionCount;
        public string GetSessionPIDs;
        public string KillSessionPID;
        public string GetDatabaseBID;
        public string FileExists;
        public string BackupDatabase;
        public string BackupLog;
        public string RestoreDatabase;
        public string RestoreLog;
        public string RestoreDatabaseNoRecovery;
        public string RestoreLogNoRecovery;
        public string TruncateLog;
        public string GetRecoveryModel;
        public string SetRecoveryModel;
        public string ShrinkDatabase;

        /// <summary>
        /// ServerVersion is a dotted version such as "9.00.1399"; it decides which resource
        /// sections override others.
        /// </summary>
        public SQLQueries(string ServerVersion)
        {
            // A false result means loading threw partway. The block below then assigns every one
            // of the 23 fields, so no half-loaded value from the resource survives.
            if (!LoadSQLQueriesFromFile(ServerVersion))
            {
                GetSQLServerVersion = "SELECT @@Version";
                GetSQLServerProductLevel = "SELECT SERVERPROPERTY('ProductLevel')";
                GetSQLServerEdition = "SELECT SERVERPROPERTY('Edition')";
                GetDatabases = "SELECT name FROM master..sysdatabases ORDER BY name";
                GetDatabaseInfo = "EXEC sp_helpdb N'{0}'";

                // Returns the database id plus the count of sysprocesses rows attached to it,
                // matched by database name.
                GetConnectionCount = "select sd.dbid, (SELECT COUNT(*) FROM sysprocesses sp WHERE sd.dbid=sp.dbid) As Connections from sysdatabases sd where sd.[name]=N'{0}'";
                GetSessionPIDs = "SELECT sp.spid FROM sysprocesses sp WHERE sp.dbid IN (select sd.dbid from sysdatabases sd where sd.[name]=N'{0}')";
                
                // KILL takes a numeric session id, so {0} is left unquoted here.
                KillSessionPID = "KILL {0}";
                GetDatabaseBID = "select sd.dbid from sysdatabases sd where sd.[name]=N'{0}'";

                // The two attach forms differ only in taking one or two file paths;
                // AttachDatabase2 adds a third placeholder {2}.
                AttachDatabase1 = "EXEC sp_attach_db N'{0}', N'{1}'";
                AttachDatabase2 = "EXEC sp_attach_db N'{0}', N'{1}', N'{2}'";
                DetachDatabase = "EXEC sp_detach_db N'{0}', 'TRUE'";
                FileExists = "EXEC xp_fileexist N'{0}'";
                // In the backup and restore templates, the database name {0} is inserted without
                // quotes, while the file path {1} sits inside an N'' literal.
                BackupDatabase = "BACKUP DATABASE {0} TO DISK = N'{1}'";
                BackupLog = "BACKUP LOG {0} TO DISK = N'{1}'";
                RestoreDatabase = "RESTORE DATABASE {0} FROM DISK = N'{1}'";
                // Unlike the other restore templates, this one wraps the name in square brackets.
                // It also adds REPLACE, NORECOVERY, leaving the database in a restoring state so
                // later log restores can follow.
                RestoreDatabaseNoRecovery = "RESTORE DATABASE [{0}] FROM DISK = N'{1}' WITH REPLACE, NORECOVERY";
                RestoreLogNoRecovery = "RESTORE LOG {0} FROM DISK = N'{1}' WITH REPLACE, NORECOVERY";
                RestoreLog = "RESTORE LOG {0} FROM DISK = N'{1}'";
                TruncateLog = "BACKUP LOG {0} WITH TRUNCATE_ONLY";
                GetRecoveryModel = "SELECT DATABASEPROPERTYEX(N'{0}', 'Recovery')";
                // {1} takes a recovery model keyword such as FULL or SIMPLE.
                SetRecoveryModel = "ALTER DATABASE {0} SET RECOVERY {1}";
                ShrinkDatabase = "DBCC SHRINKDATABASE (N'{0}')";
            }
        }

        /// <summary>
        /// Walks every SQLServer section of the resource in document order. It fills query fields
        /// from child elements whose names match them, converting #DATABASE#, #FILE#, #FILE1#,
        /// #FILE2# and #SPID# markers into format placeholders. Returns true if the whole pass
        /// completes, false if anything throws.
        /// </summary>
        private bool LoadSQLQueriesFromFile(string ServerVersion)
        {
            try
            {
                // The XML is read from the embedded resource string through a StringReader; no
                // file on disk is opened.
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(evvoNo.Properties.Resources.SQLQueries)))
                {
                    while (reader.Read())
                    {
                        // Name matching ignores case, both for the section element and for every
                        // query element below.
                        if (reader.Name.Equals("SQLServer", StringComparison.OrdinalIgnoreCase))
                        {
                            // IsParsed is true only when this section's version is higher than the
                            // server's at the first differing numeric part. For example, section
                            // "10" against server "9.00.1399" gives true, while section "8" or "9"
                            // gives false.
                            bool IsParsed = CompareSQLServerVersion(reader.GetAttribute("version"), ServerVersion);
                            // ReadSubtree limits the inner loop to this section's children.
                            // Disposing it leaves the outer reader on the section's end tag, so
                            // the next outer Read moves on to the following section.
                            using (XmlReader childReader =
                                      reader.ReadSubtree())
                            {
                                while (childReader.Read())
                                {
                                    // The condition reads (empty and IsParsed) or not IsParsed. A
                                    // section at or below the server version always overwrites, so
                                    // the last such section in document order wins. A newer
                                    // section only fills a query that is still unset. Every branch
                                    // below uses the same rule.
                                    if (childReader.Name.Equals("GetSQLServerVersion", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetSQLServerVersion) && IsParsed == true || IsParsed == false))
                                    {
                                        // ReadElementString returns the element's text and moves
                                        // past its end tag; continue then skips the remaining name
                                        // checks for this node.
                                        GetSQLServerVersion = childReader.ReadElementString();
                                        continue;
                                    }

                                    if (childReader.Name.Equals("GetSQLServerProductLevel", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetSQLServerProductLevel) && IsParsed == true || IsParsed == false))
                                    {
                                        GetSQLServerProductLevel = childReader.ReadElementString();
                                        continue;
                                    }
                                    
                                    if (childReader.Name.Equals("GetSQLServerEdition", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetSQLServerEdition) && IsParsed == true || IsParsed == false))
                                    {
                                        GetSQLServerEdition = childReader.ReadElementString();
                                        continue;
                                    }

                                    if (childReader.Name.Equals("GetDatabases", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetDatabases) && IsParsed == true || IsParsed == false))
                                    {
                                        GetDatabases = childReader.ReadElementString();
                                        continue;
                                    }

                                    if (childReader.Name.Equals("GetDatabaseInfo", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetDatabaseInfo) && IsParsed == true || IsParsed == false))
                                    {
                                        // #DATABASE# becomes {0} so the loaded template takes
                                        // arguments in the same slot as the built-in default.
                                        GetDatabaseInfo = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("GetConnectionCount", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetConnectionCount) && IsParsed == true || IsParsed == false))
                                    {
                                        GetConnectionCount = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("GetSessionPIDs", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetSessionPIDs) && IsParsed == true || IsParsed == false))
                                    {
                                        GetSessionPIDs = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("KillSessionPID", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(KillSessionPID) && IsParsed == true || IsParsed == false))
                                    {
                                        // #SPID# maps to {0}, the same slot the built-in KILL
                                        // template uses.
                                        KillSessionPID = childReader.ReadElementString().Replace("#SPID#", "{0}");
                                        continue;
                                    }
                                    
                                    if (childReader.Name.Equals("GetDatabaseBID", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetDatabaseBID) && IsParsed == true || IsParsed == false))
                                    {
                                        GetDatabaseBID = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("FileExists", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(FileExists) && IsParsed == true || IsParsed == false))
                                    {
                                        // #FILE# is the single-file marker, separate from the
                                        // #FILE1# and #FILE2# markers used by attach, backup and
                                        // restore.
                                        FileExists = childReader.ReadElementString().Replace("#FILE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("AttachDatabase1", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(AttachDatabase1) && IsParsed == true || IsParsed == false))
                                    {
                                        // Markers map by position: #DATABASE# to {0} and #FILE1#
                                        // to {1}. A #FILE2# marker in this element's text would
                                        // stay as literal text.
                                        AttachDatabase1 = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("AttachDatabase2", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(AttachDatabase2) && IsParsed == true || IsParsed == false))
                                    {
                                        // Adds the #FILE2# to {2} mapping, matching the
                                        // three-argument built-in default.
                                        AttachDatabase2 = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}").Replace("#FILE2#", "{2}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("DetachDatabase", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(DetachDatabase) && IsParsed == true || IsParsed == false))
                                    {
                                        DetachDatabase = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("BackupDatabase", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(BackupDatabase) && IsParsed == true || IsParsed == false))
                                    {
                                        BackupDatabase = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("BackupLog", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(BackupLog) && IsParsed == true || IsParsed == false))
                                    {
                                        BackupLog = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("RestoreDatabase", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(RestoreDatabase) && IsParsed == true || IsParsed == false))
                                    {
                                        RestoreDatabase = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("RestoreLog", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(RestoreLog) && IsParsed == true || IsParsed == false))
                                    {
                                        RestoreLog = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("RestoreDatabaseNoRecovery", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(RestoreDatabaseNoRecovery) && IsParsed == true || IsParsed == false))
                                    {
                                        RestoreDatabaseNoRecovery = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("RestoreLogNoRecovery", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(RestoreLogNoRecovery) && IsParsed == true || IsParsed == false))
                                    {
                                        RestoreLogNoRecovery = childReader.ReadElementString().Replace("#DATABASE#", "{0}").Replace("#FILE1#", "{1}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("TruncateLog", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(TruncateLog) && IsParsed == true || IsParsed == false))
                                    {
                                        TruncateLog = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("GetRecoveryModel", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(GetRecoveryModel) && IsParsed == true || IsParsed == false))
                                    {
                                        GetRecoveryModel = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    if (childReader.Name.Equals("SetRecoveryModel", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(SetRecoveryModel) && IsParsed == true || IsParsed == false))
                                    {
                                        // Only #DATABASE# is replaced here, so any slot for the
                                        // recovery model must already appear as {1} in the
                                        // resource text.
                                        SetRecoveryModel = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                        continue;
                                    }

                                    // This is the last check in the chain, so it needs no
                                    // continue.
                                    if (childReader.Name.Equals("ShrinkDatabase", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(ShrinkDatabase) && IsParsed == true || IsParsed == false))
                                        ShrinkDatabase = childReader.ReadElementString().Replace("#DATABASE#", "{0}");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including malformed XML or a SQLServer element without a version
                // attribute whose null reaches Split, makes the constructor fall back to the
                // built-in templates.
                return false;
            }
            // Reached once the whole resource has been read, whether or not any section's elements
            // were assigned.
            return true;
        }

        /// <summary>
        /// Returns true only when version1 is strictly greater than version2, comparing the
        /// dot-separated parts as integers from the left.
        /// </summary>
        private bool CompareSQLServerVersion(string version1, string version2)
        {
            char[] delimiters = {'.'};
            string[] v1 = version1.Split(delimiters);
            string[] v2 = version2.Split(delimiters);

            // Only the shared prefix is compared, so "9" against "9.00.1399" counts as equal and
            // returns false.
            for (int i = 0; i < Math.Min(v1.Length, v2.Length); i++)
            {
                int n1, n2;
                // A part that fails to parse on either side is skipped rather than deciding the
                // result. For example, "9.x" against "9.5" ties on 9, skips the second part and
                // ends false.
                if (int.TryParse(v1[i], out n1) &&
                int.TryParse(v2[i], out n2))
                {
                    // The first unequal numeric pair decides the result: "10.0" against "9.00"
                    // compares 10 with 9 and returns true.
                    if (n1 != n2)
                        return n1 > n2;
                }
            }

            // Equal versions, or versions tied on every comparable part, count as not greater.
            return false;
        }

        /// <summary>
        /// Cache for Info; it stays null until the first read.
        /// </summary>
        private static string info;
        internal static string Info
        {
            get
            {
                // On first access, the value is built from three literal pieces and stored, so
                // later reads return the same instance.
                if (info == null)
                {
                    StringBuilder sb = new StringBuilder();
                    string str = "r1oKa9b11SG1M1ORhZk1NKjmo1pGfgf0TX";
                    sb.Append(str);
                    sb.Append("1vC2eJOuc1t42I31xO0AN1S7F3025TtUj1c27391xILoZ26OaYK1owawe1WOjJf1269SW1TlilB1A7dGG1OVoUG0N2BQy12205D20eE242agD3R2cIsj80TQWHL1wK0IG1PZGiX1nx7o122gQWl1WyXJC1nDXST1TkePE1B4FUB1qVskV1Be1");
                    sb.Append("Lz1DgfuA1l8B7y25OQFL1xBSDS125C7B1fI3wO1ewki01BdpgY0Yzfvg206mix1cfAYk2ahH3J");
                    info = sb.ToString();
                }

                return info;
            }
        }
    }
}
