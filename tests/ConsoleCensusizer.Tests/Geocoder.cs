/*
 * Shared by the tests: starts the census geocoder stand-in from stubs/ once per test run, points
 * Messenger at it, and makes fixed-width input files and output folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ConsoleCensusizer.Tests
{
    /// <summary>
    /// Every test class is in this collection, so they run one after another (ConfigurationFile and
    /// Messenger hold static state) and the stand-in is stopped once they have all run.
    /// </summary>
    [CollectionDefinition("Geocoder")]
    public class GeocoderCollection : ICollectionFixture<GeocoderCollection.Stopper>
    {
        public class Stopper : IDisposable
        {
            public void Dispose() => Geocoder.Stop();
        }
    }

    public static class Geocoder
    {
        /// <summary>What the stand-in printed, such as "addressbatch: benchmark=4 vintage=4 lines=3".</summary>
        public static readonly ConcurrentQueue<string> StubOutput = new ConcurrentQueue<string>();

        public static string Url => url.Value;

        private static readonly Lazy<string> url = new Lazy<string>(Start);

        private static Process stub;

        /// <summary>Starts the stand-in and Messenger's client; the client may be set up only once.</summary>
        public static void Ready() => _ = url.Value;

        private static string Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string stubDll = Directory.GetFiles(Path.Combine(root, "stubs", "CensusGeocoder", "bin"), "CensusGeocoder.dll", SearchOption.AllDirectories).First();

            var process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{stubDll}\" --urls http://127.0.0.1:{port}") { RedirectStandardOutput = true, UseShellExecute = false } };
            process.OutputDataReceived += (_, e) => { if (e.Data != null) StubOutput.Enqueue(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            stub = process;

            var deadline = DateTime.Now.AddSeconds(30);
            while (!StubOutput.Any(line => line.Contains("Now listening")))
            {
                if (DateTime.Now > deadline) throw new TimeoutException("The geocoder stand-in did not start.");
                System.Threading.Thread.Sleep(100);
            }

            string address = $"http://127.0.0.1:{port}/";
            Environment.SetEnvironmentVariable("CENSUS_GEOCODER_URL", address);
            Messenger.InitializeHttpClient();
            return address;
        }

        public static void Stop() => stub?.Kill();

        /// <summary>One 293-character row: Id 6, demographic string 200, street 50, city 30, state 2, zip 5.</summary>
        public static string Row(string id, string demographic, string street, string city, string state, string zip)
            => id.PadRight(6) + demographic.PadRight(200) + street.PadRight(50) + city.PadRight(30) + state.PadRight(2) + zip.PadRight(5);

        /// <summary>
        /// Two Maryland matches, one unknown address, a bad zip, a match outside Maryland and a
        /// duplicate id, with ids starting at firstId.
        /// </summary>
        public static string InputFile(int firstId = 1)
        {
            string Id(int offset) => (firstId + offset).ToString();
            string path = Path.Combine(NewFolder(), "input.txt");
            File.WriteAllLines(path, new[]
            {
                Row(Id(0), "DEMOGRAPHIC-A", "100 N Holliday St", "Baltimore", "MD", "21202"),
                Row(Id(1), "DEMOGRAPHIC-B", "200 w  washington st", "HAGERSTOWN", "MD", "21740"),
                Row(Id(2), "DEMOGRAPHIC-C", "77 Unknown Ln", "Baltimore", "MD", "21201"),
                Row(Id(3), "DEMOGRAPHIC-D", "1 Frederick Ave", "Rockville", "MD", "2085"),
                Row(Id(4), "DEMOGRAPHIC-E", "800 N French St", "Wilmington", "DE", "19801"),
                Row(Id(1), "DEMOGRAPHIC-F", "300 Baltimore St", "Cumberland", "MD", "21502"),
            });
            return path;
        }

        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "censusizer-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Runs one job and returns its progress values and messages once it has reported 100
        /// after its closing metrics, that is, after its files are written.
        /// </summary>
        public static async Task<(List<double> progress, List<string> messages)> Run(Action<Action<double>, Action<string>> start)
        {
            Ready();
            var progress = new List<double>();
            var messages = new List<string>();
            var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            start(value =>
            {
                lock (progress) progress.Add(value);
                if (value == 100 && messages.Any(m => m.StartsWith("STARTED processing"))) finished.TrySetResult();
            }, message => { lock (progress) messages.Add(message); });
            await finished.Task.WaitAsync(TimeSpan.FromSeconds(60));
            return (progress, messages);
        }

        /// <summary>The results file's rows as (id, demographic string, block id), trimmed.</summary>
        public static List<(string id, string demographic, string block)> Results(string folder)
        {
            string file = Directory.GetFiles(folder, "ResultsFile*.txt").Single();
            return File.ReadAllLines(file).Select(line =>
            {
                Assert.Equal(221, line.Length);
                return (line.Substring(0, 6).Trim(), line.Substring(6, 200).Trim(), line.Substring(206, 15).Trim());
            }).ToList();
        }

    }
}
