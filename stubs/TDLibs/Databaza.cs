// Stand-in for the company's SQL Server database that the maker's libraries read:
// one JSON document, each table an array of records, references by id, linked to objects after loading.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TDStandIn;

/// <summary>
/// Connection to the stand-in database: the path of its JSON document
/// </summary>
public abstract class DataConnectorBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataConnectorBase"/> class.
    /// </summary>
    protected DataConnectorBase(string connection)
    {
        Connection = connection;
    }

    /// <summary>
    /// The path of the database document
    /// </summary>
    public string Connection { get; }
}

/// <summary>
/// The company database, loaded from its JSON document
/// </summary>
internal class Databaza
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public TDConfigLib.Konfiguracia Konfiguracia { get; set; }
    public List<TDBaseEnumLib.Prevadzky> Prevadzky { get; set; } = new();
    public List<TDBaseEnumLib.Strediska> Strediska { get; set; } = new();
    public List<TDBaseEnumLib.IDS> IDS { get; set; } = new();
    public List<TDBaseEnumLib.DatabazaTexty> DatabazaTexty { get; set; } = new();
    public List<TDBaseEnumLib.Vozidla> Vozidla { get; set; } = new();
    public List<TDVozidlaLib.VyrobneTypy> VyrobneTypy { get; set; } = new();
    public List<TDVozidlaLib.VozidloVlastnost> VozidloVlastnostHodnoty { get; set; } = new();
    public List<TDVozidlaLib.VyrTypVlastnostHodnota> VyrTypVlastnostHodnoty { get; set; } = new();
    public List<TDTimeTableLib.Carrier> Carriers { get; set; } = new();
    public List<TDTimeTableLib.LineType> LineTypes { get; set; } = new();
    public List<TDTimeTableLib.Line> Lines { get; set; } = new();
    public List<TDTimeTableLib.LineRoute> LineRoutes { get; set; } = new();
    public List<TDTimeTableLib.LineStop> LineStops { get; set; } = new();
    public List<TDTimeTableLib.Trip> Trips { get; set; } = new();
    public List<TDTimeTableLib.TripStop> TripStops { get; set; } = new();
    public List<TDTimeTableLib.Stop> Stops { get; set; } = new();
    public List<TDTimeTableLib.StopPlatform> StopPlatforms { get; set; } = new();
    public List<TDTimeTableLib.ZonyODIS> Zony { get; set; } = new();
    public List<TDTimeTableLib.Sign> Signs { get; set; } = new();
    public List<TDTimeTableLib.TripTransfer> TripTransfers { get; set; } = new();
    public List<TDTimeTableLib.BusstopDistance> BusstopDistances { get; set; } = new();
    public TDTimeTableLib.TMTSettings NastaveniaCP { get; set; } = new();
    public List<TDGeoDataLib.MapView> MapViews { get; set; } = new();
    public List<TDGeoDataLib.MapStopSegment> MapStopSegments { get; set; } = new();
    public List<TDGeoDataLib.BusStopSegment> BusStopSegments { get; set; } = new();

    /// <summary>
    /// Loads the database document and links its references.
    /// </summary>
    public static Databaza Load(string path)
    {
        var db = JsonSerializer.Deserialize<Databaza>(File.ReadAllText(path), Options);
        var zones = db.Zony.ToDictionary(z => z.ZonaID);
        var signs = db.Signs.ToDictionary(s => s.SignID);
        foreach (var platform in db.StopPlatforms)
            platform.StopPlatformZoneCol.ForEach(z => z.Zone = zones.GetValueOrDefault(z.ZonaID));
        foreach (var stop in db.Stops)
            stop.StopPlatformCol.AddRange(db.StopPlatforms.Where(p => p.StopID == stop.StopID));
        var stops = db.Stops.ToDictionary(s => s.StopID);
        var lineStops = db.LineStops.ToDictionary(s => s.LineStopID);
        foreach (var lineStop in db.LineStops)
            lineStop.Stop = stops.GetValueOrDefault(lineStop.StopID) ?? new TDTimeTableLib.Stop { StopID = lineStop.StopID };
        foreach (var tripStop in db.TripStops)
            tripStop.LineStop = lineStops[tripStop.LineStopID];
        foreach (var trip in db.Trips)
        {
            trip.TripStopCol = db.TripStops.Where(s => s.TripSID == trip.TripSID).OrderBy(s => s.Poradie).ToList();
            trip.TripSignCol.ForEach(s => s.Sign = signs[s.SignID]);
        }
        foreach (var route in db.LineRoutes)
        {
            route.Owner = db.Lines.First(l => l.LineID == route.LineID);
            route.LineStopCol = db.LineStops.Where(s => s.LineRouteID == route.LineRouteID).OrderBy(s => s.Poradie).ToList();
            route.Trips = db.Trips.Where(t => t.LineRouteID == route.LineRouteID).ToList();
            route.Trips.ForEach(t => t.Owner = route);
        }
        foreach (var line in db.Lines)
            line.Databaza = db;
        return db;
    }
}
