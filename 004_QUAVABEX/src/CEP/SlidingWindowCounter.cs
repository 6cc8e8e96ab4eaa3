using System;
using System.Linq;

namespace QUAVABEX.CEP {
	/// <summary>
	/// Dieses Objekt dient dazu, für die Zeiteinheit die der Zeitdiff window ist, statistische Daten zu bestimmen.
	/// <para/>
	/// Mithilfe der Mehthode <see cref="ReceiveEvent(T)"/> kann der Counter angezeigt werden, dass ein weiteres Event die Sum erhöhen soll.
	/// <para/>
	/// Zum Auslesen der statistischen Daten sollte nur <see cref="Count"/> und <see cref="Avg"/> verwendet werden. Andere Properties können ihre Bedeutung ändern.
	/// </summary>
	/// <typeparam name="T">Der Typ der Events</typeparam>
	public class SlidingWindowCounter<T> {
		private readonly Func<T, DateTime> _utcGetter;
		private readonly TimeSpan _window;
		private readonly TimeSpan _resolution;
		private readonly ulong[] _sliceCounts;

		private ulong _sum;

		/// <summary>
		///     Diese Property speichert den Mittelwert über die Events im Zeitfenster.
		/// </summary>
		private double? _avg;

		/// <summary>
		///     Die Position des neusten Slices im Array
		/// </summary>
		private int _newestSlice;
		
		private DateTime _windowStartUtc;
		private DateTime _windowEndUtc;

		/// <summary>
		/// Ignores the event and stamps it with the receive time.
		/// </summary>
		public static Func<T, DateTime> DateTimeUtcNowGetter => (obj) => DateTime.UtcNow;

		public static Func<DateTime, DateTime> DateTimeUtcGetter => (dateTime) => dateTime.ToUniversalTime();

		/// <summary>
		/// Erzeugt einen neuen Counter (Ereigniszähler)
		/// </summary>
		/// <param name="utcGetter">Die Funktion, die aus T die DateTime extrahiert werden kann. Es kann auch immer DateTime.Now verwendet werden.</param>
		/// <param name="windowSize">Die Größe der Zeiteinheit über die Statistiken bestimmt werden sollen. Wenn z.B. jede Minute ein neues Ereigniss bei zappern oder anderen Sachen auftritt, sollte hier 1 Minute stehen. (größter ausgezeichneter Zeitraum) <para/>Die muss ein vielfaches von <paramref name="resolution"/> sein.</param>
		/// <param name="resolution">Wie fein aufgelöst münchte man die Events haben, auf die die Statistiken geprüft werden sollen. Wenn pro Minute nur eines auftstreten, dann macht es keinen Sinn, wenn die auflösung auf Millisek. ist. Die Atomare Einheit<para/>Zu beachten ist in jedem Fall, je kleiner dies gewählt wird, desto größer wird der Arbeitsspeicher beim Berechnen. <para/>Es ist günstig dies möglichst klein zu halten</param>
		public SlidingWindowCounter (Func<T, DateTime> utcGetter, TimeSpan windowSize, TimeSpan resolution) {
			if (windowSize.Ticks <= 0) throw new ArgumentException("Die Größe des Slidingwindows muss größer als 0 sein.", nameof(windowSize));
			if (resolution.Ticks <= 0) throw new ArgumentException("Die Auflösung (Größe eines Slices) des Slidingwindows muss größer als 0 sein.", nameof(resolution));
			// The window must divide into whole slices: 60 s with 1 s resolution gives 60 slices,
			// while 60 s with 7 s is rejected.
			if (windowSize.Ticks % resolution.Ticks != 0) throw new ArgumentException("windowSize muss ein vielfaches von resolution sein.", nameof(windowSize));
			this._utcGetter = utcGetter;
			this._window = windowSize;
			this._resolution = resolution;
			long numberOfElements = windowSize.Ticks / resolution.Ticks;
			_sliceCounts = new ulong[numberOfElements];

			_sum = 0;

			_avg = null;
			_newestSlice = 0;
			DateTime curDateTime = DateTime.UtcNow;
			// Window end is rounded up to the next resolution boundary; with resolution 10 ticks
			// at tick 1234 it becomes 1240.
			_windowEndUtc = curDateTime + TimeSpan.FromTicks(resolution.Ticks - (curDateTime.Ticks % resolution.Ticks));
			// The start lies exactly slice count times resolution before the end, e.g. 60 slices
			// of 10 ticks give end - 600.
			_windowStartUtc = _windowEndUtc - TimeSpan.FromTicks(_sliceCounts.Length * resolution.Ticks);
		}

		/// <summary>
		/// Wenn ein Ereigniss eintritt, sollte die Methode <see cref="SlidingWindowCounter{T}.ReceiveEvent(T)"/> mit dem Event/Den Daten, die zudem Ereigniss gehören aufgerufen werden.
		/// </summary>
		/// <param name="data"></param>
		public void ReceiveEvent (T data) {
			Increment (_utcGetter.Invoke (data));
		}

		private void Increment (DateTime utc) {
			// The window is advanced first so the event is placed against the current slices.
			UpdateData ();
			Index index = IndexFromTime (utc);
			// Events newer than the window end or at or before its start are dropped without
			// counting.
			if (index.afterWindow || index.aheadOfWindow)
				return;
			_sliceCounts[index.Idx]++;
			_sum++;
			ResetStatistics ();
		}

		private Index IndexFromTime (DateTime utc) {
			if (utc > _windowEndUtc) { return new Index (afterWindow: true, aheadOfWindow: false); }
			if (utc <= _windowStartUtc) { return new Index (afterWindow: false, aheadOfWindow: true); }

			// Hier ist _windowStart < utc <= _windowEnd
			DateTime slice_end = _windowEndUtc;
			DateTime slice_start = slice_end - _resolution;
			var relativeIndex = _newestSlice;

			// Steps back one slice at a time from the newest; it ends because utc lies inside the
			// window.
			while (!(slice_start < utc && utc <= slice_end)) {
				relativeIndex++;
				slice_end = slice_start;
				slice_start = slice_end - _resolution;
			}

			// Slices older than the newest sit at higher ring positions, wrapping modulo the slice
			// count.
			return new Index (relativeIndex % _sliceCounts.Length);
		}

		private void UpdateData () {
			DateTime utcNow = DateTime.UtcNow;
			var ticksDiff = utcNow.Ticks - _windowEndUtc.Ticks;

			// Keine Veränderungen notwending - keine zeit veregelt.
			if (ticksDiff <= 0) {
				return;
			}

			// Rounded up to whole slices; 25 ticks past the end with resolution 10 moves the
			// window by 3 slices (30 ticks).
			int slicesDiff = (int)Math.Ceiling(ticksDiff / (double)_resolution.Ticks);
			long ticksAdd = slicesDiff * _resolution.Ticks;

			_windowStartUtc = _windowStartUtc.AddTicks (ticksAdd);
			_windowEndUtc = _windowEndUtc.AddTicks (ticksAdd);

			// Clearing more slices than exist would only wipe the same slots again; after a long
			// pause every slice is cleared once.
			slicesDiff = Math.Min (slicesDiff, _sliceCounts.Length);

			ResetStatistics ();

			for (var k = 0; k < slicesDiff; k++) {
				// The newest position moves backwards through the ring; the slot it lands on held
				// the oldest slice and is reused as the newest.
				_newestSlice--;

				if (_newestSlice < 0)
					_newestSlice = _sliceCounts.Length - 1;

				// The sum is reduced by exactly what is cleared, so it always equals the total of
				// all slices.
				_sum -= _sliceCounts[_newestSlice];
				_sliceCounts[_newestSlice] = 0;
			}
		}

		private void ResetStatistics () {
			_avg = null;
		}

		/// <summary>
		/// Gibt die Anzahl der Ereignise, die im letzten Zeitfenster aufgetreten sind.
		/// </summary>
		public ulong Count {
			get {
				UpdateData ();
				return _sum;
			}
		}

		/// <summary>
		/// Gibt den Mittelwert der Ereignisse pro Slice im Zeitfenster zurück.
		/// </summary>
		public double Avg {
			get {
				UpdateData ();
				if (!_avg.HasValue)
					_avg = _sum / (double)_sliceCounts.Length;
				return _avg.Value;
			}
		}
	}

	readonly struct Index {
		public readonly int Idx;
		public readonly bool afterWindow;
		public readonly bool aheadOfWindow;

		public Index (int idx) {
			this.Idx = idx;
			afterWindow = false;
			aheadOfWindow = false;
		}

		public Index (bool afterWindow, bool aheadOfWindow) {
			Idx = -1;
			this.afterWindow = afterWindow;
			this.aheadOfWindow = aheadOfWindow;
		}
	}
}
