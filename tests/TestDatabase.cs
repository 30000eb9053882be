using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using Xunit;

// The tests share one database: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimeCheck.Tests
{
    /// <summary>
    /// The Timecheck database that the console uses (its App.config), and the console itself.
    /// </summary>
    public static class TestDatabase
    {
        public static readonly string RepositoryRoot;
        public static readonly string ConsoleExe;
        /// <summary>
        /// After the console's exit code, event log and standard output are returned, a ConsoleRun
        /// carries nothing further.
        /// </summary>
        public static readonly string ConnectionString;

        static TestDatabase()
        {
            // CodeBase is a file URI; LocalPath turns it into a plain path to the folder the test
            // assembly runs from.
            string testDirectory = Path.GetDirectoryName(new Uri(typeof(TestDatabase).Assembly.CodeBase).LocalPath);
            // The parent folder's name is the build configuration. For example,
            // tests/bin/Debug/net48 gives "Debug", so the console is looked for in the same
            // configuration.
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDirectory));
            // Four levels up from tests/bin/<configuration>/net48 is the repository root.
            RepositoryRoot = Path.GetFullPath(Path.Combine(testDirectory, "..", "..", "..", ".."));
            ConsoleExe = Path.Combine(RepositoryRoot, "TimecheckCollectRawConsole", "bin", configuration, "net48", "TimecheckCollectRawConsole.exe");
            // Reads the console's own App.config, so the tests use the same database the console
            // writes to. A missing "Timecheck" entry fails here, before any test runs.
            ConnectionString = ConfigurationManager.OpenExeConfiguration(ConsoleExe).ConnectionStrings.ConnectionStrings["Timecheck"].ConnectionString;
        }

        /// <summary>Empties every table, as on a freshly loaded database.</summary>
        public static void Reset()
        {
            // Only base tables are listed, because TRUNCATE does not apply to views.
            foreach (DataRow table in Query("SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE() AND table_type = 'BASE TABLE'").Rows)
                Execute("TRUNCATE TABLE `" + table[0] + "`");
        }

        public static void Execute(string sql)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public static DataTable Query(string sql)
        {
            DataTable result = new DataTable();
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                new MySqlDataAdapter(sql, connection).Fill(result);
            }
            return result;
        }

        /// <summary>
        /// Runs the console once, as the README starts it, and returns its exit code
        /// and what it wrote to the event log. Its standard input stays open and gives no line,
        /// as for a run that nobody attends: a step that waits for one does not end.
        /// </summary>
        public static ConsoleRun RunConsole(IDictionary<string, string> environment = null)
        {
            // A fresh folder per run means the returned log holds only this run's entries.
            string eventLogFolder = Path.Combine(Path.GetTempPath(), "timecheck-eventlog-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + ConsoleExe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = RepositoryRoot
            };
            // With this setting, Mono's EventLog writes entries as files under the folder, which
            // are read back below.
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLogFolder;
            if (environment != null)
                foreach (KeyValuePair<string, string> variable in environment)
                    startInfo.EnvironmentVariables[variable.Key] = variable.Value;

            using (Process process = Process.Start(startInfo))
            {
                // Output is read while the console runs, so a full pipe cannot stall it until the
                // timeout.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                // 120000 ms is two minutes.
                bool ended = process.WaitForExit(120000);
                if (!ended)
                    process.Kill();
                Assert.True(ended, "the console did not end");
                // Input is closed only after the wait, so during the run it stays open and gives
                // no line.
                process.StandardInput.Close();
                string eventLog = "";
                if (Directory.Exists(eventLogFolder))
                    foreach (string file in Directory.GetFiles(eventLogFolder, "*.log", SearchOption.AllDirectories))
                        eventLog += File.ReadAllText(file) + "\n";
                return new ConsoleRun { ExitCode = process.ExitCode, EventLog = eventLog, Output = output.Result };
            }
        }
    }

    public class ConsoleRun
    {
        public int ExitCode;
        public string EventLog;
        public string Output;
    }
}
