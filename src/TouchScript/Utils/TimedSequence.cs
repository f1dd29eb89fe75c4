using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript.Utils {
	/// <summary>
	/// A queue that adds a current time stamp when new singals are added;
	/// </summary>
	internal sealed class TimedSequence<T> {
		#region Private variables

		private List<T> points = new List<T>();
		private List<float> timestamps = new List<float>();

		#endregion

		#region Public methods

		public TimedSequence() {}
		
		/// <summary>
		/// Stores an element to the top by the current timestamp. 
		/// </summary>
		/// <param name="element">Element to store</param>
		public void Add(T element) {
			Add(element, Time.time);
		}

		/// <summary>
		/// Stores an element to the top by the specified timestamp.
		/// </summary>
		/// <param name="element">Element to store.</param>
		/// <param name="time">Timestamp in seconds.</param>
		public void Add(T element, float time) {
			points.Add(element);
			timestamps.Add(time);
		}

		/// <summary>
		/// Clears the sequence.
		/// </summary>
		public void Clear() {
			points.Clear();
			timestamps.Clear();
		}

		/// <summary>
		/// Finds the elements that go after the given timestamp.
		/// </summary>
		/// <returns>A list of elements.</returns>
		/// <param name="time">Timestamp</param>
		public IList<T> FindElementsLaterThan(float time) {
			var found = new List<T>();
			for (var i = points.Count - 1; i >= 0; i--) {
				if (timestamps[i] > time) found.Add(points[i]);
				else break;
			}
			found.Reverse();
			return found;
		}
		
		public IList<T> FindElementsLaterThan(float time, out float lastTime) {
			var found = new List<T>();
			var idx = points.Count - 1;
			for (; idx >= 0; idx--) {
				if (timestamps[idx] > time) found.Add(points[idx]);
				else break;
			}
			found.Reverse();

			if (idx < points.Count - 1) lastTime = timestamps[idx + 1];
			else lastTime = time;
			return found;
		}

		/// <summary>
		/// Finds the elements that go after the given timestamp and match a filter.
		/// </summary>
		/// <returns>A filtered list of elements.</returns>
		/// <param name="time">Timestamp</param>
		/// <param name="predicate">Filter function.</param>
		public IList<T> FindElementsLaterThan(float time, Predicate<T> predicate) {
			var found = new List<T>();
			for (var i = points.Count - 1; i >= 0; i--) {
				if (timestamps[i] > time) {
					if (predicate(points[i])) found.Add(points[i]);
				}
				else break;
			}
			found.Reverse();
			return found;
		}

		#endregion
	}
}
