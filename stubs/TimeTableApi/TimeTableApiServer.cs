// Stand-in for the national timetable web API and its Keycloak token endpoint (see Program.cs).
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using CsvHelper;

namespace TimeTableApi;

/// <summary>
/// The stand-in server: token endpoint, version, imports and import states
/// </summary>
public static class TimeTableApiServer
{
    private static readonly string[] RequiredFiles = ["agency.txt", "stops.txt", "routes.txt", "trips.txt", "stop_times.txt", "calendar.txt", "calendar_dates.txt", "feed_info.txt"];
    private static readonly string[] OptionalFiles = ["shapes.txt", "areas.txt", "stop_areas.txt", "networks.txt", "route_networks.txt", "vehicles.txt", "trip_notes.txt", "guaranteed_transfers.txt"];

    /// <summary>
    /// State of an import batch
    /// </summary>
    public record ImportBatch(int State, string StatusInfo, string ErrorMessage, string BatchNumber, List<string> Warnings);

    /// <summary>
    /// Builds the server from its command line.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        string clientId = app.Configuration["ClientId"];
        string clientSecret = app.Configuration["ClientSecret"];
        var tokens = new ConcurrentDictionary<string, bool>();
        var batches = new ConcurrentDictionary<int, ImportBatch>();
        int batchNumber = 0;

        app.MapPost("/token", (HttpRequest request) =>
        {
            var form = request.Form;
            if (string.IsNullOrEmpty(clientId) || form["grant_type"] != "client_credentials" || form["client_id"] != clientId || form["client_secret"] != clientSecret)
                return Results.Json(new { error = "invalid_client" }, statusCode: 401);
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            // Tokens are random hex strings kept for the server's whole lifetime and never expire,
            // although expires_in says 300 seconds, unlike Keycloak, whose access tokens are
            // signed JWTs that carry an expiry time.
            tokens[token] = true;
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 300 });
        });

        app.Use(async (context, next) =>
        {
            string authorization = context.Request.Headers.Authorization;
            bool authorized = string.IsNullOrEmpty(clientId) || (authorization?.StartsWith("Bearer ") == true && tokens.ContainsKey(authorization[7..]));
            if (context.Request.Path.StartsWithSegments("/api") && !authorized)
                context.Response.StatusCode = 401;
            else
                await next();
        });

        app.MapGet("/api/version", () => Results.Json(typeof(TimeTableApiServer).Assembly.GetName().Version.ToString()));

        app.MapPost("/api/import/{companyNumber:int}", async (int companyNumber, HttpRequest request) =>
        {
            var (errors, _) = Check(await ReadFileAsync(request), companyNumber);
            return errors.Count > 0 ? BadRequest(errors) : Results.Ok();
        });

        app.MapPost("/api/import2/{companyNumber:int}", async (int companyNumber, HttpRequest request) =>
        {
            var (errors, warnings) = Check(await ReadFileAsync(request), companyNumber);
            return errors.Count > 0 ? BadRequest(errors) : Results.Json(new { message = "Imported.", warnings });
        });

        app.MapPost("/api/start-import/{companyNumber:int}", async (int companyNumber, HttpRequest request) =>
        {
            byte[] feed = await ReadFileAsync(request);
            string number = Interlocked.Increment(ref batchNumber).ToString(CultureInfo.InvariantCulture);
            batches[companyNumber] = new ImportBatch(0, "Processing", null, number, []);
            _ = Task.Run(() =>
            {
                var (errors, warnings) = Check(feed, companyNumber);
                batches[companyNumber] = errors.Count > 0
                    ? new ImportBatch(2, "Failed", string.Join("; ", errors), number, warnings)
                    : new ImportBatch(1, "Finished", null, number, warnings);
            });
            return Results.Json(new { message = "Accepted.", warnings = new List<string>() }, statusCode: 202);
        });

        app.MapGet("/api/import-state/{companyNumber:int}", (int companyNumber) =>
            batches.TryGetValue(companyNumber, out var batch) ? Results.Json(batch) : BadRequest([$"No import of company {companyNumber}."]));

        return app;
    }

    private static IResult BadRequest(List<string> errors)
    {
        return Results.Json(new { message = "The GTFS feed was refused.", errors = errors.Select(e => new { message = e }) }, statusCode: 400);
    }

    private static async Task<byte[]> ReadFileAsync(HttpRequest request)
    {
        var file = (await request.ReadFormAsync()).Files["file"];
        using var data = new MemoryStream();
        if (file != null)
            await file.CopyToAsync(data);
        return data.ToArray();
    }

    /// <summary>
    /// Checks a GTFS feed: its faults and its warnings.
    /// </summary>
    private static (List<string> Errors, List<string> Warnings) Check(byte[] feed, int companyNumber)
    {
        var errors = new List<string>();
        var warnings = new List<string>();
        var files = new Dictionary<string, List<Dictionary<string, string>>>();
        try
        {
            using var zip = new ZipArchive(new MemoryStream(feed), ZipArchiveMode.Read);
            foreach (var entry in zip.Entries)
                files[entry.FullName] = ReadCsv(entry);
        }
        catch (InvalidDataException)
        {
            return (["The file is not a zip archive."], warnings);
        }

        foreach (string name in RequiredFiles)
        {
            if (!files.TryGetValue(name, out var rows))
                errors.Add($"Required file {name} is missing.");
            else if (rows.Count == 0)
                errors.Add($"Required file {name} has no rows.");
        }
        if (files.TryGetValue("agency.txt", out var agencies) && agencies.Any(a => a.GetValueOrDefault("agency_id") != companyNumber.ToString(CultureInfo.InvariantCulture)))
            errors.Add($"agency_id is not the company number {companyNumber}.");

        warnings.AddRange(OptionalFiles.Where(name => !files.ContainsKey(name)).Select(name => $"Optional file {name} is missing."));
        var routeIds = files.GetValueOrDefault("routes.txt", []).Select(r => r.GetValueOrDefault("route_id")).ToHashSet();
        warnings.AddRange(files.GetValueOrDefault("trips.txt", [])
            .Where(t => !routeIds.Contains(t.GetValueOrDefault("route_id")))
            .Select(t => $"Trip {t.GetValueOrDefault("trip_id")} has route_id {t.GetValueOrDefault("route_id")} that is not in routes.txt."));
        return (errors, warnings);
    }

    private static List<Dictionary<string, string>> ReadCsv(ZipArchiveEntry entry)
    {
        using var reader = new StreamReader(entry.Open());
        using var csv = new CsvReader(reader, CultureInfo.InvariantCulture);
        var rows = new List<Dictionary<string, string>>();
        if (!csv.Read() || !csv.ReadHeader())
            return rows;
        while (csv.Read())
            rows.Add(csv.HeaderRecord.ToDictionary(h => h, h => csv.GetField(h)));
        return rows;
    }
}
