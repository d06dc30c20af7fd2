/*
 * Builds GTFS shape point rows for every trip of each given line by walking the trip's stops in
 * order. It emits one point per counted stop, taken from that stop's platform coordinates. Between
 * two counted stops it also inserts the geometry points stored on the NEIGHBOURHOOD map view for
 * the matching stop-to-stop distance record. Distances and sequence numbers carry over within one
 * trip and restart for the next trip. The out set collects the shape IDs that received map
 * geometry.
 */
using System.Linq;
using SOLNOZO.Export.Gtfs.St.Helpers;
using TDConfigLib;
using TDGeoDataLib;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    internal static class Shapes
    {
        /// <summary>
        /// Returns the rows keyed by shape_id "LineNumber_TripNumber". existingShapes holds only
        /// IDs whose trip got at least one non-empty map segment, so trips drawn from stop points
        /// alone are absent from it.
        /// </summary>
        public static List<dynamic> Get(List<Line> lines, out HashSet<string> existingShapes)
        {
            List<dynamic> gtfsShapes = new List<dynamic>();
            existingShapes = new HashSet<string>();

            //Get MapViewType neighbourhood
            MapView mapNeighbourhood = MapView.xGetAll(new DataConnector(TMTRoot.Instance.DC.Connection)).FirstOrDefault(x => x.MapType == MapViewType.NEIGHBOURHOOD);
            // Without a NEIGHBOURHOOD map view no shapes are produced at all, and existingShapes
            // stays empty.
            if (mapNeighbourhood == null)
            {
                return gtfsShapes;
            }
            // xFastGet is called on the found view with its own ID before its MapStopSegments and
            // BusStopSegments are read inside the loops.
            mapNeighbourhood.xFastGet(mapNeighbourhood.MapViewID);

            #region "Shapes generaion"
            foreach (var line in lines)
            {
                foreach (var lr in line.LineRouteCol)
                {
                    foreach (var trip in lr.Trips)
                    {
                        // Per-trip state: the previous counted stop, the running shape_pt_sequence
                        // and the cumulative kilometres, all reset so each trip's shape starts at
                        // distance 0.
                        TripStop currentTripStop = null;
                        int stopIndex = 0;
                        double currentDistanceKilometers = 0d;

                        foreach (TripStop tripStop in trip.TripStopCol)
                        {
                            // Stops with Prejazd 0 always count; those with Prejazd 1 count only
                            // when the RealKMThroughPassingStops setting is on; any other value is
                            // skipped entirely.
                            if (tripStop.Prejazd == 0 || (tripStop.Prejazd == 1 && TMTRoot.Instance.Settings.RealKMThroughPassingStops))
                            {
                                // The platform is looked up by the stop's Nastupisko; when none is
                                // found the point is written as 0.000000, 0.000000.
                                StopPlatform stopPlatform = tripStop.Stop.StopPlatformCol.Get((short)tripStop.Nastupisko);

                                // The first counted stop therefore gets sequence 1.
                                stopIndex++;

                                if (currentTripStop != null)
                                {
                                    // The distance before the segment is kept so the stop's own
                                    // distance is that value plus the real stop-to-stop distance.
                                    // For example, 1.2 plus 0.7 gives 1.9, whatever the map points
                                    // added in between.
                                    double segmentStartKilometers = currentDistanceKilometers;
                                    BusstopDistance dst = TMTRoot.Instance.BusstopDistanceCol.Get(currentTripStop.ZastavkaID, tripStop.ZastavkaID, (short)currentTripStop.Nastupisko, (short)tripStop.Nastupisko);
                                    // Segment geometry needs both a distance record for this
                                    // platform pair and a stored map view ID above zero.
                                    if (dst != null && mapNeighbourhood.MapViewID>0)
                                    {
                                        // Keeps the map segments linked to this distance record;
                                        // one record can match several segments, and each is
                                        // emitted in the order returned.
                                        var mapBusstopSegments = mapNeighbourhood.MapStopSegments.Join(mapNeighbourhood.BusStopSegments,
                                            mss => mss.MapStopSegmentID,
                                            bss => bss.MapStopSegmentID,
                                            (mss, bss) => new { mss, bss }).Where(a => a.bss.BusstopDistanceID == dst.ID).Select(a => new { a.mss, a.bss });

                                        foreach(var mbss in mapBusstopSegments)
                                        {
                                            var pointList = mbss.mss.SpecificPoints.ToList();
                                            if(pointList.Count > 0)
                                            {
                                                //Add to shapes
                                                if (!existingShapes.Contains(line.LineNumber.ToString() + "_" + trip.TripNumber.ToString()))
                                                {
                                                    existingShapes.Add(line.LineNumber.ToString() + "_" + trip.TripNumber.ToString());
                                                }
                                                //Reverse
                                                if (mbss.bss.ReverseOrientation) { pointList.Reverse(); }
                                                foreach (var point in pointList)
                                                {
                                                    // Each map point adds its own Distance. Its poradie
                                                    // is the previous stop's, marking it as lying after
                                                    // that stop.
                                                    currentDistanceKilometers = currentDistanceKilometers + point.Distance;

                                                    gtfsShapes.Add(new
                                                    {
                                                        shape_id = line.LineNumber.ToString() + "_" + trip.TripNumber.ToString(),
                                                        shape_pt_lat = point.Lat.ToString("N6").Replace(',', '.'),  // Latitude
                                                        shape_pt_lon = point.Lng.ToString("N6").Replace(',', '.'),  // Longitude
                                                        shape_pt_sequence = stopIndex,
                                                        shape_dist_traveled = currentDistanceKilometers,  //kilometres -->Not using different resolution
                                                        poradie = currentTripStop.Poradie
                                                    });
                                                    // Sequence keeps rising through the points. With
                                                    // stopIndex 2 and three points, they get 2, 3 and 4,
                                                    // and the stop itself then gets 5.
                                                    stopIndex++;
                                                }
                                            }
                                        }
                                    }

                                    //Plus real KM
                                    currentDistanceKilometers = segmentStartKilometers + TDMath.GetRealDistance(tripStop, currentTripStop);

                                    //Add to shapes
                                    gtfsShapes.Add(new
                                    {
                                        shape_id = line.LineNumber.ToString() + "_" + trip.TripNumber.ToString(),
                                        shape_pt_lat = stopPlatform == null ? "0.000000" : stopPlatform.SuradnicaY.ToString("N6").Replace(',', '.'),  // Latitude
                                        shape_pt_lon = stopPlatform == null ? "0.000000" : stopPlatform.SuradnicaX.ToString("N6").Replace(',', '.'),  // Longitude
                                        shape_pt_sequence = stopIndex,
                                        shape_dist_traveled = currentDistanceKilometers,  //kilometres -->Not using different resolution
                                        poradie = tripStop.Poradie
                                    });
                                }
                                else
                                {
                                    //Add to shapes
                                    gtfsShapes.Add(new
                                    {
                                        shape_id = line.LineNumber.ToString() + "_" + trip.TripNumber.ToString(),
                                        shape_pt_lat = stopPlatform == null ? "0.000000" : stopPlatform.SuradnicaY.ToString("N6").Replace(',', '.'),  // Latitude
                                        shape_pt_lon = stopPlatform == null ? "0.000000" : stopPlatform.SuradnicaX.ToString("N6").Replace(',', '.'),  // Longitude
                                        shape_pt_sequence = stopIndex,
                                        shape_dist_traveled = currentDistanceKilometers,  //kilometres -->Not using different resolution
                                        poradie = tripStop.Poradie
                                    });
                                }
                                // Only counted stops become the previous stop, so skipped
                                // pass-through stops never start a segment.
                                currentTripStop = tripStop;
                            }
                        }
                    }
                }
            }
            #endregion

            return gtfsShapes;
        }
    }
}
