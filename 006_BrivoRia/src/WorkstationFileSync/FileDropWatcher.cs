/*
 * Watches one folder for dropped text files and forwards their contents to networked workstations.
 * Each new file is dispatched by its name suffix to a thread-pool handler. The handler reads the
 * file, parses its CHANNEL section into workstation IP addresses, and then parses PLU or USERS
 * sections. It deletes the file and sends the data to each matching workstation, or, for check
 * files, reports each workstation's status. All results and errors reach the subscribers as text
 * through MessageReceived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Selvaren.Model;
using Selvaren.Net;
using Invoicing;

namespace WorkstationFileSync
{
	internal class FileDropWatcher : IDisposable
	{
		private FileSystemWatcher watcher = new FileSystemWatcher();

		private string folderPath;

		/// <summary>
		/// Raised from thread-pool threads, so handlers must tolerate being called concurrently and
		/// off the UI thread.
		/// </summary>
		private event FileDropWatcher.MessageCallback MessageReceived;

		public void AddMessageHandler(FileDropWatcher.MessageCallback handler)
		{
			this.MessageReceived += handler;
		}

		public void RemoveMessageHandler(FileDropWatcher.MessageCallback handler)
		{
			this.MessageReceived -= handler;
		}

		/// <summary>
		/// The directory is created if absent so that setting Path does not fail, but no events
		/// arrive until StartWatching is called.
		/// </summary>
		public FileDropWatcher(string folderPath)
		{
			this.folderPath = folderPath;
			this.watcher.Created += this.OnFileCreated;
			if (!Directory.Exists(this.folderPath))
			{
				Directory.CreateDirectory(this.folderPath);
			}
			this.watcher.Path = this.folderPath;
		}

		public void StartWatching()
		{
			this.watcher.EnableRaisingEvents = true;
		}

		public void StopWatching()
		{
			this.watcher.EnableRaisingEvents = false;
		}

		/// <summary>
		/// The handler receives the lowercased full path, and suffix matching is therefore
		/// case-insensitive. Each suffix maps to exactly one handler: "plu.txt" ends in "u.txt", so
		/// it never matches "pl.txt". Files with any other name are ignored and left in the folder.
		/// </summary>
		private void OnFileCreated(object sender, FileSystemEventArgs e)
		{
			string path = e.FullPath.ToLower();
			if (path.EndsWith("pl.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessPluAllFile), path);
			}
			if (path.EndsWith("plu.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessPluSingleFile), path);
				return;
			}
			if (path.EndsWith("chk.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessCheckFile), path);
				return;
			}
			if (path.EndsWith("users.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessUsersFile), path);
			}
		}

		/// <summary>
		/// The file is deleted only after a non-empty CHANNEL section is found and the users parse
		/// without throwing. A file with no channels, or with a malformed user line, stays in the
		/// folder. An empty users list still deletes the file but sends nothing.
		/// </summary>
		private void ProcessUsersFile(object state)
		{
			try
			{
				string path = state.ToString();
				string content = this.ReadFile(path);
				string[] channels = this.ParseChannels(content);
				if (channels.Count<string>() > 0)
				{
					netUser[] users = this.ParseUsers(content);
					this.DeleteFile(path);
					if (users.Count<netUser>() > 0)
					{
						this.SendUserList(channels, users);
					}
				}
			}
			catch (Exception ex)
			{
				this.ReportMessage(ex.Message);
			}
		}

		/// <summary>
		/// Reports one line per listed channel: either the workstation's current status or a
		/// not-found message when no workstation has that IP address.
		/// </summary>
		private void ProcessCheckFile(object state)
		{
			try
			{
				string path = state.ToString();
				string[] channels = this.ParseChannels(this.ReadFile(path));
				if (channels.Count<string>() > 0)
				{
					this.DeleteFile(path);
					foreach (string channel in channels)
					{
						Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == channel);
						this.ReportMessage(workstation == null ? string.Format("{0} : پیدا نشد.", channel) : string.Format("{0} : {1}", channel, workstation.WorkstationStatus));
					}
				}
			}
			catch (Exception ex)
			{
				this.ReportMessage(ex.Message);
			}
		}

		/// <summary>
		/// Same flow as ProcessPluSingleFile, but the whole list goes to each workstation in one
		/// SendPLUAll call. ParsePlus runs before DeleteFile, so a bad PLU line leaves the file in
		/// place and only its exception message is reported.
		/// </summary>
		private void ProcessPluAllFile(object state)
		{
			try
			{
				string path = state.ToString();
				string content = this.ReadFile(path);
				string[] channels = this.ParseChannels(content);
				if (channels.Count<string>() > 0)
				{
					netPLU[] plus = this.ParsePlus(content);
					this.DeleteFile(path);
					if (plus.Count<netPLU>() > 0)
					{
						this.SendPluAll(channels, plus);
					}
				}
			}
			catch (Exception ex)
			{
				if (this.MessageReceived != null)
				{
					this.MessageReceived(ex.Message);
				}
			}
		}

		private void ProcessPluSingleFile(object state)
		{
			try
			{
				string path = state.ToString();
				string content = this.ReadFile(path);
				string[] channels = this.ParseChannels(content);
				if (channels.Count<string>() > 0)
				{
					netPLU[] plus = this.ParsePlus(content);
					this.DeleteFile(path);
					if (plus.Count<netPLU>() > 0)
					{
						this.SendPluSingle(channels, plus);
					}
				}
			}
			catch (Exception ex)
			{
				if (this.MessageReceived != null)
				{
					this.MessageReceived(ex.Message);
				}
			}
		}

		/// <summary>
		/// The outer catch covers only the lookup loop. Per-workstation send failures are caught
		/// inside, so one failing channel does not stop the rest.
		/// </summary>
		private void SendPluAll(string[] channels, netPLU[] plus)
		{
			int count = 0;
			try
			{
				foreach (string channel in channels)
				{
					bool wasReading = false;
					Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == channel);
					if (workstation == null)
					{
						this.ReportMessage(string.Format("{0} : پیدا نشد.", channel));
					}
					else
					{
						// Invoice reading is paused for the send and resumed afterwards only if it
						// was running before. If the send throws, the error is reported, reading
						// resumes all the same and the remaining channels are still processed.
						if (workstation.WorkstationStatus == WorkstationStatus.ReadingInvoices)
						{
							wasReading = true;
							workstation.StopReadingInvoice();
						}
						try
						{
							CommandResult result = workstation.SendPLUAll(plus.ToList<netPLU>(), out count);
							if (result != CommandResult.OK)
							{
								if (result == CommandResult.ExceptionError)
								{
									this.ReportMessage(workstation.LastError);
								}
								else
								{
									this.ReportMessage(result.ToString());
								}
							}
							else
							{
								this.ReportMessage(string.Format("{0} : {1}", channel, result.ToString()));
							}
						}
						catch (Exception ex)
						{
							this.ReportMessage(ex.Message);
						}
						finally
						{
							if (wasReading)
							{
								workstation.StartReadingInvoice();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.ReportMessage(ex.Message);
			}
		}

		/// <summary>
		/// The whole PLU list is sent inside a single pause of invoice reading per workstation. An
		/// exception from one PLU skips the remaining PLUs for that workstation but not the other
		/// channels. A non-OK result is reported and the loop continues with the next PLU.
		/// </summary>
		private void SendPluSingle(string[] channels, netPLU[] plus)
		{
			try
			{
				foreach (string channel in channels)
				{
					bool wasReading = false;
					Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == channel);
					if (workstation == null)
					{
						this.ReportMessage(string.Format("{0} : پیدا نشد.", channel));
					}
					else
					{
						if (workstation.WorkstationStatus == WorkstationStatus.ReadingInvoices)
						{
							wasReading = true;
							workstation.StopReadingInvoice();
						}
						try
						{
							foreach (netPLU plu in plus)
							{
								CommandResult result = workstation.SendPLUSingle(plu);
								if (result != CommandResult.OK)
								{
									if (result == CommandResult.ExceptionError)
									{
										this.ReportMessage(workstation.LastError);
									}
									else
									{
										this.ReportMessage(result.ToString());
									}
								}
								else
								{
									this.ReportMessage(string.Format("{0} : {1} : {2}", plu.memory, channel, result.ToString()));
								}
							}
						}
						catch (Exception ex)
						{
							this.ReportMessage(ex.Message);
						}
						finally
						{
							if (wasReading)
							{
								workstation.StartReadingInvoice();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.ReportMessage(ex.Message);
			}
		}

		/// <summary>
		/// Unlike the PLU senders, a channel with no matching workstation is skipped without any
		/// message. Every result, OK or not, is reported with its channel.
		/// </summary>
		private void SendUserList(string[] channels, netUser[] users)
		{
			try
			{
				foreach (string channel in channels)
				{
					bool wasReading = false;
					Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == channel);
					if (workstation != null)
					{
						if (workstation.WorkstationStatus == WorkstationStatus.ReadingInvoices)
						{
							wasReading = true;
							workstation.StopReadingInvoice();
						}
						try
						{
							CommandResult result = workstation.SendUserList(users.ToList<netUser>());
							this.ReportMessage(string.Format("{0} : {1}", channel, result.ToString()));
						}
						catch (Exception ex)
						{
							this.ReportMessage(ex.Message);
						}
						finally
						{
							if (wasReading)
							{
								workstation.StartReadingInvoice();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.ReportMessage(ex.Message);
			}
		}

		/// <summary>
		/// Safe to call with no subscribers: the message is simply dropped.
		/// </summary>
		private void ReportMessage(string message)
		{
			if (this.MessageReceived != null)
			{
				this.MessageReceived(message);
			}
		}

		/// <summary>
		/// Only lines between a USERS marker and the next ENDUSERS are parsed, and markers match
		/// case-insensitively after trimming. Without an end marker, parsing runs to the end of the
		/// content. A blank line inside the section reaches ParseUser and throws.
		/// </summary>
		private netUser[] ParseUsers(string content)
		{
			bool inSection = false;
			List<netUser> list = new List<netUser>();
			string[] lines = content.Split(new char[] { '\n' });
			for (int i = 0; i < lines.Count<string>(); i++)
			{
				if (lines[i].ToUpper().Trim() == "USERS")
				{
					inSection = true;
				}
				else
				{
					if (lines[i].ToUpper().Trim() == "ENDUSERS")
					{
						break;
					}
					if (inSection)
					{
						list.Add(this.ParseUser(lines[i].Trim()));
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Same section scan as ParseUsers with PLU/ENDPLU markers. Trim also strips the '\r' left
		/// by CRLF line endings after splitting on '\n'.
		/// </summary>
		private netPLU[] ParsePlus(string content)
		{
			bool inSection = false;
			List<netPLU> list = new List<netPLU>();
			string[] lines = content.Split(new char[] { '\n' });
			for (int i = 0; i < lines.Count<string>(); i++)
			{
				if (lines[i].ToUpper().Trim() == "PLU")
				{
					inSection = true;
				}
				else
				{
					if (lines[i].ToUpper().Trim() == "ENDPLU")
					{
						break;
					}
					if (inSection)
					{
						list.Add(this.ParsePlu(lines[i].Trim()));
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Expects at least 11 comma-separated fields, so the name and barcode cannot contain
		/// commas. For example, "5,101,Tea,123,2500,2000,1,30,5,Y,K" gives memory 5, prod_id 101,
		/// price 2500, purchase_price 2000, tax 1, stock 30, point_order 5, change_price true and
		/// unit (byte)'K' = 75. Non-numeric or missing fields throw FormatException or
		/// IndexOutOfRangeException.
		/// </summary>
		private netPLU ParsePlu(string line)
		{
			netPLU plu = new netPLU();
			string[] fields = line.Split(new char[] { ',' });
			plu.memory = Convert.ToInt32(fields[0]);
			plu.prod_id = Convert.ToInt32(fields[1]);
			plu.name = fields[2];
			plu.barcode = fields[3];
			plu.price = Convert.ToInt32(fields[4]);
			plu.purchase_price = Convert.ToInt32(fields[5]);
			plu.tax = Convert.ToByte(fields[6]);
			plu.stock = Convert.ToInt32(fields[7]);
			plu.point_order = Convert.ToInt32(fields[8]);
			plu.change_price = (fields[9].ToUpper() == "Y");
			// Only the first character of the unit field is kept, cast to a byte.
			plu.unit = (byte)fields[10][0];
			plu.attrib = 78;
			return plu;
		}

		/// <summary>
		/// Needs at least three fields. A role field of "A" or "a" makes an admin user; any other
		/// value makes a normal user.
		/// </summary>
		private netUser ParseUser(string line)
		{
			netUser user = new netUser();
			string[] fields = line.Split(new char[] { ',' });
			user.UserName = fields[0];
			user.Password = fields[1];
			if (fields[2].ToUpper().Equals("A"))
			{
				user.Role = ConstDefines.UserRole.AdminUser;
			}
			else
			{
				user.Role = ConstDefines.UserRole.NormalUser;
			}
			return user;
		}

		/// <summary>
		/// Returns the trimmed lines between CHANNEL and ENDCHANNEL. Blank lines inside the section
		/// become empty entries, which then match no workstation and produce a not-found report.
		/// </summary>
		private string[] ParseChannels(string content)
		{
			bool inSection = false;
			List<string> list = new List<string>();
			string[] lines = content.Split(new char[] { '\n' });
			for (int i = 0; i < lines.Count<string>(); i++)
			{
				if (lines[i].ToUpper().Trim() == "CHANNEL")
				{
					inSection = true;
				}
				else
				{
					if (lines[i].ToUpper().Trim() == "ENDCHANNEL")
					{
						break;
					}
					if (inSection)
					{
						list.Add(lines[i].Trim());
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Retries every 100 ms for as long as the file exists and deletion fails with an
		/// IOException, for example while another process holds it open. It returns false if the
		/// file is already gone. Other exception types propagate to the caller.
		/// </summary>
		private bool DeleteFile(string path)
		{
			while (File.Exists(path))
			{
				try
				{
					File.Delete(path);
					return true;
				}
				catch (IOException)
				{
					Thread.Sleep(100);
				}
			}
			return false;
		}

		/// <summary>
		/// Retries immediately, without sleeping, while an IOException is thrown, which happens
		/// while the creator is still writing the file. Returns an empty string if the file no
		/// longer exists, and every section parse then yields nothing.
		/// </summary>
		private string ReadFile(string path)
		{
			string result = string.Empty;
			while (File.Exists(path))
			{
				try
				{
					// Decodes with Windows code page 1256 (Arabic), so files must be saved in that
					// encoding for names and text to read correctly.
					result = File.ReadAllText(path, Encoding.GetEncoding(1256));
				}
				catch (IOException)
				{
					continue;
				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Nulling the watcher makes any later StartWatching or StopWatching call throw
		/// NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			this.watcher.Dispose();
			this.watcher = null;
		}

		public delegate void MessageCallback(string msg);
	}
}
