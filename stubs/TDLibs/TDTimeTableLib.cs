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
    public int LineID { get; set; }
    public int FirmaID { get; set; }
    public int LineNumber { get; set; }
    public string LineNumberText { get; set; }
    public string Name { get; set; }
    public byte TypLinkyID { get; set; }
    public int StatistickyTypID { get; set; }
    public int EditSpravcaID { get; set; }
    public short IDS { get; set; }
    public DateTime PlatnostOd { get; set; }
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
    public byte TypLinkyID { get; set; }
    public int Text1Poradie { get; set; }
    public string Skratka { get; set; }
}

/// <summary>
/// Route (direction) of a line
/// </summary>
public class LineRoute
{
    public int LineRouteID { get; set; }
    public int LineID { get; set; }
    public int RouteDirection { get; set; }

    [JsonIgnore]
    public Line Owner { get; set; }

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
    public int LineStopID { get; set; }
    public int LineRouteID { get; set; }
    public int StopID { get; set; }
    public int Poradie { get; set; }

    /// <summary>
    /// Signs of the stop on this route
    /// </summary>
    public List<ZnackaNaZastavku> SignList { get; set; } = new();

    [JsonIgnore]
    public Stop Stop { get; set; }
}

/// <summary>
/// Sign of a stop
/// </summary>
public class ZnackaNaZastavku
{
    public int ZnackaNaZastavkuID { get; set; }
}

/// <summary>
/// Trip
/// </summary>
public class Trip
{
    public int TripSID { get; set; }
    public int LineRouteID { get; set; }
    public int TripNumber { get; set; }
    public int PrepravcaID { get; set; }
    public int PokracujuciSpojSID { get; set; }
    public int KoncZastID { get; set; }
    public int Smer { get; set; }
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

    public List<TripSign> TripSignCol { get; set; } = new();

    [JsonIgnore]
    public LineRoute Owner { get; set; }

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
    public int TripSID { get; set; }
    public int LineStopID { get; set; }
    public int Nastupisko { get; set; }
    public int Prejazd { get; set; }
    public int Prichod { get; set; }
    public int Odchod { get; set; }
    public List<TripStopSign> TripStopSignCol { get; set; } = new();

    [JsonIgnore]
    public LineStop LineStop { get; set; }

    public Stop Stop => LineStop.Stop;
    public int ZastavkaID => LineStop.StopID;
    public int Poradie => LineStop.Poradie;
}

/// <summary>
/// Sign of a trip stop
/// </summary>
public class TripStopSign
{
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

    public int StopID { get; set; }
    public string Skratka { get; set; } = "";
    public string Meno { get; set; }
    public int Zona { get; set; }
    public StopTypeEnum StopType { get; set; }
    public List<ZnackaNaZastavku> ZnackyZastavka { get; set; } = new();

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
    public int StopID { get; set; }
    public short Nastupiste { get; set; }
    public string Nazov { get; set; }
    public double SuradnicaX { get; set; }
    public double SuradnicaY { get; set; }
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
    public int ZonaID { get; set; }
    public int Cislo { get; set; }
    public string Nazov { get; set; }
    public string Farba1 { get; set; }
    public short IDS { get; set; }
    public byte Del { get; set; }
    public DateTime PlatnostEditOd { get; set; }
    public DateTime PlatnostEditDo { get; set; }
}

/// <summary>
/// Timetable sign
/// </summary>
public class Sign
{
    public int SignID { get; set; }
    public string Symbol { get; set; }
    public SignExplanation SignExplanation { get; set; } = new();
    public string SymbolString => Symbol;
    public string VyznamText => SignExplanation.Vyznam ?? "";
}

/// <summary>
/// Meaning of a sign
/// </summary>
public class SignExplanation
{
    public string Vyznam { get; set; }
}

/// <summary>
/// Sign of a trip
/// </summary>
public class TripSign
{
    public int SignID { get; set; }

    [JsonIgnore]
    public Sign Sign { get; set; }
}

/// <summary>
/// Guaranteed transfer between two trips
/// </summary>
public class TripTransfer
{
    public string LineNumberText { get; set; }
    public int TripNumber { get; set; }
    public int ZastavkaID { get; set; }
    public int LineOrder { get; set; }
    public string LineNumberTextTo { get; set; }
    public int TripNumberTo { get; set; }
    public int ZastavkaIDTo { get; set; }
    public int LineOrderTo { get; set; }
    public int MaxWaitTime { get; set; }
    public string ExplanatoryNote { get; set; }
}

/// <summary>
/// Carrier
/// </summary>
public class Carrier
{
    public int PrepravcaID { get; set; }
    public int FirmaID { get; set; }
    public short CisloStrojcek { get; set; }
    public string Meno { get; set; }
}

/// <summary>
/// Distance between two platforms
/// </summary>
public class BusstopDistance
{
    public int ID { get; set; }
    public int ZastavkaOdID { get; set; }
    public int ZastavkaDoID { get; set; }
    public short NastupiskoOd { get; set; }
    public short NastupiskoDo { get; set; }
    public double TarifnaVzdialenost { get; set; }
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
