/*
 * Builds GTFS trips rows for trips whose carrier is linked to the given agency. It also computes
 * the set of trip ids that stop_times and trip notes use to filter themselves. Both methods share
 * the same carrier filter, version walk and id scheme, so a change to one must be mirrored in the
 * other. The shape and block columns are taken from the passed-in sets of exported shapes and
 * ongoing trip SIDs.
 */
using SOLNOZO.Export.Gtfs.St.Helpers;
using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    internal static class Trips
    {
        public static List<object> Get(List<Line> lines, int agencyId, HashSet<string> existingShapes, HashSet<int> ongoingTrips, DateTime from, DateTime to)
        {
            var trips = new List<object>();

            foreach (var line in lines)
            {
                var versions = LineVersions.GetVersions(line, from, to);
                var multipleVersions = versions.Count > 1;

                foreach (var l in versions)
                {
                    // Each version has one route id, shared by all of its trips.
                    var routeId = LineVersions.GetRouteId(l, multipleVersions);

                    foreach (var lr in l.LineRouteCol)
                    {
                        foreach (var t in lr.Trips)
                        {
                            if (!IsTripExported(t, agencyId))
                            {
                                continue;
                            }

                            string tripId = LineVersions.GetTripId(l, t.TripNumber, multipleVersions);

                            trips.Add(new
                            {
                                route_id = routeId,
                                trip_id = tripId,
                                service_id = tripId,
                                trip_headsign = TMTRoot.Instance.StopCol.GetStop(t.KoncZastID).Meno,
                                trip_short_name = t.TripNumber,
                                direction_id = t.Smer,
                                block_id = GetBlockId(t, ongoingTrips),
                                shape_id = existingShapes.Contains(l.LineNumber + "_" + t.TripNumber) ? l.LineNumber + "_" + t.TripNumber : "",
                                visual_schedule_code = 0,
                                wheel_chair_accessible = BikesAllowed(t)
                            });
                        }
                    }
                }
            }

            return trips;
        }

        /// <summary>
        /// This must use the same filter and id format as Get, because the returned set is what the
        /// other exports check trip ids against.
        /// </summary>
        public static HashSet<string> GetExportedTripIds(List<Line> lines, int agencyId, DateTime from, DateTime to)
        {
            var exportedTripIds = new HashSet<string>();

            foreach (var line in lines)
            {
                var versions = LineVersions.GetVersions(line, from, to);
                var multipleVersions = versions.Count > 1;

                foreach (var l in versions)
                {
                    foreach (var lr in l.LineRouteCol)
                    {
                        foreach (var t in lr.Trips)
                        {
                            if (!IsTripExported(t, agencyId))
                            {
                                continue;
                            }

                            exportedTripIds.Add(LineVersions.GetTripId(l, t.TripNumber, multipleVersions));
                        }
                    }
                }
            }

            return exportedTripIds;
        }

        private static bool IsTripExported(Trip trip, int agencyId)
        {
            // A trip is exported if any carrier has FirmaID equal to agencyId and the same
            // PrepravcaID as the trip.
            return TMTRoot.Instance.CarrierCol.FirstOrDefault(x => x.FirmaID == agencyId && x.PrepravcaID == trip.PrepravcaID) != null;
        }

        private static string GetBlockId(Trip trip, HashSet<int> ongoingTrips)
        {
            // A continuing trip SID takes precedence. For example, a trip with PokracujuciSpojSID
            // 11 gets "11". A trip with SID 11, no continuation and 11 present in ongoingTrips
            // also gets "11". Any other trip gets an empty block id.
            if (trip.PokracujuciSpojSID != 0)
            {
                return trip.PokracujuciSpojSID.ToString();
            }

            if (ongoingTrips.Contains(trip.TripSID))
            {
                return trip.TripSID.ToString();
            }

            return "";
        }

        private static int BikesAllowed(Trip trip)
        {
            // Any sign whose Symbol is "ś" yields PermitsBicycle, otherwise NoInformation. In trip
            // notes, the same symbol is translated to "O".
            if (trip.TripSignCol.Where(x => x.Sign.Symbol == "ś").Count() > 0)
            {
                return (int)GtfsWheelChairAccessibleEnum.PermitsBicycle;
            }
            return (int)GtfsWheelChairAccessibleEnum.NoInformation;
        }
    }
}
