/*
 * Holds the XML-serialized auto-update settings: whether checks are enabled, the interval in days,
 * and the next check time. Changing Interval moves NextCheckTime forward from the current moment.
 * NextCheckTime travels through a UTC string attribute and is kept in local time.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

using TELTANOR.ExchangeConnector.BusinessLogic.Properties;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class AutoUpdateSection
	{
		[XmlAttribute("enabled")]
		public bool Enabled { get; set; } = true;
		[XmlAttribute("interval")]
		public int Interval
		{
			get { return interval; }
			set
			{
				// Setting the current value again keeps the schedule. From the default 7, setting
				// 14 moves NextCheckTime to now plus 14 days.
				if (interval != value)
				{
					interval = value;
					NextCheckTime = DateTime.Now.AddDays(interval); // Reset next check date
				}
			}
		}
		private int interval = 7;

		[XmlIgnore]
		public DateTime? NextCheckTime { get; set; }
		[XmlAttribute("nextCheckTime"), EditorBrowsable(EditorBrowsableState.Never)]
		public string NextCheckTimeSerializable
		{
			get
			{
				if (NextCheckTime.HasValue)
					return XmlConvert.ToString(NextCheckTime.Value, XmlDateTimeSerializationMode.Utc);
				// A null string leaves the nextCheckTime attribute out of the XML.
				return null;
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					// The stored string is read as UTC, then shifted to local time.
					DateTime dt = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
					NextCheckTime = dt.ToLocalTime();
				}
				else
					NextCheckTime = null;
			}
		}
	}
}
