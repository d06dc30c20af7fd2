/*
 * Builds GTFS stop_times rows, as anonymous objects, for the trips whose ids are in the exported
 * set. It walks lines, then versions in the date window, then routes, trips and trip stops. It
 * builds trip ids exactly as the trips export does, so that every row joins to a trip row. Within
 * each trip it keeps running tariff and real distances, measured from the last stop that is
 * eligible as a reference. The exportedTripIds set must be built first, and with the same date
 * window.
 */
using System.Globalization;
using SOLNOZO.Export.Gtfs.St.Helpers;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    public static class Stop_times
    {
        public static List<object> GetStop_times(List<Line> lines, HashSet<string> exportedTripIds, DateTime from, DateTime to)
        {
            var stopTimes = new List<object>();

            foreach (var line in lines)
            {
                var versions = LineVersions.GetVersions(line, from, to);
                // This flag changes the trip id format, so it must be derived the same way as in
                // Trips and Trip_notes, or the ids will not match.
                var multipleVersions = versions.Count > 1;

                foreach (var l in versions)
                {
                    foreach (var lr in l.LineRouteCol)
                    {
                        foreach (var t in lr.Trips)
                        {
                            string tripId = LineVersions.GetTripId(l, t.TripNumber, multipleVersions);
                            // Trips filtered out by carrier in Trips.GetExportedTripIds get no
                            // stop times, which keeps the stop_times rows in line with the trips
                            // rows.
                            if (!exportedTripIds.Contains(tripId))
                            {
                                continue;
                            }

                            // The per-trip state is reset here. The first emitted stop is measured
                            // against a null previous stop, and both totals start at zero.
                            TripStop prevTpStop = null;
                            double tarifDistance = 0;
                            double realDistance = 0;

                            foreach (var tp in t.TripStopCol)
                            {
                                // A stop counts as on request if its line stop carries sign 3 or
                                // the trip stop carries sign 103. This only matters for Zastavka
                                // rows.
                                bool isStopOnRequest = tp.LineStop.SignList.Exists(s => s.ZnackaNaZastavkuID == 3) || tp.TripStopSignCol.Exists(s => s.SignID == 103);

                                // Trip stops of kind Pasmo or LetiaciPrechod get no row, add no
                                // distance and never become the reference stop.
                                if (tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.Pasmo || tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.LetiaciPrechod)
                                {
                                    continue;
                                }
                                
                                // Both totals are cumulative, so each row carries the distance
                                // from the start of the trip.
                                tarifDistance += TDMath.GetTariffDistance(tp, prevTpStop);
                                realDistance += TDMath.GetRealDistance(tp, prevTpStop);

                                stopTimes.Add(new
                                {
                                    trip_id = tripId,
                                    arrival_time = $"{tp.Prichod / 60}:{tp.Prichod % 60:D2}:00",
                                    departure_time = $"{tp.Odchod / 60}:{tp.Odchod % 60:D2}:00",
                                    stop_id = (tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.Zastavka) ? tp.Stop.StopID + "_" + tp.Nastupisko : tp.Stop.StopID.ToString(),
                                    stop_sequence = tp.LineStop.Poradie,
                                    pickup_type = (tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.Zastavka) ? (isStopOnRequest ? (int)GtfsPickupType.InformationCoordinationBookingShouldBeMade : (int)GtfsPickupType.RegularlyScheduled) : (int)GtfsPickupType.None,
                                    drop_off_type = ((tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.Zastavka) ? (isStopOnRequest ? (int)GtfsDropOfType.InformationCoordinationBookingShouldBeMade : (int)GtfsDropOfType.RegularlyScheduled) : (int)GtfsDropOfType.None),
                                    stop_headsign = "",
                                    tarif_distance = tarifDistance,
                                    shape_dist_traveled = Math.Round(realDistance, 1),
                                    track_coefficient = Math.Round(t.KoefTrasy, 3).ToString("F3", CultureInfo.CreateSpecificCulture("en-US")).Replace(',', '.'),
                                    airline_flag = 1
                                });

                                // The reference stop moves only to Zastavka or RegulovanyUsek
                                // stops. It also skips virtual stops when the
                                // DontAddTarifKmOfVirtualStops setting is on, so the next stop's
                                // distance is measured from the last eligible stop.
                                if (!(TMTRoot.Instance.Settings.DontAddTarifKmOfVirtualStops && tp.Stop.StopType == Stop.StopTypeEnum.VirtualStop))
                                {
                                    if (tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.Zastavka || tp.Prejazd == (int)TDTimeTableLib.PosunPrichodovODidE.RegulovanyUsek)
                                    {
                                        prevTpStop = tp;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return stopTimes;
        }
    }
}
