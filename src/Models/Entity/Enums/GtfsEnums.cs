namespace SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;

/// <summary>
/// Level of a progress message reported by the exporter
/// </summary>
public enum GtfsExporterLogLevel
{
    OK,
    Info,
    Warning,
    Error
}

/// <summary>
/// Result of the export steps
/// </summary>
public enum GtfsExporterResult
{
    OK,
    ErrorOnInit,
    ErrorBeforeRunExport,
    ErrorOnDataLoading,
    ErrorOnRunExport,
    ErrorOnCreatingFile,
    ErrorOnCreatingZip
}

/// <summary>
/// Presence of a GTFS file or column
/// </summary>
public enum Presence
{
    Required,
    ConditionallyRequired,
    Optional
}

/// <summary>
/// Type of a GTFS column
/// </summary>
public enum ColumnType
{
    String,
    Int,
    UInt,
    Double,
    Boolean,
    Date,
    Time,
    TimeZone,
    CurrencyCode,
    Direction,
    Wheelchair,
    BikeAllowed,
    RouteType,
    ExceptionType,
    DayType,
    EngineType,
    Network,
    CityTransportCode,
    TariffType,
    TimePointType,
    TimeTableSymbol,
    TripTransferType,
    FareMediaType,
    RiderCategoryType
}

/// <summary>
/// GTFS pickup_type
/// </summary>
public enum GtfsPickupType
{
    RegularlyScheduled = 0,
    None = 1,
    InformationCoordinationBookingShouldBeMade = 3
}

/// <summary>
/// GTFS drop_off_type
/// </summary>
public enum GtfsDropOfType
{
    RegularlyScheduled = 0,
    None = 1,
    InformationCoordinationBookingShouldBeMade = 3
}

/// <summary>
/// GTFS location_type
/// </summary>
public enum GtfsEntityLocationType
{
    Stop = 0,
    StopArea = 1
}

/// <summary>
/// GTFS accessibility of a trip (0 no information, 1 allowed)
/// </summary>
public enum GtfsWheelChairAccessibleEnum
{
    NoInformation = 0,
    PermitsBicycle = 1
}
