// Stand-in for TDVozidlaLib, the maker's vehicle library: the members that the exporter calls,
// reading the JSON stand-in of the company database (see Databaza.cs).
using TDStandIn;

namespace TDVozidlaLib;

/// <summary>
/// Connection to the vehicle database
/// </summary>
public class DataConnector : DataConnectorBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataConnector"/> class.
    /// </summary>
    public DataConnector(string connection) : base(connection) { }
}

/// <summary>
/// Vehicle model
/// </summary>
public class VyrobneTypy
{
    /// <summary>Id of the vehicle model</summary>
    public int VyrobnyTypID { get; set; }
    /// <summary>Capacity</summary>
    public int Obsaditelnost { get; set; }
    /// <summary>Fuel type</summary>
    public int TypPohonu { get; set; }
    /// <summary>Base consumption</summary>
    public double ZakladnaSpotreba { get; set; }
}

/// <summary>
/// Vehicle models by their id
/// </summary>
public class VyrobneTypyCol(DataConnector dataConnector) : Dictionary<int, VyrobneTypy>
{
    /// <summary>
    /// Reads all vehicle models.
    /// </summary>
    public void GetAll()
    {
        Clear();
        Databaza.Load(dataConnector.Connection).VyrobneTypy.ForEach(t => Add(t.VyrobnyTypID, t));
    }
}

/// <summary>
/// Value of a vehicle's property
/// </summary>
public class VozidloVlastnost
{
    /// <summary>Id of the vehicle</summary>
    public int VozidloSID { get; set; }
    /// <summary>Id of the property</summary>
    public int VlastnostID { get; set; }
    /// <summary>First value of the property</summary>
    public int H1 { get; set; }
}

/// <summary>
/// Values of vehicles' properties
/// </summary>
public class VozidloVlastnostHodnota(DataConnector dataConnector)
{
    private List<VozidloVlastnost> _hodnoty;

    /// <summary>
    /// Whether the vehicle's property holds the H1 value.
    /// </summary>
    public bool Get_VozVlastnostH1(int vozidloSID, int vlastnostID, int h1)
    {
        _hodnoty ??= Databaza.Load(dataConnector.Connection).VozidloVlastnostHodnoty;
        return _hodnoty.Any(v => v.VozidloSID == vozidloSID && v.VlastnostID == vlastnostID && v.H1 == h1);
    }
}

/// <summary>
/// Value of a vehicle model's property
/// </summary>
public class VyrTypVlastnostHodnota
{
    /// <summary>Id of the record</summary>
    public int ID { get; set; }
    /// <summary>Id of the vehicle model</summary>
    public int VyrobnyTypID { get; set; }
    /// <summary>Id of the property</summary>
    public int VyrTypVlastnostID { get; set; }
    /// <summary>First value of the property</summary>
    public int Hodnota1 { get; set; }
}

/// <summary>
/// Values of vehicle models' properties by their id
/// </summary>
public class VyrTypVlastnostHodnotaCol(DataConnector dataConnector) : Dictionary<int, VyrTypVlastnostHodnota>
{
    /// <summary>
    /// Reads all values.
    /// </summary>
    public void GetAll()
    {
        Clear();
        Databaza.Load(dataConnector.Connection).VyrTypVlastnostHodnoty.ForEach(v => Add(v.ID, v));
    }
}
