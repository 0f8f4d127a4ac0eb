/*
 * Collects SQL Server names for selection in two independent ways. GetServers uses native ODBC: it
 * allocates an environment handle, sets ODBC 3 behaviour, allocates a connection handle and makes
 * one SQLBrowseConnect call with the SQL Server driver string. It then pulls the comma-separated
 * names out of the Server={...} part of the reply and frees both handles in finally.
 * GetServersFromEnumerator formats the network enumerator's rows as server or server\instance,
 * then appends local instances found in the registry by FindLocalSQLServerExpress unless they are
 * already listed. GetServers swallows every exception and returns whatever it collected so far.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using Microsoft.Win32;

namespace evvoNo.Classes
{
    internal class Odbc
    {
        /// <summary>
        /// Used as the input string for SQLBrowseConnect; its Length is passed as the string-length
        /// argument.
        /// </summary>
        public const string MSSQLServer = "Driver={SQL Server};";

        #region API const

        private const short BUFFER_SIZE = 1024;
        /// <summary>
        /// Capacity of the browse output buffer; 32767 is short.MaxValue, so the capacity still
        /// fits the short BufferLength parameter after the cast.
        /// </summary>
        private const short SERVER_SIZE = 32767;
        private const short ERROR_SIZE = 512;

        #endregion

        #region API enum

        /// <summary>
        /// Values match the ODBC SQL_HANDLE_* constants passed to SQLAllocHandle and SQLFreeHandle.
        /// </summary>
        private enum SqlHandle : short
        {
            /// <summary>
            /// Env
            /// </summary>
            Env = 1,
            /// <summary>
            /// Dbc
            /// </summary>
            Dbc = 2,
            /// <summary>
            /// Stmt
            /// </summary>
            Stmt = 3,
            /// <summary>
            /// Desc
            /// </summary>
            Desc = 4,
        }

        /// <summary>
        /// Return codes of the imported ODBC calls; IsSqlSuccess accepts only Success and
        /// SuccessWithInfo, while NeedData is checked separately after browsing.
        /// </summary>
        private enum SqlReturn : short
        {
            /// <summary>
            /// SQL_SUCCESS
            /// </summary>
            Success = 0,
            /// <summary>
            /// SQL_SUCCESS_WITH_INFO
            /// </summary>
            SuccessWithInfo = 1,
            /// <summary>
            /// SQL_NEED_DATA
            /// </summary>
            NeedData = 99,
            /// <summary>
            /// SQL_NO_DATA
            /// </summary>
            NoData = 100,
            /// <summary>
            /// SQL_ERROR
            /// </summary>
            Error = -1,
            /// <summary>
            /// SQL_INVALID_HANDLE
            /// </summary>
            InvalidHandle = -2,
        }

        /// <summary>
        /// Value passed for SQL_ATTR_ODBC_VERSION; GetServers uses Odbc3.
        /// </summary>
        private enum SqlVersion : int
        {
            /// <summary>
            /// SQL_OV_ODBC2
            /// </summary>
            Odbc2 = 2,
            /// <summary>
            /// SQL_OV_ODBC3
            /// </summary>
            Odbc3 = 3,
        }

        private enum SqlAttr : int
        {
            /// <summary>
            /// SQL_ATTR_ODBC_VERSION
            /// </summary>
            OdbcVersion = 200,
        }

        #endregion

        #region API dllimport

        [DllImport("odbc32.dll", EntryPoint = "SQLAllocHandle")]
        private static extern SqlReturn SQLAllocHandle(SqlHandle HandleType, IntPtr InputHandle, out IntPtr OutputHandle);

        [DllImport("odbc32.dll", EntryPoint = "SQLSetEnvAttr")]
        private static extern SqlReturn SQLSetEnvAttr(IntPtr EnvironmentHandle, SqlAttr Attribute, IntPtr ValuePtr, int StrLength);

        /// <summary>
        /// OutConnectionString receives the browse result and StringLength2Ptr the length the
        /// driver reports, which can exceed the buffer when the result is truncated.
        /// </summary>
        [DllImport("odbc32.dll", EntryPoint = "SQLBrowseConnect")]
        private static extern SqlReturn SQLBrowseConnect(IntPtr ConnectionHandle, string InConnectionString, short StringLength1, StringBuilder OutConnectionString, short BufferLength, out short StringLength2Ptr);

        [DllImport("odbc32.dll", EntryPoint = "SQLFreeHandle")]
        private static extern SqlReturn SQLFreeHandle(SqlHandle HandleType, IntPtr Handle);

        [DllImport("odbc32.dll", EntryPoint = "SQLDisconnect")]
        private static extern SqlReturn SQLDisconnect(IntPtr ConnectionHandle);

        #endregion

        #region Public Methods

        public static string[] GetServers()
        {
            ArrayList serverList = new ArrayList();
            IntPtr henv = IntPtr.Zero;
            IntPtr hconn = IntPtr.Zero;

            try
            {
                // The && chain keeps ODBC's required order: the environment handle is allocated
                // from a null input handle, then given its version, and only then is a connection
                // handle allocated from it; if any step fails, nothing is browsed.
                if (IsSqlSuccess(SQLAllocHandle(SqlHandle.Env, henv, out henv)) &&
                    IsSqlSuccess(SQLSetEnvAttr(henv, SqlAttr.OdbcVersion, (IntPtr)(int)SqlVersion.Odbc3, 0)) &&
                    IsSqlSuccess(SQLAllocHandle(SqlHandle.Dbc, henv, out hconn)))
                {
                    // Allocate and blank string
                    StringBuilder outString = new StringBuilder(SERVER_SIZE);

                    // Variables for SQLBrowseConnect
                    SqlReturn ret;
                    // 32767 survives the cast to short unchanged, so the driver is told the full
                    // buffer size.
                    short outStringMaxLength = (short)outString.Capacity;
                    short outStringLength = 0;

                    //
                    // Execute the initial SQLBrowseConnect
                    //
                    ret = SQLBrowseConnect(hconn, MSSQLServer, (short)MSSQLServer.Length, outString, outStringMaxLength, out outStringLength);

                    //
                    // SQLBrowseConnect success, connection string required
                    //
                    if (IsSqlSuccess(ret) || (ret == SqlReturn.NeedData))
                    {
                        // A first browse normally returns NeedData, because a server still has to
                        // be chosen, and the output then lists the choices; an empty output adds
                        // nothing.
                        if (outStringLength > 0)
                        {
                            // Uses the reported length when it is below the capacity and otherwise
                            // the builder's own length, so a truncated reply is still read only up
                            // to the data present.
                            string serverString = outString.ToString(0, (outStringMaxLength > outStringLength) ? outStringLength : outString.Length);
                            // The lazy group stops at the first closing brace; for example
                            // "Server={DB1,DB2\SQLEXPRESS}" yields "DB1" and "DB2\SQLEXPRESS"
                            // after the split and Trim.
                            string pattern = @"Server={(?'Server'.*?)}";
                            MatchCollection matchCol = Regex.Matches(serverString, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            foreach (Match m in matchCol)
                            {
                                string[] svrs = m.Result("${Server}").Split(new char[] { ',' });
                                for (int j = 0; j < svrs.Length; j++)
                                {
                                    serverList.Add(svrs[j].Trim());
                                }
                            }
                            // one could call SQLBrowseConnect here, with additional information to connect to the specific server
                            // we won't because that would be annoying
                            SQLDisconnect(hconn);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Clean up
                if (hconn != IntPtr.Zero)
                {
                    // The connection handle is freed before the environment handle because ODBC
                    // does not free an environment that still has connections allocated on it.
                    SQLFreeHandle(SqlHandle.Dbc, hconn);
                }

                if (henv != IntPtr.Zero)
                {
                    SQLFreeHandle(SqlHandle.Env, henv);
                }
            }
            return (string[])serverList.ToArray(typeof(string));
        }
        public static string[] GetServersFromEnumerator()
        {
            // The enumerator table has ServerName in column 0 and InstanceName in column 1; a
            // default instance has no instance name, and its value converts to an empty string.
            DataTable dt = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
            ArrayList serversList = new ArrayList();
            string serverName, instanceName;
            foreach (DataRow r in dt.Rows)
            {
                serverName = r[0].ToString();
                instanceName = r[1].ToString();
                if (instanceName != string.Empty)
                    serversList.Add(serverName + '\\' + instanceName);
                else
                    serversList.Add(serverName);
            }
            {
                // Local instances are merged in after the network list; ArrayList.Contains
                // compares strings exactly, so the same name in different letter case is kept
                // twice.
                StringCollection sc = FindLocalSQLServerExpress();
                foreach (string s in sc)
                {
                    if (!serversList.Contains(s))
                    {
                        serversList.Add(s);
                    }
                }
                return (string[])serversList.ToArray(typeof(string));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Treats only SQL_SUCCESS and SQL_SUCCESS_WITH_INFO as success; NeedData, NoData and both
        /// error codes return false.
        /// </summary>
        private static bool IsSqlSuccess(SqlReturn sr)
        {
            if (sr == SqlReturn.Success || sr == SqlReturn.SuccessWithInfo)
                return true;
            else
                return false;
        }

        #region FindLocalSQLServerExpress

        /// <summary>
        /// Reads the installed-instance list, where each value name is an instance name and its
        /// data is an instance id used as a subkey. The instance is kept when that subkey's Setup
        /// key has Edition "Express Edition" and a Version starting with "9."; it is added as
        /// ComputerName\instance. A missing Edition or Version value, or a Version shorter than two
        /// characters, raises an exception, and GetServersFromEnumerator does not catch it.
        /// </summary>
        private static StringCollection FindLocalSQLServerExpress()
        {
            RegistryKey sqlServerInstances = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\Instance Names\SQL");
            StringCollection retVal = new StringCollection();
            if (sqlServerInstances != null)
            {
                foreach (string name in sqlServerInstances.GetValueNames())
                {
                    string instanceId = (string)sqlServerInstances.GetValue(name);
                    RegistryKey sqlSetup = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\" + instanceId);
                    if (sqlSetup != null)
                    {
                        RegistryKey setup = sqlSetup.OpenSubKey("Setup");
                        if (setup != null)
                        {
                            if (setup.GetValue("Edition").Equals("Express Edition")
                                && setup.GetValue("Version").ToString().Substring(0, 2).Equals("9."))
                            {
                                retVal.Add(SystemInformation.ComputerName + '\\' + name);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion

        #endregion
    }
}
