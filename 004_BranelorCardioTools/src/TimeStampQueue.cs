/*
 * Collects timestamps and hands them out smallest first, reports out-of-order and duplicate
 * entries through EvtError, and tracks a progress mark that callers advance. Enqueue and
 * SetProgress do nothing while Analyze is false, and GetProgress then returns long.MaxValue. The
 * lock guards the list and both marks, and error events are raised after it is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.CardioTools
{
	public class TimeStampQueue
	{
		/// <summary>
		/// Highest timestamp ever enqueued; Dequeue does not lower it.
		/// </summary>
		private long latestTimeStamp = 0;
		private long progress = 0;
		private readonly object lockObj = new object();
		private readonly List<long> queue = new List<long>() { };

		public event Action<ErrorEventArgs> EvtError;

		private readonly int id;
		public int ID { get { return id; } }
		private readonly int branelorID;
		public int X { get { return branelorID; } }
		private readonly int netID;
		public int Y { get { return netID; } }

		private bool analyze = false;
		public bool Analyze
		{
			get { return this.analyze; }
			set { this.analyze = value; }
		}

		public TimeStampQueue(int id, int x, int y, bool analyze = true)
		{
			this.id = id;
			this.branelorID = x;
			this.netID = y;
			this.analyze = analyze;
		}

		public void Reset()
		{
			lock (lockObj)
			{
				this.latestTimeStamp = 0;
				this.progress = 0;

				this.queue.Clear();
			}
		}

		public enum enError
		{
			TimeStampOrder,
			DoubleEntry,
			/// <summary>
			/// Alias with the same value as DoubleEntry.
			/// </summary>
			TimeStampDoubleEntry = DoubleEntry
		}

		public class ErrorEventArgs : EventArgs
		{
			private readonly int id;
			private readonly enError error;
			private readonly string message;

			public int ID
			{
				get { return this.id; }
			}
			public enError Error
			{
				get { return this.error; }
			}
			public string Message
			{
				get { return this.message; }
			}
			public ErrorEventArgs(int id,
									enError error,
									string message)
				: base()
			{
				this.id = id;
				this.error = error;
				this.message = message;
			}

		}

		public void Enqueue(long timeStamp)
		{
			if (!this.Analyze)
				return;

			bool errorDouble = false, errorOrder = false;
			lock (lockObj)
			{
				// A timestamp not above the current maximum is flagged but still added unless it
				// is a duplicate; a duplicate raises both errors.
				if (this.queue.Count > 0)
				{
					if (this.queue.Max() >= timeStamp)
						errorOrder = true;
				}
				if (!this.queue.Contains(timeStamp))
					this.queue.Add(timeStamp);
				else
					errorDouble = true;

				if (timeStamp > this.latestTimeStamp)
					this.latestTimeStamp = timeStamp;
			}
			if (errorDouble)
			{
				if (EvtError != null)
					EvtError(new ErrorEventArgs(this.ID, enError.DoubleEntry,
						"Can't add Timestamp {" + timeStamp.ToString() + "} to timestampQueue {" + this.ID.ToString() + "} because there is a entry with same timestamp in queue"));
			}
			if (errorOrder)
				if (EvtError != null)
					EvtError(new ErrorEventArgs(this.ID, enError.TimeStampOrder,
						"Can't add Timestamp to timestampQueue because new timestamp is older than the known"));
		}

		/// <summary>
		/// Returns the smallest queued timestamp without removing it, or null when the queue is
		/// empty; the list is unsorted, so each call scans all of it.
		/// </summary>
		public long? Peek()
		{
			long? ret = null;
			lock (lockObj)
			{
				if (this.queue.Count > 0)
					ret = this.queue.Min();
			}
			return ret;
		}

		public long? Dequeue()
		{
			long? ret = null;
			lock (lockObj)
			{
				if (this.queue.Count > 0)
				{
					ret = this.queue.Min();
					this.queue.Remove(ret.Value);
				}
			}
			return ret;
		}

		public void SetProgress(long progress)
		{
			if (!this.Analyze)
				return;

			bool error = false;
				lock (lockObj)
				{
					// Progress must rise strictly; an equal or lower value leaves it unchanged and
					// reports TimeStampOrder.
					if (progress <= this.progress)
						error = true;
					else
						this.progress = progress;
				}
			if (error)
			{
				if (EvtError != null)
					EvtError(new ErrorEventArgs(this.ID, enError.TimeStampOrder,
						"Can't set progress to timestampQueue because timestamp isn't older then queued timestamp"));
			}
		}

		public long GetProgress()
		{
			lock (lockObj)
			{
				// Progress is the larger of the set mark and the newest enqueued timestamp, e.g. a
				// mark of 500 and a newest timestamp of 700 give 700.
				if (this.Analyze)
					return Math.Max(this.progress, this.latestTimeStamp);

				return long.MaxValue;
			}
		}
	}
}
