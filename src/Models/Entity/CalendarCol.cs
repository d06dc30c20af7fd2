/*
 * Builds one Calendar per GTFS service_id for the given lines and exposes their dates as a flat
 * calendar_dates list. Read walks each line's versions from LineVersions, then their routes and
 * trips, and keys each trip's Calendar by the id from LineVersions.GetTripId. Read must run before
 * Get or enumeration can return anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    /// <summary>
    /// Calendar collection
    /// </summary>
    public class CalendarCol : IEnumerable<Calendar>
    {
        /// <summary>
        /// Keyed by service_id; the first trip seen for an id owns its Calendar.
        /// </summary>
        private Dictionary<string, Calendar> _calCol;

        public CalendarCol()
        {
            _calCol = new();
        }

        /// <summary>
        /// Read calendars
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public void Read(List<Line> lines, DateTime from, DateTime to)
        {
            // Label of the trip being processed, used only to name it in the wrapped exception.
            string errorTrip = "";

            try
            {
                // Clearing makes each Read replace earlier results instead of adding to them.
                _calCol.Clear();
                foreach (Line l in lines)
                {
                   var lineVersions = LineVersions.GetVersions(l, from, to);
                   // With two or more versions, ids get a validity suffix so the same trip number
                   // in different versions stays distinct.
                   bool multiVersions = lineVersions.Count> 1;
                    foreach (var version in lineVersions)
                    {
                        // The export window is the intersection of the version's validity with
                        // from..to, so dates are produced only inside both.
                        var exportFrom = version.PlatnostOd > from ? version.PlatnostOd : from;
                        var exportTo = version.PlatnostDo < to ? version.PlatnostDo : to;
                        foreach (LineRoute lr in version.LineRouteCol)
                        {
                            foreach (Trip r in lr.Trips)
                            {
                                errorTrip = $"{version.LineNumberText}_{lr.RouteDirection}_{r.TripNumber}";
                                string serviceId = LineVersions.GetTripId(version, r.TripNumber, multiVersions);

                                // A repeated service id, such as the same trip number on two
                                // routes of one version, keeps the first Calendar and skips the
                                // rest.
                                if (!_calCol.ContainsKey(serviceId))
                                {
                                    // The constructor fills the exception dates at once from the
                                    // trip's valid days in the window.
                                    Calendar c = new(new List<Trip>() { r }, serviceId, exportFrom, exportTo);
                                    _calCol.Add(c.service_id, c);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in calendar reading for line_direction_trip:{errorTrip}.", ex);
            }
        }

        /// <summary>
        /// Get calendars
        /// </summary>
        /// <returns></returns>
        public List<Calendar_dates> Get()
        {
            List<Calendar_dates> lstCal = new();
            foreach (Calendar c in _calCol.Values)
            {
                foreach (Calendar_dates cd in c.ExceptionDates)
                {
                    lstCal.Add(cd);
                }
            }
            return lstCal;
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public Calendar Get(string serviceId)
        {
            if (_calCol.TryGetValue(serviceId, out Calendar? value))
            {
                return value;
            }
            // A missing id returns null instead of throwing.
            return null;
        }

        #region "Enumarator methods"
        public IEnumerator<Calendar> GetEnumerator()
        {
            return _calCol.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _calCol.Values.GetEnumerator();
        }
        #endregion
    }
}
