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

    public int MapViewID { get; set; }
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
    public int MapStopSegmentID { get; set; }
    public int MapViewID { get; set; }
    public List<MapPoint> SpecificPoints { get; set; } = new();
}

/// <summary>
/// Point of a segment; Distance in km from the previous point
/// </summary>
public class MapPoint
{
    public double Lat { get; set; }
    public double Lng { get; set; }
    public double Distance { get; set; }
}

/// <summary>
/// Tie of a map segment to a bus stop distance
/// </summary>
public class BusStopSegment
{
    public int MapStopSegmentID { get; set; }
    public int BusstopDistanceID { get; set; }
    public bool ReverseOrientation { get; set; }
}
