using System;
using System.Collections.Generic;
using System.Linq;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    /// <summary>
    /// Builds transfer records from every trip transfer, keeping only those where at least one of
    /// the two lines is in the exported line list.
    /// </summary>
    internal static class Guaranteed_transfers
    {
        /// <summary>
        /// Guaranteed transfer records from TripTransfer table
        /// </summary>
        /// <param name="lines">Line list from and to to export</param>
        /// <param name="exportedTripIds">Already exported spojIds into routes</param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static List<dynamic> Get(List<Line> lines, HashSet<string> exportedTripIds, DateTime from, DateTime to, List<string> skippedTransfers)
        {
            List<dynamic> lstRecords = new List<dynamic>();
            foreach (TripTransfer tt in TMTRoot.Instance.TripTransferCol)
            {
                // Stays 1 when the source line is exported and becomes 2 when only the target line
                // is. It fills both transfer_type and sviatky.
                int type = 1;
                //tripIdFrom a tripIdTo is previous or next line source line or already exported
                Line lineFrom = lines.FirstOrDefault(x => x.LineNumberText == tt.LineNumberText);
                if (lineFrom == null) { type = 2; }
                Line lineTo = lines.FirstOrDefault(x => x.LineNumberText == tt.LineNumberTextTo);
                // Neither line is exported, so the transfer is only logged. The "=>" marker tells
                // this skip apart from the "->" and "-->" skips below.
                if (lineFrom == null && lineTo == null)
                {
                    skippedTransfers.Add($"{tt.LineNumberText}/{tt.TripNumber} => {tt.LineNumberTextTo}/{tt.TripNumberTo}");
                    continue;
                }
                if (lineFrom == null)
                {
                    // The flag is derived the same way as in Routes, so the versioned trip id
                    // built here follows the same rule for the same line and date range.
                    var lineTo_versions = LineVersions.GetVersions(lineTo, from, to);
                    bool multiVersions = lineTo_versions.Count > 1;
                    foreach (var version in lineTo_versions)
                    {
                        string tripIdTo = LineVersions.GetTripId(version, tt.TripNumberTo, multiVersions);

                        //check tripIdTo
                        if (!exportedTripIds.Contains(tripIdTo))
                        {
                            skippedTransfers.Add($"{tt.LineNumberText}/{tt.TripNumber} -> {tt.LineNumberTextTo}/{tt.TripNumberTo}");
                            continue;
                        }

                        // The exported trip always goes into the to_* fields, while the other
                        // side's raw trip, stop and line values go into the from_* fields.
                        lstRecords.Add(new {
                            to_trip_id = tripIdTo,                  //GTFS: Matches trip_id in trips.txt denoting the destination trip of this transfer
                            to_stop_id = tt.LineOrderTo,            //GTFS: Matches stop_id in stops.txt denoting the destination stop of this transfer.
                            from_route_id = tt.LineNumberText,      //GTFS: Matches route_id in routes.txt
                            from_trip_id = tt.TripNumber,           //GTFS: Matches trip_id in trips.txt denoting the origin trip of this transfer.
                            from_stop_id = tt.ZastavkaID,           //GTFS: Matches stop_id in stops.txt denoting the origin stop of this transfer.
                            max_wait_time = tt.MaxWaitTime,
                            transfer_type = type,                   //GTFS: Type of transfer
                            // (0 = Recommended transfer point, 1 = Timed transfer point, 
                            //  2 = Transfer, 3 = Type Transfers
                            min_transfer_time_sec = 0, //- table trip transfer has not min time
                            sviatky = type,
                            note = tt.ExplanatoryNote 
                        });
                    }
                    // This skips the source-line branch, which would otherwise dereference the
                    // null lineFrom.
                    continue;
                }
                //start original with lineFrom
                var lineFrom_versions = LineVersions.GetVersions(lineFrom, from, to);
                {
                    bool multiVersions = lineFrom_versions.Count > 1;
                    foreach (var version in lineFrom_versions)
                    {
                        string tripIdFrom = LineVersions.GetTripId(version, tt.TripNumber, multiVersions);
                        //check tripIdFrom
                        if (!exportedTripIds.Contains(tripIdFrom))
                        {
                            skippedTransfers.Add($"{tt.LineNumberText}/{tt.TripNumber} --> {tt.LineNumberTextTo}/{tt.TripNumberTo}");
                            continue;
                        }

                        // This is the mirror of the branch above. The source trip gets the
                        // versioned id and the to_* fields, and the target side's values fill the
                        // from_* fields. The target trip id is not checked against the exported
                        // trips here.
                        lstRecords.Add(new {
                            to_trip_id = tripIdFrom,                //GTFS: Matches trip_id in trips.txt denoting the destination trip of this transfer
                            to_stop_id = tt.LineOrder,              //GTFS: Matches stop_id in stops.txt denoting the destination stop of this transfer.
                            from_route_id = lineTo == null ? tt.LineNumberTextTo : lineTo.LineNumberText.ToString(),      //GTFS: Matches route_id in routes.txt
                            from_trip_id = tt.TripNumberTo,         //GTFS: Matches trip_id in trips.txt denoting the origin trip of this transfer.
                            from_stop_id = tt.ZastavkaIDTo,         //GTFS: Matches stop_id in stops.txt denoting the origin stop of this transfer.
                            max_wait_time = tt.MaxWaitTime,
                            transfer_type = type,                   //GTFS: Type of transfer
                            // (0 = Recommended transfer point, 1 = Timed transfer point, 
                            //  2 = Transfer, 3 = Type Transfers
                            min_transfer_time_sec = 0, //- table trip transfer has not min time
                            sviatky = type,
                            note = tt.ExplanatoryNote
                        });
                    }
                }
            }

            return lstRecords;
        }
    }
}
