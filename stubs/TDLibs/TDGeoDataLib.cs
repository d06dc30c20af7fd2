// Stand-in for TDGeoDataLib, the maker's map library: the map views with their segments and points,
// read from the JSON stand-in of the company database (see Databaza.cs).
using System.Text.Json.Serialization;
using TDStandIn;

namespace TDGeoDataLib;

/// <summary>
/// Type of a map view
/// </summary>
public enum MapViewType
{
    NEIGHBOURHOOD = 1
}

/// <summary>
/// Map view
/// </summary>
public class MapView
{
    private Databaza _databaza;

    /// <summary>Id of the map view</summary>
    public int MapViewID { get; set; }
    /// <summary>Type of the map view</summary>
    public MapViewType MapType { get; set; }

    /// <summary>
    /// Segments between map stops, read by xFastGet
    /// </summary>
    [JsonIgnore]
    public List<MapStopSegment> MapStopSegments { get; private set; } = new();

    /// <summary>
    /// Ties of the segments to bus stop distances, read by xFastGet
    /// </summary>
    [JsonIgnore]
    public List<BusStopSegment> BusStopSegments { get; private set; } = new();

    /// <summary>
    /// Reads all map views.
    /// </summary>
    public static List<MapView> xGetAll(TDTimeTableLib.DataConnector dataConnector)
    {
        var databaza = Databaza.Load(dataConnector.Connection);
        databaza.MapViews.ForEach(v => v._databaza = databaza);
        return databaza.MapViews;
    }

    /// <summary>
    /// Reads the segments of the map view.
    /// </summary>
    public void xFastGet(int mapViewId)
    {
        MapStopSegments = _databaza.MapStopSegments.Where(s => s.MapViewID == mapViewId).ToList();
        BusStopSegments = _databaza.BusStopSegments.Where(b => MapStopSegments.Any(s => s.MapStopSegmentID == b.MapStopSegmentID)).ToList();
    }
}

/// <summary>
/// Segment between two map stops with its points
/// </summary>
public class MapStopSegment
{
    /// <summary>Id of the map stop segment</summary>
    public int MapStopSegmentID { get; set; }
    /// <summary>Id of the map view</summary>
    public int MapViewID { get; set; }
    /// <summary>Points of the segment in their order</summary>
    public List<MapPoint> SpecificPoints { get; set; } = new();
}

/// <summary>
/// Point of a segment; Distance in km from the previous point
/// </summary>
public class MapPoint
{
    /// <summary>Latitude</summary>
    public double Lat { get; set; }
    /// <summary>Longitude</summary>
    public double Lng { get; set; }
    /// <summary>Distance from the previous point in km</summary>
    public double Distance { get; set; }
}

/// <summary>
/// Tie of a map segment to a bus stop distance
/// </summary>
public class BusStopSegment
{
    /// <summary>Id of the map stop segment</summary>
    public int MapStopSegmentID { get; set; }
    /// <summary>Id of the bus stop distance</summary>
    public int BusstopDistanceID { get; set; }
    /// <summary>The points run against the distance</summary>
    public bool ReverseOrientation { get; set; }
}
