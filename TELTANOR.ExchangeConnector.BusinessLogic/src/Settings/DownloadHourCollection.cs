/*
 * Stores download-hour settings in a concurrent dictionary keyed by day of week and hour of day,
 * so each day-hour pair appears at most once. Lookups by day and hour fall back to
 * DownloadHour.Empty when no entry is stored. The list-style members map positions onto the
 * dictionary's current key enumeration. No add path overwrites, so a second entry for a stored
 * pair is dropped.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;

	public class DownloadHourCollection : ICollection, IList<DownloadHour>
	{
		public DownloadHour this[DayOfWeek dayOfWeek, int hourOfDay]
		{
			get
			{
				DownloadHour downloadHour;
				// Tuple compares by value, so a freshly built key finds the stored entry, and an
				// unstored pair such as (Monday, 25) yields Empty instead of throwing.
				return downloadHours.TryGetValue(new Tuple<DayOfWeek, int>(dayOfWeek, hourOfDay), out downloadHour)
					? downloadHour
					: DownloadHour.Empty;
			}
		}

		/// <summary>
		/// Walks the keys on each call; an index outside 0..Count-1 throws from ElementAt.
		/// </summary>
		public DownloadHour this[int index] => downloadHours[downloadHours.Keys.ElementAt(index)];

		public bool Add(DayOfWeek dayOfWeek, int hourOfDay, bool isDownloadHour)
		{
			var downloadHour = new DownloadHour(dayOfWeek, hourOfDay, isDownloadHour);
			// Returns false and keeps the existing entry when the pair is already stored.
			return downloadHours.TryAdd(new Tuple<DayOfWeek, int>(dayOfWeek, hourOfDay), downloadHour);
		}

		internal void SetDefaultValues()
		{
			// 7 days × 24 hours gives 168 entries, and pairs already present keep their current
			// flag.
			for (var dayOfWeek = 0; dayOfWeek < 7; dayOfWeek++)
				for (var hourOfDay = 0; hourOfDay < 24; hourOfDay++)
				{
					// enable by default for now, but let the user configure downloads himself from now on
					var downloadHour = new DownloadHour((DayOfWeek)dayOfWeek, hourOfDay, true);
					Add(downloadHour);
				}
		}


		#region IList<DownloadHour> Members

		DownloadHour IList<DownloadHour>.this[int index]
		{
			get
			{
				return this[index];
			}

			set
			{
				throw new NotSupportedException();
			}
		}

		int IList<DownloadHour>.IndexOf(DownloadHour downloadHour)
		{
			// Matches on day and hour only, so an entry whose download flag differs still reports
			// its position.
			var key = new Tuple<DayOfWeek, int>(downloadHour.DayOfWeek, downloadHour.HourOfDay);
			var index = 0;
			foreach (var existingKey in downloadHours.Keys)
			{
				if (existingKey.Equals(key))
					return index;
				index++;
			}

			return -1;
		}

		void IList<DownloadHour>.Insert(int index, DownloadHour downloadHour)
		{
			var key = new Tuple<DayOfWeek, int>(downloadHour.DayOfWeek, downloadHour.HourOfDay);
			// The index is ignored: position follows the dictionary.
			downloadHours.TryAdd(key, downloadHour);
		}

		void IList<DownloadHour>.RemoveAt(int index)
		{
			var key = downloadHours.Keys.ElementAt(index);
			downloadHours.TryRemove(key, out var _);
		}

		#endregion


		#region ICollection<DownloadHour> Members

		bool ICollection<DownloadHour>.IsReadOnly => false;

		public void Add(DownloadHour downloadHour) => downloadHours.TryAdd(new Tuple<DayOfWeek, int>(downloadHour.DayOfWeek, downloadHour.HourOfDay), downloadHour);

		bool ICollection<DownloadHour>.Remove(DownloadHour downloadHour) => downloadHours.TryRemove(new Tuple<DayOfWeek, int>(downloadHour.DayOfWeek, downloadHour.HourOfDay), out var _);

		bool ICollection<DownloadHour>.Contains(DownloadHour downloadHour) => downloadHours.ContainsKey(new Tuple<DayOfWeek, int>(downloadHour.DayOfWeek, downloadHour.HourOfDay));

		public void CopyTo(DownloadHour[] array, int index) => downloadHours.Values.CopyTo(array, index);

		public int Count => downloadHours.Count;

		public object SyncRoot => ((ICollection)downloadHours).SyncRoot;

		public bool IsSynchronized => ((ICollection)downloadHours).IsSynchronized;

		/// <summary>
		/// Only a DownloadHour[] passes this cast.
		/// </summary>
		public void CopyTo(Array array, int index) => CopyTo((DownloadHour[])array, index);

		#endregion


		#region IEnumerable<DownloadHour> Members

		public IEnumerator<DownloadHour> GetEnumerator() => downloadHours.Values.GetEnumerator();

		public void Clear() => downloadHours.Clear();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion


		private readonly ConcurrentDictionary<Tuple<DayOfWeek, int>, DownloadHour> downloadHours = new ConcurrentDictionary<Tuple<DayOfWeek, int>, DownloadHour>();
	}
}
