using System.IO.Compression;
using System.Text.Json.Nodes;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using TDConfigLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOZO.Export.Gtfs.St.Tests;

/// <summary>
/// The sample company database of stubs/, loaded as the host loads it, and the exporter over it
/// </summary>
internal static class Sample
{
    /// <summary>
    /// Export period of the tests: inside the sample's validity, with the second version of line 405101 from 2026-01-15
    /// </summary>
    public static readonly DateTime From = new(2026, 1, 12);

    /// <summary>
    /// Copies the sample database into a new folder, applies the test's change and loads TDConfig from it.
    /// </summary>
    public static void Load(Action<JsonNode> change = null)
    {
        // A new folder for each Load keeps files written by one test away from the next.
        string folder = Path.Combine(Path.GetTempPath(), "gtfs-export-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var database = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-database.json")));
        // The change runs on the parsed JSON before it is written, so the exporter sees the edited
        // database.
        change?.Invoke(database);
        string path = Path.Combine(folder, "database.json");
        File.WriteAllText(path, database.ToJsonString());
        // TDConfig holds process-wide state, which is why test parallelization is disabled for the
        // assembly.
        TDConfig.Load(path);
    }

    /// <summary>
    /// Creates and initializes the exporter; its progress messages are collected.
    /// </summary>
    public static ExportTimeTable Init(List<string> progress, int companyId = 0, string tokenUrl = "", string clientId = "", string clientSecret = "")
    {
        var exportTimeTable = new ExportTimeTable();
        // Each message is stored as "level source: text", the form the tests assert on, for
        // example "Warning Lines: ...".
        exportTimeTable.OnShowProgress += (level, order, source, text, time) => progress.Add($"{level} {source}: {text}");
        var (result, message) = exportTimeTable.Init("test", From, 7, "", null, tokenUrl, clientId, clientSecret, companyId);
        Assert.True(result == GtfsExporterResult.OK, message);
        return exportTimeTable;
    }

    /// <summary>
    /// Path of the exported feed.
    /// </summary>
    public static string ZipPath => Path.Combine(TDConfig.Firma.AdresarWinRaw, "Temp", "GTFS.zip");

    /// <summary>
    /// Lines of each file in the exported feed.
    /// </summary>
    public static Dictionary<string, string[]> ReadZip()
    {
        using var zip = ZipFile.OpenRead(ZipPath);
        // Line endings are normalized and blank lines dropped, so index 0 is the header and index
        // 1 the first row.
        return zip.Entries.ToDictionary(e => e.Name, e => new StreamReader(e.Open()).ReadToEnd().ReplaceLineEndings("\n").Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }
}
