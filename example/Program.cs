// Example host: plays the part of the company's program that calls the library.
// Arguments: database from(yyyy-MM-dd) days [apiUrl [tokenUrl clientId clientSecret]]
using System.Globalization;
using SOLNOZO.Export.Gtfs.St;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using TDConfigLib;
using TDSerilogNet6;

// Missing positions give an empty string, so the API URL and the three token arguments can be left
// off; the first three arguments have no such fallback and are read directly.
string Argument(int index) => args.Length > index ? args[index] : "";
string url = Argument(3);

TDConfig.Load(args[0]);
var exportTimeTable = new ExportTimeTable();
exportTimeTable.OnShowProgress += (level, order, source, text, time) => Console.WriteLine($"{time} {level} {order} {source}: {text}");
exportTimeTable.OnShowProgressImport += (level, order, source, text, time) => Console.WriteLine($"{time} {level} {order} {source}: {text}");

// ParseExact and int.Parse throw on a date not in yyyy-MM-dd form or on a non-numeric day count,
// before Init runs; an empty URL is passed on as it stands.
var (initResult, initMessage) = exportTimeTable.Init("1.0.0", DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture), int.Parse(args[2]), url, new Logger(), Argument(4), Argument(5), Argument(6));
Console.WriteLine($"Init: {initResult} {initMessage}");
if (initResult != GtfsExporterResult.OK)
    return 1;
foreach (var lineItem in exportTimeTable.LineCol)
    Console.WriteLine($"Line {lineItem.Line.LineNumberText} | {lineItem.LineTypeName} | {lineItem.CarrierName}");

var (exportResult, exportMessage) = await exportTimeTable.ExportAsync();
Console.WriteLine($"Export: {exportResult} {exportMessage}");
if (exportResult != GtfsExporterResult.OK)
    return 1;
// Without an API URL the run ends here with success, after only the export.
if (url == "")
    return 0;

// The web steps run one after another even when an earlier one fails; a failure only shows in the
// exit code at the end.
var (versionOk, version) = await exportTimeTable.TestWS(url);
Console.WriteLine($"TestWS: {versionOk} version {version}");

var (import2Ok, import2Response) = await exportTimeTable.Import2Async(url);
Console.WriteLine($"Import2Async: {import2Ok} {import2Response.Message} warnings: {string.Join(" | ", import2Response.Warnings ?? [])}");

var (startOk, startResponse) = await exportTimeTable.StartImportAsync(url);
Console.WriteLine($"StartImportAsync: {startOk} {startResponse.Message}");
var state = await exportTimeTable.ImportStateAsync(url);
// Polls every 200 ms for up to 50 more requests, about ten seconds plus request time, while
// requests succeed and the state stays 0; after the last try the printed state may still be 0.
for (int attempt = 0; state.success && state.state == 0 && attempt < 50; attempt++)
{
    await Task.Delay(200);
    state = await exportTimeTable.ImportStateAsync(url);
}
Console.WriteLine($"ImportStateAsync: {state.success} state {state.state} {state.statusInfo} batch {state.batchNumber} {state.errorMessage} warnings: {string.Join(" | ", state.warnings)}");

var (importOk, importMessage) = await exportTimeTable.ImportAsync(url);
Console.WriteLine($"ImportAsync: {importOk} {importMessage}");
return versionOk && import2Ok && startOk && state.success && importOk ? 0 : 1;
