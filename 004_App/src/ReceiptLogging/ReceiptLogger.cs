/*
 * Collects log lines for messages, receipt headers and receipt details in per-instance queues,
 * then appends them to three text files under the user's personal folder through one set of static
 * writers. Callers add lines with the Queue methods, and the matching Flush method writes that
 * queue and clears it. WriteMessage skips the queue and writes a line at once. Each writer opens
 * on its first write and stays open until CloseWriters or Dispose. One static lock guards both the
 * writers and the queues, and nothing is queued or written while Workstation.EnableLog is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selvaren.Model;
using Selvaren.Net;

namespace ReceiptLogging
{
	/// <summary>
	/// All instances share the static writers, so disposing any instance closes the files for every
	/// instance, and the next flush on any instance reopens them.
	/// </summary>
	internal class ReceiptLogger : IDisposable
	{
		/// <summary>
		/// Stamped as the first field of each queued receipt and receipt detail line; if it is
		/// never set it stays null, which string.Format renders as empty text.
		/// </summary>
		private string operatorName;

		public string GetOperatorName()
		{
			return this.operatorName;
		}

		public void SetOperatorName(string name)
		{
			this.operatorName = name;
		}

		private static string GetMessageLogPath()
		{
			// The path is built once and cached in a static field, and an empty string means it
			// has not been built yet.
			if (ReceiptLogger.messageLogPath == string.Empty)
			{
				ReceiptLogger.messageLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(~-280364155 ^ 280364280));
			}
			return ReceiptLogger.messageLogPath;
		}

		private static string GetReceiptLogPath()
		{
			if (ReceiptLogger.receiptLogPath == string.Empty)
			{
				ReceiptLogger.receiptLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-1279582911 - 501099243 ^ -1780681994));
			}
			return ReceiptLogger.receiptLogPath;
		}

		private static string GetReceiptDetailLogPath()
		{
			if (ReceiptLogger.receiptDetailLogPath == string.Empty)
			{
				ReceiptLogger.receiptDetailLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-927950810 ^ -927950622));
			}
			return ReceiptLogger.receiptDetailLogPath;
		}

		/// <summary>
		/// Closes the detail, receipt and message writers in that order and nulls each field, so
		/// the next write opens a fresh append writer; once all three are null, a further call does
		/// nothing.
		/// </summary>
		internal static void CloseWriters()
		{
			if (ReceiptLogger.receiptDetailWriter != null)
			{
				ReceiptLogger.receiptDetailWriter.Close();
				ReceiptLogger.receiptDetailWriter = null;
			}
			if (ReceiptLogger.receiptWriter != null)
			{
				ReceiptLogger.receiptWriter.Close();
				ReceiptLogger.receiptWriter = null;
			}
			if (ReceiptLogger.messageWriter != null)
			{
				ReceiptLogger.messageWriter.Close();
				ReceiptLogger.messageWriter = null;
			}
		}

		internal void FlushMessages()
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				// An empty queue skips the writer entirely, so no file is opened or created when
				// there is nothing to write.
				if (this.messageLines.Count != 0)
				{
					foreach (string text in this.messageLines)
					{
						if (ReceiptLogger.messageWriter == null)
						{
							ReceiptLogger.messageWriter = File.AppendText(ReceiptLogger.GetMessageLogPath());
						}
						ReceiptLogger.messageWriter.WriteLine(text);
					}
					// The queue is cleared only after every line in it has been written.
					this.messageLines.Clear();
					ReceiptLogger.messageWriter.Flush();
				}
			}
		}

		internal void FlushReceipts()
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				if (this.receiptLines.Count != 0)
				{
					foreach (string text in this.receiptLines)
					{
						if (ReceiptLogger.receiptWriter == null)
						{
							// Existence is checked before AppendText, which creates a missing
							// file, so the header line goes only into a newly created file.
							bool exists = File.Exists(ReceiptLogger.GetReceiptLogPath());
							ReceiptLogger.receiptWriter = File.AppendText(ReceiptLogger.GetReceiptLogPath());
							if (!exists)
							{
								// The header is a formatted line of five looked-up column names,
								// one for each of the five values a queued receipt line carries.
								ReceiptLogger.receiptWriter.WriteLine(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-166353744 - 8077674 ^ -174431314), new object[]
								{
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(~-173246036 ^ 173246273),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1266920123 ^ 1266920353),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1297209849 ^ 1297209551),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1938477622 ^ 1938477946),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(972492005 ^ 972492161)
								}));
							}
						}
						ReceiptLogger.receiptWriter.WriteLine(text);
					}
					this.receiptLines.Clear();
					ReceiptLogger.receiptWriter.Flush();
				}
			}
		}

		internal void FlushReceiptDetails()
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				if (this.receiptDetailLines.Count != 0)
				{
					foreach (string text in this.receiptDetailLines)
					{
						if (ReceiptLogger.receiptDetailWriter == null)
						{
							// Same rule as the receipt log: nine looked-up column names are
							// written as a header only when this call creates the file.
							bool exists = File.Exists(ReceiptLogger.GetReceiptDetailLogPath());
							ReceiptLogger.receiptDetailWriter = File.AppendText(ReceiptLogger.GetReceiptDetailLogPath());
							if (!exists)
							{
								ReceiptLogger.receiptDetailWriter.WriteLine(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1244711142 ^ 739100840 ^ 1715274184), new object[]
								{
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(536046620 ^ 536046862),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1244711142 ^ 739100840 ^ 1715274068),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-1279582911 - 501099243 ^ -1780681888),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(789198206 ^ 789197874),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-584900215 ^ -584900519),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(unchecked(2052874681 + 1986595680) ^ -255496975),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(785523935 ^ 785524011),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(~740244610 ^ -740245141),
									LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1998764336 ^ 1998764820)
								}));
							}
						}
						ReceiptLogger.receiptDetailWriter.WriteLine(text);
					}
					this.receiptDetailLines.Clear();
					ReceiptLogger.receiptDetailWriter.Flush();
				}
			}
		}

		private string GetLogPath(string name)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-1895434168 << 2 ^ 1008198430) + name + LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-1279582911 - 501099243 ^ -1780682742));
		}

		internal void WriteMessage(string message, int code)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				// Exceptions from opening or writing are caught and dropped, so a logging failure
				// does not reach the caller.
				try
				{
					if (ReceiptLogger.messageWriter == null)
					{
						ReceiptLogger.messageWriter = File.AppendText(ReceiptLogger.GetMessageLogPath());
					}
					// Message, local time and code form one line, and the flush pushes it to disk
					// without waiting for FlushMessages.
					ReceiptLogger.messageWriter.WriteLine(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(unchecked(2052874681 + 1986595680) ^ -255496335), message, DateTime.Now.ToString(), code));
					ReceiptLogger.messageWriter.Flush();
				}
				catch (Exception)
				{
				}
			}
		}

		internal void QueueMessage(string source, string message)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				// The queued line holds the source, local time and message, and it reaches disk
				// only on FlushMessages.
				this.messageLines.Add(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(1041985754 - 1309175497 ^ -267190151), source, DateTime.Now.ToString(), message));
			}
		}

		internal void QueueReceiptHeader(netReceiptHeader header)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				// Queues one line per header: operator, time of logging, serial number, receipt
				// number and receipt time.
				this.receiptLines.Add(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-1122803412 ^ -1122803260), new object[]
				{
					this.GetOperatorName(),
					DateTime.Now.ToString(),
					header.Serial_no,
					header.Receipt_no,
					header.Receipt_time.ToString()
				}));
			}
		}

		internal void QueueReceiptDetails(List<netReceiptDetail> details)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (ReceiptLogger.syncRoot)
			{
				// Each detail queues one line, so an empty list queues nothing.
				foreach (netReceiptDetail detail in details)
				{
					// When Unit is 87, Weight_quantity is divided by 1000 as a float, so 1500 logs
					// as 1.5. Other units log the raw integer, and each branch uses its own format
					// string and trailing looked-up value.
					if (detail.Unit == 87)
					{
						this.receiptDetailLines.Add(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-(559741562) ^ -559741180), new object[]
						{
							this.GetOperatorName(),
							DateTime.Now.ToString(),
							detail.Serial_no,
							detail.Receipt_no,
							detail.Product_id,
							detail.Name,
							(float)detail.Weight_quantity / 1000f,
							detail.Price,
							detail.Total_price,
							LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(669207680 << 3 ^ 1058694874)
						}));
					}
					else
					{
						this.receiptDetailLines.Add(string.Format(LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(unchecked(-1875922634 - 1396147131) ^ 1022898075), new object[]
						{
							this.GetOperatorName(),
							DateTime.Now.ToString(),
							detail.Serial_no,
							detail.Receipt_no,
							detail.Product_id,
							detail.Name,
							detail.Weight_quantity,
							detail.Price,
							detail.Total_price,
							LookupStrings.kkHcYgobIafoEtEF0p0.yNhomP6bS2(-1592652251 ^ -1592652521)
						}));
					}
				}
			}
		}

		/// <summary>
		/// Closes the shared static writers, not only this instance's. Lines still queued in this
		/// instance stay in memory unflushed.
		/// </summary>
		public void Dispose()
		{
			ReceiptLogger.CloseWriters();
		}

		/// <summary>
		/// Holds receipt lines until FlushReceipts; each instance has its own list.
		/// </summary>
		private List<string> receiptLines = new List<string>();

		private List<string> receiptDetailLines = new List<string>();

		private List<string> messageLines = new List<string>();

		/// <summary>
		/// An empty string marks the path as not yet built; GetMessageLogPath fills it on first
		/// use.
		/// </summary>
		private static string messageLogPath = string.Empty;

		private static string receiptLogPath = string.Empty;

		private static string receiptDetailLogPath = string.Empty;

		/// <summary>
		/// One lock for all instances, guarding the static writers and every instance's queues.
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// Opened on first use in append mode and kept open across calls; null means closed.
		/// </summary>
		private static StreamWriter messageWriter = null;

		private static StreamWriter receiptWriter = null;

		private static StreamWriter receiptDetailWriter = null;
	}
}
