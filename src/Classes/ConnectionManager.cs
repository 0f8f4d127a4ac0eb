/*
 * Lets the user edit a SQL Server connection string in the OLE DB Data Link dialog, then
 * normalizes what the dialog returns. It ensures a trailing semicolon, removes the Provider item
 * and points Initial Catalog at master. Two private helpers find an item by substring and read its
 * value by regex. The caller's string is changed only when the dialog is accepted.
 */
using System;

namespace evvoNo.Classes
{
    class ConnectionManager
    {
        /// <summary>
        /// Private constructor, so the class is only used through its static methods.
        /// </summary>
        private ConnectionManager()
        {
        }

        /// <summary>
        /// 连接数据源
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <returns>连接成功</returns>
        public static bool Connect(ref string connectionString)
        {
            string resultConnectionString = connectionString;

            //利用数据链接微调

            ADODB.Connection conn = new ADODB.Connection();

            // The provider item is added in front of the caller's text before the dialog edits it.
            conn.ConnectionString = "Provider=Microsoft OLE DB Provider for SQL Server;" + resultConnectionString;
            object co = conn;
            MSDASC.IDataSourceLocator dsl = new MSDASC.DataLinks();

            //判断数据链接是否连接
            bool accepted = dsl.PromptEdit(ref co);
            if (accepted)
            {
                resultConnectionString = conn.ConnectionString;

                // A trailing ';' lets the regex and Replace match the last item too, e.g. "Initial
                // Catalog=db" becomes "Initial Catalog=db;".
                if (resultConnectionString[resultConnectionString.Length - 1] != ';')
                {
                    resultConnectionString += ';';
                }

                if (ExistConnectInfoItem(resultConnectionString, "Provider"))
                {
                    string value = GetConnectInfoItem(resultConnectionString, "Provider");
                    resultConnectionString = resultConnectionString.Replace("Provider=" + value + ";", "");
                }

                if (ExistConnectInfoItem(resultConnectionString, "Initial Catalog"))
                {
                    string value = GetConnectInfoItem(resultConnectionString, "Initial Catalog");
                    // Example: "Initial Catalog=Sales;" becomes "Initial Catalog=master;".
                    resultConnectionString = resultConnectionString.Replace("Initial Catalog=" + value + ";", "Initial Catalog=master;");
                }

                connectionString = resultConnectionString;
            }
            return accepted;
        }

        /// <summary>
        /// 判断连接字符串中是否包含指定选项值
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="itemName">选项名</param>
        private static bool ExistConnectInfoItem(string connectionString, string itemName)
        {
            // Plain case-sensitive substring test, so the name can also match inside another
            // item's value.
            return connectionString.IndexOf(itemName) >= 0;
        }

        /// <summary>
        /// 获取连接字符串中指定选项值
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="itemName">选项名</param>
        private static string GetConnectInfoItem(string connectionString, string itemName)
        {
            // The value is captured up to the next ';'. With no match, Groups[1].Value is an empty
            // string.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(connectionString, itemName + "=([^;]+);");
            return match.Groups[1].Value;
        }

    }
}
