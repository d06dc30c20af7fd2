/*
 * Runs whole exports of the sample database through Init and ExportAsync and checks the zipped
 * GTFS files row by row. Each test calls Sample.Load, sometimes editing the database JSON through
 * its callback, then Sample.Init, whose list collects the progress messages that several asserts
 * look for. Tests steer the outcome by that edit or by changing LineCol and its Selected flags
 * between Init and ExportAsync. Repeated exports on one instance show the state that carries over.
 */
using System.Text.Json.Nodes;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using TDConfigLib;
using Xunit;

namespace SOLNOZO.Export.Gtfs.St.Tests;

/// <summary>
/// Init and ExportAsync as a host calls them, on the sample database
/// </summary>
public class ExportTests
{
    [Fact]
    public async Task Export_WritesEveryFileWithRowsComputedFromTheDatabase()
    {
        Sample.Load();
        var progress = new List<string>();
        var exportTimeTable = Sample.Init(progress);

        // Init already fills LineCol with items that carry the line type's name and the carrier's
        // name next to the line.
        Assert.Contains(exportTimeTable.LineCol, l => l.Line.LineNumberText == "405102" && l.LineTypeName == "Mestská doprava" && l.CarrierName == "SAD Tribeč");

        var (result, message) = await exportTimeTable.ExportAsync();

        Assert.True(result == GtfsExporterResult.OK, message);
        var files = Sample.ReadZip();
        // All 16 files must be in the zip and each must hold a row below its header, so none was
        // skipped as empty.
        Assert.Equal(16, files.Count);
        Assert.All(files.Values, lines => Assert.True(lines.Length > 1));
        Assert.Contains("105,\"SAD Tribeč a.s.\",,", files["agency.txt"][1]);
        Assert.Contains(files["routes.txt"], l => l.StartsWith("\"405101_20260115_20261231\",105,405101,"));
        // Trip ids join the line number, the trip number and the validity dates of the line
        // version, so one trip number in two versions of 405101 stays distinct.
        Assert.Contains("\"405101_1_20260101_20260114\",\"6:05:00\",\"6:05:00\",\"1_1\",1,0,0,,0,0,1.050,1", files["stop_times.txt"]);
        // The second stop keeps separate arrival and departure times, and an hour below ten is
        // written without a leading zero.
        Assert.Contains("\"405101_1_20260101_20260114\",\"6:15:00\",\"6:16:00\",\"3_1\",2,3,3,,6,5.8,1.050,1", files["stop_times.txt"]);
        // Trip 3 of 405102 gets exactly one exception row: service added on 20260117, type 1 in
        // GTFS.
        Assert.Equal(["\"405102_3\",20260117,1"], files["calendar_dates.txt"].Where(l => l.StartsWith("\"405102_3\"")));
        Assert.Contains("\"405101_2_20260101_20260114\",\"N11\",\"nepremáva počas školských prázdnin\"", files["trip_notes.txt"]);
        Assert.Contains("101,\"3_1\",1", files["stop_areas.txt"]);
        // Shape points carry six decimals, and the distance travelled grows along the sequence,
        // from 1.9 at point 2 to 5.8 at point 4.
        Assert.Contains("\"405101_1\",48.320000,18.075000,2,1.9,1", files["shapes.txt"]);
        Assert.Contains("\"405101_1\",48.337000,18.052000,4,5.8,2", files["shapes.txt"]);
        Assert.Contains("\"1_2\",2,2,48.3132,18.0874,1,1,1", files["stops.txt"]);
        Assert.Contains("\"405101_1_20260101_20260114\",3,405102,1,1,5,1,0,1,\"čaká na spoj 405102/1\"", files["guaranteed_transfers.txt"]);
        Assert.EndsWith(",1", files["feed_info.txt"][1]);
        // No .txt working file is left in the company's raw directory after zipping.
        Assert.Empty(Directory.GetFiles(TDConfig.Firma.AdresarWinRaw, "*.txt"));

        (result, message) = await exportTimeTable.ExportAsync();

        // A second export on the same instance raises FeedVersion by one, and feed_info.txt ends
        // with the new version.
        Assert.True(result == GtfsExporterResult.OK, message);
        Assert.Equal(2, exportTimeTable.FeedVersion);
        Assert.EndsWith(",2", Sample.ReadZip()["feed_info.txt"][1]);
    }

    [Fact]
    public async Task Export_LineSelectionShortenedNumbersAndRouteTypes()
    {
        // Puts 102 in StatistickyTypID of the third line record; the route row below shows it as
        // its last column.
        Sample.Load(database => database["Lines"][2]["StatistickyTypID"] = 102);
        var progress = new List<string>();
        var exportTimeTable = Sample.Init(progress);
        // With shortened numbers 405102 gets the bare number as its route id, while 405101, which
        // has two versions, keeps its dates.
        exportTimeTable.LinesNumberShorted = true;

        await exportTimeTable.ExportAsync();

        var routes = Sample.ReadZip()["routes.txt"];
        Assert.Contains("405102,105,102,\"Nitra AS - Centrum\",,102", routes);
        Assert.Contains(routes, l => l.StartsWith("\"405101_20260101_20260114\",105,405101,"));

        // With 405102 deselected, route_networks.txt has no rows and is not written, which the
        // progress list reports.
        exportTimeTable.LineCol.Single(l => l.Line.LineNumberText == "405102").Selected = false;
        var (result, message) = await exportTimeTable.ExportAsync();

        Assert.True(result == GtfsExporterResult.OK, message);
        var files = Sample.ReadZip();
        Assert.DoesNotContain(files["routes.txt"], l => l.Contains("405102"));
        Assert.False(files.ContainsKey("route_networks.txt"));
        Assert.Contains("Info route_networks.txt: Empty file was skipped.", progress);
    }

    [Fact]
    public async Task Export_DropsDuplicatedLinesAndLinesWithoutTheCompanysCarrier()
    {
        Sample.Load();
        var progress = new List<string>();
        var exportTimeTable = Sample.Init(progress);
        // A second item for the first line makes its number appear twice; the export warns and
        // prunes LineCol itself, dropping the duplicate and 405103, whose trips have no carrier of
        // the agency.
        exportTimeTable.LineCol.Add(new Models.LineItem(exportTimeTable.LineCol[0].Line, true));

        var (result, message) = await exportTimeTable.ExportAsync();

        Assert.True(result == GtfsExporterResult.OK, message);
        Assert.Contains("Warning Lines: Line numbers 405101 are duplicated.", progress);
        Assert.Contains("Warning Lines: Trips for line numbers 405103 have no carrier from agency.", progress);
        Assert.Equal(2, exportTimeTable.LineCol.Count);
        Assert.DoesNotContain(Sample.ReadZip()["routes.txt"], l => l.Contains("405103"));
    }

    [Fact]
    public async Task Export_StopsOnAMissingPlatformOrAnEmptyRequiredFile()
    {
        // Platform 9 on the second trip stop record has no platform entry, so the run fails before
        // any zip is written; the reported key ends with that number.
        Sample.Load(database => database["TripStops"][1]["Nastupisko"] = 9);
        var progress = new List<string>();
        var exportTimeTable = Sample.Init(progress);

        var (result, _) = await exportTimeTable.ExportAsync();

        Assert.Equal(GtfsExporterResult.ErrorOnRunExport, result);
        Assert.Contains("Error Platforms: Platforms 405101/1_3_9 are missing.", progress);
        Assert.False(File.Exists(Sample.ZipPath));

        // With every line deselected stops.txt has no rows, and as a required file it ends the
        // export with ErrorOnCreatingFile.
        Sample.Load();
        exportTimeTable = Sample.Init(progress);
        exportTimeTable.LineCol.ForEach(l => l.Selected = false);

        (result, _) = await exportTimeTable.ExportAsync();

        Assert.Equal(GtfsExporterResult.ErrorOnCreatingFile, result);
        Assert.Contains("Error stops.txt: Required file is empty.", progress);
    }

    [Fact]
    public async Task Init_NeedsTheConfigurationAndExportsAnotherCompanyThroughItsHeadBranch()
    {
        // Without the Nastavenie object in the configuration, Init fails with ErrorOnInit and a
        // message about TDConfig.
        Sample.Load(database => database["Konfiguracia"].AsObject().Remove("Nastavenie"));

        var (result, message) = new ExportTimeTable().Init("test", Sample.From, 7, "", null, "", "", "");

        Assert.Equal(GtfsExporterResult.ErrorOnInit, result);
        Assert.StartsWith("TDConfig must be initialized", message);

        Sample.Load();
        // With companyId 2 the agency row and the routes carry 106 instead of 105.
        var exportTimeTable = Sample.Init(new List<string>(), companyId: 2);
        (result, message) = await exportTimeTable.ExportAsync();

        Assert.True(result == GtfsExporterResult.OK, message);
        var files = Sample.ReadZip();
        Assert.StartsWith("106,\"Autobusy Požitavie s.r.o.\",,", files["agency.txt"][1]);
        Assert.Contains(files["routes.txt"], l => l.StartsWith("406201,106,"));
    }
}
