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
    }
}
