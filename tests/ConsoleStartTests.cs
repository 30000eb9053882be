/*
 * A console run on a freshly reset database must exit with code 0 and log no events.
 */
using Xunit;

namespace TimeCheck.Tests
{
    public class ConsoleStartTests
    {
        [Fact]
        public void RunsEveryStepOnAFreshDatabaseAndExitsCleanly()
        {
            TestDatabase.Reset();

            ConsoleRun run = TestDatabase.RunConsole();

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("", run.EventLog);
        }
    }
}
