/*
 * Keeps a log loaded from LogData at construction and appends entries under a lock on that data.
 * After each append it trims the oldest entries down to MaxLines and saves. LogAdded subscribers
 * are notified after the lock is released.
 */
using System;
using System.Collections.Generic;
using Toolkit;
using System.Windows.Forms;

namespace prirolor
{
	public class LogEventArgs : EventArgs
	{
		private LogDataItem item;

		public LogEventArgs(LogDataItem item)
		{
			this.item = item;
		}

		public LogDataItem Item
		{
			get { return this.item; }
		}
	}

	public class Logger
	{
		private LogData data = new LogData();

		public Logger()
		{
			this.data = LogData.Deserialize();
		}

		private int maxLines = 1000;

		public int MaxLines
		{
			get { return this.maxLines; }
			set { this.maxLines = value; }
		}

		public LogData Data
		{
			get { return this.data; }
		}

		public void Information(string msg)
		{
			InnerAdd(LogDataItemType.Information, msg, null);
		}

		/// <summary>
		/// e.Message becomes the entry text and e.ToString() the debug info, so a null exception
		/// throws.
		/// </summary>
		public void Warning(Exception e)
		{
			Warning(e.Message, e);
		}

		public void Warning(string msg)
		{
			InnerAdd(LogDataItemType.Warning, msg, "");
		}

		public void Warning(string msg, Exception e)
		{
			InnerAdd(LogDataItemType.Warning, msg, e.ToString());
		}

		private void InnerAdd(LogDataItemType t, string msg, string debugInfo)
		{
			var item = new LogDataItem(t, msg, debugInfo);
			lock (this.data)
			{
				this.data.Items.Add(item);
				// With MaxLines 1000 and 1001 items, RemoveRange(0, 1) drops the single oldest
				// entry. Lowering MaxLines takes effect on the next add.
				if (this.maxLines < this.data.Items.Count)
					this.data.Items.RemoveRange(0, this.data.Items.Count - this.maxLines);

				this.data.Serialize();
			}

			// The handler is copied to a local so that an unsubscribe on another thread between
			// the check and the call cannot leave it null.
			var h = this.LogAdded;
			if (h != null)
				h(this, new LogEventArgs(item));
		}

		public event EventHandler<LogEventArgs> LogAdded;
	}
}
