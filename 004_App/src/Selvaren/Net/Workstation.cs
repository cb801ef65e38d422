/*
 * Manages one TCP link to a networked POS workstation. It pings the device to track whether it can
 * be reached and keeps a socket open. Each command is framed as '@#@', a command byte, a payload,
 * a checksum and '##', then XOR-encrypted with a key derived from an IP address; replies are read
 * until they end in '##'. Unless small-network mode is on, a background thread loops through ping,
 * invoice polling (while status is ReadingInvoices) and keep-alives. Received invoices are logged
 * and passed to the invoice events, and each acknowledged serial number is kept per IP in
 * application settings. Start must run first, and every command goes through the shared m_session
 * buffer under m_commLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Selvaren.Model;
using Selvaren.Net.Properties;

using App.Logging;
using App.PosDevice;
using App.PosValidation;
using App.Sessions;
using App.Timing;

using Serilog;

namespace Selvaren.Net
{
	/// <summary>
	/// One instance per workstation address. Status changes go through the WorkstationStatus
	/// setter, which raises WorkstationStatusChanged; Dispose stops the monitor thread and closes
	/// the socket.
	/// </summary>
	public class Workstation : IDisposable
	{
		#region ----- Private Members -----
		/// <summary>
		/// Shared command buffer filled by SendSimpleCommand, SendCommandWithText and
		/// SendCommandWithData; public commands check its IsReady and call EndCommand after a
		/// reply.
		/// </summary>
		private WorkstationSession m_session = new WorkstationSession();
		/// <summary>
		/// Serialises socket use between the monitor thread and callers. SendCommand holds it while
		/// calling ReceiveResult, which locks it again; C# locks are re-entrant on the same thread,
		/// so this does not deadlock.
		/// </summary>
		private readonly object m_commLock = new Object();
		/// <summary>
		/// Collects partial reply text in ReadPendingData until it ends with "##".
		/// </summary>
		private System.Text.StringBuilder m_pendingResponse = new System.Text.StringBuilder();
		/// <summary>
		/// Makes GetInvoice send command 60 on its first non-forced request and 61 on later ones.
		/// </summary>
		private bool m_firstInvoiceRequest = true;
		private FileLogger m_invoiceLogger = new FileLogger();
		private bool m_isDirectConnection = true;
		private string m_localIPAddress = string.Empty;
		private string m_ipAddress = string.Empty;
		/// <summary>
		/// Stays -1 until Start stores the caller's port.
		/// </summary>
		private int m_port = -1;
		private AutoResetEvent m_monitorSignal = new AutoResetEvent(false);
		private AutoResetEvent m_invoiceSignal = new AutoResetEvent(false);
		/// <summary>
		/// Null until ComputeEncryptionKey runs; EncryptBytes and DecryptBytes read .Value, which
		/// throws InvalidOperationException while it is still null.
		/// </summary>
		private byte? m_encryptionKey;
		private netReceiptHeader m_receiptHeader = new netReceiptHeader();
		private List<netReceiptDetail> m_receiptDetails = new List<netReceiptDetail>();
		private List<netPLU> m_receivedPLUList = new List<netPLU>();
		/// <summary>
		/// When false, key computation and the XOR steps return without doing anything.
		/// </summary>
		private bool m_encryptionEnabled = true;
		private int m_lastReceiptNo = -1;
		private WorkstationStatus m_WorkstationStatus;
		private TcpClient m_client;
		private bool m_keepMonitoring;
		/// <summary>
		/// While set, the status setter turns every change to Ready straight into ReadingInvoices.
		/// </summary>
		private bool StartAutomaticInvoiceReadWhenAvailable;
		private Thread m_workstationMonitorTask;
		private string ExceptionMessage;
		private int m_consecutiveFailCount;
		/// <summary>
		/// Result of the last invoice poll; any value other than OK, NoIvoice included, makes the
		/// next poll use the forced request (command 62).
		/// </summary>
		private CommandResult m_LastCommandResult;
		/// <summary>
		/// -1 means unset; the BarcodeLength getter replaces it with 19 on first read. It is
		/// static, so all instances share it.
		/// </summary>
		private static int m_barcodeLength = -1;
		#endregion

		#region ----- Events Definition -----
		/// <summary>
		/// Raised only when InvoiceReceivedWithCallback has no handlers; raising it counts as
		/// success. The int argument is the index value returned by netReceiptHeader.Parse. The
		/// detail list is the instance's own list and is cleared when the next invoice is parsed,
		/// so copy it if you keep it.
		/// </summary>
		public delegate void InvoiceReceivedDelegate(Workstation ws, netReceiptHeader header, IList<netReceiptDetail> receiptDetail, int lastReceiptNo);
		public event InvoiceReceivedDelegate InvoiceReceived;
		/// <summary>
		/// Takes priority over InvoiceReceived. Setting done to false leaves the stored serial
		/// number unchanged and makes GetInvoice report Failed, so the next poll uses the forced
		/// request.
		/// </summary>
		public delegate void InvoiceReceivedWithCallbackDelegate(Workstation ws, netReceiptHeader header, IList<netReceiptDetail> receiptDetail, int lastReceiptNo, out bool done);
		public event InvoiceReceivedWithCallbackDelegate InvoiceReceivedWithCallback;
		/// <summary>
		/// Raised by the status setter only when the value actually changes, on whichever thread
		/// made the change (the monitor thread or a caller).
		/// </summary>
		public delegate void WorkstationStatusChangedDelegate(Workstation ws, WorkstationStatus status);
		public event WorkstationStatusChangedDelegate WorkstationStatusChanged;
		#endregion

		#region ----- Constructor -----
		/// <summary>
		/// Does not connect; Start must be called to set the address and port.
		/// </summary>
		public Workstation()
		{
			EnableSmallNetwork = false;
			m_LastCommandResult = CommandResult.OK;
			m_consecutiveFailCount = 0;
		}
		#endregion

		#region ----- Public Properties -----
		/// <summary>
		/// Received PLU from Workstation will be housed within this collection.
		/// </summary>
		public List<netPLU> ReceivedPLUList { get { return m_receivedPLUList; } }
		/// <summary>
		/// Use this proeprty to get the receipt header when an invoice is received from the workstation.
		/// </summary>
		public netReceiptHeader LastReceiptHeader { get { return m_receiptHeader; } }
		/// <summary>
		/// Setting None fires the change event if the status was different; the ping that follows
		/// then moves None to Available, and to Ready if the socket is live.
		/// </summary>
		public void ResetWorkstationStatus()
		{
			WorkstationStatus = WorkstationStatus.None;
			CheckAvailability();
		}

		/// <summary>
		/// Use this proeprty to get the receipt details list when an invoice is received from the workstation.
		/// </summary>
		public List<netReceiptDetail> LastReceiptDetails { get { return m_receiptDetails; } }

		/// <summary>
		/// This property holds the Date/Time of the last received invoice from the Workstation.
		/// </summary>
		public System.DateTime LastReceivedInvoiceTime { get; set; }

		private int GetLastReceivedInvoiceNoFromMemory()
		{
			if (Settings.Default.LastInvoiceNoList == null)
			{
				Settings.Default.LastInvoiceNoList = new StringCollection();
				return -1;
			}
			foreach (string ip in Settings.Default.LastInvoiceNoList)
			{
				if (ip.StartsWith(IPAddress + "-"))
				{
					int res = Convert.ToInt32(ip.Split('-')[1]);
					return res;
				}
			}
			return -1;
		}
		/// <summary>
		/// Overwrites this IP's entry or appends a new one, saving the settings each time. The list
		/// must already exist; ParseInvoice ensures this by reading it first.
		/// </summary>
		private void SetLastReceivedInvoiceNo(int invoiceNo)
		{
			for (int i = 0; i < Settings.Default.LastInvoiceNoList.Count; i++)
			{
				if (Settings.Default.LastInvoiceNoList[i].StartsWith(IPAddress + "-"))
				{
					Settings.Default.LastInvoiceNoList[i] = (this.IPAddress + "-" + invoiceNo.ToString());
					Settings.Default.Save();
					return;
				}
			}
			Settings.Default.LastInvoiceNoList.Add(this.IPAddress + "-" + invoiceNo.ToString());
			Settings.Default.Save();
		}

		/// <summary>
		/// Indicates whether the workstation is connected/ready/availble or not?
		/// </summary>
		public bool IsReady => this.WorkstationStatus == WorkstationStatus.Ready || this.WorkstationStatus == WorkstationStatus.Available || this.WorkstationStatus == WorkstationStatus.None;
		/// <summary>
		/// Gets the IP Address of the workstation the object is monitoring.
		/// </summary>
		public string IPAddress { get { return m_ipAddress; } }

		/// <summary>
		/// A direct connection means the workstation is this machine, so ping and connect go to
		/// loopback.
		/// </summary>
		private string EffectiveIPAddress()
		{
			if (m_isDirectConnection)
			{
				return "127.0.0.1";
			}
			return m_ipAddress;
		}

		/// <summary>
		/// Gets the port the object is using to send command.
		/// </summary>
		public int Port { get { return m_port; } }
		/// <summary>
		/// Gets the "IPAddress:Port" the object is using to send command.
		/// </summary>
		public string FullAddress { get { return string.Format("{0}:{1}", IPAddress, Port); } }
		/// <summary>
		/// Indicates whether the object has running tasks or not? These tasks include sending command to workstation and receiving the invoices.
		/// </summary>
		public static bool IsRunning { get; set; } = false;
		/// <summary>
		/// Gets the current status of the workstation.
		/// </summary>
		public WorkstationStatus WorkstationStatus
		{
			get { return m_WorkstationStatus; }
			private set
			{
				// Notifies only on a real change. When the new value is Ready and auto-read is on,
				// the recursive set moves on to ReadingInvoices, so listeners see Ready followed
				// by ReadingInvoices.
				if (value != m_WorkstationStatus)
				{
					m_WorkstationStatus = value;
					if (WorkstationStatusChanged != null)
					{
						WorkstationStatusChanged(this, m_WorkstationStatus);
					}
					if (m_WorkstationStatus == WorkstationStatus.Ready && StartAutomaticInvoiceReadWhenAvailable)
					{
						WorkstationStatus = WorkstationStatus.ReadingInvoices;
					}
				}
			}
		}
		/// <summary>
		/// Gets the last error happened while interacting with the workstation.
		/// </summary>
		public string LastError { get { return ExceptionMessage; } }

		/// <summary>
		/// Opens nothing. It returns true only for an existing client that reports Connected and is
		/// writable within a 1-microsecond poll. As a side effect it promotes Available to Ready.
		/// </summary>
		private bool ConnectWorkstation()
		{
			if (m_client == null)
			{
				return false;
			}
			if (!m_client.Connected)
			{
				return false;
			}
			if (!m_client.Client.Poll(1, SelectMode.SelectWrite))
			{
				return false;
			}
			if (WorkstationStatus == WorkstationStatus.Available)
			{
				WorkstationStatus = WorkstationStatus.Ready;
			}
			return true;
		}

		/// <summary>
		/// For internal use only!!!
		/// </summary>
		public static bool EnableLog { get; set; } = false;
		public static int BarcodeLength
		{
			get
			{
				if (m_barcodeLength == -1)
				{
					m_barcodeLength = 19;
				}
				return m_barcodeLength;
			}
			set
			{
				m_barcodeLength = value;
			}
		}
		/// <summary>
		/// The constructor sets this to false; only code in this assembly can change it.
		/// </summary>
		public bool EnableSmallNetwork { get; internal set; }
		#endregion

		#region ----- Public Functions -----
		/// <summary>
		/// Starts the background task of communication to the workstation
		/// </summary>
		/// <param name="workstation_ip">The IP Address of the workstation the program is going to monitor</param>
		/// <param name="port">The port to be used for communication with the workstation</param>
		/// <param name="is_direct_connection">Optional: If this parameter is TRUE, the program considers the workstation passed is itself for sending commands</param>
		/// <returns></returns>
		public CommandResult Start(string workstation_ip, int port, bool is_direct_connection = false)
		{
			ProtocolCodec.SerializePlu(new netPLU());
			if (!ValidateIPAddress(ref workstation_ip))
			{
				WorkstationStatus = WorkstationStatus.Error;
				return CommandResult.InvalidIPFormat;
			}
			m_ipAddress = workstation_ip;
			m_port = port;
			m_isDirectConnection = is_direct_connection;
			IsRunning = true;
			WorkstationStatus = WorkstationStatus.None;
			// With small networking on, no thread is started and the caller must drive polling
			// through CheckInoice.
			if (!NetworkManager.SmallNetwork)
			{
				StartMonitoring();
			}
			// Static, so this turns logging on for every instance.
			EnableLog = true;
			m_invoiceLogger.Initialize(IPAddress);
			return CommandResult.OK;
		}

		/// <summary>
		/// Stops the background task and releases the resources used by Workstation object
		/// </summary>
		public void Dispose()
		{
			// Clear the flag before Join so the loop can end. Join can block for up to one ping
			// timeout plus NetworkSettings.NetworkDelay.
			m_keepMonitoring = false;
			if (m_workstationMonitorTask != null)
			{
				m_workstationMonitorTask.Join();
			}
			Disconnect();
		}

		/// <summary>
		/// Connects straight to m_ipAddress:Port rather than EffectiveIPAddress and sends "DSEPOS"
		/// plus 'I' in code page 1256. It reads up to 30 bytes, decrypts them, and compares the
		/// text against the end of the local address. Any exception gives ConnectionFailed.
		/// </summary>
		private CommandResult Handshake()
		{
			var readBuffer = new byte[30];
			string recvInfo = "";
			string command = String.Format("DSEPOS{0}", 'I');
			if (m_client == null)
			{
				m_client = new TcpClient();
			}
			try
			{
				m_client.Connect(new IPEndPoint(System.Net.IPAddress.Parse(m_ipAddress), Port));
				// The local address must be known before the key is computed, because the key is
				// derived from it when the connection is not direct.
				m_localIPAddress = (m_client.Client.LocalEndPoint as System.Net.IPEndPoint).Address.ToString();
				ComputeEncryptionKey();
				m_client.Client.Send(System.Text.Encoding.GetEncoding(1256).GetBytes(command));
				int bytesRead = m_client.Client.Receive(readBuffer);
				DecryptBytes(readBuffer, bytesRead);
				recvInfo = Encoding.GetEncoding(1256).GetString(readBuffer, 0, bytesRead);
				if (m_localIPAddress.EndsWith(recvInfo))
				{
					return CommandResult.OK;
				}
			}
			catch (System.Exception)
			{
				return CommandResult.ConnectionFailed;
			}
			return CommandResult.OK;
		}

		/// <summary>
		/// Obtain DLL and Assembly version of the SDK
		/// </summary>
		/// <param name="modelDllName">Name of the Model DLL SDK is refrencing</param>
		/// <param name="modelDllVersion">Version of the Model DLL SDK is refrencing</param>
		/// <param name="netDllName">Name of the SDK DLL</param>
		/// <param name="netDllVersion">Version of the SDK Assembly !!!NOT DLL!!!</param>
		public void GetDllVersion(out string modelDllName, out string modelDllVersion, out string netDllName, out string netDllVersion)
		{
			modelDllName = Model.Global.DllName;
			modelDllVersion = Model.Global.DllVersion;
			netDllName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
			// This is the assembly version, not the file version.
			netDllVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// Changes the measurement unit of the device to either KG (kilo gram) or Pound
		/// </summary>
		/// <param name="unit">Is <see cref="WeightUnit"/> enumwhich specifies either KG or Pound</param>
		public void SetWeightUnit(WeightUnit unit)
		{
			// Static global setting, so it affects every instance.
			Selvaren.Model.Global.ActiveWeightUnit = unit;
		}
		#endregion

		#region ----- Private Functions -----
		/// <summary>
		/// Requires exactly four dot-separated parts. Convert.ToByte throws for non-numeric text or
		/// values outside 0–255 (for example, "256"), and the catch turns that into false. On
		/// success, address is rebuilt without leading zeros.
		/// </summary>
		private bool ValidateIPAddress(ref string address)
		{
			string[] parts =
			address.Split('.');
			if (parts.Length != 4)
			{
				return false;
			}
			address = string.Empty;
			foreach (string part in parts)
			{
				try
				{
					byte value = Convert.ToByte(part);
					if (value > 255)
					{
						return false;
					}
					if (address == string.Empty)
					{
						address = value.ToString();
					}
					else
					{
						address = address + "." + value.ToString();
					}
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;
		}

		private void ComputeEncryptionKey()
		{
			int checksum = 0;
			if (!m_encryptionEnabled)
			{
				return;
			}
			string ipAddress;
			if (m_isDirectConnection)
			{
				ipAddress = m_ipAddress;
			}
			else
			{
				ipAddress = m_localIPAddress;
			}
			for (int i = 0; i < ipAddress.Length; i++)
			{
				if (ipAddress[i] != '.')
				{
					checksum += i * (ipAddress[i] - 48);
				}
			}
			m_encryptionKey = (byte)(checksum % 255);
		}
		/// <summary>
		/// True when any address DNS resolves for this machine's name matches the local endpoint
		/// address of the socket.
		/// </summary>
		private bool IsLocalAddress()
		{
			IPAddress[] array = Dns.GetHostAddresses(Environment.MachineName);
			foreach (IPAddress ipAddress in array)
			{
				if (ipAddress.ToString().Equals(m_localIPAddress))
				{
					return true;
				}
			}
			return false;
		}

		private void StartMonitoring()
		{
			m_keepMonitoring = true;
			m_workstationMonitorTask = new Thread(new ParameterizedThreadStart(MonitorWorkstation));
			// A background thread does not keep the process alive on exit.
			m_workstationMonitorTask.IsBackground = true;
			m_workstationMonitorTask.Start(m_monitorSignal);
		}

		/// <summary>
		/// Calls this method to read the invoices saved in the workstation. You have to call this method regularly to make sure receive
		/// the invoices in timely fashion.
		/// </summary>
		/// <param name="readInvoice">If for some reasons, you don't want to read invoices from workstation, pass false to this parameter. You can pass true to read the invoices.</param>
		public void CheckInoice(bool readInvoice)
		{
			CheckAvailability();
			if (!readInvoice)
			{
				SendKeepAlive();
				return;
			}
			if (m_WorkstationStatus == WorkstationStatus.ReadingInvoices)
			{
				if (m_LastCommandResult == CommandResult.OK)
				{
					m_LastCommandResult = GetInvoice(false);
					return;
				}
				m_LastCommandResult = GetInvoice(true);
			}
		}

		/// <summary>
		/// Pings first so the status is current, then either polls for an invoice (normal request
		/// after an OK result, forced request otherwise) or sends a keep-alive while ready. It
		/// sleeps NetworkDelay between passes until Dispose clears m_keepMonitoring.
		/// </summary>
		private void MonitorWorkstation(object state)
		{
			while (m_keepMonitoring)
			{
				CheckAvailability();
				if (m_WorkstationStatus == WorkstationStatus.ReadingInvoices)
				{
					if (m_LastCommandResult == CommandResult.OK)
					{
						m_LastCommandResult = GetInvoice(false);
					}
					else
					{
						m_LastCommandResult = GetInvoice(true);
					}
				}
				else if (IsReady)
				{
					SendKeepAlive();
				}
				Thread.Sleep(NetworkSettings.NetworkDelay);
			}
		}

		/// <summary>
		/// Calls this method to check whether the workstation can be reached or not?
		/// </summary>
		public void CheckAvailability()
		{
			using Ping ping = new Ping();
			// Pings with a 1000 ms timeout. Any exception is swallowed and the status is left
			// unchanged.
			try
			{
				PingReply reply = ping.Send(EffectiveIPAddress(), 1000);
				if (reply.Status != IPStatus.Success)
				{
					// With TimeoutBypassCount 3, the first two failed pings return early with the
					// status unchanged; the third resets the counter and sets Unavailable. A count
					// of 0 or 1 marks the device unavailable on the first failure.
					if (NetworkManager.TimeoutBypassCount > 1)
					{
						m_consecutiveFailCount++;
						if (m_consecutiveFailCount < NetworkManager.TimeoutBypassCount)
						{
							return;
						}
						m_consecutiveFailCount = 0;
					}
					WorkstationStatus = WorkstationStatus.Unavailable;
				}
				else
				{
					m_consecutiveFailCount = 0;
					// A successful ping only promotes Unavailable or None; statuses such as
					// DataSyncing or ReadingInvoices are left as they are.
					if (WorkstationStatus == WorkstationStatus.Unavailable || WorkstationStatus == WorkstationStatus.None)
					{
						WorkstationStatus = WorkstationStatus.Available;
					}
				}
				// Only an already-live socket counts. No connection attempt is made here;
				// EnsureConnected does that when a command is sent.
				if (WorkstationStatus == WorkstationStatus.Available && ConnectWorkstation())
				{
					WorkstationStatus = WorkstationStatus.Ready;
				}
			}
			catch (System.Exception)
			{

			}
		}

		private void SetTimeout()
		{
			// Marks the shared session as timed out and ends its command.
			m_session.LastResult = CommandResult.Timeout;
			m_session.EndCommand();
		}

		/// <summary>
		/// Sums every byte except the last, modulo 256, and maps 35, 0, 10 and 13 to 36 so the
		/// checksum can never look like a terminator or line break. Example: a sum of 291 gives 35,
		/// then 36, so the last byte must be 36.
		/// </summary>
		private bool VerifyChecksum(string data, char checksumChar)
		{
			int sum = 0;
			byte[] array = System.Text.Encoding.GetEncoding(1256).GetBytes(data);
			for (int i = 0; i < array.Length - 1; i++)
			{
				sum += array[i];
			}

			sum %= 256;

			// Make sure the checksum is not # and 0 and CR and NL
			if (sum == 35 || sum == 0 || sum == 10 || sum == 13)
			{
				sum = 36;
			}
			if (sum == array[array.Length - 1])
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Skips the three '@#@' header bytes but includes the command byte. Example: payload bytes
		/// totalling 300 give 44. A result equal to '#' is bumped by one so it cannot be mistaken
		/// for the "##" terminator.
		/// </summary>
		byte ComputeChecksum(List<byte> data)
		{
			var checksum = 0;
			for (int i = 3; i < data.Count; i++)
			{
				checksum += data[i];
			}
			checksum = (byte)(checksum % 256);
			if (checksum == (byte)'#')
			{
				checksum++;
			}
			return (byte)checksum;
		}
		/// <summary>
		/// Reconnects if needed and sends one unencrypted '^' byte under the comm lock. Returns
		/// false if the connection cannot be made or the send throws a SocketException.
		/// </summary>
		private bool SendKeepAlive()
		{
			try
			{
				if (!EnsureConnected())
				{
					return false;
				}
				lock (m_commLock)
				{
					m_client?.Client.Send(new byte[] { (byte)'^' });
				}
			}
			catch (SocketException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets DataSyncing for the length of the command; IsReady is false in that state, so other
		/// public commands return Busy meanwhile. The status is always set back to Ready
		/// afterwards, even after a failure, unless invoices are being read, in which case
		/// ReadingInvoices is kept.
		/// </summary>
		private CommandResult SendCommand(WorkstationSession session, bool encrypt, out string response)
		{
			response = "";
			var result = CommandResult.OK;
			if (m_WorkstationStatus != WorkstationStatus.ReadingInvoices)
			{
				WorkstationStatus = WorkstationStatus.DataSyncing;
			}
			try
			{
				lock (m_commLock)
				{
					if (!EnsureConnected())
					{
						result = CommandResult.SendingDataFailed;
					}
					else
					{
						// Append the checksum  if it's not an old command
						if (session.Buffer().Count > 4)
						{
							session.Buffer().Add(ComputeChecksum(session.Buffer()));
						}
						// "##" terminates the frame. The session buffer is modified in place.
						session.Buffer().Add((byte)0x23);
						session.Buffer().Add((byte)0x23);
						// Encryption covers the whole frame, header and terminator included.
						if (encrypt)
						{
							// The address can still be empty when the socket was opened by
							// EnsureConnected rather than Handshake, and the key needs it.
							if (m_localIPAddress == string.Empty)
							{
								m_localIPAddress = (m_client.Client.LocalEndPoint as System.Net.IPEndPoint).Address.ToString();
							}
							ComputeEncryptionKey();
							EncryptBytes(session.Buffer());
						}
						m_client.GetStream().Flush();
						m_client.Client.Send(session.Buffer().ToArray(), SocketFlags.None);
						// The reply is read with decryption, using the same key that was just
						// computed.
						result = ReceiveResult(true, out response);
					}
				}
			}
			catch (SocketException)
			{
				result = CommandResult.SendingDataFailed;
			}
			if (m_WorkstationStatus != WorkstationStatus.ReadingInvoices)
			{
				WorkstationStatus = WorkstationStatus.Ready;
			}
			return result;
		}

		/// <summary>
		/// XOR is its own inverse, so DecryptBytes applies the same step to replies.
		/// </summary>
		private void EncryptBytes(List<byte> data)
		{
			if (!m_encryptionEnabled)
			{
				return;
			}
			for (int i = 0; i < data.Count; i++)
			{
				data[i] ^= m_encryptionKey.Value;
			}
		}


		/// <summary>
		/// Polls the stream for up to 20 seconds, decrypting and decoding each chunk as code page
		/// 1256, and stops once the text ends in "##". The returned text keeps the terminator.
		/// Exceptions give ReceivingDataFailed.
		/// </summary>
		private CommandResult ReceiveResult(bool decrypt, out string response)
		{
			ElapsedTimer timer = new ElapsedTimer();
			response = "";
			// This reconnects if needed; the ConnectWorkstation check that follows decides whether
			// reading goes ahead.
			EnsureConnected();
			if (!ConnectWorkstation())
			{
				return CommandResult.SendingDataFailed;
			}
			var readBuffer = new byte[1024];
			StringBuilder stringBuilder = new StringBuilder();
			var waitTime = 20;
			timer.Restart();
			NetworkStream stream = m_client.GetStream();
			try
			{
				lock (m_commLock)
				{
					do
					{
						if (stream.CanRead)
						{
							while (stream.DataAvailable)
							{
								var bytesRead = stream.Read(readBuffer, 0, 1024);
								if (decrypt)
								{
									DecryptBytes(readBuffer, bytesRead);
								}
								stringBuilder.Append(System.Text.Encoding.GetEncoding(1256).GetString(readBuffer, 0, bytesRead));
								if (stringBuilder.ToString().EndsWith("##"))
								{

									response = stringBuilder.ToString();
									// Text in front of the reply is dropped by cutting at the
									// first "DSIR", so "^DSIR...##" becomes "DSIR...##". A reply
									// with neither a leading "DS" nor any "DSIR" is rejected.
									if (!response.StartsWith("DS"))
									{
										var index = response.IndexOf("DSIR");
										if (index == -1)
										{
											response = string.Empty;
											return CommandResult.BadFormatDataReceived;
										}
										response = response.Substring(index);
									}
									return CommandResult.OK;
								}
							}
						}
					}
					while (timer.ElapsedSeconds <= waitTime);
					// A timeout is also recorded on the shared session.
					m_session.LastResult = CommandResult.Timeout;
					return CommandResult.Timeout;
				}
			}
			catch (System.Exception)
			{
				return CommandResult.ReceivingDataFailed;
			}
		}

		/// <summary>
		/// Expects the text to end in 'D' followed by two characters (such as "D##") and cuts those
		/// three off. It then splits on "DS"; element 1 is the header. If the stored serial equals
		/// this one, the invoice was already handled and true is returned without raising an event.
		/// Otherwise the details are built, the invoice is logged, and the serial is stored only if
		/// a handler accepts it. Any exception is saved as LastError and gives false.
		/// </summary>
		private bool ParseInvoice(string data)
		{
			int index = 0;
			try
			{
				if (data[data.Length - 1 - 2] != 'D')
				{
					return false;
				}
				data = data.Substring(0, data.Length - 1 - 2);
				m_receiptDetails.Clear();
				string[] array = data.Split(new string[1] { "DS" }, StringSplitOptions.None);
				if (!netReceiptHeader.Parse(ref m_receiptHeader, array[1], out index))
				{
					return false;
				}
				LastReceivedInvoiceTime = m_receiptHeader.Receipt_time;
				if (GetLastReceivedInvoiceNoFromMemory() == m_receiptHeader.Serial_no)
				{
					return true;
				}
				// The loop starts at element 1, so the header segment is offered too; segments for
				// which Create returns null are skipped.
				for (int i = 1; i < array.Length; i++)
				{
					var detail = netReceiptDetail.Create(m_receiptHeader.Receipt_no, array[i]);
					if (detail != null) m_receiptDetails.Add(detail);
				}
				// Logging happens before the event, so an invoice the handler rejects is still
				// written to the log.
				SaveInvoice();
				if (SendInvoiceReceivedEvent(index))
				{
					SetLastReceivedInvoiceNo(m_receiptHeader.Serial_no);
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionMessage = ex.Message;
				return false;
			}
		}

		private void SaveInvoice()
		{
			m_invoiceLogger.QueueReceiptHeader(m_receiptHeader);
			m_invoiceLogger.QueueReceiptDetails(m_receiptDetails);
			m_invoiceLogger.FlushReceiptLog();
			m_invoiceLogger.FlushDetailLog();
		}
		private bool ParsePluResponse(string data)
		{
			// Groups 1–7 capture position, product id, name, price, barcode and the
			// single-character unit and attribute.
			Match match = Regex.Match(data, ".*Position=([0-9]+).*ProdID=([0-9]+).*Name=(.*),Price=([0-9]*),Barcode=(.*),Unit=(.)Attrib=(.).*");
			if (!match.Success)
			{
				return false;
			}
			if (!VerifyChecksum(data, match.Groups[8].Value[0]))
			{
				return false;
			}
			netPLU plu = new netPLU();
			// Position is zero-based and memory is one-based, so "Position=4" is stored as memory
			// 5.
			plu.memory = Convert.ToInt32(match.Groups[1].Value) + 1;
			plu.prod_id = Convert.ToInt32(match.Groups[2].Value);
			plu.name = match.Groups[3].Value;
			plu.price = Convert.ToInt32(match.Groups[4].Value);
			plu.barcode = match.Groups[5].Value;
			plu.unit = (byte)match.Groups[6].Value[0];
			plu.attrib = (byte)match.Groups[7].Value[0];
			m_receivedPLUList.Add(plu);
			return true;
		}

		/// <summary>
		/// Builds '@#@', the command, and text encoded in code page 1256 in the shared session;
		/// SendCommand then adds the checksum and "##".
		/// </summary>
		private CommandResult SendCommandWithText(byte command, string text, out string response)
		{
			response = string.Empty;
			m_session.BeginCommand();
			m_session.Buffer().Add((byte)'@');
			m_session.Buffer().Add((byte)'#');
			m_session.Buffer().Add((byte)'@');
			m_session.Buffer().Add(command);
			m_session.Buffer().AddRange(System.Text.Encoding.GetEncoding(1256).GetBytes(text));
			m_session.State = BufferState.CommandPending;
			return SendCommand(m_session, true, out response);
		}

		/// <summary>
		/// The frame is exactly 4 bytes, so SendCommand adds no checksum.
		/// </summary>
		private CommandResult SendSimpleCommand(byte command, out string response)
		{
			response = string.Empty;
			m_session.BeginCommand();
			m_session.Buffer().Add((byte)'@');
			m_session.Buffer().Add((byte)'#');
			m_session.Buffer().Add((byte)'@');
			m_session.Buffer().Add(command);
			m_session.State = BufferState.CommandPending;
			return SendCommand(m_session, true, out response);
		}

		/// <summary>
		/// Same as SendCommandWithText, but the payload bytes are sent unchanged.
		/// </summary>
		private CommandResult SendCommandWithData(byte command, byte[] data, out string response)
		{
			response = string.Empty;
			m_session.BeginCommand();
			m_session.Buffer().Add((byte)'@');
			m_session.Buffer().Add((byte)'#');
			m_session.Buffer().Add((byte)'@');
			m_session.Buffer().Add(command);
			m_session.Buffer().AddRange(data);
			m_session.State = BufferState.CommandPending;
			return SendCommand(m_session, true, out response);
		}

		/// <summary>
		/// Uses a fresh session, so the shared buffer is left untouched, though the shared State is
		/// still set. The packet number is written as text with EncodeIntAsText, followed by a line
		/// feed (10) before the data.
		/// </summary>
		private CommandResult SendPackedCommand(int packetNumber, byte command, byte[] data, out string response)
		{
			response = "";
			WorkstationSession packet = new WorkstationSession();
			packet.Buffer().Add((byte)'@');
			packet.Buffer().Add((byte)'#');
			packet.Buffer().Add((byte)'@');
			packet.Buffer().Add(command);
			packet.Buffer().AddRange(ProtocolCodec.EncodeIntAsText(packetNumber));
			packet.Buffer().Add((byte)10);
			packet.Buffer().AddRange(data);
			m_session.State = BufferState.CommandPending;
			return SendCommand(packet, true, out response);
		}

		/// <summary>
		/// Sends the text as is, without the '@#@' header. A checksum is still appended when it is
		/// longer than 4 bytes, and "##" is always added.
		/// </summary>
		private CommandResult SendRawCommand(string text, out string response)
		{
			byte[] bytes = System.Text.Encoding.GetEncoding(1256).GetBytes(text);
			WorkstationSession rawCommand = new WorkstationSession();
			foreach (byte item in bytes)
			{
				rawCommand.Buffer().Add(item);
			}
			return SendCommand(rawCommand, true, out response);
		}

		/// <summary>
		/// Delivers the invoice only while ReadingInvoices is active; otherwise it returns false,
		/// so the serial is not stored and the invoice is fetched again later. Exceptions thrown by
		/// handlers are swallowed and count as not done.
		/// </summary>
		private bool SendInvoiceReceivedEvent(int lastReceiptNo)
		{
			try
			{
				if (m_WorkstationStatus != WorkstationStatus.ReadingInvoices)
				{
					return false;
				}
				if (InvoiceReceivedWithCallback != null)
				{
					bool done;
					InvoiceReceivedWithCallback(this, m_receiptHeader, m_receiptDetails, lastReceiptNo, out done);
					Log.Information($"MAIN_EVENT_TRY: ReceivedInvoiceEventHandler was called with {m_receiptHeader.Serial_no} invoice. The return value is {done}");
					return done;
				}
				if (InvoiceReceived != null)
				{
					Log.Information($"MAIN_EVENT_TRY: {m_receiptHeader.Serial_no} was called!");
					InvoiceReceived(this, m_receiptHeader, m_receiptDetails, lastReceiptNo);
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Initialize an empty memory map and returns it
		/// </summary>
		/// <returns>Memory map (maximum value is 70)</returns>
		public List<int> GetEmptyMemoryMap()
		{
			List<int> list = new List<int>();
			for (int i = 0; i < 70; i++)
			{
				list.Add(0);
			}
			return list;
		}
		/// <summary>
		/// Ascending order by memory slot, for List.Sort.
		/// </summary>
		private int ComparePluByMemory(netPLU first, netPLU second)
		{
			if (first.memory == second.memory)
			{
				return 0;
			}
			if (first.memory < second.memory)
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Only the first length bytes are XORed, so leftover bytes from earlier reads stay as they
		/// are.
		/// </summary>
		private void DecryptBytes(byte[] data, int length)
		{
			if (!m_encryptionEnabled)
			{
				return;
			}
			for (int i = 0; i < length; i++)
			{
				data[i] ^= m_encryptionKey.Value;
			}
		}
		/// <summary>
		/// Runs only when the socket is live and the session is Receiving. It collects undecrypted
		/// text until it ends with "##", then passes it to CompleteResponse and empties the
		/// builder.
		/// </summary>
		private void ReadPendingData()
		{
			if (!ConnectWorkstation() || m_session.State != BufferState.Receiving)
			{
				return;
			}
			byte[] readBuffer = new byte[1024];
			Monitor.Enter(m_commLock);
			if (m_client.Available > 0)
			{
				NetworkStream stream = m_client.GetStream();
				if (stream.CanRead)
				{
					while (stream.DataAvailable)
					{
						int bytesRead = stream.Read(readBuffer, 0, 1024);
						m_pendingResponse.Append(System.Text.Encoding.GetEncoding(1256).GetString(readBuffer, 0, bytesRead));
					}
				}
			}
			Monitor.Exit(m_commLock);
			if (m_pendingResponse.Length > 0 && m_pendingResponse.ToString().EndsWith("##"))
			{
				CompleteResponse(m_pendingResponse.ToString());
				m_pendingResponse.Length = 0;
			}
		}

		/// <summary>
		/// Stores the reply on the session and ends its command.
		/// </summary>
		private void CompleteResponse(string response)
		{
			m_session.UserData = response;
			m_session.EndCommand();
		}
		/// <summary>
		/// Replaces a dead or missing socket with a new TcpClient to the effective address and sets
		/// Ready, which fires the change event. Before Start the port is -1, Connect throws
		/// ArgumentOutOfRangeException, and the result is false. A failure with port 0 is rethrown
		/// as a programming-error exception instead.
		/// </summary>
		private bool EnsureConnected()
		{
			try
			{
				if (!ConnectWorkstation())
				{
					if (m_client != null)
					{
						this.Disconnect();
					}
					m_client = new TcpClient();
					m_client.Connect(EffectiveIPAddress(), Port);
					this.WorkstationStatus = WorkstationStatus.Ready;
				}
			}
			catch (System.Exception)
			{
				if (Port == 0)
				{
					throw new System.Exception(SystemStrings.PROGRAMMING_ERROR);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shuts the socket down cleanly only if it is still connected. It always closes it and
		/// sets it to null, so the next EnsureConnected builds a new client.
		/// </summary>
		private void Disconnect()
		{
			if (m_client != null)
			{
				if (m_client.Connected)
				{
					m_client.Client.Shutdown(SocketShutdown.Both);
					m_client.Client.Disconnect(true);
				}
				m_client.Close();
				m_client = null;
			}
		}
		#endregion

		#region ----- Sending Command -----

		/// <summary>
		/// Truncates title and message to 25 and 84 characters before checking them. Duration must
		/// be 1000–20000; an empty title gives error code "1001" and a bad duration "1002". Example
		/// payload: "EHi@T@3000#True$False&amp;", sent with command 'J'. Success requires the reply
		/// to be exactly "J".
		/// </summary>
		public CommandResult SendMessage(string message, string title, int duration, bool close_by_key, bool beep)
		{
			if (title.Length > 25)
			{
				title = title.Substring(0, 25);
			}
			if (message.Length > 84)
			{
				message = message.Substring(0, 84);
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (message.Length == 0)
			{
				return CommandResult.MessageEmpty;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!EnsureConnected())
			{
				return CommandResult.ConnectionFailed;
			}
			if (message.Length == 0 || title.Length == 0)
			{
				ExceptionMessage = "1001";
				return CommandResult.ExceptionError;
			}
			if (!m_session.IsReady)
			{
				return CommandResult.Busy;
			}
			if (duration < 1000 || duration > 20000)
			{
				ExceptionMessage = "1002";
				return CommandResult.ExceptionError;
			}
			string text = "E" + message + "@" + title + "@" + duration.ToString() + "#" + close_by_key.ToString() + "$" + beep.ToString() + "&";
			string response;
			CommandResult commandResult = SendCommandWithData(Convert.ToByte('J'), System.Text.Encoding.GetEncoding(1256).GetBytes(text), out response);
			if (commandResult != CommandResult.OK)
			{
				return commandResult;
			}
			m_session.EndCommand();
			if (response == String.Format("{0}", 'J'))
			{
				return CommandResult.OK;
			}
			return CommandResult.Failed;
		}

		/// <summary>
		/// Sends command 113; ProtocolCodec.ParseRecord fills the workstation number and active
		/// user. On an early exit the outputs stay at -1 and empty strings.
		/// </summary>
		public CommandResult SendPing(out int workstationNo, out string activeUserName, out string activeUserRole)
		{
			activeUserName = (activeUserRole = string.Empty);
			workstationNo = -1;
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!EnsureConnected())
			{
				return CommandResult.ConnectionFailed;
			}
			if (!m_session.IsReady)
			{
				return CommandResult.Busy;
			}
			string response;
			CommandResult commandResult = SendSimpleCommand(113, out response);
			if (commandResult != CommandResult.OK)
			{
				return commandResult;
			}
			if (!ProtocolCodec.ParseRecord(response, out workstationNo, out activeUserName, out activeUserRole))
			{
				return CommandResult.BadFormatDataReceived;
			}
			m_session.EndCommand();
			return CommandResult.OK;
		}

		/// <summary>
		/// A validation failure returns ExceptionError, with the validator's message available
		/// through LastError. Success is judged only by ProtocolCodec.IsEndOfData on the reply to
		/// command 100.
		/// </summary>
		public CommandResult SendPLUSingle(netPLU plu)
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			CommandResult commandResult = SettingsValidator.ValidatePlu(plu, out ExceptionMessage);
			if (commandResult != CommandResult.OK)
			{
				return CommandResult.ExceptionError;
			}
			string response;
			byte[] bytes = ProtocolCodec.SerializePluText(plu);
			SendCommandWithData(100, bytes, out response);
			m_session.EndCommand();
			if (ProtocolCodec.IsEndOfData(response))
			{
				return CommandResult.OK;
			}
			return CommandResult.Failed;
		}

		public CommandResult SendEnableMemoryMap(bool enable = true)
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			string response;
			// Command 110 with payload "1" to enable or "0" to disable.
			return SendCommandWithText(110, enable ? "1" : "0", out response);
		}

		/// <summary>
		/// Needs exactly 70 entries, joined with ';' (for example "0;3;0;…"), sent as command 109.
		/// </summary>
		public CommandResult SendMemoryMap(List<int> listOfMemories)
		{
			if (listOfMemories == null)
			{
				return CommandResult.NullObject;
			}
			if (listOfMemories.Count != 70)
			{
				return CommandResult.InvalidNumberOfItems;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			string response;
			return SendCommandWithText(109, string.Join(";", listOfMemories), out response);
		}

		/// <summary>
		/// Sorts the caller's list in place by memory and sets attrib 0x4e on each PLU, changing
		/// the caller's objects. Gaps from slot 1 are filled with blank PLUs, and the list is
		/// padded to at least 35. Example: memories 2 and 5 give blank 1, PLU 2, blanks 3–4, PLU 5,
		/// blanks 6–35, which is 35 slots. Slots are sent five per pack with pack numbers counting
		/// from 0, so 35 slots take 7 packs.
		/// </summary>
		public CommandResult SendPLUAll(List<netPLU> pluList, out int count)
		{
			count = 0;
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			CommandResult commandResult;
			List<byte> pack = new List<byte>();
			List<netPLU> slots = new List<netPLU>();
			string response = "";
			if (pluList == null)
			{
				return CommandResult.NullObject;
			}
			if (pluList.Count == 0)
			{
				return CommandResult.PLUListEmpty;
			}
			pluList.Sort(ComparePluByMemory);
			commandResult = SettingsValidator.ValidatePluList(pluList, out ExceptionMessage);
			if (commandResult != CommandResult.OK)
			{
				return commandResult;
			}
			int i = 1;
			foreach (netPLU plu in pluList)
			{
				for (int j = i; j < plu.memory; j++)
				{
					slots.Add(netPLU.BlankPLU(j));
				}
				plu.attrib = 0x4e;
				slots.Add(plu);
				i = plu.memory + 1;
			}
			for (int k = i; k <= 35; k++)
			{
				slots.Add(netPLU.BlankPLU(k));
			}
			int iteration = 0;
			int packNumber = 0;
			byte packCommand = (byte)'e';
			// A final partial pack is padded with empty PLUs. Only a timeout aborts; other pack
			// failures carry on to the next pack.
			while (iteration < slots.Count)
			{
				for (int l = 0; l < 5; l++)
				{
					byte[] pluText;
					if (iteration < slots.Count)
					{
						pluText = ProtocolCodec.SerializePluText(slots[iteration]);
					}
					else if (iteration > 34)
					{
						pluText = ProtocolCodec.SerializePluText(netPLU.EmptyPLU());
					}
					else
					{
						pluText = ProtocolCodec.SerializePluText(netPLU.BlankPLU(iteration + 1));
					}
					iteration++;
					// The pack that holds the last real slot is sent with command 114 instead of
					// 'e'.
					if (iteration == slots.Count)
					{
						packCommand = 114;
					}
					pack.AddRange(pluText);
				}
				commandResult = SendPackedCommand(packNumber++, packCommand, pack.ToArray(), out response);
				if (commandResult == CommandResult.Timeout)
				{
					return commandResult;
				}
				pack.Clear();
				Thread.Sleep(100);
			}
			// The last reply must report a count equal to the number of slots sent, blanks
			// included.
			if (!ProtocolCodec.TryParseCount(response, out count))
			{
				return CommandResult.Failed;
			}
			if (count == slots.Count)
			{
				return CommandResult.OK;
			}
			return CommandResult.Failed;
		}

		public CommandResult SendSystemSetting(netSystemSetting setting)
		{
			string response;
			CommandResult result = CommandResult.OK;
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			result = SettingsValidator.ValidateSystemSetting(setting, out ExceptionMessage);
			if (result != CommandResult.OK)
			{
				return result;
			}
			// The setting's command string goes out raw, without the '@#@' header.
			return SendRawCommand(setting.GetCommandString(), out response);
		}
		public CommandResult SendPrinterSetting(netPrinterSetting setting)
		{
			string response;
			CommandResult result = CommandResult.OK;
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			// Overwrites these two fields on the caller's object before validating it.
			setting.ColorLevel = 1;
			setting.PrintCount = 1;
			result = SettingsValidator.ValidatePrinterSetting(setting, out ExceptionMessage);
			if (result != CommandResult.OK)
			{
				return result;
			}
			return SendRawCommand(setting.GetCommandString(), out response);
		}
		public CommandResult ResetInvoiceNumber()
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			string response;
			// Command 49, with no payload.
			return SendSimpleCommand(49, out response);
		}
		public CommandResult SendDateTime(DateTime dateTime)
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			PersianCalendar persianCalendar = new PersianCalendar();
			string response;
			// Year, month and day come from the Persian calendar and hour and minute from the
			// value itself, giving 12 zero-padded ASCII digits for command 118.
			string text = string.Format("{0:d04}{1:d02}{2:d02}{3:d02}{4:d02}", persianCalendar.GetYear(dateTime), persianCalendar.GetMonth(dateTime), persianCalendar.GetDayOfMonth(dateTime), dateTime.Hour, dateTime.Minute);
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
			return SendCommandWithData(118, bytes, out response);
		}

		public CommandResult SendUserList(IList<netUser> userList)
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			CommandResult result;
			StringBuilder stringBuilder = new StringBuilder();
			if (userList == null)
			{
				return CommandResult.NullObject;
			}
			result = SettingsValidator.ValidateUsers(userList, out ExceptionMessage);
			if (result != CommandResult.OK)
			{
				return result;
			}
			foreach (netUser user in userList)
			{
				// Each user becomes "name@password@role#", for example "u1@p1@2#", all sent
				// together as one command 105.
				stringBuilder.AppendFormat("{0}@{1}@{2}#", user.UserName, user.Password, user.Role);
			}
			string response;
			byte[] bytes = System.Text.Encoding.GetEncoding(1256).GetBytes(stringBuilder.ToString());
			return SendCommandWithData(105, bytes, out response);
		}

		public CommandResult GetWorkstationSoftwareVersion(out int version, out int build)
		{
			version = (build = -1);
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			CommandResult result;
			string response;
			result = SendSimpleCommand(68, out response);
			if (result != CommandResult.OK)
			{
				return result;
			}
			// Command 68; ProtocolCodec.TryParseRange splits the reply into version and build,
			// which stay -1 on failure.
			if (!ProtocolCodec.TryParseRange(response, out version, out build))
			{
				return CommandResult.Failed;
			}
			return CommandResult.OK;
		}
		public CommandResult GetPLUList(out int count)
		{
			count = -1;
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}

			// Cleared first, so the list holds only this transfer.
			ReceivedPLUList.Clear();
			string response;
			CommandResult result = SendSimpleCommand(55, out response);
			if (result != CommandResult.OK)
			{
				return result;
			}
			// Command 55 starts the transfer. Each reply is one PLU, requested with 56 and retried
			// once with 57 if that fails. A reply of "OK" ends the loop. An unparseable line
			// returns Failed but still sets count; if both requests fail, the method returns with
			// count still -1.
			while (true)
			{
				if (response.Equals("OK"))
				{
					result = CommandResult.OK;
					break;
				}
				netPLU plu = ProtocolCodec.ParsePluLine(response);
				if (plu == null)
				{
					result = CommandResult.Failed;
					break;
				}
				ReceivedPLUList.Add(plu);
				result = SendSimpleCommand(56, out response);
				if (result != CommandResult.OK)
				{
					result = SendSimpleCommand(57, out response);
					if (result != CommandResult.OK)
					{
						return result;
					}
				}
				Thread.Sleep(NetworkSettings.NetworkDelay);
			}
			count = ReceivedPLUList.Count;
			return result;
		}

		/// <summary>
		/// Command 60 on the first non-forced request of this instance, 61 after that, and 62 when
		/// forced. A reply of "NO" means there is nothing to read.
		/// </summary>
		private CommandResult GetInvoice(bool forceCheck = false)
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			string response;
			CommandResult result;
			if (!forceCheck)
			{
				if (m_firstInvoiceRequest)
				{
					m_firstInvoiceRequest = false;
					result = SendSimpleCommand(60, out response);
				}
				else
				{
					result = SendSimpleCommand(61, out response);
				}
			}
			else
			{
				result = SendSimpleCommand(62, out response);
			}
			if (result == CommandResult.OK)
			{
				if (response.Equals("NO"))
				{
					return CommandResult.NoIvoice;
				}
				if (!ParseInvoice(response))
				{
					return CommandResult.Failed;
				}
				return CommandResult.OK;
			}
			return result;
		}


		public CommandResult GetDailyReportTotal(out long totalPrice, out long totalWeight, out long totalQuantity)
		{
			totalPrice = (totalQuantity = (totalWeight = -1L));
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			string response;
			// The reply is parsed even if sending command 67 failed; when parsing succeeds, the
			// send result is returned.
			CommandResult result = SendSimpleCommand(67, out response);
			if (ProtocolCodec.TryParseLongValues(response, out totalPrice, out totalWeight, out totalQuantity))
			{
				return result;
			}
			return CommandResult.BadFormatDataReceived;
		}
		public CommandResult GetDailyReportAll(IList<netDailyReportDetail> reportList, bool isReportZ = false)
		{
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			if (!this.IsReady)
			{
				return CommandResult.Busy;
			}
			if (this.WorkstationStatus == WorkstationStatus.Unavailable)
			{
				return CommandResult.WorkstationUnavailable;
			}
			// Clears the caller's list. Command 66 (Z report) or 65 starts the transfer, and 72 or
			// 69 fetches each next part. Details are appended until
			// ProtocolCodec.ContainsCharacter finds 71 in a reply. A failed send ends the loop and
			// returns that result.
			reportList.Clear();
			string response;
			CommandResult commandResult;
			if (isReportZ)
			{
				commandResult = SendSimpleCommand(66, out response);
			}
			else
			{
				commandResult = SendSimpleCommand(65, out response);
			}
			while (true)
			{
				if (commandResult != CommandResult.OK)
				{
					break;
				}
				if (!ProtocolCodec.ParseDailyReportDetails(response, reportList))
				{
					return CommandResult.BadFormatDataReceived;
				}
				if (ProtocolCodec.ContainsCharacter(response, 71))
				{
					return CommandResult.OK;
				}
				if (isReportZ)
				{
					commandResult = SendSimpleCommand(72, out response);
				}
				else
				{
					commandResult = SendSimpleCommand(69, out response);
				}
			}
			return commandResult;
		}

		public CommandResult StartReadingInvoice()
		{
			if (m_isDirectConnection)
			{
				return CommandResult.CommandDisabled;
			}
			// The flag stays set, so if the device is Unavailable now, reading starts on its own
			// once it next becomes Ready.
			StartAutomaticInvoiceReadWhenAvailable = true;
			if (m_WorkstationStatus != WorkstationStatus.Unavailable)
			{
				WorkstationStatus = WorkstationStatus.ReadingInvoices;
			}
			return CommandResult.OK;
		}

		public CommandResult StopReadingInvoice()
		{
			if (m_isDirectConnection)
			{
				return CommandResult.CommandDisabled;
			}
			// With the flag cleared, a later Ready no longer switches to ReadingInvoices.
			StartAutomaticInvoiceReadWhenAvailable = false;
			if (m_WorkstationStatus == WorkstationStatus.ReadingInvoices)
			{
				WorkstationStatus = WorkstationStatus.Ready;
			}
			return CommandResult.OK;
		}
		#endregion
	}
}
