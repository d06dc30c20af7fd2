// Stand-in for TDBaseEnumLib, the maker's library of base enumerations: the members that the exporter
// calls, reading the JSON stand-in of the company database (see Databaza.cs).
using System.Text.Json;
using TDConfigLib;
using TDStandIn;

namespace TDBaseEnumLib;

/// <summary>
/// Connection to the database of base enumerations
/// </summary>
public class DataConnector : DataConnectorBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataConnector"/> class.
    /// </summary>
    public DataConnector(string connection) : base(connection) { }
}

/// <summary>
/// Branch of a company
/// </summary>
public class Prevadzky
{
    /// <summary>Id of the branch</summary>
    public int PrevadzkaID { get; set; }
    /// <summary>Id of the company</summary>
    public int FirmaID { get; set; }
    /// <summary>Head branch of the company</summary>
    public bool Sidlo { get; set; }
    /// <summary>Id of the carrier</summary>
    public int PrepravcaID { get; set; }
    /// <summary>Name of the company</summary>
    public string NazovFirmy { get; set; }
    /// <summary>Company number for the on-board units</summary>
    public short CisloStrojcek { get; set; }
}

/// <summary>
/// Branches by their id
/// </summary>
public class PrevadzkyCol : Dictionary<int, Prevadzky>
{
    private readonly DataConnector _dataConnector;

    /// <summary>
    /// Initializes an empty collection.
    /// </summary>
    public PrevadzkyCol() { }

    /// <summary>
    /// Initializes a collection read through the connector.
    /// </summary>
    public PrevadzkyCol(DataConnector dataConnector)
    {
        _dataConnector = dataConnector;
    }

    /// <summary>
    /// Reads the branches of the company.
    /// </summary>
    public void GetAll_By_FirmaID(int firmaId)
    {
        Clear();
        Databaza.Load(_dataConnector.Connection).Prevadzky.Where(p => p.FirmaID == firmaId).ToList().ForEach(p => Add(p.PrevadzkaID, p));
    }
}

/// <summary>
/// Cost centre
/// </summary>
public class Strediska
{
    /// <summary>Id of the cost centre</summary>
    public int StrediskoID { get; set; }
    /// <summary>Name</summary>
    public string Nazov { get; set; }
}

/// <summary>
/// Cost centres by their id
/// </summary>
public class StrediskaCol(DataConnector dataConnector) : Dictionary<int, Strediska>
{
    /// <summary>
    /// Reads all cost centres.
    /// </summary>
    public void GetAll()
    {
        Clear();
        Databaza.Load(dataConnector.Connection).Strediska.ForEach(s => Add(s.StrediskoID, s));
    }
}

/// <summary>
/// Integrated transport system (network)
/// </summary>
public class IDS
{
    /// <summary>Id of the network</summary>
    public short IDSid { get; set; }
    /// <summary>Network number</summary>
    public int NetworkID { get; set; }
    /// <summary>Name</summary>
    public string Nazov { get; set; }
}

/// <summary>
/// Networks by their id
/// </summary>
public class IDSCol(DataConnector dataConnector) : Dictionary<short, IDS>
{
    /// <summary>
    /// Reads all networks.
    /// </summary>
    public void GetAll()
    {
        Clear();
        Databaza.Load(dataConnector.Connection).IDS.ForEach(n => Add(n.IDSid, n));
    }
}

/// <summary>
/// Vehicle
/// </summary>
public class Vozidla
{
    /// <summary>Id of the vehicle</summary>
    public int VozidloSID { get; set; }
    /// <summary>Internal number of the vehicle</summary>
    public int ICV { get; set; }
    /// <summary>Registration plate</summary>
    public string SPZ { get; set; }
    /// <summary>Id of the vehicle model</summary>
    public int VyrobnyTypID { get; set; }
    /// <summary>Consumption coefficient of the vehicle</summary>
    public double KoefSpotreby { get; set; }
    /// <summary>Valid from</summary>
    public DateTime PlatnostOd { get; set; }
    /// <summary>Valid to</summary>
    public DateTime PlatnostDo { get; set; }
}

/// <summary>
/// Vehicles by their id
/// </summary>
public class VozidlaIDCol(DataConnector dataConnector) : Dictionary<int, Vozidla>
{
    /// <summary>
    /// Reads the vehicles in service in the period.
    /// </summary>
    public void Get_ByObdobie(DateTime from, DateTime to)
    {
        Clear();
        Databaza.Load(dataConnector.Connection).Vozidla.Where(v => v.PlatnostOd <= to && from <= v.PlatnostDo).ToList().ForEach(v => Add(v.VozidloSID, v));
    }
}

/// <summary>
/// A program's user setting
/// </summary>
public class NastaveniePrg
{
    /// <summary>Value of the setting</summary>
    public string ParametrValue { get; set; }
}

/// <summary>
/// A program's user settings, kept in a file of their own in the export folder
/// </summary>
public class NastaveniaPrgCol
{
    private Dictionary<string, NastaveniePrg> _parametre = new();
    private string _path;

    /// <summary>
    /// Reads the settings of the program's user.
    /// </summary>
    public void xGetByUserID(short programId, int userId)
    {
        _path = Path.Combine(TDConfig.Firma.AdresarWinRaw, $"NastaveniaPrg_{programId}_{userId}.json");
        if (File.Exists(_path))
            _parametre = JsonSerializer.Deserialize<Dictionary<string, NastaveniePrg>>(File.ReadAllText(_path));
    }

    /// <summary>
    /// Gets the setting, or null.
    /// </summary>
    public NastaveniePrg GetParam(string name) => _parametre.GetValueOrDefault(name);

    /// <summary>
    /// Sets the setting.
    /// </summary>
    public NastaveniaPrgCol SetParam(string name, object value)
    {
        _parametre[name] = new NastaveniePrg { ParametrValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
        return this;
    }

    /// <summary>
    /// Saves the settings.
    /// </summary>
    public bool xSave()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        File.WriteAllText(_path, JsonSerializer.Serialize(_parametre));
        return true;
    }
}

/// <summary>
/// Enumerations with texts in the database
/// </summary>
public enum EMETypy
{
    ETypLinky
}

/// <summary>
/// Text of an enumeration's item
/// </summary>
public class DatabazaTexty
{
    /// <summary>Enumeration of the text</summary>
    public EMETypy Typ { get; set; }
    /// <summary>Order</summary>
    public int Poradie { get; set; }
    /// <summary>Text of the item</summary>
    public string Text { get; set; }
}

/// <summary>
/// Texts of an enumeration
/// </summary>
public class DatabazaTextyCol(EMETypy typ)
{
    private readonly List<DatabazaTexty> _texty = Databaza.Load(TDConfig.GetConnectionFirma()).DatabazaTexty.Where(t => t.Typ == typ).ToList();

    /// <summary>
    /// Gets the text of the item, or the default text.
    /// </summary>
    public string GetString(int poradie, string defaultText) => _texty.FirstOrDefault(t => t.Poradie == poradie)?.Text ?? defaultText;
}
