using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;

namespace SOLNOZO.Export.Gtfs.St.Helpers;

/// <summary>
/// Description of the csv file (Helper) used by GtfsExporter class to filter files for selection to export
/// </summary>
public class CsvFile
{
    public int Order { get; set; }

    /// <summary>
    /// Stays null until assigned, since nothing here gives it a default or requires a value.
    /// </summary>
    public string Name { get; set; }

    public Presence Presence { get; set; }
    
    /// <summary>
    /// Starts as an empty list so columns can be added without a null check, but the setter can
    /// still replace it with null.
    /// </summary>
    public List<CsvColumn> Columns { get; set; } = new List<CsvColumn>();

    public bool ForExport { get; set; }

    public bool ForImport { get; set; }
    
    public string Description { get; set; }
}

/// <summary>
/// Description of the csv file's column (Helper) used by GtfsExporter class to filter files for selection to export
/// </summary>
public class CsvColumn
{
    public string Name { get; set; }

    public ColumnType Type { get; set; }

    public Presence Presence { get; set; }

    public string Description { get; set; }
}
