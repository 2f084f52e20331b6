/*
 * A value type that marks whether one hour of one weekday is a download hour, stored as three XML
 * attributes. Equals, == and != all compare the same three fields. GetHashCode mixes those fields
 * too, so equal values get equal hashes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public struct DownloadHour
    {
        /// <summary>
        /// The default value: Sunday, hour 0, not a download hour.
        /// </summary>
        public static readonly DownloadHour Empty = new DownloadHour();

        private DayOfWeek dayOfWeek;
        private int hourOfDay;
        private bool isDownloadHour;

        public DownloadHour(DayOfWeek dayOfWeek, int hourOfDay, bool isDownloadHour)
            : this()
        {
            DayOfWeek = dayOfWeek;
            HourOfDay = hourOfDay;
            IsDownloadHour = isDownloadHour;
        }

        [XmlAttribute("dayOfWeek")]
        public DayOfWeek DayOfWeek { get { return dayOfWeek; } [EditorBrowsable(EditorBrowsableState.Never)] set { dayOfWeek = value; } }

        [XmlAttribute("hourOfDay")]
        public int HourOfDay { get { return hourOfDay; } [EditorBrowsable(EditorBrowsableState.Never)] set { hourOfDay = value; } }

        [XmlAttribute("isDownloadHour")]
        public bool IsDownloadHour { get { return isDownloadHour; } [EditorBrowsable(EditorBrowsableState.Never)] set { isDownloadHour = value; } }

        public bool Equals(DownloadHour other)
        {
            return DayOfWeek == other.DayOfWeek
                && HourOfDay == other.HourOfDay
                && IsDownloadHour == other.IsDownloadHour;
        }

        public static bool operator ==(DownloadHour d1, DownloadHour d2)
        {
            return d1.DayOfWeek == d2.DayOfWeek
                && d1.HourOfDay == d2.HourOfDay
                && d1.IsDownloadHour == d2.IsDownloadHour;
        }

        public static bool operator !=(DownloadHour d1, DownloadHour d2)
        {
            return d1.DayOfWeek != d2.DayOfWeek
                || d1.HourOfDay != d2.HourOfDay
                || d1.IsDownloadHour != d2.IsDownloadHour;
        }

        public override bool Equals(object obj)
        {
            // A boxed DownloadHour is unboxed and compared field by field. Any other type goes to
            // ValueType.Equals, which returns false for null or a different type.
            if (obj is DownloadHour)
                return (DownloadHour)obj == this;
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap instead of throwing on overflow.
            unchecked
            {
                // For Monday (1), hour 9, true: 1*397 ^ 9 = 388, then 388*397 = 154036, ^ 1 gives
                // 154037.
                int hashCode = (int)DayOfWeek;
                hashCode = (hashCode * 397) ^ HourOfDay;
                hashCode = (hashCode * 397) ^ IsDownloadHour.GetHashCode();
                return hashCode;
            }
        }
    }
}
