// Stand-in for TDTimeTableLib, the maker's timetable library: the members that the exporter calls,
// reading the JSON stand-in of the company database (see Databaza.cs).
using System.Text.Json.Serialization;
using TDStandIn;

namespace TDTimeTableLib;

/// <summary>
/// Connection to the timetable database
/// </summary>
public class DataConnector : DataConnectorBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataConnector"/> class.
    /// </summary>
    public DataConnector(string connection) : base(connection) { }
}

/// <summary>
/// Root of the timetable data of a company
/// </summary>
public class TMTRoot
{
    private DateTime _workDate;
    private int _companyId;
    private Databaza _databaza;

    /// <summary>
    /// The one instance
    /// </summary>
    public static TMTRoot Instance { get; } = new();

    /// <summary>
    /// Connection to the timetable database
    /// </summary>
    public DataConnector DC { get; set; }

    /// <summary>
    /// Branch of the company
    /// </summary>
    public int FirmbranchID { get; set; }

    /// <summary>
    /// Lines valid on the work date
    /// </summary>
    public List<Line> LineCol { get; private set; } = new();

    /// <summary>
    /// Line types
    /// </summary>
    public List<LineType> LineTypeCol { get; private set; } = new();

    /// <summary>
    /// Carriers
    /// </summary>
    public List<Carrier> CarrierCol { get; private set; } = new();

    /// <summary>
    /// Stops
    /// </summary>
    public StopCol StopCol { get; private set; } = new();

    /// <summary>
    /// Zones by their id
    /// </summary>
    public Dictionary<int, ZonyODIS> ZonyCol { get; private set; } = new();

    /// <summary>
    /// Guaranteed transfers between trips
    /// </summary>
    public List<TripTransfer> TripTransferCol { get; private set; } = new();

    /// <summary>
    /// Distances between bus stops
    /// </summary>
    public BusstopDistanceCol BusstopDistanceCol { get; } = new();

    /// <summary>
    /// Timetable settings
    /// </summary>
    public TMTSettings Settings { get; private set; } = new();

    /// <summary>
    /// End of the validity of the company's timetable
    /// </summary>
    public DateTime ValidityTo { get; private set; }

    internal Databaza Databaza => _databaza;

    /// <summary>
    /// Sets the period start, the company and its carrier.
    /// </summary>
    public void Init(DateTime from, int companyId, int carrierId)
    {
        _companyId = companyId;
    }

    /// <summary>
    /// Sets the work date.
    /// </summary>
    public void SetWorkDate(DateTime workDate)
    {
        _workDate = workDate.Date;
    }

    /// <summary>
    /// Reads the company's lines valid on the work date, whatever carrier runs them,
    /// with stops, zones, carriers, line types and trip transfers.
    /// </summary>
    public void Read(bool withStops, bool otherCompany)
    {
        _databaza = Databaza.Load(DC.Connection);
        var companyLines = _databaza.Lines.Where(l => l.FirmaID == _companyId).ToList();
        LineCol = companyLines.Where(l => l.PlatnostOd <= _workDate && _workDate <= l.PlatnostDo).OrderBy(l => l.LineNumber).ToList();
        ValidityTo = companyLines.Select(l => l.PlatnostDo).DefaultIfEmpty(DateTime.MinValue).Max();
        LineTypeCol = _databaza.LineTypes;
        CarrierCol = _databaza.Carriers;
        StopCol = new StopCol();
        StopCol.AddRange(_databaza.Stops);
        ZonyCol = _databaza.Zony.ToDictionary(z => z.ZonaID);
        TripTransferCol = _databaza.TripTransfers;
        Settings = new TMTSettings();
    }
}

/// <summary>
/// Timetable settings of the company
/// </summary>
public class TMTSettings
{
    /// <summary>
    /// True once the values were loaded
    /// </summary>
    [JsonIgnore]
    public bool LoadedValues { get; private set; }

    /// <summary>
    /// Real kilometres are counted through passed stops too
    /// </summary>
    public bool RealKMThroughPassingStops { get; set; }

    /// <summary>
    /// Tariff kilometres of virtual stops are not added
    /// </summary>
    public bool DontAddTarifKmOfVirtualStops { get; set; }

    /// <summary>
    /// Sets the settings to their defaults.
    /// </summary>
    public void InitProgramNastavenia()
    {
        RealKMThroughPassingStops = false;
        DontAddTarifKmOfVirtualStops = false;
    }

    /// <summary>
    /// Loads the settings from the database.
    /// </summary>
    public void LoadNastavenia(short userId, TDBaseEnumLib.PrevadzkyCol branches)
    {
        var stored = TMTRoot.Instance.Databaza.NastaveniaCP;
        RealKMThroughPassingStops = stored.RealKMThroughPassingStops;
        DontAddTarifKmOfVirtualStops = stored.DontAddTarifKmOfVirtualStops;
        LoadedValues = true;
    }
}

/// <summary>
/// Line (one validity version of it)
/// </summary>
public class Line
{
    /// <summary>Id of the line version</summary>
    public int LineID { get; set; }
    /// <summary>Id of the company</summary>
    public int FirmaID { get; set; }
    /// <summary>Number of the line</summary>
    public int LineNumber { get; set; }
    /// <summary>Number of the line as text</summary>
    public string LineNumberText { get; set; }
    /// <summary>Name of the line</summary>
    public string Name { get; set; }
    /// <summary>Line type</summary>
    public byte TypLinkyID { get; set; }
    /// <summary>Statistical type of the line</summary>
    public int StatistickyTypID { get; set; }
    /// <summary>Carrier that administers the line</summary>
    public int EditSpravcaID { get; set; }
    /// <summary>Id of the network (integrated transport system)</summary>
    public short IDS { get; set; }
    /// <summary>Valid from</summary>
    public DateTime PlatnostOd { get; set; }
    /// <summary>Valid to</summary>
    public DateTime PlatnostDo { get; set; }

    /// <summary>
    /// True once the routes, trips and stops were read
    /// </summary>
    [JsonIgnore]
    public bool WasRead { get; private set; }

    /// <summary>
    /// Routes of the line, read by xRead
    /// </summary>
    [JsonIgnore]
    public List<LineRoute> LineRouteCol { get; private set; } = new();

    /// <summary>
    /// The other validity versions of the line
    /// </summary>
    [JsonIgnore]
    public List<Line> NextValidLines => Databaza.Lines.Where(l => l.LineNumber == LineNumber && l.FirmaID == FirmaID && l.LineID != LineID).ToList();

    internal Databaza Databaza { get; set; }

    /// <summary>
    /// Reads the routes with their trips and stops.
    /// </summary>
    public void xRead(bool withTrips)
    {
        LineRouteCol = Databaza.LineRoutes.Where(r => r.LineID == LineID).ToList();
        WasRead = true;
    }
}

/// <summary>
/// Line type
/// </summary>
public class LineType
{
    /// <summary>Line type</summary>
    public byte TypLinkyID { get; set; }
    /// <summary>Order of the type name among the line type texts</summary>
    public int Text1Poradie { get; set; }
    /// <summary>Abbreviation</summary>
    public string Skratka { get; set; }
}

/// <summary>
/// Route (direction) of a line
/// </summary>
public class LineRoute
{
    /// <summary>Id of the route</summary>
    public int LineRouteID { get; set; }
    /// <summary>Id of the line version</summary>
    public int LineID { get; set; }
    /// <summary>Direction of the route</summary>
    public int RouteDirection { get; set; }

    /// <summary>Owner of this record</summary>
    [JsonIgnore]
    public Line Owner { get; set; }

    /// <summary>Stops of the route in their order</summary>
    [JsonIgnore]
    public List<LineStop> LineStopCol { get; set; } = new();

    [JsonIgnore]
    public List<Trip> Trips { get; set; } = new();
}

/// <summary>
/// Stop of a route
/// </summary>
public class LineStop
{
    /// <summary>Id of the route stop</summary>
    public int LineStopID { get; set; }
    /// <summary>Id of the route</summary>
    public int LineRouteID { get; set; }
    /// <summary>Id of the stop</summary>
    public int StopID { get; set; }
    /// <summary>Order</summary>
    public int Poradie { get; set; }

    /// <summary>
    /// Signs of the stop on this route
    /// </summary>
    public List<ZnackaNaZastavku> SignList { get; set; } = new();

    /// <summary>The stop</summary>
    [JsonIgnore]
    public Stop Stop { get; set; }
}

/// <summary>
/// Sign of a stop
/// </summary>
public class ZnackaNaZastavku
{
    /// <summary>Id of the stop sign</summary>
    public int ZnackaNaZastavkuID { get; set; }
}

/// <summary>
/// Trip
/// </summary>
public class Trip
{
    /// <summary>Id of the trip</summary>
    public int TripSID { get; set; }
    /// <summary>Id of the route</summary>
    public int LineRouteID { get; set; }
    /// <summary>Number of the trip</summary>
    public int TripNumber { get; set; }
    /// <summary>Id of the carrier</summary>
    public int PrepravcaID { get; set; }
    /// <summary>Trip that continues this one</summary>
    public int PokracujuciSpojSID { get; set; }
    /// <summary>Id of the terminal stop</summary>
    public int KoncZastID { get; set; }
    /// <summary>Direction of the trip</summary>
    public int Smer { get; set; }
    /// <summary>Route coefficient of the trip</summary>
    public double KoefTrasy { get; set; }

    /// <summary>
    /// Week days on which the trip runs: 1 Monday to 7 Sunday
    /// </summary>
    public string PremavaDni { get; set; } = "";

    /// <summary>
    /// Dates on which the trip also runs
    /// </summary>
    public List<DateTime> PremavaAj { get; set; } = new();

    /// <summary>
    /// Dates on which the trip does not run
    /// </summary>
    public List<DateTime> NepremavaV { get; set; } = new();

    /// <summary>Signs of the trip</summary>
    public List<TripSign> TripSignCol { get; set; } = new();

    /// <summary>Owner of this record</summary>
    [JsonIgnore]
    public LineRoute Owner { get; set; }

    /// <summary>Stops of the trip in their order</summary>
    [JsonIgnore]
    public List<TripStop> TripStopCol { get; set; } = new();

    /// <summary>
    /// Whether the trip runs on the date.
    /// </summary>
    public bool IsValid(DateTime date)
    {
        if (PremavaAj.Contains(date.Date))
            return true;
        int weekDay = date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek;
        return !NepremavaV.Contains(date.Date) && PremavaDni.Contains(weekDay.ToString());
    }
}

/// <summary>
/// Stop of a trip
/// </summary>
public class TripStop
{
    /// <summary>Id of the trip</summary>
    public int TripSID { get; set; }
    /// <summary>Id of the route stop</summary>
    public int LineStopID { get; set; }
    /// <summary>Platform number</summary>
    public int Nastupisko { get; set; }
    /// <summary>Kind of the trip stop (PosunPrichodovODidE); 1 passing through</summary>
    public int Prejazd { get; set; }
    /// <summary>Arrival in minutes after midnight</summary>
    public int Prichod { get; set; }
    /// <summary>Departure in minutes after midnight</summary>
    public int Odchod { get; set; }
    /// <summary>Signs of the trip stop</summary>
    public List<TripStopSign> TripStopSignCol { get; set; } = new();

    /// <summary>Stop of the route</summary>
    [JsonIgnore]
    public LineStop LineStop { get; set; }

    /// <summary>The stop</summary>
    public Stop Stop => LineStop.Stop;
    /// <summary>Id of the stop</summary>
    public int ZastavkaID => LineStop.StopID;
    /// <summary>Order</summary>
    public int Poradie => LineStop.Poradie;
}

/// <summary>
/// Sign of a trip stop
/// </summary>
public class TripStopSign
{
    /// <summary>Id of the sign</summary>
    public int SignID { get; set; }
}

/// <summary>
/// Kind of a trip stop
/// </summary>
public enum PosunPrichodovODidE
{
    Zastavka = 0,
    RegulovanyUsek = 2,
    Pasmo = 3,
    LetiaciPrechod = 4
}

/// <summary>
/// Stop
/// </summary>
public class Stop
{
    /// <summary>
    /// Kind of a stop
    /// </summary>
    public enum StopTypeEnum
    {
        Zastavka = 0,
        VirtualStop = 1
    }

    /// <summary>Id of the stop</summary>
    public int StopID { get; set; }
    /// <summary>Abbreviation</summary>
    public string Skratka { get; set; } = "";
    /// <summary>Name</summary>
    public string Meno { get; set; }
    /// <summary>Number of the zone</summary>
    public int Zona { get; set; }
    /// <summary>Kind of the stop</summary>
    public StopTypeEnum StopType { get; set; }
    /// <summary>Signs of the stop</summary>
    public List<ZnackaNaZastavku> ZnackyZastavka { get; set; } = new();

    /// <summary>Platforms of the stop</summary>
    [JsonIgnore]
    public StopPlatformCol StopPlatformCol { get; } = new();
}

/// <summary>
/// Stops
/// </summary>
public class StopCol : List<Stop>
{
    /// <summary>
    /// Gets the stop, or null.
    /// </summary>
    public Stop GetStop(int stopId) => this.FirstOrDefault(s => s.StopID == stopId);
}

/// <summary>
/// Platform of a stop
/// </summary>
public class StopPlatform
{
    /// <summary>Id of the stop</summary>
    public int StopID { get; set; }
    /// <summary>Platform number</summary>
    public short Nastupiste { get; set; }
    /// <summary>Name</summary>
    public string Nazov { get; set; }
    /// <summary>Longitude</summary>
    public double SuradnicaX { get; set; }
    /// <summary>Latitude</summary>
    public double SuradnicaY { get; set; }
    /// <summary>Zones of the platform</summary>
    public List<StopPlatformZone> StopPlatformZoneCol { get; set; } = new();
}

/// <summary>
/// Platforms of a stop
/// </summary>
public class StopPlatformCol : List<StopPlatform>
{
    /// <summary>
    /// Gets the platform, or null.
    /// </summary>
    public StopPlatform Get(short nastupiste) => this.FirstOrDefault(p => p.Nastupiste == nastupiste);
}

/// <summary>
/// Zone of a platform
/// </summary>
public class StopPlatformZone
{
    /// <summary>Id of the zone</summary>
    public int ZonaID { get; set; }

    [JsonIgnore]
    internal ZonyODIS Zone { get; set; }

    /// <summary>
    /// Number of the zone.
    /// </summary>
    public int GetZoneNumber() => Zone?.Cislo ?? 0;
}

/// <summary>
/// Tariff zone
/// </summary>
public class ZonyODIS
{
    /// <summary>Id of the zone</summary>
    public int ZonaID { get; set; }
    /// <summary>Number of the zone</summary>
    public int Cislo { get; set; }
    /// <summary>Name</summary>
    public string Nazov { get; set; }
    /// <summary>Colour of the zone</summary>
    public string Farba1 { get; set; }
    /// <summary>Id of the network (integrated transport system)</summary>
    public short IDS { get; set; }
    /// <summary>1 when the zone is deleted</summary>
    public byte Del { get; set; }
    /// <summary>Valid from</summary>
    public DateTime PlatnostEditOd { get; set; }
    /// <summary>Valid to</summary>
    public DateTime PlatnostEditDo { get; set; }
}

/// <summary>
/// Timetable sign
/// </summary>
public class Sign
{
    /// <summary>Id of the sign</summary>
    public int SignID { get; set; }
    /// <summary>Symbol of the sign</summary>
    public string Symbol { get; set; }
    /// <summary>Meaning of the sign</summary>
    public SignExplanation SignExplanation { get; set; } = new();
    /// <summary>Symbol of the sign as text</summary>
    public string SymbolString => Symbol;
    /// <summary>Meaning of the sign</summary>
    public string VyznamText => SignExplanation.Vyznam ?? "";
}

/// <summary>
/// Meaning of a sign
/// </summary>
public class SignExplanation
{
    /// <summary>Meaning</summary>
    public string Vyznam { get; set; }
}

/// <summary>
/// Sign of a trip
/// </summary>
public class TripSign
{
    /// <summary>Id of the sign</summary>
    public int SignID { get; set; }

    /// <summary>The sign</summary>
    [JsonIgnore]
    public Sign Sign { get; set; }
}

/// <summary>
/// Guaranteed transfer between two trips
/// </summary>
public class TripTransfer
{
    /// <summary>Number of the line as text</summary>
    public string LineNumberText { get; set; }
    /// <summary>Number of the trip</summary>
    public int TripNumber { get; set; }
    /// <summary>Id of the stop</summary>
    public int ZastavkaID { get; set; }
    /// <summary>Order of the transfer stop on the line</summary>
    public int LineOrder { get; set; }
    /// <summary>Number of the line to which one transfers</summary>
    public string LineNumberTextTo { get; set; }
    /// <summary>Number of the trip to which one transfers</summary>
    public int TripNumberTo { get; set; }
    /// <summary>Id of the stop to which one transfers</summary>
    public int ZastavkaIDTo { get; set; }
    /// <summary>Order of the transfer stop on the line to which one transfers</summary>
    public int LineOrderTo { get; set; }
    /// <summary>Longest wait for the connecting trip</summary>
    public int MaxWaitTime { get; set; }
    /// <summary>Note to the transfer</summary>
    public string ExplanatoryNote { get; set; }
}

/// <summary>
/// Carrier
/// </summary>
public class Carrier
{
    /// <summary>Id of the carrier</summary>
    public int PrepravcaID { get; set; }
    /// <summary>Id of the company</summary>
    public int FirmaID { get; set; }
    /// <summary>Company number for the on-board units</summary>
    public short CisloStrojcek { get; set; }
    /// <summary>Name</summary>
    public string Meno { get; set; }
}

/// <summary>
/// Distance between two platforms
/// </summary>
public class BusstopDistance
{
    /// <summary>Id of the record</summary>
    public int ID { get; set; }
    /// <summary>Id of the stop from</summary>
    public int ZastavkaOdID { get; set; }
    /// <summary>Id of the stop to</summary>
    public int ZastavkaDoID { get; set; }
    /// <summary>Platform of the stop from</summary>
    public short NastupiskoOd { get; set; }
    /// <summary>Platform of the stop to</summary>
    public short NastupiskoDo { get; set; }
    /// <summary>Tariff distance in km</summary>
    public double TarifnaVzdialenost { get; set; }
    /// <summary>Real distance in km</summary>
    public double RealnaVzdialenost { get; set; }
}

/// <summary>
/// Distances between bus stops
/// </summary>
public class BusstopDistanceCol : List<BusstopDistance>
{
    /// <summary>
    /// Reads the distances from the database.
    /// </summary>
    public void Read()
    {
        Clear();
        AddRange(TMTRoot.Instance.Databaza.BusstopDistances);
    }

    /// <summary>
    /// Gets the distance from one platform to another, or null.
    /// </summary>
    public BusstopDistance Get(int zastavkaOdID, int zastavkaDoID, short nastupiskoOd, short nastupiskoDo)
    {
        return this.FirstOrDefault(d => d.ZastavkaOdID == zastavkaOdID && d.ZastavkaDoID == zastavkaDoID && d.NastupiskoOd == nastupiskoOd && d.NastupiskoDo == nastupiskoDo);
    }
}

/// <summary>
/// Distances of trip stops
/// </summary>
public static class TDMath
{
    /// <summary>
    /// Tariff distance from the previous trip stop in km; 0 when there is none.
    /// </summary>
    public static double GetTariffDistance(TripStop tripStop, TripStop previous) => GetDistance(tripStop, previous)?.TarifnaVzdialenost ?? 0;

    /// <summary>
    /// Real distance from the previous trip stop in km; 0 when there is none.
    /// </summary>
    public static double GetRealDistance(TripStop tripStop, TripStop previous) => GetDistance(tripStop, previous)?.RealnaVzdialenost ?? 0;

    private static BusstopDistance GetDistance(TripStop tripStop, TripStop previous)
    {
        return previous == null ? null : TMTRoot.Instance.BusstopDistanceCol.Get(previous.ZastavkaID, tripStop.ZastavkaID, (short)previous.Nastupisko, (short)tripStop.Nastupisko);
    }
}
