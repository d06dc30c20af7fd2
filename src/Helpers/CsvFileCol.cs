/*
 * Builds a fixed, in-memory catalog of the 23 CSV files that make up a GTFS-style timetable
 * package. Each entry carries an order number, a presence level, export and import flags, a Slovak
 * description and an ordered list of typed columns. The constructor fills the whole catalog, and
 * after that it is only read back through enumeration, which yields the files in the order they
 * were added. No member besides the constructor adds to the list, so every instance holds the same
 * entries. The first sixteen files are flagged for both export and import, and the last seven, all
 * about fares, are flagged for neither.
 */
using System.Collections;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;

namespace SOLNOZO.Export.Gtfs.St.Helpers;



/// <summary>
/// Read-only view of the file catalog. Callers can iterate it with foreach or LINQ, but there is no
/// indexer, Count or add method, so a lookup by name or order has to scan the sequence. Each new
/// instance rebuilds the full list, so creating one per use repeats every allocation in the
/// constructor.
/// </summary>
public class CsvFileCol : IEnumerable<CsvFile> {


    /// <summary>
    /// Backing list of file definitions, and its insertion order is the enumeration order. It is
    /// assigned once at declaration and only appended to by the constructor, so afterwards it holds
    /// exactly 23 entries. The entry at index i carries Order i + 1: index 0 is agency.txt with
    /// Order 1, and index 22 is fare_transfer_rules.txt with Order 23.
    /// </summary>
    private List<CsvFile> mFileList = new();

    /// <summary>
    /// Appends every file definition in ascending Order. List position and the Order value both
    /// express sequence, and nothing here reconciles them if they drift apart. When inserting a
    /// file in the middle, renumber the entries after it so that Order stays equal to position plus
    /// one.
    /// </summary>
    public CsvFileCol() {
        // Required file describing the carrier that runs the timetable. agency_id is its key, and
        // routes.txt and vehicles.txt point back to it through their own agency_id columns. The
        // name is required, while the URL and time zone are optional. The time-zone column is
        // typed TimeZone rather than String.
        mFileList.Add(new CsvFile {
            Order       = 1,
            Name        = "agency.txt",
            Presence    = Presence.Required,
            ForExport   = true,
            ForImport   = true,
            Description = "údaje dopravcu, ktorý prevádzkuje daný cestovný poriadok",
            Columns = [
                new CsvColumn { Name = "agency_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor dopravcu (PK) - pridelené číslo; číselník dopravcov je dostupný cez samostatný endpoint" },
                new CsvColumn { Name = "agency_name", Type = ColumnType.String, Presence = Presence.Required, Description = "názov dopravcu" },
                new CsvColumn { Name = "agency_url", Type = ColumnType.String, Presence = Presence.Optional, Description = "url webstránky dopravcu" },
                new CsvColumn { Name = "agency_timezone", Type = ColumnType.TimeZone, Presence = Presence.Optional, Description = "časové pásmo dopravcu; https://en.wikipedia.org/wiki/List_of_tz_database_time_zones" }
            ]
        });

        // Required file that holds both stops and platforms in one table. A row is a stop when
        // platform_code and parent_station are empty, and a platform when both are filled, with
        // parent_station holding the stop_id of its stop; that is why both columns are
        // ConditionallyRequired. Going by the column description, a stop with id 1234 and its
        // platform 2 would be rows 1234 and 1234_2, the second with platform_code 2 and
        // parent_station 1234.
        mFileList.Add(new CsvFile {
            Order = 2,
            Name = "stops.txt",
            Presence = Presence.Required,
            ForExport = true,
            ForImport = true,
            Description = "údaje o jednotlivých zastávkach danej dopravnej siete",
            Columns = [
                new CsvColumn { Name = "stop_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor zastávky (PK) - unikátny v rámci súboru; 1) globalneID pre zastávku, 2) globalneID_NastupisteCislo pre nástupište" },
                new CsvColumn { Name = "stop_code", Type = ColumnType.String, Presence = Presence.Optional, Description = "krátky kód alebo skrátený názov zverejnený pre cestujúcich" },
                new CsvColumn { Name = "stop_name", Type = ColumnType.String, Presence = Presence.Required, Description = "názov zastávky" },
                new CsvColumn { Name = "stop_lat", Type = ColumnType.Double, Presence = Presence.Required, Description = "zemepisná šírka zastávky" },
                new CsvColumn { Name = "stop_lon", Type = ColumnType.Double, Presence = Presence.Required, Description = "zemepisná dĺžka zastávky" },
                new CsvColumn { Name = "platform_code", Type = ColumnType.String, Presence = Presence.ConditionallyRequired, Description = "číslo nástupišťa - číslo alebo kód zobrazený cestujúcemu (napr. '3', 'G'). Pre nástupiská povinné, pre zastávku prázdne." },
                new CsvColumn { Name = "parent_station", Type = ColumnType.String, Presence = Presence.ConditionallyRequired, Description = "pre zastávku prázdne, pre nástupište obsahuje stop_id zastávky" },
                new CsvColumn { Name = "wheelchair_boarding", Type = ColumnType.Wheelchair, Presence = Presence.Optional, Description = "bezbariérový prístup" },
            ]
        });

        // Required file of lines. route_id is the key that trips.txt and route_networks.txt refer
        // to, and agency_id links each line to a row of agency.txt. route_short_name is the number
        // shown to passengers and route_long_name is the line name; both are required. route_type
        // has its own ColumnType instead of a plain string.
        mFileList.Add(new CsvFile {
            Order = 3,
            Name = "routes.txt",
            Presence = Presence.Required,
            ForExport = true,
            ForImport = true,
            Description = "údaje o trase liniek",
            Columns = [
                new CsvColumn { Name = "route_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor linky (PK); formát CisloLinky alebo CisloLinky_Platnost" },
                new CsvColumn { Name = "agency_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor dopravcu (FK)" },
                new CsvColumn { Name = "route_short_name", Type = ColumnType.String, Presence = Presence.Required, Description = "číslo linky v textovom tvare zobrazované cestujúcemu" },
                new CsvColumn { Name = "route_long_name", Type = ColumnType.String, Presence = Presence.Required, Description = "názov linky" },
                new CsvColumn { Name = "route_desc", Type = ColumnType.String, Presence = Presence.Optional, Description = "poznámka k linke pre cestujúcich" },
                new CsvColumn { Name = "route_type", Type = ColumnType.RouteType, Presence = Presence.Required, Description = "typ linky" },
            ]
        });

        // Optional file of map geometry. One shape_id repeats over many rows, one row per point,
        // and shape_pt_sequence orders the points of that shape. shape_dist_traveled gives metres
        // travelled from the start. The file itself may be absent, but when it is present every
        // one of its columns is marked Required.
        mFileList.Add(new CsvFile {
            Order = 4,
            Name = "shapes.txt",
            Presence = Presence.Optional,
            ForExport = true,
            ForImport = true,
            Description = "popis trasy pre zobrazenie linky na mape",
            Columns = [
                new CsvColumn { Name = "shape_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor trasy spoja (PK) - unikátny v rámci súboru" },
                new CsvColumn { Name = "shape_pt_lat", Type = ColumnType.Double, Presence = Presence.Required, Description = "zemepisná šírka bodu trasy" },
                new CsvColumn { Name = "shape_pt_lon", Type = ColumnType.Double, Presence = Presence.Required, Description = "zemepisná dĺžka bodu trasy" },
                new CsvColumn { Name = "shape_pt_sequence", Type = ColumnType.UInt, Presence = Presence.Required, Description = "poradie bodu na trase" },
                new CsvColumn { Name = "shape_dist_traveled", Type = ColumnType.UInt, Presence = Presence.Required, Description = "prejdená vzdialenosť na trase v metroch" },
                new CsvColumn { Name = "stop_sequence", Type = ColumnType.UInt, Presence = Presence.Required, Description = "poradie zastávky na linke" },
            ]
        });

        // Required file of individual trips. Each row ties a trip_id to its line through route_id,
        // to its running days through service_id (defined in calendar.txt) and to its map path
        // through shape_id. trip_short_name, the trip number, is typed UInt rather than String.
        // direction_id uses the Direction type for the forward or opposite direction. block_id
        // groups trips that continue into one another without a passenger transfer.
        mFileList.Add(new CsvFile {
            Order = 5,
            Name = "trips.txt",
            Presence = Presence.Required,
            ForExport = true,
            ForImport = true,
            Description = "údaje o spojoch",
            Columns = [
                new CsvColumn { Name = "route_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor linky (FK)" },
                new CsvColumn { Name = "service_id", Type = ColumnType.String, Presence = Presence.Required, Description = "odkaz do 'calendar', kde je definovaná platnosť spoja" },
                new CsvColumn { Name = "trip_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor spoja (PK); formát CisloLinky_Platnost_CisloSpoja" },
                new CsvColumn { Name = "trip_headsign", Type = ColumnType.String, Presence = Presence.Optional, Description = "určuje smer spoja pre cestujúcich. Napr: 'Vlčince'" },
                new CsvColumn { Name = "trip_short_name", Type = ColumnType.UInt, Presence = Presence.Required, Description = "číslo spoja" },
                new CsvColumn { Name = "direction_id", Type = ColumnType.Direction, Presence = Presence.Required, Description = "smer spoja (priamy/opačný)" },
                new CsvColumn { Name = "block_id", Type = ColumnType.String, Presence = Presence.Optional, Description = "pokračujúce spoje naviazané bez prestupu" },
                new CsvColumn { Name = "shape_id", Type = ColumnType.String, Presence = Presence.Required, Description = "odkaz do 'shapes', určuje trasu spoja na mape" },
                new CsvColumn { Name = "wheelchair_accessible", Type = ColumnType.Wheelchair, Presence = Presence.Optional, Description = "bezbariérový prístup" },
                new CsvColumn { Name = "bikes_allowed", Type = ColumnType.BikeAllowed, Presence = Presence.Optional, Description = "preprava bicyklov" },
            ]
        });

        // Required file with one row per trip per stop. It joins trips.txt through trip_id and
        // stops.txt through stop_id, and stop_sequence orders the calls within a trip. Times are
        // HH:MM or HH:MM:SS and may pass 24:00 for trips running over midnight, so a call at a
        // quarter past midnight on a trip that began the evening before is written 24:15, not
        // 00:15. pickup_type and drop_off_type use 0 for normal boarding or alighting and 1 when
        // it is not allowed. tariff_distance and route_coefficient are project extensions, and
        // timepoint defaults to 1, meaning an exact time.
        mFileList.Add(new CsvFile {
            Order       = 6,
            Name        = "stop_times.txt",
            Presence    = Presence.Required,
            ForExport   = true,
            ForImport   = true,
            Description = "časy príchodov a odchodov spojov na jednotlivých zastávkach",
            Columns = [
                new CsvColumn { Name = "trip_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor spoja (FK)" },
                new CsvColumn { Name = "arrival_time", Type = ColumnType.Time, Presence = Presence.Required, Description = "čas príchodu spoja na zastávku (HH:MM, HH:MM:SS); spoj cez polnoc má čas väčší než 24:00" },
                new CsvColumn { Name = "departure_time", Type = ColumnType.Time, Presence = Presence.Required, Description = "čas odchodu spoja zo zastávky (HH:MM, HH:MM:SS); spoj cez polnoc má čas väčší než 24:00" },
                new CsvColumn { Name = "stop_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor nástupišťa (FK)" },
                new CsvColumn { Name = "stop_sequence", Type = ColumnType.UInt, Presence = Presence.Required, Description = "poradie zastávky na linke" },
                new CsvColumn { Name = "pickup_type", Type = ColumnType.UInt, Presence = Presence.Optional, Description = "označuje, či je možné na zastávke nastúpiť; 0=pravidelný nástup, 1=nastupovanie nie je povolené" },
                new CsvColumn { Name = "drop_off_type", Type = ColumnType.UInt, Presence = Presence.Optional, Description = "označuje, či je možné na zastávke vystúpiť; 0=pravidelný výstup, 1=vystupovanie nie je povolené" },
                new CsvColumn { Name = "stop_headsign", Type = ColumnType.String, Presence = Presence.Optional, Description = "určuje smer spoja pre cestujúcich. Vhodné pre kruhové linky." },
                new CsvColumn { Name = "shape_dist_traveled", Type = ColumnType.UInt, Presence = Presence.Required, Description = "skutočná vzdialenosť od začiatku spoja v metroch" },
                new CsvColumn { Name = "tariff_distance", Type = ColumnType.UInt, Presence = Presence.ConditionallyRequired, Description = "tarifná vzdialenosť od začiatku spoja (km); projektové rozšírenie" },
                new CsvColumn { Name = "route_coefficient", Type = ColumnType.Double, Presence = Presence.Optional, Description = "koeficient trasy od predchádzajúcej zastávky pre výpočet normy spotreby; projektové rozšírenie" },
                new CsvColumn { Name = "timepoint", Type = ColumnType.TimePointType, Presence = Presence.Optional, Description = "0=približný čas, 1=presný čas, default=1" },
            ]
        });

        // Required file defining each service_id that trips.txt refers to. Seven required Boolean
        // columns say on which weekdays the service runs between start_date and end_date. For
        // example, a service with monday to friday true and saturday and sunday false runs only on
        // workdays within that range. Per the descriptions, the date range is the same for all
        // trips of a line.
        mFileList.Add(new CsvFile {
            Order = 7,
            Name = "calendar.txt",
            Presence = Presence.Required,
            ForExport = true,
            ForImport = true,
            Description = "dni, kedy spoje premávajú",
            Columns = [
                new CsvColumn { Name = "service_id", Type = ColumnType.String, Presence = Presence.Required, Description = "jedinečný identifikátor platnosti spoja (PK)" },
                new CsvColumn { Name = "monday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva v dané dni v rámci obdobia platnosti" },
                new CsvColumn { Name = "tuesday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva" },
                new CsvColumn { Name = "wednesday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva" },
                new CsvColumn { Name = "thursday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva" },
                new CsvColumn { Name = "friday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva" },
                new CsvColumn { Name = "saturday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva" },
                new CsvColumn { Name = "sunday", Type = ColumnType.Boolean, Presence = Presence.Required, Description = "true=spoj premáva, false=spoj nepremáva" },
                new CsvColumn { Name = "start_date", Type = ColumnType.Date, Presence = Presence.Required, Description = "začiatok platnosti, rovnaká pre všetky spoje linky" },
                new CsvColumn { Name = "end_date", Type = ColumnType.Date, Presence = Presence.Required, Description = "koniec platnosti, rovnaká pre všetky spoje linky" },
            ]
        });

        // Required file of exceptions to calendar.txt. Each row names a service_id and a date, and
        // exception_type says whether the service is added or removed on that one date, overriding
        // the weekday pattern. For example, a workday service that should not run on a holiday
        // falling on a Tuesday gets a removal row for that date.
        mFileList.Add(new CsvFile {
            Order = 8,
            Name = "calendar_dates.txt",
            Presence = Presence.Required,
            ForExport = true,
            ForImport = true,
            Description = "výnimky v cestovnom poriadku",
            Columns = [
                new CsvColumn { Name = "service_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor platnosti spoja (FK)" },
                new CsvColumn { Name = "date", Type = ColumnType.Date, Presence = Presence.Required, Description = "dátum výnimky" },
                new CsvColumn { Name = "exception_type", Type = ColumnType.ExceptionType, Presence = Presence.Required, Description = "spoj doplnený/odstránený pre daný dátum" }
            ]
        });

        // Conditionally required file listing fare zones. area_id is typed Int here, unlike the
        // string keys of most other files. area_city marks zones priced as city transport, and
        // network_id ties a zone to a network from networks.txt; both are ConditionallyRequired.
        mFileList.Add(new CsvFile {
            Order = 9,
            Name = "areas.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = true,
            ForImport = true,
            Description = "zoznam zón pre danú dopravnú sieť",
            Columns = [
                new CsvColumn { Name = "area_id", Type = ColumnType.Int, Presence = Presence.Required, Description = "číslo zóny" },
                new CsvColumn { Name = "area_name", Type = ColumnType.String, Presence = Presence.Optional, Description = "názov zóny" },
                new CsvColumn { Name = "area_city", Type = ColumnType.CityTransportCode, Presence = Presence.ConditionallyRequired, Description = "rozlíšenie špeciálnych zón z hľadiska ceny (zóna MHD)" },
                new CsvColumn { Name = "network_id", Type = ColumnType.Network, Presence = Presence.ConditionallyRequired, Description = "číslo IDS" },
            ]
        });

        // Conditionally required join table placing stops into zones. Each row pairs an area_id
        // from areas.txt with a stop_id, optionally within a network_id. A stop lying in two zones
        // is listed in two rows.
        mFileList.Add(new CsvFile {
            Order = 10,
            Name = "stop_areas.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = true,
            ForImport = true,
            Description = "priradenie zastávok do zón",
            Columns = [
                new CsvColumn { Name = "area_id", Type = ColumnType.Int, Presence = Presence.Required, Description = "číslo zóny" },
                new CsvColumn { Name = "stop_id", Type = ColumnType.Int, Presence = Presence.Required, Description = "identifikátor zastávky (FK)" },
                new CsvColumn { Name = "network_id", Type = ColumnType.Network, Presence = Presence.ConditionallyRequired, Description = "číslo IDS" }
            ]
        });

        // Conditionally required list of networks keyed by network_id. Per the description, the
        // ids themselves come from a code list served by a separate endpoint. Both columns here
        // are ConditionallyRequired.
        mFileList.Add(new CsvFile {
            Order = 11,
            Name = "networks.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = true,
            ForImport = true,
            Description = "zoznam IDS",
            Columns = [
                new CsvColumn { Name = "network_id", Type = ColumnType.Network, Presence = Presence.ConditionallyRequired, Description = "pridelené číslo IDS (PK); číselník IDS je dostupný cez samostatný endpoint" },
                new CsvColumn { Name = "network_name", Type = ColumnType.String, Presence = Presence.ConditionallyRequired, Description = "názov IDS" }
            ]
        });

        // Conditionally required join table assigning lines to networks. Both columns are required
        // foreign keys: network_id into networks.txt and route_id into routes.txt. A line that
        // belongs to two networks therefore takes two rows.
        mFileList.Add(new CsvFile {
            Order = 12,
            Name = "route_networks.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = true,
            ForImport = true,
            Description = "priradenie liniek do IDS",
            Columns = [
                new CsvColumn { Name = "network_id", Type = ColumnType.Network, Presence = Presence.Required, Description = "číslo IDS (FK)" },
                new CsvColumn { Name = "route_id", Type = ColumnType.String, Presence = Presence.Required, Description = "číslo linky (FK)" }
            ]
        });

        // Required file carrying the validity range and version of the package. feed_start_date
        // and feed_end_date bound the data. Per its description, feed_version is expected to be
        // unique for each package.
        mFileList.Add(new CsvFile {
            Order = 13,
            Name = "feed_info.txt",
            Presence = Presence.Required,
            ForExport = true,
            ForImport = true,
            Description = "verzia",
            Columns = [
                new CsvColumn { Name = "feed_start_date", Type = ColumnType.Date, Presence = Presence.Required, Description = "začiatok platnosti dát" },
                new CsvColumn { Name = "feed_end_date", Type = ColumnType.Date, Presence = Presence.Required, Description = "koniec platnosti dát" },
                new CsvColumn { Name = "feed_version", Type = ColumnType.String, Presence = Presence.Required, Description = "reťazec označujúci aktuálnu verziu súboru údajov GTFS; každý balík má jedinečnú verziu" }
            ]
        });

        // Optional file listing the carrier's vehicles, keyed by number. engine_type feeds the
        // emissions calculation. consumption_ref is the reference consumption in litres per 100
        // km, and consumption_coef adjusts it for the vehicle's technical condition; both
        // consumption columns are ConditionallyRequired. licence_plate is left empty for trams and
        // trolleybuses, which is why it is ConditionallyRequired rather than Required.
        mFileList.Add(new CsvFile {
            Order = 14,
            Name = "vehicles.txt",
            Presence = Presence.Optional,
            ForExport = true,
            ForImport = true,
            Description = "zoznam vozidiel dopravcu",
            Columns = [
                new CsvColumn { Name = "number", Type = ColumnType.Int, Presence = Presence.Required, Description = "identifikačné číslo vozidla (PK)" },
                new CsvColumn { Name = "agency_id", Type = ColumnType.Int, Presence = Presence.Required, Description = "identifikátor dopravcu (FK)" },
                new CsvColumn { Name = "licence_plate", Type = ColumnType.String, Presence = Presence.ConditionallyRequired, Description = "EČV vozidla; nevypĺňa sa pre električky a trolejbusy" },
                new CsvColumn { Name = "capacity", Type = ColumnType.Int, Presence = Presence.Required, Description = "obsaditeľnosť vozidla" },
                new CsvColumn { Name = "engine_type", Type = ColumnType.EngineType, Presence = Presence.Required, Description = "typ motora vozidla pre výpočet emisii" },
                new CsvColumn { Name = "consumption_ref", Type = ColumnType.Double, Presence = Presence.ConditionallyRequired, Description = "norma spotreby podľa TP v l/100km" },
                new CsvColumn { Name = "consumption_coef", Type = ColumnType.Double, Presence = Presence.ConditionallyRequired, Description = "koeficient spotreby vozidla, ktorý zohľadňuje technický stav vozidla" },
                new CsvColumn { Name = "wheelchair_accessible", Type = ColumnType.Wheelchair, Presence = Presence.Required, Description = "bezbariérový prístup" },
            ]
        });

        // Optional extension file attaching symbols and notes to trips, each row pointing to
        // trips.txt through trip_id. Each row holds one symbol, so a trip with several marks needs
        // several rows. symbol uses the TimeTableSymbol type, and note holds optional free text.
        mFileList.Add(new CsvFile {
            Order = 15,
            Name = "trip_notes.txt",
            Presence = Presence.Optional,
            ForExport = true,
            ForImport = true,
            Description = "značky a poznámky ku spojom (rozšírenie GTFS)",
            Columns = [
                new CsvColumn { Name = "trip_id", Type = ColumnType.String, Presence = Presence.Required, Description = "spoj" },
                new CsvColumn { Name = "symbol", Type = ColumnType.TimeTableSymbol, Presence = Presence.Required, Description = "zoznam špeciálnych kódov podľa Príloha č. 1 k vyhláške č. 269/2024 Z. z. a špecifikácie JDF" },
                new CsvColumn { Name = "note", Type = ColumnType.String, Presence = Presence.Optional, Description = "značka alebo poznámka ku spoju" },
            ]
        });

        // Conditionally required extension file describing connections that the carrier's own trip
        // guarantees. A row identifies the own trip by trip_id and the transfer stop by its
        // stop_sequence on that trip. It then names the other line, trip and stop, which may
        // belong to another carrier or to the same one. max_wait_time is how long to wait when the
        // other trip is late. day_type lets the same connection carry different waits on workdays
        // and at weekends, so one connection may take two rows. transfer_type says which side of
        // the connection the own trip is on.
        mFileList.Add(new CsvFile {
            Order = 16,
            Name = "guaranteed_transfers.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = true,
            ForImport = true,
            Description = "garantované prestupy",
            Columns = [
                new CsvColumn { Name = "trip_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor vlastného spoja (FK) - odkaz do súboru trips.txt" },
                new CsvColumn { Name = "stop_sequence", Type = ColumnType.UInt, Presence = Presence.Required, Description = "prestupná zastávka vlastného spoja - poradové číslo zastávky na linke" },
                new CsvColumn { Name = "foreign_line_number", Type = ColumnType.String, Presence = Presence.Required, Description = "číslo linky iného dopravcu; môže byť aj vlastná linka" },
                new CsvColumn { Name = "foreign_trip_number", Type = ColumnType.UInt, Presence = Presence.Required, Description = "číslo spoja iného dopravcu (v prípade vlaku nezadané)" },
                new CsvColumn { Name = "foreign_stop_id", Type = ColumnType.UInt, Presence = Presence.Required, Description = "prestupná zastávka iného dopravcu (globalne ID)" },
                new CsvColumn { Name = "max_wait_time", Type = ColumnType.UInt, Presence = Presence.Required, Description = "max čas čakania (použije sa v prípade meškania predchádzajúceho spoja)" },
                new CsvColumn { Name = "day_type", Type = ColumnType.DayType, Presence = Presence.Required, Description = "dňová platnosť - umožňuje nastaviť rôzny max čas čakania pre pracovné dni a víkend" },
                new CsvColumn { Name = "transfer_type", Type = ColumnType.TripTransferType, Presence = Presence.Required, Description = "vlastný spoj je prípojný alebo nadväzný" },
                new CsvColumn { Name = "note", Type = ColumnType.String, Presence = Presence.Optional, Description = "poznámka ku garantovanému prestupu" },
            ]
        });

        // First of the seven fare files, all flagged ForExport = false and ForImport = false. They
        // stay in the enumeration, so any code that filters on these flags drops them while plain
        // iteration still returns them. This file lists ticket carriers, physical or virtual,
        // keyed by fare_media_id and typed through a FareMediaType column.
        mFileList.Add(new CsvFile {
            Order = 17,
            Name = "fare_media.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = false,
            ForImport = false,
            Description = "typy nosičov cestovných lístkov (fyzický alebo virtuálny nosič)",
            Columns = [
                new CsvColumn { Name = "fare_media_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor cestovného dokladu" },
                new CsvColumn { Name = "fare_media_name", Type = ColumnType.String, Presence = Presence.ConditionallyRequired, Description = "názov cestovného dokladu" },
                new CsvColumn { Name = "fare_media_type", Type = ColumnType.FareMediaType, Presence = Presence.Required, Description = "typ cestovného dokladu" }
            ]
        });

        // Ticket products with price, currency and rider category. amount is a Double and currency
        // uses the CurrencyCode type. rider_category_id is typed as RiderCategoryType and
        // fare_media_id as FareMediaType rather than as plain string keys. agency_fare_product_id
        // and the three tariff-code columns are project extensions. Of those tariff codes, only
        // the planner code is Required; the city-transport and pay-as-you-go codes are
        // ConditionallyRequired.
        mFileList.Add(new CsvFile {
            Order = 18,
            Name = "fare_products.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = false,
            ForImport = false,
            Description = "typy cestovných lístkov (produktov)",
            Columns = [
                new CsvColumn { Name = "fare_product_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor tarifného lístka (ID) v systéme NICL; formát CisloTarifnehoListka_CisloTarifnehoPasma" },
                new CsvColumn { Name = "fare_product_name", Type = ColumnType.String, Presence = Presence.Required, Description = "názov tarifného lístka" },
                new CsvColumn { Name = "rider_category_id", Type = ColumnType.RiderCategoryType, Presence = Presence.Required, Description = "kategória cestujúceho v IS dopravcu" },
                new CsvColumn { Name = "fare_media_id", Type = ColumnType.FareMediaType, Presence = Presence.Required, Description = "nosič lístka" },
                new CsvColumn { Name = "amount", Type = ColumnType.Double, Presence = Presence.Required, Description = "cena tarifného lístka" },
                new CsvColumn { Name = "currency", Type = ColumnType.CurrencyCode, Presence = Presence.Required, Description = "mena" },
                new CsvColumn { Name = "agency_fare_product_id", Type = ColumnType.UInt, Presence = Presence.Required, Description = "identifikátor tarifného lístka v systéme dopravcu; projektové rozšírenie" },
                new CsvColumn { Name = "NICL_tariff_planner_id", Type = ColumnType.TariffType, Presence = Presence.Required, Description = "kód tarifného produktu NICL pre Plánovač trasy; projektové rozšírenie" },
                new CsvColumn { Name = "NICL_tariff_city_id", Type = ColumnType.TariffType, Presence = Presence.ConditionallyRequired, Description = "kód tarifného produktu NICL pre ponuku lístkov MHD; projektové rozšírenie" },
                new CsvColumn { Name = "NICL_tariff_paygo_id", Type = ColumnType.TariffType, Presence = Presence.ConditionallyRequired, Description = "kód tarifného produktu NICL pre PAYGO; projektové rozšírenie" },
            ]
        });

        // Passenger categories keyed by rider_category_id, which is the value that
        // fare_products.txt refers to. is_default_fare_category is typed String rather than
        // Boolean. eligibility_url points to a page describing the categories; both of these
        // columns are Optional.
        mFileList.Add(new CsvFile {
            Order       = 19,
            Name        = "rider_categories.txt",
            Presence    = Presence.ConditionallyRequired,
            ForExport   = false,
            ForImport   = false,
            Description = "kategórie cestujúcich",
            Columns = [
                new CsvColumn { Name = "rider_category_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor kategórie cestujúceho (PK); endpoint GET /nicl-tariff-type" },
                new CsvColumn { Name = "rider_category_name", Type = ColumnType.String, Presence = Presence.Required, Description = "názov kategórie cestujúceho" },
                new CsvColumn { Name = "is_default_fare_category", Type = ColumnType.String, Presence = Presence.Optional, Description = "predvolená (default) kategória cestujúceho" },
                new CsvColumn { Name = "eligibility_url", Type = ColumnType.String, Presence = Presence.Optional, Description = "URL adresa webovej stránky s údajmi o kategóriách cestujúcich" }
            ]
        });

        // Rules linking a leg group to a fare product, scoped by network_id or city_id.
        // rule_priority ranks rules that could apply to the same leg. leg_group_id is the value
        // that fare_transfer_rules.txt refers to through its from and to columns.
        mFileList.Add(new CsvFile {
            Order = 20,
            Name = "fare_leg_rules.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = false,
            ForImport = false,
            Description = "pravidlá cestovania a zónové kombinácie",
            Columns = [
                new CsvColumn { Name = "leg_group_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor skupiny pravidiel (PK)" },
                new CsvColumn { Name = "fare_product_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor tarifného lístka (FK)" },
                new CsvColumn { Name = "network_id", Type = ColumnType.Network, Presence = Presence.ConditionallyRequired, Description = "číslo IDS; identifikuje dopravnú sieť, na ktorú sa vzťahuje pravidlo" },
                new CsvColumn { Name = "city_id", Type = ColumnType.CityTransportCode, Presence = Presence.ConditionallyRequired, Description = "číslo MHD; identifikuje dopravnú sieť, na ktorú sa vzťahuje pravidlo" },
                new CsvColumn { Name = "rule_priority", Type = ColumnType.UInt, Presence = Presence.Required, Description = "priorita pravidiel" }
            ]
        });

        // Defines where legs on two networks may be joined for transfer tickets. Each row is a
        // from/to network pair plus a from/to stop pair, and all four columns are required and
        // typed String.
        mFileList.Add(new CsvFile {
            Order = 21,
            Name = "fare_leg_join_rules.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = false,
            ForImport = false,
            Description = "pravidlá pre prestupné cestovné lístky",
            Columns = [
                new CsvColumn { Name = "from_network_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor dopravnej siete (FK)" },
                new CsvColumn { Name = "to_network_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor dopravnej siete (FK)" },
                new CsvColumn { Name = "from_stop_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor prestupnej zastávky (FK)" },
                new CsvColumn { Name = "to_stop_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor prestupnej zastávky (FK)" }
            ]
        });

        // Time windows within which a fare applies. Each window is tied to a service_id, so it can
        // also depend on weekday or date through calendar.txt and calendar_dates.txt. start_time
        // and end_time use the same Time type as stop_times.txt.
        mFileList.Add(new CsvFile {
            Order = 22,
            Name = "time_frames.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = false,
            ForImport = false,
            Description = "pravidlá pre cestovné, ktoré sa môže líšiť v závislosti od dennej doby, dňa v týždni alebo konkrétneho dňa v roku",
            Columns = [
                new CsvColumn { Name = "timeframe_group_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor časového rámca (PK)" },
                new CsvColumn { Name = "start_time", Type = ColumnType.Time, Presence = Presence.Required, Description = "čas začiatku časového rámca" },
                new CsvColumn { Name = "end_time", Type = ColumnType.Time, Presence = Presence.Required, Description = "čas konca časového rámca" },
                new CsvColumn { Name = "service_id", Type = ColumnType.String, Presence = Presence.Required, Description = "identifikátor platnosti" },
            ]
        });

        // Last entry, Order 23, defining transfer fares between leg groups. from_leg_group_id and
        // to_leg_group_id are both Optional, while transfer_count and the two type columns are
        // Required. duration_limit is ConditionallyRequired next to duration_limit_type. Every
        // column here, counts and limits included, is typed String.
        mFileList.Add(new CsvFile {
            Order = 23,
            Name = "fare_transfer_rules.txt",
            Presence = Presence.ConditionallyRequired,
            ForExport = false,
            ForImport = false,
            Description = "pravidlá pre prestupné lístky",
            Columns = [
                new CsvColumn { Name = "from_leg_group_id", Type = ColumnType.String, Presence = Presence.Optional, Description = "identifikátor skupiny pravidiel (FK)" },
                new CsvColumn { Name = "to_leg_group_id", Type = ColumnType.String, Presence = Presence.Optional, Description = "identifikátor skupiny pravidiel" },
                new CsvColumn { Name = "transfer_count", Type = ColumnType.String, Presence = Presence.Required, Description = "počet prestupov" },
                new CsvColumn { Name = "duration_limit", Type = ColumnType.String, Presence = Presence.ConditionallyRequired, Description = "časový limit prestupu" },
                new CsvColumn { Name = "duration_limit_type", Type = ColumnType.String, Presence = Presence.Required, Description = "typ časového limitu" },
                new CsvColumn { Name = "fare_transfer_type", Type = ColumnType.String, Presence = Presence.Required, Description = "typ tarifného prestupu" },
                new CsvColumn { Name = "fare_product_id", Type = ColumnType.String, Presence = Presence.Optional, Description = "identifikátor tarifného lístka (FK)" }
            ]
        });
    }


    /// <summary>
    /// Returns the list's own enumerator, so files come back in insertion order, which is also
    /// ascending Order. It iterates the live list, and a List enumerator throws if the list changes
    /// mid-iteration; here only the constructor ever adds to it.
    /// </summary>
    public IEnumerator<CsvFile> GetEnumerator() => mFileList.GetEnumerator();
    /// <summary>
    /// Non-generic form required by IEnumerable. It returns the same list enumerator for callers
    /// that iterate without the element type.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => mFileList.GetEnumerator();

}
