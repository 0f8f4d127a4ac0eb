namespace evvoNo.Tests
{
    /// <summary>
    /// Runs the command line as Program.Main does behind the licence check, in a process of its own,
    /// for the jobs that end their process (/databaseexist).
    /// </summary>
    static class ChildProcess
    {
        static int Main(string[] args)
        {
            return ParseCommandString.Proccess(args) ? 0 : 2;
        }
    }
}
