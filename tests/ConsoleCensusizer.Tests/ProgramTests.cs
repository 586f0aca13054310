/*
 * Starts the built program as a child dotnet process, types answers into its standard input, and
 * checks what it printed, its exit code and the files it left. RunProgram hands the child the
 * local geocoder's address through CENSUS_GEOCODER_URL. Reading Geocoder.Url also starts that
 * geocoder if no earlier test has.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleCensusizer.Tests
{
    /// <summary>The built program, started as its users start it.</summary>
    [Collection("Geocoder")]
    public class ProgramTests
    {
        private static (string shown, int exitCode) RunProgram(string arguments, string typed)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ConsoleCensusizer.dll")}\" {arguments}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["CENSUS_GEOCODER_URL"] = Geocoder.Url;
            // With DISPLAY removed, a run without --console cannot open its window, which the
            // crash test depends on.
            start.Environment.Remove("DISPLAY");

            using var program = Process.Start(start);
            program.StandardInput.Write(typed);
            // Input is closed before output is read to the end, so a prompt after the last typed
            // answer sees end of stream instead of waiting for keys that never come.
            program.StandardInput.Close();
            string shown = program.StandardOutput.ReadToEnd();
            Assert.True(program.WaitForExit(60000));
            return (shown, program.ExitCode);
        }

        [Fact]
        public void ConsoleBatchLookupGeocodesTheFileWithTheChosenBenchmarkAndVintage()
        {
            string input = Geocoder.InputFile();
            string folder = Path.Combine(Geocoder.NewFolder(), "console out");

            // The answers are typed in order: 7, an invalid menu choice; 1; an empty input path;
            // the input file; a folder that does not exist yet; benchmark 8; vintage 819; N to the
            // temp-file question; and ENTER to quit.
            var (shown, exitCode) = RunProgram("--console", $"7\n1\n\n{input}\n{folder}\n8\n819\nN\n\n");

            Assert.Equal(0, exitCode);
            Assert.Contains("You entered an invalid choice in the navigation menu.", shown);
            Assert.Contains("The path you provided (for the input file) was empty.", shown);
            Assert.Contains("Hit the ENTER key to quit the program.", shown);
            // Rows 3 and 4 get empty block ids. Only four rows reach the geocoder, as the stub's
            // log line below confirms.
            Assert.Equal(new[] { "245100401001008", "240430005002014", "", "", "100030002001012" }, Geocoder.Results(folder).Select(row => row.block));
            Assert.StartsWith("<Row ID>", File.ReadAllLines(Path.Combine(folder, "Errors.txt"))[0]);
            Assert.Contains("Records successfully converted:  3", File.ReadAllText(Path.Combine(folder, "ErrorsSummary.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "TempFiles", "PreppedFile1.csv")));
            // The stand-in's output reaches the queue a moment after the program has its answer.
            for (int wait = 0; wait < 50 && !Geocoder.StubOutput.Contains("addressbatch: benchmark=8 vintage=819 lines=4"); wait++) System.Threading.Thread.Sleep(100);
            Assert.Contains("addressbatch: benchmark=8 vintage=819 lines=4", Geocoder.StubOutput);
        }

        [Fact]
        public void ConsoleAsksAgainForAFileAsOutputFolderTakesAnExistingHiddenOneAndRemovesTheTempFiles()
        {
            string input = Geocoder.InputFile();
            string folder = Path.Combine(Geocoder.NewFolder(), ".hidden out");
            Directory.CreateDirectory(folder);

            // The input file is typed a second time as the output folder and is refused; then
            // comes the existing hidden folder. Two blank answers are given for benchmark and
            // vintage, and Y asks for the temp files to be removed.
            var (shown, exitCode) = RunProgram("--console", $"1\n{input}\n{input}\n{folder}\n\n\nY\n\n");

            Assert.Equal(0, exitCode);
            Assert.Contains("Provided path is NOT a directory.  Please try again.", shown);
            Assert.Contains("Provided path exists and is a directory.  Proceed.", shown);
            Assert.Equal(5, Geocoder.Results(folder).Count);
            Assert.False(Directory.Exists(Path.Combine(folder, "TempFiles")));
        }

        [Fact]
        public void WindowThatCannotOpenLeavesACrashLogInTheTorreRixFolder()
        {
            string logs = Path.Combine(Path.GetTempPath(), "TorreRix");
            // Existing crash logs are noted first, so that exactly one new log can be picked out
            // afterwards.
            var before = Directory.Exists(logs) ? Directory.GetFiles(logs, "CrashLog*.log") : Array.Empty<string>();

            // Without --console the program tries to open its window and fails; the single newline
            // answers the quit prompt.
            var (shown, exitCode) = RunProgram("", "\n");

            Assert.NotEqual(0, exitCode);
            Assert.Contains("Crashed!  Message written to logfile.", shown);
            Assert.Contains("Hit the ENTER key to quit the program.", shown);
            string log = Directory.GetFiles(logs, "CrashLog*.log").Except(before).Single();
            Assert.StartsWith("Exception: System.", File.ReadAllText(log));
        }
    }
}
