/*
 * Runs the batch job end to end against the local geocoder process that Geocoder starts, through
 * both of BatchFile's entry points. Each test checks the progress values, the messages and the
 * files written into the output folder. Each test builds a fresh six-row input file and a fresh
 * folder, and points ConfigurationFile's output option at that folder before starting, because the
 * job writes wherever that option says. Geocoder.Run returns only once the job has reported 100
 * after its closing metrics, so the files are complete when they are read.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ConsoleCensusizer.Tests
{
    [Collection("Geocoder")]
    public class BatchFileTests
    {
        /// <summary>Geocoder.InputFile's rows: matched ones get their block ids, the rest blanks.</summary>
        private static readonly (string, string, string)[] ExpectedResults =
        {
            ("1", "DEMOGRAPHIC-A", "245100401001008"),
            ("2", "DEMOGRAPHIC-B", "240430005002014"),
            ("3", "DEMOGRAPHIC-C", ""),
            ("4", "DEMOGRAPHIC-D", ""),
            ("5", "DEMOGRAPHIC-E", "100030002001012"),
        };

        [Fact]
        public async Task BatchRunWritesErrorsSummaryAndResultsIntoTheOutputFolder()
        {
            string input = Geocoder.InputFile();
            string folder = Geocoder.NewFolder();
            ConfigurationFile.OverrideOutputDirOption(folder);

            // The six input rows become four in the prepped file. The row with the four-digit zip
            // and the second row with id 2 are left out, so the geocoder gets rows 1, 2, 3 and 5
            // and matches 1, 2 and 5.
            var (progress, messages) = await Geocoder.Run((bar, log) => new BatchFile().BatchFileStart(input, bar, log));

            // The batch path reports only two progress values: 90, then 100.
            Assert.Equal(new double[] { 90, 100 }, progress);
            Assert.Contains("Processing file #1...", messages);
            string[] errors = File.ReadAllLines(Path.Combine(folder, "Errors.txt"));
            Assert.Equal("<Row ID>,<Error Code #>,<Error Message>", errors[0]);
            // Row 3 is well formed but absent from the geocoder's table, and row 4's zip has only
            // four digits. Row 5 matches but lies in DE. The repeated id 2 comes last.
            Assert.Equal("3,6,Address not located in US Census Bureau API, OR there were multiple matching addresses.", errors[1]);
            Assert.Equal("4,5,Zip code is invalid.  Expected format:  A five-digit zip code.  EX: 12345.", errors[2]);
            Assert.Equal("5,8,Warning — The state listed for this address is outside Maryland.", errors[3]);
            Assert.StartsWith("2,10,Duplicate ID error on ROW NUMBER ", errors[4]);
            Assert.Equal(5, errors.Length);
            string summary = File.ReadAllText(Path.Combine(folder, "ErrorsSummary.txt"));
            Assert.Contains("PROCESSING TIME:", summary);
            Assert.Contains("Number of records processed: 5", summary);
            // Rows 1, 2 and 5 count as converted, and 3 and 4 as failed. The Delaware row is
            // converted despite its warning.
            Assert.Contains("Records successfully converted:  3\nRecords that failed conversion:  2", summary);
            Assert.Contains("Number of errors of error code 5: 1", summary);
            Assert.Contains("Number of errors of error code 1: 0", summary);
            Assert.Contains("The number of addresses not located in the API's database:  1", summary);
            Assert.Contains("The number of addresses not located in MARYLAND:  1", summary);
            Assert.Equal(ExpectedResults, Geocoder.Results(folder));
            Assert.Equal(4, File.ReadAllLines(Path.Combine(folder, "TempFiles", "PreppedFile1.csv")).Length);
        }

        [Fact]
        public async Task FallbackWritesTheResultsFromOneLineLookups()
        {
            string input = Geocoder.InputFile();
            // The geocoder refuses an address with no street, and a blank row holds no field at all.
            File.AppendAllLines(input, new[] { Geocoder.Row("6", "DEMOGRAPHIC-G", "", "Baltimore", "MD", "21201"), "" });
            string folder = Geocoder.NewFolder();
            ConfigurationFile.OverrideOutputDirOption(folder);
            ConfigurationFile.ReadXmlFileFormat();

            var (progress, messages) = await Geocoder.Run((bar, log) => new BatchFile().BatchFileStartFallback(input, bar, log));

            // The fallback reports one value per record, n of seven times 100 (14.28..., 28.57...,
            // up to 100). It then reports one more 100 once the closing metrics are written.
            Assert.Equal(Enumerable.Range(1, 7).Select(n => 100.0 * n / 7).Append(100), progress);
            Assert.Equal(ExpectedResults.Append(("6", "DEMOGRAPHIC-G", "")).Append(("", "", "")), Geocoder.Results(folder));
            // The 400 answer carries an errors object and no result, which the fallback reports as
            // a JsonException for record 6.
            Assert.Contains("Failed to parse record due to a JsonException (invalid response) #: 6", messages);
            string[] errors = File.ReadAllLines(Path.Combine(folder, "Errors.txt"));
            Assert.Contains("3,6,Address not located in US Census Bureau API, OR there were multiple matching addresses.", errors);
            // The fallback also looks up row 4, so its short zip shows up as not located (code 6).
            // The blank line gets code 9 with an empty id.
            Assert.Contains("4,6,Address not located in US Census Bureau API, OR there were multiple matching addresses.", errors);
            Assert.Contains(",9,This row of data does not have the correct length.", errors);
            Assert.StartsWith("2,10,Duplicate ID error on ROW NUMBER ", errors.Last());
            Assert.Contains("Records successfully converted:  3", File.ReadAllText(Path.Combine(folder, "ErrorsSummary.txt")));
        }

        [Fact]
        public async Task SecondRunInTheSameFolderReadsTheFormatsAgainAndSendsOnlyItsOwnAddresses()
        {
            string folder = Geocoder.NewFolder();
            ConfigurationFile.OverrideOutputDirOption(folder);
            string first = Geocoder.InputFile(1);
            string second = Geocoder.InputFile(101);

            // Both runs write into the same folder. The first run uses ids 1 to 6 and the second
            // uses 101 to 106.
            var (firstProgress, _) = await Geocoder.Run((bar, log) => new BatchFile().BatchFileStart(first, bar, log));
            var (secondProgress, _) = await Geocoder.Run((bar, log) => new BatchFile().BatchFileStart(second, bar, log));

            Assert.Equal(100, firstProgress.Last());
            Assert.Equal(100, secondProgress.Last());
            // There is still one errors file and one summary. Results sees a single results file
            // holding both runs' rows in order, 1 to 5 then 101 to 105.
            Assert.Equal(new[] { "Errors.txt", "ErrorsSummary.txt" }, Directory.GetFiles(folder, "Errors*").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "101", "102", "103", "104", "105" }, Geocoder.Results(folder).Select(row => row.id));
            // Every prepped line starts with 10, so the prepped file holds only the second run's
            // rows (101, 102, 103, 105) and none from the first.
            Assert.All(File.ReadAllLines(Path.Combine(folder, "TempFiles", "PreppedFile1.csv")), line => Assert.StartsWith("10", line));
        }
    }
}
