using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    /// <summary>
    /// Calendar dates detail
    /// </summary>
    public class Calendar_datesCol : IEnumerable<Calendar_dates>
    {
        private List<Calendar_dates> _calDatesCol;

        /// <summary>
        /// Owner entity
        /// </summary>
        public Calendar Owner { get; set; }

        /// <summary>
        /// Calendar_datesCol
        /// </summary>
        public Calendar_datesCol(Calendar owner)
        {
            Owner = owner;
            _calDatesCol = new();
        }

        /// <summary>
        /// Read from Trips
        /// </summary>
        /// <param name="trips"></param>
        public void Read(List<TDTimeTableLib.Trip> trips)
        {
            //Sum all trip into calendar
            foreach (var t in trips)
            {
                //for all days of calendar
                for (DateTime day = Owner.start_date; day.Date <= Owner.end_date; day = day.AddDays(1))
                {
                    //exist validh
                    if (t.IsValid(day.Date))
                    {
                        //Is exsist exception_type 1
                        if (!_calDatesCol.Any(x => x.date == day.Date))
                        {
                            _calDatesCol.Add(new Calendar_dates() { service_id = Owner.service_id, date = day.Date, exception_type = 1 });
                        }
                    }
                }
            }
        }

        #region "Enumarator methods"
        public IEnumerator<Calendar_dates> GetEnumerator()
        {
            return _calDatesCol.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _calDatesCol.GetEnumerator();
        }
        #endregion
    }
}
