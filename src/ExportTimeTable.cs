/*
 * Wraps a GtfsExporter so a caller can build a GTFS timetable export and then push the resulting
 * zip to a timetable web API. Init must run first: it stores the token credentials, checks that
 * TDConfig is loaded and creates the exporter. This class re-exposes the exporter's company and
 * feed properties and forwards its progress callback through OnShowProgress. ExportAsync then runs
 * the exporter, while TestWS and the import and state methods each build their own HttpClient, add
 * a bearer token when a client id is set, and call one TimeTableApiClient endpoint. Import
 * progress goes through the separate OnShowProgressImport event, and the public operations catch
 * exceptions and return their text in the result instead of throwing.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Text.Json;
using SOLNOZO.Export.Gtfs.St.Models;
using SOLNOZO.Export.Gtfs.St.Helpers.Keycloak;
using TDConfigLib;
using TDSerilogNet6;
using System.Net.Http;
using System.Threading;
using SOLNOZO.Export.Gtfs.St.WebClients.TimeTableApi;
using System.Net;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using System.Security.Authentication;

namespace SOLNOZO.Export.Gtfs.St
{
    public class ExportTimeTable
    {
        private const string AppName = "ExportGTFS_ST";
        private const short PROGRAM_ID = 1845;

        /// <summary>
        /// Set by Init and handed to the exporter; stays null until Init runs.
        /// </summary>
        public Logger _logger;

        /// <summary>
        /// Created only by Init. The pass-through properties and ExportAsync dereference it
        /// directly, so using them before a successful Init throws NullReferenceException. The
        /// monitor calls in the import methods use ?. and are simply skipped instead.
        /// </summary>
        private GtfsExporter exporter;

        /// <summary>
        /// Read-only views over the exporter's state; ForCompanyNumberToObu is the company number
        /// sent with each import and import-state request below.
        /// </summary>
        public int ForCompanyId => this.exporter.ForCompanyId;
        public string ForCompanyName => this.exporter.ForCompanyName;
        public int ForCompanyNumberToObu => this.exporter.ForCompanyNumberToObu;
        public string DirectoryForExport => this.exporter.DirectoryForExport;
        public DateTime TTValidityTo => this.exporter.TTValidityTo;
        /// <summary>
        /// Writable pass-throughs, so a caller can replace the exporter's line list or change
        /// LinesNumberShorted before ExportAsync runs.
        /// </summary>
        public List<LineItem> LineCol
        {
            get => this.exporter.LineCol;
            set => this.exporter.LineCol = value;
        }
        public bool LinesNumberShorted
        {
            get => this.exporter.LinesNumberShorted;
            set => this.exporter.LinesNumberShorted = value;
        }
        public int FeedVersion => this.exporter.FeedVersion;

        /// <summary>
        /// Carries export progress: the exporter calls Progress, which raises this event; the
        /// import methods pass time as an HH:mm:ss string.
        /// </summary>
        public delegate void ShowProgressEventHandler(GtfsExporterLogLevel logLevel, int order, String source, String text, String time);
        public event ShowProgressEventHandler OnShowProgress;
        /// <summary>
        /// Raising through ?.Invoke makes reporting a no-op when no subscriber is attached.
        /// </summary>
        protected void ShowProgress(GtfsExporterLogLevel logLevel, int order, string source, string text, string time)
        {
            this.OnShowProgress?.Invoke(logLevel, order, source, text, time);
        }

        /// <summary>
        /// Same signature as the export event, but raised only by TestWS, ImportAsync, Import2Async
        /// and StartImportAsync, never by the exporter callback.
        /// </summary>
        public delegate void ShowProgressImportEventHandler(GtfsExporterLogLevel logLevel, int order, string source, string text, string time);
        public event ShowProgressImportEventHandler OnShowProgressImport;
        protected void ShowProgressImport(GtfsExporterLogLevel logLevel, int order, string source, string text, string time)
        {
            this.OnShowProgressImport?.Invoke(logLevel, order, source, text, time);
        }

        /// <summary>
        /// Returns ErrorOnInit with diagnostic text when TDConfig is not loaded or construction
        /// throws, otherwise OK. The exporter window runs from from to from.AddDays(days); for
        /// example, days = 7 gives an end exactly seven days after from.
        /// </summary>
        public (GtfsExporterResult, string message) Init(string appVersion, DateTime from, int days, string url, Logger logger, string keyCloakTokenUrl, string keyCloakClientId, string keyCloakClientSecret, int companyId = 0)
        {
            // info holds the text returned on failure: first the parameter summary, then "INITOK"
            // once the config check has passed, so an exception from the exporter constructor is
            // reported as "INITOK " followed by the exception.
            string info = "";
            try
            {
                _logger = logger;
                info = $"Params: from={from.ToShortDateString()} days={days} url={url}";
                DateTime to = from.AddDays(days);

                // The credentials are stored before the config check, so they are kept even when
                // Init returns ErrorOnInit. Because the fields are static, they apply to all
                // instances.
                keyCloak_TokenUrl = keyCloakTokenUrl;
                keyCloak_ClientID = keyCloakClientId;
                keyCloak_ClientSecret = keyCloakClientSecret;

                // A null Nastavenie is treated as TDConfig not being initialized. The exporter
                // reads ProgramID from the same TDConfig, so it must be loaded first.
                if (TDConfigLib.TDConfig.Nastavenie == null)
                {
                    info = "TDConfig must be initialized before call ExportTimeTable.Init() . " + info;
                    return (GtfsExporterResult.ErrorOnInit, info);
                }

                info = "INITOK";
                // this.Progress becomes the exporter's progress callback, which routes exporter
                // messages to OnShowProgress.
                this.exporter = new GtfsExporter(TDConfigLib.TDConfig.ProgramID, appVersion, this._logger, from, to, this.Progress, companyId);
                this.exporter?.MonitorUpdStatDT();

                return (GtfsExporterResult.OK, "Initialization successful.");
            }
            catch (Exception e)
            {
                return (GtfsExporterResult.ErrorOnInit, info + " " + e.ToString());
            }
        }

        /// <summary>
        /// Replaces the static token settings without recreating the exporter. Passing an empty or
        /// whitespace client id makes the HTTP methods skip token retrieval and send no
        /// Authorization header.
        /// </summary>
        public void SetAuthenticationParams(string keyCloakTokenUrl, string keyCloakClientId, string keyCloakClientSecret)
        {
            keyCloak_TokenUrl = keyCloakTokenUrl;
            keyCloak_ClientID = keyCloakClientId;
            keyCloak_ClientSecret = keyCloakClientSecret;
        }

        /// <summary>
        /// Requires Init. The exporter gets TDConfig.Firma.AdresarWinRaw as its base folder, the
        /// same root under which the import methods look for Temp\GTFS.zip. Any exception,
        /// including the NullReferenceException from a missing Init, is returned as
        /// ErrorBeforeRunExport with its full text.
        /// </summary>
        public async Task<(GtfsExporterResult, string message)> ExportAsync()
        {
            try
            {
                return await this.exporter.RunExport(TDConfigLib.TDConfig.Firma.AdresarWinRaw, this.Progress);
            }
            catch (Exception e)
            {
                return (GtfsExporterResult.ErrorBeforeRunExport, e.ToString());
            }
        }

        // Private methods 

        private void Progress(GtfsExporterLogLevel logLevel, int order, string source, string message, string time)
        {
            ShowProgress(logLevel, order, source, message, time);
        }

        /// <summary>
        /// Static, so shared by all instances: whichever Init or SetAuthenticationParams call ran
        /// last decides how every instance authenticates. An empty or whitespace client id means no
        /// authentication.
        /// </summary>
        private static string keyCloak_TokenUrl = "";
        private static string keyCloak_ClientID = "";
        private static string keyCloak_ClientSecret = "";
        private string localHostName = System.Net.Dns.GetHostName();

        /// <summary>
        /// Checks the endpoint by requesting its version with a 5-second timeout. On success the
        /// version text is the message; any failure, including token retrieval, returns false with
        /// the full exception text.
        /// </summary>
        public async Task<(bool success, string message)> TestWS(string url)
        {
            try
            {
                var handler = new HttpClientHandler();

                using var httpClient = new HttpClient(handler);
                httpClient.Timeout = TimeSpan.FromSeconds(5);

                // The client id alone decides whether to authenticate. With a client id set, a
                // null token response aborts through the throw below rather than going on without
                // a token.
                if (!string.IsNullOrWhiteSpace(keyCloak_ClientID))
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "TestWS", "Token URL: " + keyCloak_TokenUrl, DateTime.Now.ToString("HH:mm:ss"));
                    KeyCloakAuthHelper helper = new KeyCloakAuthHelper();
                    var tokenResponse = await helper.GetTokenResponseAsync(keyCloak_TokenUrl, keyCloak_ClientID, keyCloak_ClientSecret);

                    if (tokenResponse == null)
                    {
                        throw new Exception($"Error getting token from {keyCloak_TokenUrl} cid/csec {keyCloak_ClientID.Substring(0,3)}.../***");
                    }

                    // The token is set as a default header, so each request made through this
                    // HttpClient, including those from TimeTableApiClient, carries it.
                    httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
                }
                else
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "TestWS", "No authentication ClientId", DateTime.Now.ToString("HH:mm:ss"));
                }

                var client = new TimeTableApiClient(url, httpClient);
                var response = await client.VersionAsync();

                return (true, response);
            }
            catch (Exception e)
            {
                return (false, e.ToString());
            }
        }
        /// <summary>
        /// Uploads Temp\GTFS.zip under AdresarWinRaw to the import endpoint for
        /// ForCompanyNumberToObu and waits for the reply. The outer try catches failures while
        /// preparing the client and token. The inner one separates timeouts, API errors and
        /// anything else, and each path logs to the exporter monitor and returns a text message.
        /// </summary>
        public async Task<(bool success, string message)> ImportAsync(string url)
        {
            try
            {
                this.exporter?.MonitorInfo("RunImport", "Starting import to " + url);
                ShowProgressImport(GtfsExporterLogLevel.Info, 17, "Import", "Starting import to " + url, DateTime.Now.ToString("HH:mm:ss"));

                var handler = new HttpClientHandler();

                using var httpClient = new HttpClient(handler);
                // The longest timeout in this class, 600 s, against 60 for ImportStateAsync and 5
                // for TestWS; it bounds the whole upload and the server's reply.
                httpClient.Timeout = TimeSpan.FromSeconds(600);
                ShowProgressImport(GtfsExporterLogLevel.Info, 18, "Import", "Http client initialized.", DateTime.Now.ToString("HH:mm:ss"));

                if (!string.IsNullOrWhiteSpace(keyCloak_ClientID))
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "Import", "Token URL: " + keyCloak_TokenUrl, DateTime.Now.ToString("HH:mm:ss"));
                    KeyCloakAuthHelper helper = new KeyCloakAuthHelper();
                    var tokenResponse = await helper.GetTokenResponseAsync(keyCloak_TokenUrl, keyCloak_ClientID, keyCloak_ClientSecret);

                    if (tokenResponse == null)
                    {
                        throw new Exception($"Error getting token from {keyCloak_TokenUrl} cid/csec {keyCloak_ClientID.Substring(0, 3)}.../***");
                    }

                    httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
                }
                else
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "Import", "No authentication ClientId", DateTime.Now.ToString("HH:mm:ss"));
                }

                try
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 19, "Import", "Api client initializing.", DateTime.Now.ToString("HH:mm:ss"));
                    var client = new TimeTableApiClient(url, httpClient);

                    // Fixed location: AdresarWinRaw\Temp\GTFS.zip. A missing file makes
                    // File.OpenRead throw, which lands in the general catch below. The upload is
                    // always named Gtfs.zip.
                    var zipPath = Path.Combine(TDConfig.Firma.AdresarWinRaw, "Temp", "GTFS.zip");

                    ShowProgressImport(GtfsExporterLogLevel.Info, 20, "Import", "File " + zipPath + " loading.", DateTime.Now.ToString("HH:mm:ss"));

                    var gtfsFile = new FileParameter(File.OpenRead(zipPath), "Gtfs.zip", "application/zip");

                    ShowProgressImport(GtfsExporterLogLevel.Info, 21, "Import", "File " + zipPath + " loaded.", DateTime.Now.ToString("HH:mm:ss"));

                    // The company number comes from the exporter; before Init this throws
                    // NullReferenceException, which is reported as a failed import.
                    await client.ImportAsync(this.ForCompanyNumberToObu, gtfsFile);

                    this.exporter?.MonitorInfo("RunImport", "Import finished OK for company=" + this.ForCompanyNumberToObu.ToString() + " File=" + zipPath);
                    return (true, "OK for company=" + this.ForCompanyNumberToObu.ToString() + " File=" + zipPath);
                }
                catch (System.Threading.Tasks.TaskCanceledException e)
                {
                    var localizedMessage = e.InnerException is TimeoutException
                                         ? $"The HTTP request timed out ({httpClient.Timeout.TotalSeconds} s)." +
                                           $"The import will be completed in the background."
                                         : $"Import was canceled.";
                    this.exporter?.MonitorError("RunImport", "Import failed (timeout): " + e.ToString());
                    return (false, "Import failed: " + localizedMessage);
                }
                catch (ApiException<ErrorResponseExtended> ex)
                {
                    string detail = "";
                    string errors = ex.Result?.Message + " " + (ex.Result?.Errors != null ? string.Join("; ", ex.Result.Errors.Select(e => e.Message)) : "");
                    if (ex.StatusCode == 400)
                    {
                        detail = $"Bad Request. StatusCode: {ex.StatusCode}, Detail: {errors}.";
                    }
                    else if (ex.StatusCode == 500)
                    {
                        detail = $"Internal Server Error. StatusCode: {ex.StatusCode}, Detail: {errors}.";
                    }
                    else
                    {
                        detail = "Error StatusCode: " + ex.StatusCode + System.Environment.NewLine + errors;
                    }
                    this.exporter?.MonitorError("RunImport", "Import failed: " + detail);
                    return (false, "Import failed: " + detail);
                }
                catch (Exception ex)
                {
                    ShowProgressImport(GtfsExporterLogLevel.Error, 22, "Import", "Error occured:" + ex.ToString(), DateTime.Now.ToString("HH:mm:ss"));
                    this.exporter?.MonitorError("RunImport", "Import failed: " + ex.ToString());
                    return (false, "Import failed: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                this.exporter?.MonitorError("RunImport", "ImportAsync error: " + ex.ToString());

                return (false, "ImportAsync error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Does the same upload as ImportAsync against the Import2 endpoint, but returns the
        /// server's ImportSuccessResponse so its warnings reach the caller. res starts as an empty
        /// response so the catch blocks have an object to hold the failure text.
        /// </summary>
        public async Task<(bool success, ImportSuccessResponse response)> Import2Async(string url)
        {
            ImportSuccessResponse res = new ImportSuccessResponse();
            try
            {
                this.exporter?.MonitorInfo("RunImport", "Starting import to " + url);
                ShowProgressImport(GtfsExporterLogLevel.Info, 17, "Import", "Starting import to " + url, DateTime.Now.ToString("HH:mm:ss"));

                var handler = new HttpClientHandler();

                using var httpClient = new HttpClient(handler);
                httpClient.Timeout = TimeSpan.FromSeconds(600);
                ShowProgressImport(GtfsExporterLogLevel.Info, 18, "Import", "Http client initialized.", DateTime.Now.ToString("HH:mm:ss"));

                if (!string.IsNullOrWhiteSpace(keyCloak_ClientID))
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "Import", "Token URL: " + keyCloak_TokenUrl, DateTime.Now.ToString("HH:mm:ss"));
                    KeyCloakAuthHelper helper = new KeyCloakAuthHelper();
                    var tokenResponse = await helper.GetTokenResponseAsync(keyCloak_TokenUrl, keyCloak_ClientID, keyCloak_ClientSecret);

                    if (tokenResponse == null)
                    {
                        throw new Exception($"Error getting token from {keyCloak_TokenUrl} cid/csec {keyCloak_ClientID.Substring(0, 3)}.../***");
                    }

                    httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
                }
                else
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "Import", "No authentication ClientId", DateTime.Now.ToString("HH:mm:ss"));
                }

                try
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 19, "Import", "Api client initializing.", DateTime.Now.ToString("HH:mm:ss"));
                    var client = new TimeTableApiClient(url, httpClient);

                    var zipPath = Path.Combine(TDConfig.Firma.AdresarWinRaw, "Temp", "GTFS.zip");

                    ShowProgressImport(GtfsExporterLogLevel.Info, 20, "Import", "File " + zipPath + " loading.", DateTime.Now.ToString("HH:mm:ss"));

                    var gtfsFile = new FileParameter(File.OpenRead(zipPath), "Gtfs.zip", "application/zip");

                    ShowProgressImport(GtfsExporterLogLevel.Info, 21, "Import", "File " + zipPath + " loaded.", DateTime.Now.ToString("HH:mm:ss"));

                    res = await client.Import2Async(this.ForCompanyNumberToObu, gtfsFile);
                    // The server's own Message is overwritten with a local summary naming the
                    // company and file.
                    res.Message = "OK for company=" + this.ForCompanyNumberToObu.ToString() + " File=" + zipPath;

                    var warn = "";
                    // Each warning is raised as its own Warning event and the monitor line gets "
                    // with warnings." appended; the call still returns success.
                    if (res?.Warnings != null && res.Warnings.Count > 0)
                    {
                        warn = " with warnings.";
                        foreach(var warning in res.Warnings)
                        {
                            ShowProgressImport(GtfsExporterLogLevel.Warning, 21, "Import", warning, DateTime.Now.ToString("HH:mm:ss"));
                        }
                    }

                    this.exporter?.MonitorInfo("RunImport", "Import finished OK for company=" + this.ForCompanyNumberToObu.ToString() + " File=" + zipPath + warn);
                    return (true, res);
                }
                catch (System.Threading.Tasks.TaskCanceledException e)
                {
                    // Same timeout and cancellation texts as in ImportAsync, but delivered through
                    // res.Message instead of a plain string.
                    var localizedMessage = e.InnerException is TimeoutException
                                         ? $"The HTTP request timed out ({httpClient.Timeout.TotalSeconds} s)." +
                                           $"The import will be completed in the background."
                                         : $"Import was canceled.";
                    this.exporter?.MonitorError("RunImport", "Import failed (timeout): " + e.ToString());
                    // The caller reads the failure reason from Message; success is false.
                    res.Message = localizedMessage;
                    return (false, res);
                }
                catch (ApiException<ErrorResponseExtended> ex)
                {
                    string detail = "";
                    string errors = ex.Result?.Message + " " + (ex.Result?.Errors != null ? string.Join("; ", ex.Result.Errors.Select(e => e.Message)) : "");
                    if (ex.StatusCode == 400)
                    {
                        detail = $"Bad Request. StatusCode: {ex.StatusCode}, Detail: {errors}.";
                    }
                    else if (ex.StatusCode == 500)
                    {
                        detail = $"Internal Server Error. StatusCode: {ex.StatusCode}, Detail: {errors}.";
                    }
                    else
                    {
                        detail = "Error StatusCode: " + ex.StatusCode + System.Environment.NewLine + errors;
                    }
                    this.exporter?.MonitorError("RunImport", "Import failed: " + detail);
                    res.Message = "Import failed: " + detail;
                    return (false, res);
                }
                catch (Exception ex)
                {
                    ShowProgressImport(GtfsExporterLogLevel.Error, 22, "Import", "Error occured:" + ex.ToString(), DateTime.Now.ToString("HH:mm:ss"));
                    this.exporter?.MonitorError("RunImport", "Import failed: " + ex.ToString());
                    res.Message = "Import failed: " + ex.ToString();
                    return (false, res);
                }
            }
            catch (Exception ex)
            {
                this.exporter?.MonitorError("RunImport", "ImportAsync2 error: " + ex.ToString());
                res.Message = "ImportAsync2 error:" + ex.ToString();
                return (false, res);
            }
        }
        
        /// <summary>
        /// Polls the import state for ForCompanyNumberToObu with a 60-second timeout and raises no
        /// progress events. The response's State enum is returned as an int. Any failure returns
        /// success false, state -1, a fixed status text, the exception's Message rather than its
        /// full text, an empty batch number and an empty warning list.
        /// </summary>
        public async Task<(bool success, int state, string statusInfo, string errorMessage, string batchNumber, ICollection<string> warnings)> ImportStateAsync(string url)
        {
            try
            {
                var handler = new HttpClientHandler();

                using var httpClient = new HttpClient(handler);
                httpClient.Timeout = TimeSpan.FromSeconds(60);

                // Same token rule as the other calls, but nothing is reported when the client id
                // is empty, and the token error omits the client id.
                if (!string.IsNullOrWhiteSpace(keyCloak_ClientID))
                {
                    KeyCloakAuthHelper helper = new KeyCloakAuthHelper();
                    var tokenResponse = await helper.GetTokenResponseAsync(keyCloak_TokenUrl, keyCloak_ClientID, keyCloak_ClientSecret);

                    if (tokenResponse == null)
                    {
                        throw new Exception("Error getting token from " + keyCloak_TokenUrl);
                    }

                    httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
                }

                var client = new TimeTableApiClient(url, httpClient);
                var resp = await client.ImportStateAsync(this.ForCompanyNumberToObu); 

                // The status fields, batch number and warnings are passed straight from the server
                // response.
                return (true, (int)resp.State, resp.StatusInfo, resp.ErrorMessage, resp.BatchNumber, resp.Warnings);
            }
            catch (Exception ex)
            {
                this.exporter?.MonitorError("RunImport", "ImportStateAsync error: " + ex.ToString());
                return (false, -1, "Error in ImportStateAsync()", ex.Message, "", new List<string>());
            }
        }

        /// <summary>
        /// Uploads the same zip to the StartImport endpoint and reports it as accepted rather than
        /// finished. ImportStateAsync queries by the same ForCompanyNumberToObu, so it reads the
        /// state of this company's import.
        /// </summary>
        public async Task<(bool success, ImportSuccessResponse response)> StartImportAsync(string url)
        {
            ImportSuccessResponse res = new ImportSuccessResponse();
            try
            {
                this.exporter?.MonitorInfo("RunImport", "Starting import async to " + url);
                ShowProgressImport(GtfsExporterLogLevel.Info, 17, "Import", "Starting import async to " + url, DateTime.Now.ToString("HH:mm:ss"));

                var handler = new HttpClientHandler();

                using var httpClient = new HttpClient(handler);
                httpClient.Timeout = TimeSpan.FromSeconds(600);
                ShowProgressImport(GtfsExporterLogLevel.Info, 18, "Import", "Http client initialized.", DateTime.Now.ToString("HH:mm:ss"));

                if (!string.IsNullOrWhiteSpace(keyCloak_ClientID))
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "Import", "Token URL: " + keyCloak_TokenUrl, DateTime.Now.ToString("HH:mm:ss"));
                    KeyCloakAuthHelper helper = new KeyCloakAuthHelper();
                    var tokenResponse = await helper.GetTokenResponseAsync(keyCloak_TokenUrl, keyCloak_ClientID, keyCloak_ClientSecret);

                    if (tokenResponse == null)
                    {
                        throw new Exception($"Error getting token from {keyCloak_TokenUrl} cid/csec {keyCloak_ClientID.Substring(0, 3)}.../***");
                    }

                    httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
                }
                else
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 0, "Import", "No authentication ClientId", DateTime.Now.ToString("HH:mm:ss"));
                }

                try
                {
                    ShowProgressImport(GtfsExporterLogLevel.Info, 19, "Import", "Api client initializing.", DateTime.Now.ToString("HH:mm:ss"));
                    var client = new TimeTableApiClient(url, httpClient);

                    var zipPath = Path.Combine(TDConfig.Firma.AdresarWinRaw, "Temp", "GTFS.zip");

                    ShowProgressImport(GtfsExporterLogLevel.Info, 20, "Import", "File " + zipPath + " loading.", DateTime.Now.ToString("HH:mm:ss"));

                    var gtfsFile = new FileParameter(File.OpenRead(zipPath), "Gtfs.zip", "application/zip");

                    ShowProgressImport(GtfsExporterLogLevel.Info, 21, "Import", "File " + zipPath + " loaded.", DateTime.Now.ToString("HH:mm:ss"));

                    res = await client.StartImportAsync(this.ForCompanyNumberToObu, gtfsFile);
                    // The message says "Accepted" and the monitor line says "accepted", which sets
                    // this call apart from the finished import reported by Import2Async.
                    res.Message = "Accepted for company=" + this.ForCompanyNumberToObu.ToString() + " File=" + zipPath;

                    var warn = "";
                    // Warnings returned at acceptance are raised as Warning events exactly as in
                    // Import2Async.
                    if (res?.Warnings != null && res.Warnings.Count > 0)
                    {
                        warn = " with warnings.";
                        foreach (var warning in res.Warnings)
                        {
                            ShowProgressImport(GtfsExporterLogLevel.Warning, 21, "Import", warning, DateTime.Now.ToString("HH:mm:ss"));
                        }
                    }

                    this.exporter?.MonitorInfo("RunImport", "Import async accepted for company=" + this.ForCompanyNumberToObu.ToString() + " File=" + zipPath + warn);
                    return (true, res);
                }
                catch (System.Threading.Tasks.TaskCanceledException e)
                {
                    // Same timeout and cancellation handling as the other imports, with monitor
                    // text prefixed "Import(async)".
                    var localizedMessage = e.InnerException is TimeoutException
                                         ? $"The HTTP request timed out ({httpClient.Timeout.TotalSeconds} s)." +
                                           $"The import will be completed in the background."
                                         : $"Import was canceled.";
                    this.exporter?.MonitorError("RunImport", "Import(async) failed (timeout): " + e.ToString());
                    res.Message = localizedMessage;
                    return (false, res);
                }
                catch (ApiException<ErrorResponseExtended> ex)
                {
                    // Same status mapping as in ImportAsync, with the failure text prefixed
                    // "Import(async) failed: ".
                    string detail = "";
                    string errors = ex.Result?.Message + " " + (ex.Result?.Errors != null ? string.Join("; ", ex.Result.Errors.Select(e => e.Message)) : "");
                    if (ex.StatusCode == 400)
                    {
                        detail = $"Bad Request. StatusCode: {ex.StatusCode}, Detail: {errors}.";
                    }
                    else if (ex.StatusCode == 500)
                    {
                        detail = $"Internal Server Error. StatusCode: {ex.StatusCode}, Detail: {errors}.";
                    }
                    else
                    {
                        detail = "Error StatusCode: " + ex.StatusCode + System.Environment.NewLine + errors;
                    }
                    this.exporter?.MonitorError("RunImport", "Import(async) failed: " + detail);
                    res.Message = "Import(async) failed: " + detail;
                    return (false, res);
                }
                catch (Exception ex)
                {
                    ShowProgressImport(GtfsExporterLogLevel.Error, 22, "Import", "Error occured:" + ex.ToString(), DateTime.Now.ToString("HH:mm:ss"));
                    this.exporter?.MonitorError("RunImport", "Import(async) failed: " + ex.ToString());
                    res.Message = "Import(async) failed: " + ex.ToString();
                    return (false, res);
                }
            }
            catch (Exception ex)
            {
                this.exporter?.MonitorError("RunImport", "StartImportAsync error: " + ex.ToString());
                res.Message = "StartImportAsync error:" + ex.ToString();
                return (false, res);
            }
        }
    }
}
