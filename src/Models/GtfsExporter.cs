/*
 * Builds a GTFS feed for one company and period. The constructor's Init reads configuration, loads
 * timetable data into the shared TMTRoot singleton and prepares the collections, with every line
 * of bus type starting selected. RunExport reads the selected lines and runs checks on lines,
 * stops and zones; CheckLines can remove lines from _lineCol for the rest of the run. It then
 * loads calendars, agencies, stops and vehicle data, writes each exportable file of CsvFileCol
 * into destinationPath through createGtfsFile, zips them into Temp/GTFS.zip and deletes the
 * written files. Some switch cases in createGtfsFile set fields that later cases read
 * (_existingShapes, _lstAreas, _usedNetworksInAreas, _firstNetwork), so results depend on the
 * order CsvFileCol yields.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Data.SqlClient;
using TDGeoDataLib;
using TDSerilogNet6;
using SOLNOZO.Export.Gtfs.St.Models.Entity;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using SOLNOZO.Export.Gtfs.St.Monitoring;
using TDBaseEnumLib;
using TDConfigLib;
using TDControls;
using TDTimeTableLib;
using TDVozidlaLib;
using System.Data.Common;
using System.Globalization;
using System.IO.Compression;
using SOLNOZO.Export.Gtfs.St.Helpers;
using System.Security.Cryptography;
using System.Text.Json;


namespace SOLNOZO.Export.Gtfs.St.Models
{
    /// <summary>
    /// Controlls the export proces
    /// </summary>
    public class GtfsExporter
    {
        /// <summary>
        /// Key passed to xGetByUserID in EnsureSettingsLoaded when the per-user settings holding
        /// the feed version are read.
        /// </summary>
        private short _programId;

        /// <summary>
        /// Put into the ApplicationName of every connection string built by GetConnectionStringDB,
        /// so the monitoring connection carries this name.
        /// </summary>
        private string _applicationName = "TDNICLExport";
        /// <summary>
        /// Program logger
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// Connector to DB for monitoring
        /// </summary>
        private MonitorUpdater _monitor;

        /// <summary>
        /// Started date of the export 
        /// </summary>
        private DateTime _from;

        /// <summary>
        /// Ended date of the export 
        /// </summary>
        private DateTime _to;

        // Only for separate and export launch from TDControls and direct launch

        /// <summary>
        /// Data Conector from BaseEnumLib
        /// </summary>
        private TDBaseEnumLib.DataConnector _baseEnumDC;

        /// <summary>
        /// Collection of Vehicles existing in the validity range
        /// </summary>
        private VozidlaIDCol _vehicleCol;

        /// <summary>
        /// Collection of Centers used in the validity
        /// </summary>
        private StrediskaCol _centerCol;

        /// <summary>
        /// Collection of Firm branches
        /// </summary>
        private PrevadzkyCol _branchCol;

        /// <summary>
        /// Collection of Networks
        /// </summary>
        private IDSCol _networkCol;

        /// <summary>
        /// Collection of Vehicle types
        /// </summary>
        private VyrobneTypyCol _vehicleModelCol;

        /// <summary>
        /// Created in Init with its own TDVozidlaLib connector over the timetable connection and
        /// exposed through VehiclePropertyValue; Vehicles.Get receives the whole exporter and can
        /// reach it from there.
        /// </summary>
        private VozidloVlastnostHodnota _vehiclePropertyValue;

        /// <summary>
        /// Filled by GetAll in RunExport's data reading block, before any file is written.
        /// </summary>
        private VyrTypVlastnostHodnotaCol _vehicleModelPropertyValueCol;

        /// <summary>
        /// Collection of Calendars
        /// </summary>
        private CalendarCol _calendarCol;

        /// <summary>
        /// Collection of Agencies
        /// </summary>
        private List<object> _agencyCol;

        /// <summary>
        /// Collection of CturtStop
        /// </summary>
        private List<object> _stopCol;

        /// <summary>
        /// Stop-to-area link rows that Stops.Get returns through its out parameter; the
        /// stop_areas.txt case keeps only rows whose area_id also appears in _lstAreas.
        /// </summary>
        private List<object> _stopPlatfAreasCol;

        /// <summary>
        /// Collections of Lines
        /// </summary>
        private List<LineItem> _lineCol;

        /// <summary>
        /// Rows of routes.txt, rebuilt from the currently selected lines each time that case runs.
        /// </summary>
        private List<object> _routes;

        //Area collections
        private List<object> _lstAreas;
        /// <summary>
        /// Networks referenced by areas, set only through the out parameter of Areas.Get in the
        /// areas.txt case and null before it. More than one entry raises a warning, and
        /// networks.txt writes rows only when it has entries.
        /// </summary>
        private List<KeyValuePair<short,IDS>> _usedNetworksInAreas;
        /// <summary>
        /// First network reported by Areas.Get; route_networks.txt writes rows only when this is
        /// nonzero, and every row it writes carries this id.
        /// </summary>
        private short _firstNetwork;

        /// <summary>
        /// Program settings of user 1 holding the feed version counter; created empty in Init and
        /// filled lazily by EnsureSettingsLoaded.
        /// </summary>
        private NastaveniaPrgCol _settingsUser1;

        /// <summary>
        /// Set after the first successful settings read so that the database is queried at most
        /// once per instance.
        /// </summary>
        private bool _settingsUser1Loaded;

        /// <summary>
        /// Written as feed_version into feed_info.txt; LoadFeedVersion sets it to the stored value
        /// plus one, or to 1 when nothing is stored.
        /// </summary>
        private int _feedVersion;

        /// <summary>
        /// HashSet for keeping unique shape codes to check duplicites!
        /// </summary>
        private HashSet<string> _existingShapes;

        /// <summary>
        /// HashSet for ongoing trips used in traveling
        /// </summary>
        private HashSet<int> _ongoingTrips;

        /// <summary>
        /// Number of created files
        /// </summary>
        private int _order;

        // Properties
        public VozidlaIDCol VehicleCol {get { return _vehicleCol;}}

        /// <summary>
        /// Gets the Branch col.
        /// </summary>
        public PrevadzkyCol BranchCol { get { return this._branchCol; } }

        /// <summary>
        /// Gets the Vehicle model col.
        /// </summary>
        public VyrobneTypyCol VehicleModelCol { get { return this._vehicleModelCol; } }

        /// <summary>
        /// Gets the Vehicle property value.
        /// </summary>
        public VozidloVlastnostHodnota VehiclePropertyValue { get { return this._vehiclePropertyValue; } }

        /// <summary>
        /// Gets the Vehicle model property value col.
        /// </summary>
        public VyrTypVlastnostHodnotaCol VehicleModelPropertyValueCol { get { return this._vehicleModelPropertyValueCol; } }

        // new 3.5.0
        private int _companyId;

        /// <summary>
        /// //company Id from which are exported the data
        /// </summary>
        public int ForCompanyId { get {  return _companyId; } }

        /// <summary>
        /// Starts as the configured branch's firm name; Init replaces it with the name of the
        /// resolved company's branch, and it is passed to Agencies.Get.
        /// </summary>
        private string _companyName = "";
        /// <summary>
        /// company name from which are exported the data
        /// </summary>
        public string ForCompanyName { get { return _companyName; } }

        /// <summary>
        /// //company number to OBU from which are exported the data in PortForObu Enum
        /// </summary>
        private short _companyNumberToObu;
        /// <summary>
        /// //company number to OBU from which are exported the data in PortForObu Enum
        /// </summary>
        public short ForCompanyNumberToObu { get { return _companyNumberToObu; } }

        /// <summary>
        /// Set from destinationPath in RunExport, only after the selected lines were read without
        /// error.
        /// </summary>
        private string _directoryForExport = "";
        /// <summary>
        /// Directory in which are export files
        /// </summary>
        public string DirectoryForExport { get { return _directoryForExport; } }

        /// <summary>
        /// Copied from TMTRoot.Instance.ValidityTo during Init, after TMTRoot has been read;
        /// MinValue until then.
        /// </summary>
        private DateTime _ttValidityTo = DateTime.MinValue;
        /// <summary>
        /// End of the timetable validity
        /// </summary>
        public DateTime TTValidityTo { get { return _ttValidityTo; } }


        /// <summary>
        /// Gets or sets the line col.
        /// </summary>
        public List<LineItem> LineCol
        {
            get
            {
                return this._lineCol;
            }
            set
            {
                // Replacing the list changes which lines every later check and every file use,
                // because SelectedLines and all loops read _lineCol on each access.
                this._lineCol = value;
            }
        }

        /// <summary>
        /// Collection of selected lines
        /// </summary>
        private List<Line> SelectedLines
        {
            get
            {
                // Recomputed on every access as a new list, so lines removed by CheckLines or
                // deselected after construction are left out of every later step.
                return this._lineCol.Where(i => i.Selected).Select(i => i.Line).ToList();
            }
        }

        /// <summary>
        /// //prefix routes id by lines number!
        /// </summary>
        private bool _linesNumberShorted;

        /// <summary>
        /// Prefix routes id by lines number!
        /// </summary>
        public bool LinesNumberShorted
        {
            get
            {
                return this._linesNumberShorted;
            }
            set
            {
                this._linesNumberShorted = value;
            }
        }

        /// <summary>
        /// Gets the feed version.
        /// </summary>
        public int FeedVersion { get { return this._feedVersion; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="GtfsExporter"/> class.
        /// </summary>
        public GtfsExporter(short programId, string version, Logger logger, DateTime from, DateTime to, Action<GtfsExporterLogLevel, int, string, string, string> callback, int firmID)
        {
            // All data reading happens here; a failure is reported through callback and rethrown,
            // so the constructor itself throws.
            Init(programId, version, logger, from, to, callback, firmID);
        }

        /// <summary>
        /// Company id 0 means the company comes from TDConfig.Firma.FirmaID, both here and in every
        /// later fallback.
        /// </summary>
        public GtfsExporter(short programId, string version, Logger logger, DateTime from, DateTime to, Action<GtfsExporterLogLevel, int, string, string, string> callback)
            : this(programId, version, logger, from, to, callback, 0)
        { }

        /// <summary>
        /// Order matters: the timetable connector must be installed in TMTRoot before TMTRoot is
        /// initialised and read, the branch and carrier must be resolved before TMTRoot.Init, and
        /// TMTRoot must be read before LineCol and the validity end are taken from it. The base
        /// enum and vehicle collections are then built on the same timetable connection.
        /// </summary>
        private void Init(short programId, string version, Logger logger, DateTime from, DateTime to, Action<GtfsExporterLogLevel, int, string, string, string> callback, int firmId = 0)
        {
            // Name of the step in progress, put into the error sent through callback when anything
            // below throws; steps before the first assignment report with no step name.
            string operation = "";
            _logger = logger;
            try
            {
                // Used for naming the GTFS files in order the were created
                _order = 0;
                _programId = programId;
                _from = from;
                _to = to;
                _companyId = firmId;
                //New in develop after 3.5.1 (we need for CreateMessageMTLocation)!
                _companyName = TDConfig.Prevadzka.NazovFirmy;
                _companyNumberToObu = TDConfig.Prevadzka.CisloStrojcek;

                //Timetable data read
                TDTimeTableLib.DataConnector tt_dc = new TDTimeTableLib.DataConnector(TDConfig.GetConnectionFirma());
                // Installs the firm connection into the TMTRoot singleton, so every later TMTRoot
                // read, and the connectors built from tt_dc.Connection below, use it.
                TMTRoot.Instance.DC = tt_dc;
                // Explicit firm id when nonzero, otherwise the configured firm; the same fallback
                // is repeated in RunExport, CheckLines and createGtfsFile.
                int companyId = (_companyId != 0 ? _companyId : TDConfig.Firma.FirmaID);
                // Branch and carrier default to the configured branch and are replaced below
                // whenever a company id is resolved.
                int branchId = TDConfig.Prevadzka.PrevadzkaID;
                int carrierId = TDConfig.Prevadzka.PrepravcaID;

                _monitor = new MonitorUpdater();
                // Monitoring writes to the Winad catalog on the configured server; the following
                // arguments pass the company, machine name, configured instance id and version.
                _monitor.Init(GetConnectionStringDB(TDConfig.Server, "Winad").ConnectionString, 102, companyId, Environment.MachineName, TDConfig.Firma.InstanceID.ToString(), version);

                //In develop after 3.5.1
                if (companyId != 0)
                {
                    //Changed for develop!!! From 3.5.2 and rev. 2772
                    Prevadzky prevadzka = TDConfig.PrevadzkyCol.Where(p => p.Value.FirmaID == companyId && p.Value.Sidlo).FirstOrDefault().Value;
                    if (prevadzka == null)
                    {
                        prevadzka = TDConfig.PrevadzkyCol.Where(p => p.Value.FirmaID == companyId).FirstOrDefault().Value;
                        if (prevadzka == null)
                            throw new Exception(string.Format("Branch for companyID {0} was not found.", companyId));
                    }
                    // Branch, carrier, firm name and OBU number all come from the branch chosen
                    // above, overriding the configured defaults.
                    branchId = prevadzka.PrevadzkaID;
                    carrierId = prevadzka.PrepravcaID;
                    _companyName = prevadzka.NazovFirmy;
                    _companyNumberToObu = prevadzka.CisloStrojcek;
                }

                // Both the initialisation and the work date use the start of the export period.
                TMTRoot.Instance.Init(_from, companyId, carrierId);
                TMTRoot.Instance.SetWorkDate(_from);

                //New in v3.5.2 Changed for develop!!! rev. 2772
                TMTRoot.Instance.FirmbranchID = branchId;

                // The second argument is true only when a firm id was passed to the constructor.
                TMTRoot.Instance.Read(true, (_companyId != 0));
                TMTRoot.Instance.BusstopDistanceCol.Read();

                //New in develop after 3.5.1
                Carrier carrier = TMTRoot.Instance.CarrierCol.FirstOrDefault(c => c.PrepravcaID == carrierId);
                if (carrier != null)
                {
                    //Overrides the obu number settings from branch table!
                    _companyNumberToObu = carrier.CisloStrojcek;
                }

                //New in develop after 3.5.1
                DatabazaTextyCol mTypyLinkyNazvy = new DatabazaTextyCol(EMETypy.ETypLinky);
                this._ttValidityTo = TMTRoot.Instance.ValidityTo;

                //Fills LineCol
                this._lineCol = TMTRoot.Instance.LineCol
                            .Where(x => x.TypLinkyID < 4) //only BUS and  TROLLEYBUS

                            .Select(l => new LineItem(
                                l
                                , true
                                , mTypyLinkyNazvy.GetString(TMTRoot.Instance.LineTypeCol.FirstOrDefault(t => t.TypLinkyID == l.TypLinkyID).Text1Poradie
                                , TMTRoot.Instance.LineTypeCol.FirstOrDefault(t => t.TypLinkyID == l.TypLinkyID)?.Skratka ?? string.Empty)
                                , TMTRoot.Instance.CarrierCol.FirstOrDefault(c => c.PrepravcaID == l.EditSpravcaID)?.Meno ?? string.Empty))
                            .ToList();

                TMTRoot.Instance.FirmbranchID = branchId;
                // Program settings are loaded only once per TMTRoot instance; when LoadedValues is
                // already set, the earlier values stay in use.
                if (!TMTRoot.Instance.Settings.LoadedValues)
                {
                    TMTRoot.Instance.Settings.InitProgramNastavenia();
                    TMTRoot.Instance.Settings.LoadNastavenia(1, TDConfig.PrevadzkyCol);
                }

                //Base enum read
                operation = "Base enums";
                // The base enum connector and every TDVozidlaLib connector below wrap the same
                // timetable connection.
                _baseEnumDC = new TDBaseEnumLib.DataConnector(tt_dc.Connection);

                operation = "Vehicles";
                _vehicleCol = new VozidlaIDCol(_baseEnumDC);

                operation = "Centers";
                _centerCol = new StrediskaCol(_baseEnumDC);

                operation = "Branches";
                _branchCol = new PrevadzkyCol(_baseEnumDC);

                operation = "Networks";
                _networkCol = new IDSCol(_baseEnumDC);

                operation = "Vehicle models";
                _vehicleModelCol = new VyrobneTypyCol(new TDVozidlaLib.DataConnector(tt_dc.Connection));

                operation = "Calendar";
                // Constructed empty; RunExport fills it through Read with the selected lines and
                // the export period.
                _calendarCol = new CalendarCol();

                // Placeholders that RunExport replaces with the results of Agencies.Get and
                // Stops.Get before any file is written.
                _agencyCol = new List<object>();

                _stopCol = new List<object>();

                _stopPlatfAreasCol = new List<object>();

                _settingsUser1 = new NastaveniaPrgCol();

                // Replaced through the out parameter of Shapes.Get in the shapes.txt case and
                // passed to Trips.Get in the trips.txt case.
                _existingShapes = new HashSet<string>();

                // Filled by FillOngoingTrips at the start of RunExport and passed to Trips.Get.
                _ongoingTrips = new HashSet<int>();

                // Replaced by Areas.Get in the areas.txt case; stop_areas.txt reads it and writes
                // nothing while it is empty.
                _lstAreas = new List<object>();

                operation = "VehiclePropertyValue";
                _vehiclePropertyValue = new VozidloVlastnostHodnota(new TDVozidlaLib.DataConnector(tt_dc.Connection));

                operation = "VehicleModelPropertyValue";
                _vehicleModelPropertyValueCol = new VyrTypVlastnostHodnotaCol(new TDVozidlaLib.DataConnector(tt_dc.Connection));
            }
            catch (Exception)
            {
                // The message names only the step; the exception itself is rethrown unchanged to
                // the caller.
                callback(GtfsExporterLogLevel.Error, 1, "ExporterInit", $"{operation} read error!", DateTime.Now.ToString("HH:mm:ss"));
                throw;
            }
        }

        /// <summary>
        /// Runs GTFS export of data.
        /// </summary>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="callback">The callback.</param>
        /// <returns></returns>
        public async Task<(GtfsExporterResult Result, string Description)> RunExport(string destinationPath, Action<GtfsExporterLogLevel, int, string, string, string> callback)
        {
            // Last selected line whose reading started, so a read failure names the line that
            // threw.
            string actLineNumber = "";


            MonitorInfo(nameof(RunExport), $"GTFS export for company {_companyName}.");
            // The method contains no await, so the whole export runs on the caller's thread and
            // the returned task is already complete. The outer catch turns any exception not
            // handled below into ErrorOnRunExport.
            try
            {
                try
                {
                    // Only selected lines are read, and WasRead prevents a second read of a line
                    // already loaded by an earlier run on the same instance.
                    foreach (LineItem lineItem in _lineCol)
                    {
                        if (lineItem.Selected)
                        {
                            actLineNumber = lineItem.Line.LineNumberText;
                            if (!lineItem.Line.WasRead) lineItem.Line.xRead(true);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The first line that fails to read ends the export with ErrorOnDataLoading
                    // before any check or file.
                    callback(GtfsExporterLogLevel.Error, 1, "ExporterInit", $"Line {actLineNumber} read error!{Environment.NewLine}{e}", DateTime.Now.ToString("HH:mm:ss"));
                    MonitorError(nameof(RunExport), $"Line {actLineNumber} read error!{Environment.NewLine}{e}");
                    return (GtfsExporterResult.ErrorOnDataLoading, $"Line {actLineNumber} read error!{Environment.NewLine}{e.Message}");
                }

                // Runs before CheckLines, so lines that CheckLines removes still contribute their
                // continuing trip ids to _ongoingTrips.
                FillOngoingTrips();
                _directoryForExport = destinationPath;


                //Create GTFS files

                _logger?.Information($"GTFS export started {DateTime.Now.Date.ToShortDateString()}!");
                callback(GtfsExporterLogLevel.Info, 1, "Start", $"GTFS export for company {_companyName} started {DateTime.Now.Date.ToShortDateString()}.", DateTime.Now.ToString("HH:mm:ss"));

                //Try to create destination moth if necessary
                //Leading directory.
                string tempDestPath = Path.Combine(destinationPath, "Temp") + Path.DirectorySeparatorChar;

                if (!Path.Exists(tempDestPath))
                {
                    try
                    {
                        // Also creates destinationPath when it is missing, because CreateDirectory
                        // creates every missing parent.
                        Directory.CreateDirectory(tempDestPath);
                        callback(GtfsExporterLogLevel.OK, 1, "Destination path", $"{tempDestPath}", DateTime.Now.ToString("HH:mm:ss"));
                    }
                    catch (Exception e)
                    {
                        callback(GtfsExporterLogLevel.Error, 1, "Destination path", $"Error during creating directory {tempDestPath} for GTFS export: {e.Message}", DateTime.Now.ToString("HH:mm:ss"));
                        MonitorError("RunExport", $"Error during creating directory {tempDestPath} for GTFS export: {e.Message}");
                        // Failing to create the folder returns before any data is read.
                        return (GtfsExporterResult.ErrorBeforeRunExport, $"Error during creating directory {tempDestPath} for GTFS export: {e.Message}{Environment.NewLine + e.InnerException?.ToString()}");
                    }
                }
                else
                {
                    _logger?.Information($"Destination path: {tempDestPath}");
                    callback(GtfsExporterLogLevel.Info, 1, "Destination path", $"{tempDestPath}", DateTime.Now.ToString("HH:mm:ss"));
                }

                // Fields are quoted when they are non-empty and not parseable as a double, so
                // "1200" is written bare while a stop name is written in quotes, and empty fields
                // stay bare.
                CsvConfiguration csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = ",",
                    HasHeaderRecord = true,
                    ShouldQuote = (args) => !string.IsNullOrEmpty(args.Field) && !double.TryParse(args.Field, out _)
                };

                //Load feed version
                if (!LoadFeedVersion())
                {
                    _logger?.Warning($"Feed version was not loaded.");
                    callback(GtfsExporterLogLevel.Warning, 1, "Settings", $"Feed version reading failed!", DateTime.Now.ToString("HH:mm:ss"));
                }

                //Check lines
                if (!CheckLines(out string duplicatedLines, out string linesWithoutCarrier))
                {
                    if (duplicatedLines.Length > 0)
                    {
                        _logger?.Warning($"Line numbers {duplicatedLines} are duplicated.");
                        callback(GtfsExporterLogLevel.Warning, 1, "Lines", $"Line numbers {duplicatedLines} are duplicated.", DateTime.Now.ToString("HH:mm:ss"));
                    }
                    if (linesWithoutCarrier.Length > 0)
                    {
                        _logger?.Warning($"Trips for line numbers {linesWithoutCarrier} have no carrier from agency.");
                        callback(GtfsExporterLogLevel.Warning, 1, "Lines", $"Trips for line numbers {linesWithoutCarrier} have no carrier from agency.", DateTime.Now.ToString("HH:mm:ss"));
                    }
                }
                else
                {
                    // The line count is logged only when CheckLines removed nothing.
                    _logger?.Information($"Lines count for export: {SelectedLines.Count}.");
                    callback(GtfsExporterLogLevel.Info, 1, "Lines", $"Count for export: {SelectedLines.Count}.", DateTime.Now.ToString("HH:mm:ss"));
                }

                //Check stops and platforms. Exporter should stop on error!
                if (!CheckStopsPlatforms(out string missedStops, out string missedPlatforms))
                {
                    if (!string.IsNullOrEmpty(missedStops))
                    {
                        callback(GtfsExporterLogLevel.Error, 1, "Stops", $"Stops {missedStops} are missing.", DateTime.Now.ToString("HH:mm:ss"));
                        _logger?.Error($"Stops {missedStops} are missing.");
                    }
                    if (!string.IsNullOrEmpty(missedPlatforms))
                    {
                        callback(GtfsExporterLogLevel.Error, 1, "Platforms", $"Platforms {missedPlatforms} are missing.", DateTime.Now.ToString("HH:mm:ss"));
                        _logger?.Error($"Platforms {missedPlatforms} are missing.");
                    }

                    // Sent even when only one of the lists is non-empty, so the other part of the
                    // message may be blank.
                    MonitorError("RunExport", $"Stops {missedStops} or platforms {missedPlatforms} are missing.");
                    return (GtfsExporterResult.ErrorOnRunExport, "CheckStopsPlatforms falied!");
                }

                //Check zones
                if (!CheckZones(out string duplicatedZones))
                {
                    if (!string.IsNullOrEmpty(duplicatedZones))
                    {
                        _logger?.Warning($"Duplicated valid zones: {duplicatedZones}.");
                        callback(GtfsExporterLogLevel.Warning, 1, "Zones", $"Duplicated zones {duplicatedZones} skipped.", DateTime.Now.ToString("HH:mm:ss"));
                    }
                }

                // Name of the current step, used in the callback message when one of the reads
                // below throws.
                string actualOperation = "Data reading from DB";
                try
                {
                    actualOperation = "Calendar reading from DB";
                    // Calendars are limited to the selected lines left after CheckLines and to the
                    // export period.
                    _calendarCol.Read(SelectedLines, _from, _to);
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Agencies";
                    // Uses the OBU number and company name resolved in Init, including the carrier
                    // override.
                    _agencyCol = Agencies.Get(_companyNumberToObu, _companyName);
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Networks";
                    // Networks must be loaded before Stops.Get, which receives them.
                    _networkCol.GetAll();
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Stops";
                    // Also returns the stop-to-area links through its out parameter; callback is
                    // passed so Stops.Get can report its own messages.
                    _stopCol = Stops.Get(SelectedLines, _from, _to, _networkCol, out _stopPlatfAreasCol, callback);
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    //Vehicles for transit.txt
                    actualOperation = "Vehicles";
                    _vehicleCol.Get_ByObdobie(_from, _to);
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Centers";
                    _centerCol.GetAll();
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Branches";
                    // Branches of the resolved company, with the same zero fallback as in Init.
                    _branchCol.GetAll_By_FirmaID(_companyId == 0 ? TDConfig.Firma.FirmaID : _companyId);
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Vehicle models";
                    _vehicleModelCol.GetAll();
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));

                    actualOperation = "Vehicle models property";
                    _vehicleModelPropertyValueCol.GetAll();
                    callback(GtfsExporterLogLevel.OK, 1, actualOperation, "OK", DateTime.Now.ToString("HH:mm:ss"));
                }
                catch (Exception e)
                {
                    _logger?.Error($"Error during data reading from DB in GTFSExporter.RunExport()", e);
                    callback(GtfsExporterLogLevel.Error, 1, actualOperation, $"Error during reading data  from DB." + e.Message + Environment.NewLine + e.InnerException?.ToString(), DateTime.Now.ToString("HH:mm:ss"));
                    MonitorError("RunExport", $"Error during data reading from DB: {e.Message + Environment.NewLine + e.InnerException?.ToString()}");
                    // Any read failure ends the export with ErrorOnDataLoading before any file is
                    // created.
                    return (GtfsExporterResult.ErrorOnDataLoading, $"Error during data reading form DB: {e.Message + Environment.NewLine + e.InnerException?.ToString()}");
                }


                // Reset so the numbering that createGtfsFile sends with its callbacks starts at 1
                // on every run.
                _order = 0;
                // CsvFileCol decides which files exist and the order they are written in, which
                // matters for fields shared between switch cases.
                CsvFileCol csvFiles = new CsvFileCol();

                foreach (CsvFile csvFile in csvFiles)
                {
                    if (!csvFile.ForExport)
                    {                     
                        continue;
                    }

                    // The first file that fails stops the export; files already written stay in
                    // destinationPath and no zip is made.
                    if (!createGtfsFile(csvConfig, destinationPath, csvFile, callback, out string errCreateGtfsFile))
                    {
                        MonitorError("RunExport", $"Error during creation of file: {csvFile.Name}{Environment.NewLine + errCreateGtfsFile}");
                        return (GtfsExporterResult.ErrorOnCreatingFile, $"Error during creation of file: {csvFile.Name}{Environment.NewLine + errCreateGtfsFile}");
                    }
                }

                //Create zip file
                if (!createZip(destinationPath, $"{tempDestPath}GTFS.zip", csvFiles, out string errCreateZip))
                {
                    MonitorError("RunExport", $"Error during zip creation.{Environment.NewLine + errCreateZip}");
                    return (GtfsExporterResult.ErrorOnCreatingZip, $"Error during zip creation.{Environment.NewLine + errCreateZip}");
                }

                //Delete csv files 
                //new after 3.5.1
                foreach (CsvFile csvFile in csvFiles)
                {
                    if (csvFile.ForExport)
                    {
                        string filePath = System.IO.Path.Combine(destinationPath, csvFile.Name);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }

                MonitorInfo(nameof(RunExport), $"Export successful in {tempDestPath}GTFS.zip");

                return (GtfsExporterResult.OK, $"Export successful in {tempDestPath}GTFS.zip.");
            }
            catch (Exception ex)
            {
                _logger?.Error($"Error in GTFSExporter.RunExport()", ex);
                MonitorError(nameof(RunExport), "Error in RunExport:" + ex.Message + Environment.NewLine + ex.InnerException?.ToString());
                return (GtfsExporterResult.ErrorOnRunExport, "Error in RunExport:" + ex.Message + Environment.NewLine + ex.InnerException?.ToString());
            }
        }

        /// <summary>
        /// Updates Status datetie in Monitor table!
        /// </summary>
        public void MonitorUpdStatDT()
        {
            // Does nothing when no monitor was created.
            _monitor?.UpdateStatusDatetime();
        }

        /// <summary>
        /// Monitors the info.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="message">The message.</param>
        public void MonitorInfo(string operation, string message)
        {
            // Writes an Info state with the given operation and message; does nothing when no
            // monitor was created.
            _monitor?.UpdateState(LogLevel.Info, operation, message);
        }

        /// <summary>
        /// Monitors the error.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="message">The message.</param>
        public void MonitorError(string operation, string message)
        {
            // Writes an Error state; RunExport calls this on every failure path before returning
            // its result.
            _monitor?.UpdateState(LogLevel.Error, operation, message);
        }

        /// <summary>
        /// Checks the zones.
        /// </summary>
        /// <param name="duplicatedZones">The duplicated zones.</param>
        /// <returns>
        /// true if there were no duplications.
        /// </returns>
        private bool CheckZones(out string duplicatedZones)
        {
            // Collects zone numbers that occur more than once among TMTRoot's zones; zones
            // numbered 5, 7, 5, 5 give "5,5", one entry per repeat.
            duplicatedZones = "";
            try
            {
                HashSet<int> existingZoneIds = new HashSet<int>();

                foreach (ZonyODIS zone in TDTimeTableLib.TMTRoot.Instance.ZonyCol.Values)
                {
                    if (existingZoneIds.Contains(zone.Cislo))
                        duplicatedZones += zone.Cislo + ",";
                    else
                        existingZoneIds.Add(zone.Cislo);
                }
                // Removes the comma left after the last entry.
                duplicatedZones = duplicatedZones.TrimEnd(',');

                if (duplicatedZones.Length > 0)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                // An exception returns false with whatever was collected so far, and RunExport
                // warns only if that string is non-empty.
                _logger?.Error("Error in GTFSExporter.CheckZones()", ex);
                return false;
            }
        }

        /// <summary>
        /// Checks the lines.
        /// </summary>
        /// <param name="duplicatedLines">The duplicated lines.</param>
        /// <param name="linesWithoutCarrier">The lines without carrier.</param>
        /// <returns>
        /// True if there are no duplications
        /// </returns>
        private bool CheckLines(out string duplicatedLines, out string linesWithoutCarrier)
        {
            // Both outputs are comma-separated line numbers; a line selected as 10, 12, 10 keeps
            // its first 10 and reports "10" as duplicated.
            duplicatedLines = "";
            linesWithoutCarrier = "";
            try
            {
                // Only selected lines are checked, and the first occurrence of a line number is
                // kept.
                HashSet<int> existingLineIds = new HashSet<int>();
                List<LineItem> duplicatedLinesToRemove = new List<LineItem>();
                List<LineItem> withoutCarrierLinesToRemove = new List<LineItem>();

                foreach (LineItem lineItem in this._lineCol)
                {
                    if (lineItem.Selected)
                    {
                        if (existingLineIds.Contains(lineItem.Line.LineNumber))
                            duplicatedLinesToRemove.Add(lineItem);
                        else
                            existingLineIds.Add(lineItem.Line.LineNumber);

                        // A line counts as carried when at least one of its trips has a
                        // PrepravcaID belonging to a carrier of the current company; a line with
                        // no routes or no trips is removed.
                        bool existsCarrier = false;
                        int currCompanyId = (ForCompanyId == 0 ? TDConfig.Firma.FirmaID : ForCompanyId);
                        foreach (LineRoute lr in lineItem.Line.LineRouteCol)
                        {
                            foreach (Trip trip in lr.Trips)
                            {
                                // Stops at the first matching trip and leaves both loops through
                                // the existsCarrier check.
                                if (TMTRoot.Instance.CarrierCol.FirstOrDefault(x => x.FirmaID == currCompanyId && x.PrepravcaID == trip.PrepravcaID) != null)
                                {
                                    existsCarrier = true;
                                    break;
                                }
                            }
                            if (existsCarrier)
                                break;
                        }
                        if (!existsCarrier)
                            withoutCarrierLinesToRemove.Add(lineItem);
                    }
                }

                // Removal happens after the scan because changing _lineCol while enumerating it
                // with foreach would throw.
                foreach (LineItem lineItem in duplicatedLinesToRemove)
                {
                    duplicatedLines += lineItem.Line.LineNumber.ToString() + ",";
                    this._lineCol.Remove(lineItem);
                }
                foreach (LineItem lineItem in withoutCarrierLinesToRemove)
                {
                    linesWithoutCarrier += lineItem.Line.LineNumber.ToString() + ",";
                    this._lineCol.Remove(lineItem);
                }
                duplicatedLines = duplicatedLines.TrimEnd(',');
                linesWithoutCarrier = linesWithoutCarrier.TrimEnd(',');

                // False whenever any line was removed, so RunExport logs the warnings instead of
                // the line count.
                if (duplicatedLinesToRemove.Count > 0 || withoutCarrierLinesToRemove.Count > 0)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                _logger?.Error("Error in GTFSExporter.CheckLines()", ex);
                return false;
            }

        }

        /// <summary>
        /// Checks the stops platforms.
        /// </summary>
        /// <param name="missedStops">The missed stops.</param>
        /// <param name="missedPlatforms">The missed platforms.</param>
        /// <returns></returns>
        private bool CheckStopsPlatforms(out string missedStops, out string missedPlatforms)
        {
            // Walks every trip stop of every trip on the selected lines. Each missing stop or
            // platform adds an entry, so one missing stop used by many trips appears many times.
            missedStops = "";
            missedPlatforms = "";
            try
            {
                foreach (LineItem lineItem in _lineCol)
                {
                    if (lineItem.Selected)
                    {
                        foreach (LineRoute lineRoute in lineItem.Line.LineRouteCol)
                        {
                            foreach (Trip trip in lineRoute.Trips)
                            {
                                foreach (TripStop tripStop in trip.TripStopCol)
                                {
                                    // Stops are looked up in TMTRoot by the id held by the trip
                                    // stop.
                                    Stop stop = TDTimeTableLib.TMTRoot.Instance.StopCol.GetStop(tripStop.Stop.StopID);
                                    if (stop == null)
                                    {
                                        missedStops += $"{lineItem.Line.LineNumber.ToString()}/{trip.TripNumber.ToString()}_{tripStop.Stop.StopID.ToString()},";
                                        continue;
                                    }
                                    // The platform is checked only when Prejazd is 0; the
                                    // Nastupisko value is looked up as a short.
                                    if (tripStop.Prejazd == 0)
                                        if (stop.StopPlatformCol.Get((short)tripStop.Nastupisko) == null)
                                        {
                                            // Same format with the platform added, for example
                                            // "101/7_3456_2".
                                            missedPlatforms += $"{lineItem.Line.LineNumber.ToString()}/{trip.TripNumber.ToString()}_{stop.StopID.ToString()}_{tripStop.Nastupisko.ToString()},";
                                            continue;
                                        }
                                }
                            }
                        }
                    }

                }
                missedStops = missedStops.TrimEnd(',');
                missedPlatforms = missedPlatforms.TrimEnd(',');

                // True only when both lists stay empty.
                if (String.IsNullOrEmpty(missedStops) && String.IsNullOrEmpty(missedPlatforms))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                // An exception returns false, which makes RunExport stop the export.
                _logger?.Error("Error in GTFSExporter.CheckStopsPlatforms()", ex);
                return false;
            }
        }

        /// <summary>
        /// Creates the gtfs file.
        /// </summary>
        /// <param name="csvConfig">The CSV configuration.</param>
        /// <param name="path">The path.</param>
        /// <param name="file">The file.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="err">The err.</param>
        /// <returns></returns>
        private bool createGtfsFile(CsvConfiguration csvConfig, string path, CsvFile file, Action<GtfsExporterLogLevel, int, string, string, string> callback, out string err)
        {
            err = "";
            try
            {
                // Incremented before writing, so the first file is numbered 1 in every callback of
                // this run.
                _order++;
                // The file is created or overwritten directly in path; the using blocks flush and
                // close it before its length is checked below.
                using (StreamWriter textWriter = new StreamWriter(Path.Combine(path, file.Name)))
                using (var csvWriter = new CsvWriter(textWriter, csvConfig))
                {
                    csvWriter.Context.TypeConverterCache.AddConverter<DateTime>(new CustomDateConverter("yyyyMMdd")); // format for date type(20121212)

                    // The file name selects what is written; a name without a case is reported and
                    // returns false, which stops the export.
                    switch (file.Name)
                    {
                        case "agency.txt":
                            // An empty collection writes nothing at all, leaving a zero-byte file
                            // that is handled after the switch.
                            if (_agencyCol.Count > 0)
                                csvWriter.WriteRecords(_agencyCol);
                            break;
                        case "stops.txt":
                            if (_stopCol.Count > 0)
                                csvWriter.WriteRecords(_stopCol);
                            break;
                        case "routes.txt":
                            //Here for route naming
                            _routes = Routes.Get(SelectedLines, _from, _to, this._companyNumberToObu, this._linesNumberShorted);
                            if (_routes.Count > 0)
                                csvWriter.WriteRecords(_routes);
                            break;
                        case "trips.txt":
                            // Trips.Get receives _existingShapes and _ongoingTrips; because
                            // shapes.txt replaces _existingShapes, which shapes Trips.Get sees
                            // depends on whether that case ran first.
                            int currCompanyId = (_companyId == 0 ? TDConfig.Firma.FirmaID : _companyId);
                            List<object> trips = SOLNOZO.Export.Gtfs.St.Models.Entity.Trips.Get(SelectedLines, currCompanyId, _existingShapes, _ongoingTrips, _from, _to);
                            if (trips.Count > 0)
                                csvWriter.WriteRecords(trips);
                            break;
                        case "stop_times.txt":
                            int cid = (_companyId == 0 ? TDConfig.Firma.FirmaID : _companyId);
                            // Stop times are limited to the trip ids that GetExportedTripIds
                            // computes for the same lines, company and period; trip_notes.txt and
                            // guaranteed_transfers.txt compute this set the same way.
                            HashSet<string> exportedTripIds = SOLNOZO.Export.Gtfs.St.Models.Entity.Trips.GetExportedTripIds(SelectedLines, cid, _from, _to);
                            var stopTimes = SOLNOZO.Export.Gtfs.St.Models.Entity.Stop_times.GetStop_times(SelectedLines, exportedTripIds, _from, _to);
                            if (stopTimes.Count > 0)
                                csvWriter.WriteRecords(stopTimes);
                            break;
                        case "calendar.txt":
                            // The projection writes only these ten calendar columns, in this
                            // order, whatever other properties the calendar items have.
                            if (_calendarCol.Count() > 0)
                                csvWriter.WriteRecords(_calendarCol.Select(c => new
                                {
                                    c.service_id,
                                    c.monday,
                                    c.tuesday,
                                    c.wednesday,
                                    c.thursday,
                                    c.friday,
                                    c.saturday,
                                    c.sunday,
                                    c.start_date,
                                    c.end_date
                                }));
                            break;
                        case "calendar_dates.txt":
                            if (_calendarCol.Count() > 0)
                                csvWriter.WriteRecords(_calendarCol.Get());
                            break;
                        case "shapes.txt":
                            // The out parameter replaces _existingShapes with the shapes produced
                            // here.
                            var shapes = Shapes.Get(SelectedLines, out _existingShapes);
                            if (shapes.Count > 0)
                                csvWriter.WriteRecords(shapes);
                            break;
                        case "areas.txt":
                            // Sets _lstAreas, _firstNetwork and _usedNetworksInAreas, which the
                            // stop_areas, networks and route_networks cases read.
                            _lstAreas = Areas.Get(_from, _to, _networkCol, out _firstNetwork, out _usedNetworksInAreas);
                            // Several networks only raise a warning; the areas are still written.
                            if (_usedNetworksInAreas.Count() > 1)
                                callback(GtfsExporterLogLevel.Warning, _order, file.Name, "More than one network on the areas.", DateTime.Now.ToString("HH:mm:ss"));

                            if (_lstAreas.Count() > 0)
                                csvWriter.WriteRecords(_lstAreas);
                            break;
                        case "stop_areas.txt":
                            if (_lstAreas.Count() > 0)
                            {
                                // Rows are read dynamically, so each must expose an area_id
                                // convertible to int, or the binder throws and the file fails
                                // through the catch below.
                                var validAreaIds = new HashSet<int>(_lstAreas.Select(a => (int)((dynamic)a).area_id));

                                // Keeps only links to areas written in areas.txt; areas 1 and 2
                                // with links to areas 1 and 3 export the links to 1 and warn about
                                // 3.
                                var stopPlatfAreasToExport = _stopPlatfAreasCol
                                    .Where(s => validAreaIds.Contains((int)((dynamic)s).area_id))
                                    .ToList();

                                // Distinct area ids that were dropped, listed in the warning.
                                var excludedAreaIds = _stopPlatfAreasCol.Select(s => (int)((dynamic)s).area_id)
                                           .Distinct()
                                           .Where(id => !validAreaIds.Contains(id))
                                           .ToList();

                                if (excludedAreaIds.Count > 0)
                                {
                                    callback(GtfsExporterLogLevel.Warning, _order, file.Name,
                                        "Excluded area_id (not present in areas.txt): " + string.Join(", ", excludedAreaIds),
                                        DateTime.Now.ToString("HH:mm:ss"));
                                }

                                if (stopPlatfAreasToExport.Count > 0)
                                    csvWriter.WriteRecords(stopPlatfAreasToExport);                            
                            }                            
                            break;
                        case "networks.txt":
                            //Only if exists any linkage network-opration-area
                            if (_usedNetworksInAreas.Count() > 0)
                                csvWriter.WriteRecords(_usedNetworksInAreas
                                    .Select(n => new
                                    {
                                        network_id = n.Value.NetworkID % 1000, 
                                        network_name = n.Value.Nazov
                                    }));
                            break;
                        case "route_networks.txt":
                            //Only lines with network ID = 1

                            var linesWithNetwork = SelectedLines.Where(l => l.IDS == 1);
                            if (linesWithNetwork.Count() > 0 && _firstNetwork != 0)
                                csvWriter.WriteRecords(
                                        (
                                            from l in linesWithNetwork
                                            let versions = LineVersions.GetVersions(l, _from, _to)
                                            let morePlatnosti = versions.Count > 1
                                            from v in versions
                                            select new
                                            {
                                                // Every row uses the first network reported by
                                                // Areas.Get.
                                                network_id = _firstNetwork,
                                                route_id = LineVersions.GetRouteId(v, morePlatnosti)
                                            }
                                        ).ToList()
                                    );
                            break;
                        case "feed_info.txt":
                            // Always exactly one row, so this file is never empty; the dates go
                            // through the date converter registered above.
                            csvWriter.WriteRecords(new[] {
                                new {
                                    feed_start_date = _from,
                                    feed_end_date = _to, 
                                    feed_version=_feedVersion
                                } });
                            break;
                        case "vehicles.txt":
                            // Gets the whole exporter plus the file number and name, so it can
                            // read the exposed collections and report through callback under this
                            // file.
                            List<object> vehicles = Vehicles.Get(this, _order, file.Name, callback);
                            if (vehicles.Count > 0)
                                csvWriter.WriteRecords(vehicles);
                            break;
                        case "trip_notes.txt":
                            int cId = (_companyId == 0 ? TDConfig.Firma.FirmaID : _companyId);
                            HashSet<string> exportedTPIds = SOLNOZO.Export.Gtfs.St.Models.Entity.Trips.GetExportedTripIds(SelectedLines, cId, _from, _to);
                            List<object> trip_notes = Trip_notes.Get(SelectedLines, exportedTPIds, _from, _to);
                            if (trip_notes.Count > 0)
                                csvWriter.WriteRecords(trip_notes);
                            break;
                        case "guaranteed_transfers.txt":
                            int companyId = (_companyId == 0 ? TDConfig.Firma.FirmaID : _companyId);
                            // Starts empty on every call of this case.
                            List<string> usedTransferIDs = new List<string>();
                            HashSet<string> expTPsIds = SOLNOZO.Export.Gtfs.St.Models.Entity.Trips.GetExportedTripIds(SelectedLines, companyId, _from, _to);
                            List<object> transfers = Guaranteed_transfers.Get(SelectedLines, expTPsIds, _from, _to, usedTransferIDs);
                            if (transfers.Count > 0)
                                csvWriter.WriteRecords(transfers);
                            break;
                        default:
                            callback(GtfsExporterLogLevel.Warning, _order, file.Name, "Unknown file.", DateTime.Now.ToString("HH:mm:ss"));
                            return false;
                    }
                }
                // A zero-byte file means no records were written.
                if (new FileInfo(Path.Combine(path, file.Name)).Length == 0)
                {
                    File.Delete(Path.Combine(path, file.Name));
                    // An empty required file stops the export; an empty optional file is deleted
                    // and is therefore left out of the zip.
                    if (file.Presence == Presence.Required)
                    {
                        callback(GtfsExporterLogLevel.Error, _order, file.Name, "Required file is empty.", DateTime.Now.ToString("HH:mm:ss"));
                        return false;
                    }
                    else
                        callback(GtfsExporterLogLevel.Info, _order, file.Name, "Empty file was skipped.", DateTime.Now.ToString("HH:mm:ss"));
                }
                else
                    callback(GtfsExporterLogLevel.Info, _order, file.Name, "File processed successfully.", DateTime.Now.ToString("HH:mm:ss"));

                return true;
            }
            catch (Exception ex)
            {
                // The full exception text goes to the callback and to err, which RunExport passes
                // to the monitor and returns.
                _logger?.Error("Error in GTFSExporter.createGtfsFile()", ex);
                callback(GtfsExporterLogLevel.Error, _order, file.Name, ex.ToString(), DateTime.Now.ToString("HH:mm:ss"));
                err = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Creates the zip.
        /// </summary>
        /// <param name="pathToFiles">The path to files.</param>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="csvFiles">The CSV files.</param>
        /// <param name="err">The err.</param>
        /// <returns></returns>
        private bool createZip(string pathToFiles, string zipFile, CsvFileCol csvFiles, out string err)
        {
            // On success err stays empty; on failure it holds the exception text.
            err = "";
            try
            {
                // Removes a zip left by an earlier run before the new archive is created.
                if (File.Exists(zipFile))
                    File.Delete(zipFile);

                using (FileStream zipToCreate = new FileStream(zipFile, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(zipToCreate, ZipArchiveMode.Create))
                    {
                        //Create archive form .txt files only!!!
                        string[] txtFiles = Directory.GetFiles(pathToFiles, "*.txt", SearchOption.TopDirectoryOnly);
                        foreach (string file in txtFiles)
                        {
                            // A text file is added only if its name matches an entry of csvFiles,
                            // whether or not that entry is marked for export; entries use the bare
                            // file name, so the archive has no folders.
                            if (csvFiles.Any(csvFile => csvFile.Name == Path.GetFileName(file)))
                                archive.CreateEntryFromFile(file, Path.GetFileName(file));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and returned through err; the partly written archive file is
                // not removed.
                _logger?.Error("Error in GTFSExporter.createZip()", ex);
                err = ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the feed version.
        /// </summary>
        /// <returns>
        /// True if the feed vrsion was loaded.
        /// </returns>
        private bool LoadFeedVersion()
        {
            // With a firm id the setting name gets the id appended, so id 12 uses
            // "GtfsFeedVersion12" and each company keeps its own counter.
            string feedVersionSettingsName = "GtfsFeedVersion";

            if (_companyId != 0)
            {
                feedVersionSettingsName += _companyId.ToString();
            }

            EnsureSettingsLoaded();
            // _settingsUser1 is created in Init, so this returns false only if that field was set
            // to null.
            if (_settingsUser1 == null)
                return false;

            // With no stored value the counter keeps its current value, 0 on a new instance, and
            // becomes 1; a stored 41 becomes 42.
            if (_settingsUser1.GetParam(feedVersionSettingsName) != null)
                _feedVersion = Convert.ToInt32(_settingsUser1.GetParam(feedVersionSettingsName).ParametrValue);


            // The incremented value is written into feed_info.txt even when saving it below fails.
            _feedVersion++;
            // The result of xSave becomes the return value; a second call on the same instance
            // increments again from the value set here.
            return _settingsUser1.SetParam(feedVersionSettingsName, _feedVersion).xSave();
        }

        private void EnsureSettingsLoaded()
        {
            // The flag is set only after a successful read, so a read that throws is retried on
            // the next call.
            if (_settingsUser1Loaded)
                return;

            _settingsUser1.xGetByUserID(_programId, 1);
            _settingsUser1Loaded = true;
        }

        /// <summary>
        /// Fills the ongoing trips in trip_notes!
        /// </summary>
        /// <returns></returns>
        private bool FillOngoingTrips()
        {
            // Adds every nonzero PokracujuciSpojSID found on trips of selected lines to
            // _ongoingTrips.
            try
            {
                foreach (LineItem lineItem in _lineCol)
                {
                    if (lineItem.Selected)
                    {
                        foreach (LineRoute lr in lineItem.Line.LineRouteCol)
                        {
                            foreach (Trip trip in lr.Trips)
                            {
                                if (trip.PokracujuciSpojSID != 0 && !_ongoingTrips.Contains(trip.PokracujuciSpojSID))
                                    _ongoingTrips.Add(trip.PokracujuciSpojSID);
                            }
                        }
                    }
                }
                // The result is ignored by RunExport, and an exception leaves the ids collected so
                // far in the set.
                return true;
            }
            catch (Exception ex)
            {
                _logger?.Error("Error in GTFSExporter.FillOngoingTrips()", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a SQL Server connection string for the given server and database; Init uses it
        /// with the Winad catalog for monitoring. The password is obtained for that server through
        /// TDAdminPasswd.
        /// </summary>
        protected SqlConnectionStringBuilder GetConnectionStringDB(string server, string db)
        {
            SqlConnectionStringBuilder ret = new SqlConnectionStringBuilder
            {
                DataSource = server,
                UserID = "<db-user>",
                Password = TDControls.TDAdminPasswd.GetTDAdminPasswdS("<db-password>", server),
                InitialCatalog = db,
                ApplicationName = this._applicationName,
                TrustServerCertificate = true
            };
            return ret;
        }
    }
}
