using System;
using System.Collections.Generic;
using System.Linq;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    /// <summary>
    /// Calendar.txt for GTFS export
    /// </summary>
    public class Calendar
    {
        #region "Fields"
        private List<Trip> _trips;
        private DateTime _start_date;
        #endregion

        #region "Props"

        /// <summary>
        /// Identifies a set of dates  that can be added for a service in the file calendar_dates.txt.
        /// </summary>
        /// <remarks>
        /// - Format: String
        /// - Required: Yes
        /// </remarks>
        public string service_id { get; set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
        public byte monday { get; set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
       public  byte tuesday{ get; set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
       public  byte wednesday{ get; set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
       public  byte thursday{ get; set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
       public  byte friday{ get;set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
       public  byte saturday { get; set; }

        /// <summary>
        /// Day of week
        /// </summary>
        /// <remarks>
        /// 0 - service not available
        /// 1 - service available
        /// Format: Bool 0,1
        /// Required: Yes
        /// </remarks>
       public  byte sunday{ get; set; }

        /// <summary>
        /// Start service day for the service interval
        /// </summary>
        /// <remarks>
        /// The service_id is valid for service-days matching 
        /// any entry in .../calendar.txt or .../calendar_dates.txt with 
        /// exception_type = 1.
        /// Format: Date YYYYMMDD
        /// Required:	Yes
        /// </remarks>
        public DateTime start_date
        {
            get => _start_date;
            set
            {
                _start_date = value;
                if (end_date == DateTime.MinValue)
                {
                    end_date = value;
                }
            }
        }

        /// <summary>
        /// End service day for the service interval
        /// </summary>
        public DateTime end_date { get; set; }

        public Calendar_datesCol ExceptionDates { get; set; }

        #endregion

        /// <summary>
        /// Calendar for GTFS calendar.txt and calendar_dates.txt
        /// </summary>
        /// <param name="trips"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        public Calendar(List<Trip> trips, DateTime startDate, DateTime endDate)
            :this(trips, $"{trips.First().Owner.Owner.LineNumber}_{trips.First().TripNumber}", startDate, endDate)
        {
        }

        /// <summary>
        /// Calendar for GTFS calendar.txt and calendar_dates.txt
        /// </summary>
        /// <param name="trips"></param>
        /// <param name="serviceId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        public Calendar(List<Trip> trips, string serviceId, DateTime startDate, DateTime endDate)
        {
            _trips = trips;
            service_id = serviceId;
            start_date = startDate;
            end_date = endDate;
            ExceptionDates = new Calendar_datesCol(this);
            ExceptionDates.Read(_trips);
        }
    }
}
