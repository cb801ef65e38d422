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

		private event FileDropWatcher.MessageCallback MessageReceived;

		public void AddMessageHandler(FileDropWatcher.MessageCallback a)
		{
			this.MessageReceived += a;
		}

		public void RemoveMessageHandler(FileDropWatcher.MessageCallback a)
		{
			this.MessageReceived -= a;
		}

		public FileDropWatcher(string a)
		{
			this.folderPath = a;
			// The event is attached before Path is set. The directory is created first because
			// setting Path to a missing folder throws.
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

		private void OnFileCreated(object a, FileSystemEventArgs b)
		{
			// The path is lowercased, so all later work uses the lowercased path. Suffix checks
			// are case-insensitive.
			string text = b.FullPath.ToLower();
			// This check has no return, but it cannot overlap with the suffixes below.
			if (text.EndsWith("pl.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessPluAllFile), text);
			}
			if (text.EndsWith("plu.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessPluSingleFile), text);
				return;
			}
			if (text.EndsWith("chk.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessCheckFile), text);
				return;
			}
			if (text.EndsWith("users.txt"))
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessUsersFile), text);
			}
		}

		private void ProcessUsersFile(object a)
		{
			try
			{
				string text = a.ToString();
				string text2 = this.ReadFile(text);
				string[] array = this.ParseChannels(text2);
				if (array.Count<string>() > 0)
				{
					netUser[] array2 = this.ParseUsers(text2);
					// The file is deleted only after a channel section was found and the records
					// parsed. A file with no channel lines stays in the folder. A parse error
					// throws before this line, so that file stays too.
					this.DeleteFile(text);
					if (array2.Count<netUser>() > 0)
					{
						this.SendUserList(array, array2);
					}
				}
			}
			catch (Exception ex)
			{
				this.ReportMessage(ex.Message);
			}
		}

		private void ProcessCheckFile(object a)
		{
			try
			{
				string text = a.ToString();
				string[] array = this.ParseChannels(this.ReadFile(text));
				if (array.Count<string>() > 0)
				{
					this.DeleteFile(text);
					foreach (string channel in array)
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

		private void ProcessPluAllFile(object a)
		{
			try
			{
				string text = a.ToString();
				string text2 = this.ReadFile(text);
				string[] array = this.ParseChannels(text2);
				if (array.Count<string>() > 0)
				{
					netPLU[] array2 = this.ParsePlus(text2);
					this.DeleteFile(text);
					if (array2.Count<netPLU>() > 0)
					{
						this.SendPluAll(array, array2);
					}
				}
			}
			catch (Exception ex)
			{
				// The handler list is null when no subscriber is attached, so every call is
				// guarded.
				if (this.MessageReceived != null)
				{
					this.MessageReceived(ex.Message);
				}
			}
		}

		private void ProcessPluSingleFile(object a)
		{
			try
			{
				string text = a.ToString();
				string text2 = this.ReadFile(text);
				string[] array = this.ParseChannels(text2);
				if (array.Count<string>() > 0)
				{
					netPLU[] array2 = this.ParsePlus(text2);
					this.DeleteFile(text);
					if (array2.Count<netPLU>() > 0)
					{
						this.SendPluSingle(array, array2);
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

		private void SendPluAll(string[] a, netPLU[] b)
		{
			int num = 0;
			try
			{
				foreach (string text in a)
				{
					bool flag = false;
					// Channels are matched to workstations by exact IPAddress string. Each line is
					// trimmed, but no other normalisation is done.
					Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == text);
					if (workstation == null)
					{
						this.ReportMessage(string.Format("{0} : پیدا نشد.", text));
					}
					else
					{
						// Invoice reading is paused for the send and resumed afterwards only if it
						// was running before. If the send throws, the error is reported, reading
						// resumes all the same and the remaining channels are still processed.
						if (workstation.WorkstationStatus == WorkstationStatus.ReadingInvoices)
						{
							flag = true;
							workstation.StopReadingInvoice();
						}
						try
						{
							// The out count is overwritten for each workstation, and only the last
							// value remains.
							CommandResult result = workstation.SendPLUAll(b.ToList<netPLU>(), out num);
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
								this.ReportMessage(string.Format("{0} : {1}", text, result.ToString()));
							}
						}
						catch (Exception ex)
						{
							this.ReportMessage(ex.Message);
						}
						finally
						{
							if (flag)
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

		private void SendPluSingle(string[] a, netPLU[] b)
		{
			try
			{
				foreach (string text in a)
				{
					bool flag = false;
					Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == text);
					if (workstation == null)
					{
						this.ReportMessage(string.Format("{0} : پیدا نشد.", text));
					}
					else
					{
						if (workstation.WorkstationStatus == WorkstationStatus.ReadingInvoices)
						{
							flag = true;
							workstation.StopReadingInvoice();
						}
						try
						{
							foreach (netPLU netPLU in b)
							{
								CommandResult result = workstation.SendPLUSingle(netPLU);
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
									this.ReportMessage(string.Format("{0} : {1} : {2}", netPLU.memory, text, result.ToString()));
								}
							}
						}
						catch (Exception ex)
						{
							this.ReportMessage(ex.Message);
						}
						finally
						{
							if (flag)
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

		private void SendUserList(string[] a, netUser[] b)
		{
			try
			{
				foreach (string text in a)
				{
					bool flag = false;
					// Unknown IPs are skipped here without a message, unlike the PLU senders.
					Workstation workstation = WorkstationController.Workstations.Find((Workstation e) => e.IPAddress == text);
					if (workstation != null)
					{
						if (workstation.WorkstationStatus == WorkstationStatus.ReadingInvoices)
						{
							flag = true;
							workstation.StopReadingInvoice();
						}
						try
						{
							CommandResult result = workstation.SendUserList(b.ToList<netUser>());
							this.ReportMessage(string.Format("{0} : {1}", text, result.ToString()));
						}
						catch (Exception ex)
						{
							this.ReportMessage(ex.Message);
						}
						finally
						{
							if (flag)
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

		private void ReportMessage(string a)
		{
			if (this.MessageReceived != null)
			{
				this.MessageReceived(a);
			}
		}

		/// <summary>
		/// Only lines between "USERS" and "ENDUSERS" are read, compared case-insensitively after
		/// trimming. Lines before the start marker are ignored. Without an end marker, reading
		/// continues to the end of the file, so a trailing blank line would reach ParseUser.
		/// </summary>
		private netUser[] ParseUsers(string a)
		{
			bool flag = false;
			List<netUser> list = new List<netUser>();
			string[] array = a.Split(new char[] { '\n' });
			for (int i = 0; i < array.Count<string>(); i++)
			{
				if (array[i].ToUpper().Trim() == "USERS")
				{
					flag = true;
				}
				else
				{
					if (array[i].ToUpper().Trim() == "ENDUSERS")
					{
						break;
					}
					if (flag)
					{
						list.Add(this.ParseUser(array[i].Trim()));
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// This uses the same section rules as ParseUsers, with "PLU"/"ENDPLU" as the markers.
		/// </summary>
		private netPLU[] ParsePlus(string a)
		{
			bool flag = false;
			List<netPLU> list = new List<netPLU>();
			string[] array = a.Split(new char[] { '\n' });
			for (int i = 0; i < array.Count<string>(); i++)
			{
				if (array[i].ToUpper().Trim() == "PLU")
				{
					flag = true;
				}
				else
				{
					if (array[i].ToUpper().Trim() == "ENDPLU")
					{
						break;
					}
					if (flag)
					{
						list.Add(this.ParsePlu(array[i].Trim()));
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// A record needs at least 11 comma-separated fields. Fewer fields cause
		/// IndexOutOfRangeException, and non-numeric fields cause FormatException. Names and
		/// barcodes therefore cannot contain commas. For example,
		/// "1,10,Tea,123,5000,4000,9,20,1,y,K" gives price 5000, change_price true, and unit 'K'.
		/// </summary>
		private netPLU ParsePlu(string a)
		{
			netPLU netPLU = new netPLU();
			string[] array = a.Split(new char[] { ',' });
			netPLU.memory = Convert.ToInt32(array[0]);
			netPLU.prod_id = Convert.ToInt32(array[1]);
			netPLU.name = array[2];
			netPLU.barcode = array[3];
			netPLU.price = Convert.ToInt32(array[4]);
			netPLU.purchase_price = Convert.ToInt32(array[5]);
			netPLU.tax = Convert.ToByte(array[6]);
			netPLU.stock = Convert.ToInt32(array[7]);
			netPLU.point_order = Convert.ToInt32(array[8]);
			netPLU.change_price = (array[9].ToUpper() == "Y");
			// Only the first character of field 11 is kept, truncated to a byte. An empty field
			// throws.
			netPLU.unit = (byte)array[10][0];
			netPLU.attrib = 78;
			return netPLU;
		}

		private netUser ParseUser(string a)
		{
			netUser netUser = new netUser();
			string[] array = a.Split(new char[] { ',' });
			netUser.UserName = array[0];
			netUser.Password = array[1];
			// Role is admin only for "A", compared case-insensitively. Any other value gives a
			// normal user.
			if (array[2].ToUpper().Equals("A"))
			{
				netUser.Role = ConstDefines.UserRole.AdminUser;
			}
			else
			{
				netUser.Role = ConstDefines.UserRole.NormalUser;
			}
			return netUser;
		}

		/// <summary>
		/// Channel lines lie between "CHANNEL" and "ENDCHANNEL". Each line is an IP address.
		/// </summary>
		private string[] ParseChannels(string a)
		{
			bool flag = false;
			List<string> list = new List<string>();
			string[] array = a.Split(new char[] { '\n' });
			for (int i = 0; i < array.Count<string>(); i++)
			{
				if (array[i].ToUpper().Trim() == "CHANNEL")
				{
					flag = true;
				}
				else
				{
					if (array[i].ToUpper().Trim() == "ENDCHANNEL")
					{
						break;
					}
					if (flag)
					{
						list.Add(array[i].Trim());
					}
				}
			}
			return list.ToArray();
		}

		private bool DeleteFile(string a)
		{
			// Deletion is retried every 100 ms while the file is locked. It returns false only if
			// the file is already gone.
			while (File.Exists(a))
			{
				try
				{
					File.Delete(a);
					return true;
				}
				catch (IOException)
				{
					Thread.Sleep(100);
				}
			}
			return false;
		}

		private string ReadFile(string a)
		{
			string result = string.Empty;
			// A read that fails with IOException, for example while the writer still holds the
			// file, is retried at once with no delay. The loop ends when the read succeeds or the
			// file disappears. If the file disappears, an empty string is returned.
			while (File.Exists(a))
			{
				try
				{
					// Files are read with Windows code page 1256. Files saved in another encoding
					// will have their non-ASCII names garbled.
					result = File.ReadAllText(a, Encoding.GetEncoding(1256));
				}
				catch (IOException)
				{
					continue;
				}
				break;
			}
			return result;
		}

		public void Dispose()
		{
			this.watcher.Dispose();
			this.watcher = null;
		}

		/// <summary>
		/// Callbacks run on thread-pool threads, not on the thread that created the watcher.
		/// </summary>
		public delegate void MessageCallback(string msg);
	}
}
