/*
 * A stand-in for the US Census Bureau geocoder, for machines that cannot reach the real service.
 * It answers the two calls that Messenger makes, geocoding against the small reference table in
 * addresses.csv beside it; an address matches when it equals a row's street, city, state and zip,
 * ignoring case and white space. Start it with --urls http://127.0.0.1:PORT and point the program
 * at it with CENSUS_GEOCODER_URL=http://127.0.0.1:PORT/.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();

// Key: the normalized "street,city,state,zip"; value: the row's twelve columns.
var reference = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "addresses.csv"))
    .Where(line => line.Length > 0 && !line.StartsWith('#'))
    .Select(line => line.Split(','))
    .ToDictionary(row => Key(row[0], row[1], row[2], row[3]));

// Lines of Id,Street,City,State,Zip; one quoted result line for each.
app.MapPost("/geocoder/geographies/addressbatch", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    using var reader = new StreamReader(form.Files["addressFile"].OpenReadStream());
    var lines = (await reader.ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    Console.WriteLine($"addressbatch: benchmark={form["benchmark"]} vintage={form["vintage"]} lines={lines.Length}");

    var response = new StringBuilder();
    foreach (var line in lines)
    {
        var parts = line.Split(',');
        var id = parts[0];
        var address = SplitAddress(parts[1..]);
        var provided = string.Join(", ", address);
        var values = reference.TryGetValue(Key(address), out var row)
            ? new[] { id, provided, "Match", "Exact", Matched(row), $"{row[4]},{row[5]}", row[6], row[7], row[8], row[9], row[10], row[11] }
            : new[] { id, provided, "No_Match" };
        response.Append(string.Join(",", values.Select(value => $"\"{value}\""))).Append('\n');
    }
    return Results.Text(response.ToString(), "text/plain");
});

// One address as "street, city, state, zip"; JSON with an empty addressMatches when none matches,
// and 400 with an error when the address has no street.
app.MapGet("/geocoder/geographies/onelineaddress", (string address, string benchmark, string vintage) =>
{
    Console.WriteLine($"onelineaddress: benchmark={benchmark} vintage={vintage}");
    var parts = SplitAddress(address.Split(','));
    if (parts[0].Length == 0)
        return Results.Json(new { errors = new[] { "Address cannot be empty" }, status = "400" }, statusCode: 400);
    var matches = new List<object>();
    if (reference.TryGetValue(Key(parts), out var row))
    {
        matches.Add(new Dictionary<string, object>
        {
            ["matchedAddress"] = Matched(row),
            ["coordinates"] = new { x = double.Parse(row[4]), y = double.Parse(row[5]) },
            ["tigerLine"] = new { tigerLineId = row[6], side = row[7] },
            ["geographies"] = new Dictionary<string, object>
            {
                ["2020 Census Blocks"] = new[] { new { GEOID = row[8] + row[9] + row[10] + row[11], STATE = row[8], COUNTY = row[9], TRACT = row[10], BLOCK = row[11] } }
            }
        });
    }
    // Plain serializer options keep the names as written (GEOID, not geoid).
    return Results.Json(new { result = new { input = new { address = new { address } }, addressMatches = matches } }, new JsonSerializerOptions());
});

app.Run();

// The last three parts are city, state and zip; any commas before them belong to the street.
static string[] SplitAddress(string[] parts) =>
    parts.Length < 4 ? parts.Select(part => part.Trim()).ToArray()
    : new[] { string.Join(",", parts[..^3]).Trim(), parts[^3].Trim(), parts[^2].Trim(), parts[^1].Trim() };

static string Key(params string[] parts) => Regex.Replace(string.Join(",", parts), @"\s+", "").ToUpperInvariant();

static string Matched(string[] row) => $"{row[0]}, {row[1]}, {row[2]}, {row[3]}".ToUpperInvariant();
