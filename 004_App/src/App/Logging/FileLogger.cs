/*
 * Appends log lines to three text files in the user's Personal folder: a general log, a receipt
 * header log and a receipt detail log. Each logger instance keeps its own queues of formatted
 * lines. The Queue methods fill these queues, and the matching Flush method writes them out.
 * WriteEntry instead writes one general line at once. The three StreamWriters and the file paths
 * are static, so every instance shares them, and all queue and file access goes through one static
 * lock. Every entry method returns without doing anything while Workstation.EnableLog is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selvaren.Model;
using Selvaren.Net;

namespace App.Logging
{
	internal class FileLogger : IDisposable
	{
		/// <summary>
		/// Formatted as the first column of each header and detail line. It is not checked, so a
		/// line queued before Initialize carries an empty first column.
		/// </summary>
		public string LogSource
		{
			get { return this.logSource; }
			set { this.logSource = value; }
		}

		/// <summary>
		/// Built on first read from the Personal folder and a looked-up file name, then cached in
		/// the static field for the rest of the process.
		/// </summary>
		private static string GeneralLogPath
		{
			get
			{
				if (FileLogger.generalLogPath == string.Empty)
				{
					FileLogger.generalLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringLookup.Get(536164752 ^ 536164626));
				}
				return FileLogger.generalLogPath;
			}
		}

		/// <summary>
		/// Built and cached the same way as GeneralLogPath.
		/// </summary>
		private static string HeaderLogPath
		{
			get
			{
				if (FileLogger.headerLogPath == string.Empty)
				{
					FileLogger.headerLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringLookup.Get(1907336696 - 644578514 ^ 1262758278));
				}
				return FileLogger.headerLogPath;
			}
		}

		/// <summary>
		/// Built and cached the same way as GeneralLogPath.
		/// </summary>
		private static string DetailLogPath
		{
			get
			{
				if (FileLogger.detailLogPath == string.Empty)
				{
					FileLogger.detailLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringLookup.Get(1817583934 ^ 1817584122));
				}
				return FileLogger.detailLogPath;
			}
		}

		/// <summary>
		/// Names the scale whose address each log line carries.
		/// </summary>
		internal void Initialize(string source)
		{
			this.LogSource = source;
		}

		/// <summary>
		/// The writers are static and shared by every instance, so closing one logger closes them
		/// for all; each writer reopens lazily on its next use. Closed under the same lock as the
		/// writes.
		/// </summary>
		internal static void CloseAll()
		{
			lock (FileLogger.syncRoot)
			{
				if (FileLogger.detailWriter != null)
				{
					FileLogger.detailWriter.Close();
					FileLogger.detailWriter = null;
				}
				if (FileLogger.headerWriter != null)
				{
					FileLogger.headerWriter.Close();
					FileLogger.headerWriter = null;
				}
				if (FileLogger.generalWriter != null)
				{
					FileLogger.generalWriter.Close();
					FileLogger.generalWriter = null;
				}
			}
		}

		/// <summary>
		/// Writes the queued general lines in order, opening the shared writer on first need, then
		/// clears the queue and flushes. If opening the file throws, the exception leaves the
		/// method and the queue keeps its lines for a later flush.
		/// </summary>
		internal void FlushGeneralLog()
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (FileLogger.syncRoot)
			{
				if (this.generalEntries.Count != 0)
				{
					foreach (string value in this.generalEntries)
					{
						if (FileLogger.generalWriter == null)
						{
							FileLogger.generalWriter = File.AppendText(FileLogger.GeneralLogPath);
						}
						FileLogger.generalWriter.WriteLine(value);
					}
					this.generalEntries.Clear();
					FileLogger.generalWriter.Flush();
				}
			}
		}

		/// <summary>
		/// Works like FlushGeneralLog on the header queue. The one addition is a column header line
		/// written first when the file did not exist before it was opened.
		/// </summary>
		internal void FlushReceiptLog()
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (FileLogger.syncRoot)
			{
				if (this.headerEntries.Count != 0)
				{
					foreach (string text in this.headerEntries)
					{
						if (FileLogger.headerWriter == null)
						{
							// Checked before AppendText, which creates a missing file, so the
							// column header goes only into a file that this call creates.
							bool fileExisted = File.Exists(FileLogger.HeaderLogPath);
							FileLogger.headerWriter = File.AppendText(FileLogger.HeaderLogPath);
							if (!fileExisted)
							{
								FileLogger.headerWriter.WriteLine(string.Format(StringLookup.Get(-1905104457 ^ -1905104545), new object[]
								{
									StringLookup.Get(~883889703 ^ -883889974),
									StringLookup.Get(-316534457 ^ -316534691),
									StringLookup.Get(1222185827 ^ 1222185557),
									StringLookup.Get(805363558 ^ 805363242),
									StringLookup.Get(-1989633328 ^ -1989633100)
								}));
							}
						}
						FileLogger.headerWriter.WriteLine(text);
					}
					this.headerEntries.Clear();
					FileLogger.headerWriter.Flush();
				}
			}
		}

		/// <summary>
		/// Mirrors FlushReceiptLog for the detail queue, with a nine-field column header for new
		/// files.
		/// </summary>
		internal void FlushDetailLog()
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (FileLogger.syncRoot)
			{
				if (this.detailEntries.Count == 0)
				{
					return;
				}
				foreach (string text in this.detailEntries)
				{
					if (FileLogger.detailWriter == null)
					{
						bool fileExisted = File.Exists(FileLogger.DetailLogPath);
						FileLogger.detailWriter = File.AppendText(FileLogger.DetailLogPath);
						if (!fileExisted)
						{
							FileLogger.detailWriter.WriteLine(string.Format(StringLookup.Get(489357694 ^ 489357560), new object[]
							{
								StringLookup.Get(600582640 >> 3 ^ 75072556),
								StringLookup.Get(-1989633328 ^ -1989633078),
								StringLookup.Get(-1080372021 ^ -1080371715),
								StringLookup.Get(~-444760785 ^ 444760988),
								StringLookup.Get(907756919 ^ 907756711),
								StringLookup.Get(1302446886 << 4 ^ -635686008),
								StringLookup.Get(1388744196 ^ 1388744688),
								StringLookup.Get(unchecked(-853200062 - -312970173) ^ -540230423),
								StringLookup.Get(-1398436011 ^ -1398436495)
							}));
						}
					}
					FileLogger.detailWriter.WriteLine(text);
				}
				this.detailEntries.Clear();
				FileLogger.detailWriter.Flush();
			}
		}

		/// <summary>
		/// Builds a path in the Personal folder by placing the given name between two looked-up
		/// strings.
		/// </summary>
		private string BuildLogPath(string name)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringLookup.Get(-2012312729 ^ -2012313255) + name + StringLookup.Get(643855518 >> 1 ^ 321927187));
		}

		/// <summary>
		/// Writes one general line straight to the file instead of queuing it, and flushes after
		/// the write. Any exception inside the try, including a failure to open the file, is caught
		/// and dropped, so it does not reach the caller.
		/// </summary>
		internal void WriteEntry(string message, int code)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (FileLogger.syncRoot)
			{
				try
				{
					if (FileLogger.generalWriter == null)
					{
						FileLogger.generalWriter = File.AppendText(FileLogger.GeneralLogPath);
					}
					FileLogger.generalWriter.WriteLine(string.Format(StringLookup.Get(1302446886 << 4 ^ -635686904), message, DateTime.Now.ToString(), code));
					FileLogger.generalWriter.Flush();
				}
				catch (Exception)
				{
				}
			}
		}

		internal void QueueGeneralEntry(string source, string message)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (FileLogger.syncRoot)
			{
				// The line is formatted when queued, so its timestamp is the queue time, not the
				// flush time. The same holds for header and detail lines.
				this.generalEntries.Add(string.Format(StringLookup.Get(1829430260 ^ 1829429660), source, DateTime.Now.ToString(), message));
			}
		}

		internal void QueueReceiptHeader(netReceiptHeader header)
		{
			if (!Workstation.EnableLog)
			{
				return;
			}
			lock (FileLogger.syncRoot)
			{
				// Takes the source column from this instance's LogSource, whereas
				// QueueGeneralEntry takes it from its caller.
				this.headerEntries.Add(string.Format(StringLookup.Get(-230158563 ^ -230158347), new object[]
				{
					this.LogSource,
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
			lock (FileLogger.syncRoot)
			{
				foreach (netReceiptDetail detail in details)
				{
					// A detail whose Unit is 87 is logged with Weight_quantity divided by 1000 as
					// a float, so 1250 appears as 1.25. Every other unit logs the raw integer, and
					// the two branches use different format strings and trailing values.
					if (detail.Unit == 87)
					{
						this.detailEntries.Add(string.Format(StringLookup.Get(977407728 ^ 415283249 ^ 578991171), new object[]
						{
							this.LogSource,
							DateTime.Now.ToString(),
							detail.Serial_no,
							detail.Receipt_no,
							detail.Product_id,
							detail.Name,
							(float)detail.Weight_quantity / 1000f,
							detail.Price,
							detail.Total_price,
							StringLookup.Get(unchecked(1907336696 - 644578514) ^ 1262758908)
						}));
					}
					else
					{
						this.detailEntries.Add(string.Format(StringLookup.Get(-175015031 << 4 ^ 1494727280), new object[]
						{
							this.LogSource,
							DateTime.Now.ToString(),
							detail.Serial_no,
							detail.Receipt_no,
							detail.Product_id,
							detail.Name,
							detail.Weight_quantity,
							detail.Price,
							detail.Total_price,
							StringLookup.Get(1417541521 >> 4 ^ 88595531)
						}));
					}
				}
			}
		}

		/// <summary>
		/// Delegates to CloseAll; this instance's queued lines are not flushed first.
		/// </summary>
		public void Dispose()
		{
			FileLogger.CloseAll();
		}

		private string logSource;

		/// <summary>
		/// Per-instance queues, added to and cleared only under the static syncRoot.
		/// </summary>
		private List<string> headerEntries = new List<string>();

		private List<string> detailEntries = new List<string>();

		private List<string> generalEntries = new List<string>();

		private static string generalLogPath = string.Empty;

		private static string headerLogPath = string.Empty;

		private static string detailLogPath = string.Empty;

		/// <summary>
		/// Guards the static writers and every instance's queues, so a flush by one instance blocks
		/// all others until it ends.
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// Null until first use and again after CloseAll. The writing methods open it with
		/// File.AppendText, which appends to an existing file.
		/// </summary>
		private static StreamWriter generalWriter = null;

		private static StreamWriter headerWriter = null;

		private static StreamWriter detailWriter = null;
	}
}
