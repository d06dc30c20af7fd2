/*
 * Emits GTFS stops rows for every distinct stop used by a line stop in any version within the date
 * window, ordered by StopID. Each stop gets one row, placed at the average of its valid platform
 * coordinates. Each of its platforms then gets a row whose parent_station is that stop. Alongside,
 * the out list collects zone rows: one for the stop's own zone and one for each zone of each
 * platform, each with a network id. Warnings go through the optional callback.
 */
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using SOLNOZO.Export.Gtfs.St.Helpers;
using TDBaseEnumLib;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    internal static class Stops
    {
        public static List<object> Get(List<Line> lines, DateTime from, DateTime to, IDSCol networkCol, out List<object> listStopPlatfZones, Action<GtfsExporterLogLevel, int, string, string, string> callback)
        {
            // A List is used with Contains, so duplicates are removed by Stop equality using a
            // linear search.
            var stops = new List<Stop>();
            listStopPlatfZones = new List<object>();

            foreach (var line in lines)
            {
                foreach (var l in LineVersions.GetVersions(line, from, to))
                {
                    foreach (var lr in l.LineRouteCol)
                    {
                        foreach (var ls in lr.LineStopCol)
                        {
                            if (!stops.Contains(ls.Stop))
                            {
                                stops.Add(ls.Stop);
                            }
                        }
                    }
                }
            }

            // Sorting by StopID makes the output order independent of line and route order.
            stops = stops.OrderBy(o => o.StopID).ToList();

            var stopsExp = new List<object>();
            foreach (var stop in stops)
            {
                // Only platforms with a longitude in [-180, 180] and a latitude in [-90, 90], and
                // not exactly at 0,0, count toward the stop position.
                var platforms = stop.StopPlatformCol.Where(p => p.SuradnicaX >= -180 && p.SuradnicaX <= 180 &&
                                             p.SuradnicaY >= -90 && p.SuradnicaY <= 90 &&
                                             !(p.SuradnicaY == 0 && p.SuradnicaX == 0)).ToList();

                // A stop with no valid platforms is written at 0,0.
                var lat = 0.0;
                var lon = 0.0;
                if (platforms.Count > 0)
                {
                    // For example, valid platforms at latitudes 48.1 and 48.3 place the stop at
                    // 48.2.
                    lat = platforms.Average(p => p.SuradnicaY);
                    lon = platforms.Average(p => p.SuradnicaX);
                }

                // Messages are logged at Info level with code 3 under "Stops", together with the
                // current time of day.
                if (lon > 180 || lon < -180)
                {
                    callback?.Invoke(GtfsExporterLogLevel.Info, 3, "Stops", $"The longitude {lon} for stop: {stop.StopID}-{stop.Meno} is out of range.", DateTime.Now.ToString("HH:mm:ss"));
                }

                if (lat > 90 || lat < -90)
                {
                    callback?.Invoke(GtfsExporterLogLevel.Info, 3, "Stops", $"The latitude {lat} for stop: {stop.StopID}-{stop.Meno} is out of range.", DateTime.Now.ToString("HH:mm:ss"));
                }

                stopsExp.Add(new
                {
                    stop_id = stop.StopID.ToString(),
                    stop_code = stop.Skratka.Trim(),
                    stop_name = stop.Meno,
                    stop_lat = lat.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    stop_lon = lon.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    zone_id = "",
                    parent_station = "",
                    location_type = stop.ZnackyZastavka.Any(z => z.ZnackaNaZastavkuID == 21) ? (int)GtfsEntityLocationType.StopArea : (int)GtfsEntityLocationType.Stop,
                });

                // The zone is matched by its Cislo number against stop.Zona. When nothing matches,
                // the default pair gives a null Value.
                var zone = TDTimeTableLib.TMTRoot.Instance.ZonyCol.FirstOrDefault(x => x.Value.Cislo == stop.Zona).Value;

                // A stop-level zone row is written only when the stop has a non-zero zone that
                // also exists in ZonyCol.
                if (stop.Zona != 0 && zone != null)
                {
                    listStopPlatfZones.Add(new
                    {
                        area_id = stop.Zona,
                        stop_id = stop.StopID.ToString(),
                        network_id = zone != null ? (networkCol.FirstOrDefault(z => z.Key == zone.IDS).Value?.NetworkID ?? 0) % 1000 : 0,
                    });
                }


                // Every platform gets a row, including those left out of the average, and its raw
                // coordinates are written as they are.
                foreach (var platform in stop.StopPlatformCol)
                {
                    stopsExp.Add(new
                    {
                        stop_id = stop.StopID + "_" + platform.Nastupiste,
                        platform_code = platform.Nastupiste,
                        stop_name = Double.TryParse(platform.Nazov, out double result) ? result.ToString(System.Globalization.CultureInfo.InvariantCulture) : platform.Nazov,
                        stop_lat = platform.SuradnicaY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        stop_lon = platform.SuradnicaX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        parent_station = stop.StopID.ToString(),
                        platform_stop_id = stop.StopID,
                        location_type = stop.ZnackyZastavka.Any(z => z.ZnackaNaZastavkuID == 21) ? (int)GtfsEntityLocationType.StopArea : (int)GtfsEntityLocationType.Stop
                    });

                    if (platform.StopPlatformZoneCol != null)
                    {
                        foreach (var platfZone in platform.StopPlatformZoneCol)
                        {
                            // Platform zones are found by dictionary key ZonaID rather than by
                            // Cislo, and their area_id comes from GetZoneNumber.
                            var plZone = TDTimeTableLib.TMTRoot.Instance.ZonyCol.FirstOrDefault(x => x.Key == platfZone.ZonaID).Value;

                            if (plZone != null)
                            {
                                listStopPlatfZones.Add(new
                                {
                                    area_id = platfZone.GetZoneNumber(),
                                    stop_id = stop.StopID + "_" + platform.Nastupiste,
                                    network_id = (networkCol.FirstOrDefault(z => z.Key == plZone.IDS).Value?.NetworkID ?? 0) % 1000,
                                });
                            }
                        }
                    }
                }
            }

            return stopsExp;
        }
    }
}
