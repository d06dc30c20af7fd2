/*
 * Runs one timetable API server for the class and checks how an exported sample feed is tested
 * against it, uploaded and imported. The fixture gives the server a client id and secret, so calls
 * need a token from TokenUrl; ExportAsync exports the sample with those credentials before each
 * test talks to the server.
 */
using System.IO.Compression;
using Microsoft.AspNetCore.Builder;
using TimeTableApi;
using Xunit;

namespace SOLNOZO.Export.Gtfs.St.Tests;

/// <summary>
/// The stand-in timetable API on a loopback port
/// </summary>
public sealed class TimeTableApiFixture : IAsyncLifetime
{
    private WebApplication _server;

    public string Url { get; private set; }

    public string TokenUrl => Url + "/token";

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free loopback port, read back from Urls after start; the
        // client id and secret make the server ask for a token.
        _server = TimeTableApiServer.Build(["--urls", "http://127.0.0.1:0", "--ClientId", "gtfs-export", "--ClientSecret", "test-secret", "--Logging:LogLevel:Default", "Warning"]);
        await _server.StartAsync();
        Url = _server.Urls.First();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();
}

/// <summary>
/// TestWS and the uploads as a host calls them, after an export of the sample
/// </summary>
public class ImportTests(TimeTableApiFixture api) : IClassFixture<TimeTableApiFixture>
{
    /// <summary>
    /// Exports the sample with the fixture's token endpoint and credentials after deselecting the
    /// lines numbered deselectedLine, and fails the test unless the export succeeds.
    /// </summary>
    private async Task<ExportTimeTable> ExportAsync(string clientSecret = "test-secret", string deselectedLine = null)
    {
        Sample.Load();
        var exportTimeTable = Sample.Init(new List<string>(), 0, api.TokenUrl, "gtfs-export", clientSecret);
        exportTimeTable.LineCol.Where(l => l.Line.LineNumberText == deselectedLine).ToList().ForEach(l => l.Selected = false);
        var (result, message) = await exportTimeTable.ExportAsync();
        Assert.True(result == Models.Entity.Enums.GtfsExporterResult.OK, message);
        return exportTimeTable;
    }

    [Fact]
    public async Task TestWS_AnswersTheVersionWithATokenAndFailsWithAWrongSecret()
    {
        var exportTimeTable = await ExportAsync();

        var (success, message) = await exportTimeTable.TestWS(api.Url);

        Assert.True(success, message);
        // On success the message is the server assembly's version.
        Assert.Equal(typeof(TimeTableApiServer).Assembly.GetName().Version.ToString(), message);

        // With a wrong secret no token is issued and TestWS reports the token error.
        exportTimeTable.SetAuthenticationParams(api.TokenUrl, "gtfs-export", "wrong-secret");
        (success, message) = await exportTimeTable.TestWS(api.Url);

        Assert.False(success);
        Assert.Contains("Error getting token", message);
    }

    [Fact]
    public async Task Import_UploadsTheFeedAndReturnsTheServersWarnings()
    {
        // Leaving out 405102 leaves route_networks.txt unwritten, so its absence is the server's
        // only warning.
        var exportTimeTable = await ExportAsync(deselectedLine: "405102");

        var (success, response) = await exportTimeTable.Import2Async(api.Url);

        Assert.True(success, response.Message);
        Assert.Equal(["Optional file route_networks.txt is missing."], response.Warnings);

        var (imported, message) = await exportTimeTable.ImportAsync(api.Url);

        Assert.True(imported, message);
        Assert.StartsWith("OK for company=105", message);
    }

    [Fact]
    public async Task ImportAsync_ReturnsTheServersFaultsOfAFeedWithoutItsRequiredFiles()
    {
        var exportTimeTable = await ExportAsync();
        // Disposing the archive at the end of the using block writes the deletions before the
        // upload.
        using (var zip = ZipFile.Open(Sample.ZipPath, ZipArchiveMode.Update))
            zip.Entries.Where(e => e.Name is "stops.txt" or "trips.txt").ToList().ForEach(e => e.Delete());

        var (success, message) = await exportTimeTable.ImportAsync(api.Url);

        Assert.False(success);
        Assert.StartsWith("Import failed: Bad Request. StatusCode: 400, Detail: ", message);
        // The server joins the missing required files with "; " in the detail of a 400 answer.
        Assert.Contains("Required file stops.txt is missing.; Required file trips.txt is missing.", message);
    }

    [Fact]
    public async Task StartImport_IsFinishedByTheServerWithABatchNumber()
    {
        var exportTimeTable = await ExportAsync();

        var (accepted, response) = await exportTimeTable.StartImportAsync(api.Url);

        Assert.True(accepted, response.Message);
        var state = await exportTimeTable.ImportStateAsync(api.Url);
        // Polls every 100 ms, at most 50 more times, while the server answers and reports state 0;
        // state 1 with a batch number means the import finished.
        for (int attempt = 0; state.success && state.state == 0 && attempt < 50; attempt++)
        {
            await Task.Delay(100);
            state = await exportTimeTable.ImportStateAsync(api.Url);
        }
        Assert.True(state.success, state.errorMessage);
        Assert.Equal(1, state.state);
        Assert.False(string.IsNullOrEmpty(state.batchNumber));
    }
}
