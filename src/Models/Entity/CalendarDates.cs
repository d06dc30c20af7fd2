using System;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    /// <summary>
    /// Calendar detail dates for specific validity
    /// </summary>
    public class Calendar_dates
    {
        /// <summary>
        /// Identifies a set of dates when service is available for one or more routes.
        /// </summary>
        /// <remarks>
        /// Primary key is a composite key on the first 3 fields: service_id, date, and exception_type
        /// Format: Text
        /// Required: Yes
        /// foreignkey: Calendar.service_id
        /// </remarks>
        public string service_id { get; set; }

        /// <summary>
        /// Date when service exception occurs
        /// </summary>
        /// <remarks>
        /// Primary key is a composite key on the first 3 fields: service_id, date, and exception_type
        /// If a date is specified in calendar_dates.txt it takes precedence over any specification of that date in calendar.txt.
        /// Format: Date YYYYMMDD
        /// Required: Yes
        /// </remarks>
        public DateTime date { get; set; }

        /// <summary>
        /// Indicates whether service is available on the date specified in the date field.
        /// </summary>
        /// <remarks>
        /// Service has been added for the specified date.
        /// Primary key is a composite key on the first 3 fields: service_id, date, and exception_type
        /// Format: Enum
        /// Required: Yes
        /// Enum
        ///     1	Service has been added for the specified date.
        ///     2	Service has been removed for the specified date.
        /// </remarks>
        public int exception_type { get; set; }
    }
}
