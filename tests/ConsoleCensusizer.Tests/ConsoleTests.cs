using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleCensusizer.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void ConsoleBatchLookupGeocodesTheFileWithTheChosenBenchmarkAndVintage()
        {
            string input = Geocoder.InputFile();
            string folder = Path.Combine(Geocoder.NewFolder(), "console out");
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ConsoleCensusizer.dll")}\" --console")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["CENSUS_GEOCODER_URL"] = Geocoder.Url;

            using var program = Process.Start(start);
            program.StandardInput.Write($"7\n1\n\n{input}\n{folder}\n8\n819\nN\n\n");
            program.StandardInput.Close();
            string shown = program.StandardOutput.ReadToEnd();
            Assert.True(program.WaitForExit(60000));

            Assert.Contains("You entered an invalid choice in the navigation menu.", shown);
            Assert.Contains("The path you provided (for the input file) was empty.", shown);
            Assert.Contains("Hit the ENTER key to quit the program.", shown);
            Assert.Equal(new[] { "245100401001008", "240430005002014", "", "", "100030002001012" }, Geocoder.Results(folder).Select(row => row.block));
            Assert.StartsWith("<Row ID>", File.ReadAllLines(Path.Combine(folder, "Errors.txt"))[0]);
            Assert.Contains("Records successfully converted:  3", File.ReadAllText(Path.Combine(folder, "ErrorsSummary.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "TempFiles", "PreppedFile1.csv")));
            Assert.Contains("addressbatch: benchmark=8 vintage=819 lines=4", Geocoder.StubOutput);
        }
    }
}
