using Xunit;

namespace evvoNo.Tests
{
    public class SQLQueriesTests
    {
        /// <summary>
        /// The resource loads (no built-in fallback): a 2005 server takes the 9.00 queries over the
        /// 8.00 ones, a 2000 server keeps the 8.00 ones.
        /// </summary>
        [Fact]
        public void QueriesLoadFromTheResourceByServerVersion()
        {
            SQLQueries sql2005 = new SQLQueries("09.00.1399");
            SQLQueries sql2000 = new SQLQueries("08.00.2039");

            Assert.Equal("SELECT name FROM sys.databases ORDER BY name", sql2005.GetDatabases);
            Assert.Equal("EXEC sp_helpdb N'{0}'", sql2005.GetDatabaseInfo);
            Assert.Equal("EXEC sp_attach_db N'{0}', N'{1}', N'{2}'", sql2005.AttachDatabase2);
            Assert.Equal("SELECT name FROM master..sysdatabases ORDER BY name", sql2000.GetDatabases);
        }
    }
}
