/*
 * A list of DownloadHour entries with a lookup by weekday and hour, plus an Add overload that
 * builds the entry from its three values.
 */
using System;
using System.Collections.Generic;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class DownloadHourCollection : List<DownloadHour>
    {
        /// <summary>
        /// Linear search that returns the first matching entry, or null when there is none.
        /// Duplicates can be added, and only the first one is reachable here.
        /// </summary>
        public DownloadHour this[DayOfWeek dayOfWeek, int hourOfDay]
        {
            get
            {
                foreach (DownloadHour downloadHour in this)
                {
                    if (downloadHour.DayOfWeek == dayOfWeek && downloadHour.HourOfDay == hourOfDay)
                    {
                        return downloadHour;
                    }
                }

                return null;
            }
        }
        
        public void Add(DayOfWeek dayOfWeek, int hourOfDay, bool isDownloadHour)
        {
            DownloadHour downloadHour = new DownloadHour(dayOfWeek, hourOfDay, isDownloadHour);
            this.Add(downloadHour);
        }
    }
}
