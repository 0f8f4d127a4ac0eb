using Xunit;

namespace evvoNo.Tests
{
    public class ScriptParserTests
    {
        [Fact]
        public void GoAloneOnALineSplitsBatches()
        {
            string[] batches = ScriptParser.ParseScript("CREATE TABLE t (x int)\r\nGO\r\nINSERT INTO t VALUES (1)\r\n  go  \r\nSELECT x FROM t");

            Assert.Equal(new[] { "CREATE TABLE t (x int)", "INSERT INTO t VALUES (1)", "SELECT x FROM t" }, batches);
        }

        [Fact]
        public void GoFollowedByACommentSplitsBatches()
        {
            string[] batches = ScriptParser.ParseScript("SELECT 1\r\nGO -- first done\r\nSELECT 2");

            Assert.Equal(2, batches.Length);
            Assert.Equal("SELECT 1", batches[0]);
            Assert.EndsWith("SELECT 2", batches[1]);
        }

        [Fact]
        public void GoInsideAWordOrAStringDoesNotSplit()
        {
            string[] batches = ScriptParser.ParseScript("SELECT name FROM category WHERE note = 'we go on'\r\nGO");

            Assert.Equal(new[] { "SELECT name FROM category WHERE note = 'we go on'" }, batches);
        }
    }
}
