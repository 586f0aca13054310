/*
 * Wraps one shared HttpClient that talks to the census geocoding service. InitializeHttpClient
 * sets the base address (CENSUS_GEOCODER_URL when that variable is set), the accepted media type
 * and the timeout, and both senders build their requests relative to that base.
 * SendOneLineRequest issues a GET for a single address, and
 * SendBatchFile posts a whole address file as multipart form data. Both return the response body,
 * or print the status code and return an empty string when the status is not a success.
 * InitializeHttpClient has to run once before either sender is used.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Text.Json;

namespace ConsoleCensusizer
{
    internal static class Messenger
    {
        /// <summary>
        /// Static, so every request in the process reuses this one client; HttpClient rejects
        /// changes to BaseAddress or Timeout once its first request has been sent.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public static void InitializeHttpClient()
        {
            client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("CENSUS_GEOCODER_URL") ?? "https://geocoding.geo.census.gov/");
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
            // Three minutes; a request still pending after that is cancelled and its await throws.
            client.Timeout = new TimeSpan(0, 3, 0);
        }

        public static async Task<string> SendOneLineRequest(StudentAddress studentAddress)
        {
            string path = "geocoder/geographies/onelineaddress?";
            // EscapeDataString percent-encodes the spaces and commas in the joined address, so a
            // space becomes %20 and the whole address stays one query value.
            string address = "address=" + Uri.EscapeDataString(studentAddress.OneLineAddress);
            // Benchmark and vintage are fixed at 4 for this request; the values given to
            // SendBatchFile play no part here.
            string benchmark = "benchmark=4";
            string vintage = "vintage=4";
            string format = "format=json";
            string query = path + address + "&" + benchmark + "&" + vintage + "&" + format;

            // This stays empty unless the status is 2xx, and callers treat an empty result as a
            // failed lookup.
            string contentAsString = "";
            HttpResponseMessage response = await client.GetAsync(query);
            if (response.IsSuccessStatusCode)
            {
                contentAsString = await response.Content.ReadAsStringAsync();
            } else
            {
                Console.WriteLine("ERROR:  Check status code of HTTP response.");
                Console.WriteLine(response.StatusCode.ToString());
            }
            return contentAsString;
        }

        public static async Task<string> SendBatchFile(string addressFilePath, string benchmark, string vintage)
        {
            string contentAsString = "";
            MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent();

            StringContent benchmarkContent = new StringContent(benchmark);
            StringContent vintageContent = new StringContent(vintage);
            multipartFormDataContent.Add(benchmarkContent, "benchmark");
            multipartFormDataContent.Add(vintageContent, "vintage");

            FileStream fileStream = new FileStream(addressFilePath, FileMode.Open, FileAccess.Read);
            // The whole file is loaded into memory and sent as a single byte-array part.
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);
            fileStream.Close();

            var content = new ByteArrayContent(bytes);
            // The file part goes under the form field addressFile with the fixed file name
            // Addresses.txt, whatever the local file is called.
            multipartFormDataContent.Add(content, "addressFile", "Addresses.txt");

            HttpResponseMessage response = await client.PostAsync("geocoder/geographies/addressbatch", multipartFormDataContent);
            if (response.IsSuccessStatusCode)
            {
                Console.WriteLine("RESPONSE RECEIVED:  Success.");
                contentAsString = await response.Content.ReadAsStringAsync();
            } else
            {
                Console.WriteLine("ERROR:  Check status code of HTTP response.");
                Console.WriteLine(response.StatusCode.ToString());
            }
            return contentAsString;
        }
    }
}
