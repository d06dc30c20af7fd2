// Stand-in for TDConfigLib, the maker's configuration library: the configuration part of the
// JSON stand-in of the company database (see Databaza.cs). Load(path) is the one added member.
using TDBaseEnumLib;
using TDStandIn;

namespace TDConfigLib;

/// <summary>
/// Configuration of the program, its company and branch
/// </summary>
public static class TDConfig
{
    private static string _connectionFirma;

    /// <summary>
    /// Database server of the company
    /// </summary>
    public static string Server { get; private set; }

    /// <summary>
    /// Number of the program
    /// </summary>
    public static short ProgramID { get; private set; }

    /// <summary>
    /// Program settings; null until Load
    /// </summary>
    public static Dictionary<string, string> Nastavenie { get; private set; }

    /// <summary>
    /// The company
    /// </summary>
    public static Firma Firma { get; private set; }

    /// <summary>
    /// The branch of the company
    /// </summary>
    public static Prevadzky Prevadzka { get; private set; }

    /// <summary>
    /// Branches of all companies of the group
    /// </summary>
    public static PrevadzkyCol PrevadzkyCol { get; private set; }

    /// <summary>
    /// Loads the configuration from the company database; a relative export folder
    /// is taken from the database's folder.
    /// </summary>
    public static void Load(string path)
    {
        var databaza = Databaza.Load(path);
        var konfiguracia = databaza.Konfiguracia;
        _connectionFirma = path;
        Server = konfiguracia.Server;
        ProgramID = konfiguracia.ProgramID;
        Nastavenie = konfiguracia.Nastavenie;
        Firma = konfiguracia.Firma;
        Firma.AdresarWinRaw = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Firma.AdresarWinRaw));
        PrevadzkyCol = new PrevadzkyCol();
        databaza.Prevadzky.ForEach(p => PrevadzkyCol.Add(p.PrevadzkaID, p));
        Prevadzka = PrevadzkyCol[konfiguracia.PrevadzkaID];
    }

    /// <summary>
    /// Connection to the company database.
    /// </summary>
    public static string GetConnectionFirma() => _connectionFirma;
}

/// <summary>
/// Configuration part of the database document
/// </summary>
public class Konfiguracia
{
    /// <summary>Database server</summary>
    public string Server { get; set; }
    /// <summary>Number of the program</summary>
    public short ProgramID { get; set; }
    /// <summary>Program settings</summary>
    public Dictionary<string, string> Nastavenie { get; set; }
    /// <summary>The company</summary>
    public Firma Firma { get; set; }
    /// <summary>Id of the branch</summary>
    public int PrevadzkaID { get; set; }
}

/// <summary>
/// Company
/// </summary>
public class Firma
{
    /// <summary>Id of the company</summary>
    public int FirmaID { get; set; }
    /// <summary>Id of the program instance</summary>
    public int InstanceID { get; set; }
    /// <summary>Name</summary>
    public string Nazov { get; set; }

    /// <summary>
    /// Export folder
    /// </summary>
    public string AdresarWinRaw { get; set; }
}
