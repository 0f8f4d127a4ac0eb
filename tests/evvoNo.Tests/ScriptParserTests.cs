/*
 * Checks how ScriptParser.ParseScript splits a script into batches. Only a GO alone on its line
 * splits, with either CRLF or LF line ends. A leading GO yields no empty batch, and the batches
 * come back without their line ends.
 */
using Xunit;

namespace evvoNo.Tests
{
    public class ScriptParserTests
    {
        [Fact]
        public void GoInsideAWordOrAStringDoesNotSplit()
        {
            string[] batches = ScriptParser.ParseScript("SELECT name FROM category WHERE note = 'we go on'\r\nGO");

            Assert.Equal(new[] { "SELECT name FROM category WHERE note = 'we go on'" }, batches);
        }

        [Fact]
        public void GoOnALineOfItsOwnSplitsAtTheStartAndWithBareNewlines()
        {
            string[] batches = { "CREATE TABLE price (id int)", "INSERT INTO price VALUES (1)" };

            Assert.Equal(batches, ScriptParser.ParseScript("GO\r\nCREATE TABLE price (id int)\r\nGO\r\nINSERT INTO price VALUES (1)\r\n"));
            Assert.Equal(batches, ScriptParser.ParseScript("CREATE TABLE price (id int)\nGO\nINSERT INTO price VALUES (1)\n"));
        }
    }
}
