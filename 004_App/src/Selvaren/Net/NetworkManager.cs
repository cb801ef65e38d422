/*
 * Keeps a static list of workstations and polls it from one dedicated thread. PollWorkstations
 * calls CheckInoice on each station every NetworkDelay milliseconds, passing the current
 * invoice-reading flag, and skips a pass while ReadInvoice is switching the stations between
 * modes. Adding, removing, polling and mode switching each lock syncRoot around the list.
 * SetWorkStationList must run first, because the static constructor leaves the list null.
 * StartNetworkManager then starts the loop, and DisposeAll stops it and disposes the stations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Selvaren.Net
{
	public static class NetworkManager
	{
		/// <summary>
		/// A stored 0, including the unset default, reads as 100 and is saved as 100, so the poll
		/// loop never sleeps 0 ms.
		/// </summary>
		public static int NetworkDelay
		{
			get
			{
				if (NetworkManager.networkDelay == 0)
				{
					NetworkManager.networkDelay = 100;
				}
				return NetworkManager.networkDelay;
			}
			set
			{
				NetworkManager.networkDelay = value;
			}
		}

		public static int TimeoutBypassCount
		{
			get
			{
				return NetworkManager.timeoutBypassCount;
			}
			set
			{
				NetworkManager.timeoutBypassCount = value;
			}
		}

		public static List<Workstation> WorkstationList
		{
			get
			{
				return NetworkManager.workstationList;
			}
			private set
			{
				NetworkManager.workstationList = value;
			}
		}

		public static bool SmallNetwork
		{
			get
			{
				return NetworkManager.smallNetwork;
			}
			private set
			{
				NetworkManager.smallNetwork = value;
			}
		}

		public static bool IsReadingInvoice
		{
			get
			{
				return NetworkManager.isReadingInvoice;
			}
			private set
			{
				NetworkManager.isReadingInvoice = value;
			}
		}

		/// <summary>
		/// Copies the given list, so later changes to the caller's list do not reach the manager.
		/// </summary>
		public static void SetWorkStationList(IList<Workstation> list)
		{
			NetworkManager.WorkstationList = new List<Workstation>(list);
		}

		static NetworkManager()
		{
			NetworkManager.IsReadingInvoice = false;
			NetworkManager.isPolling = false;
			NetworkManager.SmallNetwork = false;
			NetworkManager.pollThread = null;
			NetworkManager.syncRoot = new object();
			NetworkManager.TimeoutBypassCount = 1;
		}

		/// <summary>
		/// Registers the new workstation only when Start returns OK. Otherwise the workstation is
		/// disposed and the out value is null. SmallNetwork becomes true whether or not the start
		/// succeeds.
		/// </summary>
		public static CommandResult AddWorkstation(string ip, int port, out Workstation workstation)
		{
			Workstation newWorkstation = new Workstation();
			NetworkManager.SmallNetwork = true;
			CommandResult commandResult = newWorkstation.Start(ip, port, false);
			if (commandResult == CommandResult.OK)
			{
				workstation = newWorkstation;
				lock (NetworkManager.syncRoot)
				{
					NetworkManager.WorkstationList.Add(workstation);
				}
			}
			else
			{
				newWorkstation.Dispose();
				workstation = null;
			}
			return commandResult;
		}

		public static void StartNetworkManager()
		{
			// Only the first call starts a thread. DisposeAll clears pollThread, so a later call
			// can start a new one.
			if (NetworkManager.pollThread == null)
			{
				NetworkManager.pollThread = new Thread(new ThreadStart(NetworkManager.PollWorkstations));
				// A foreground thread, so the process cannot exit until DisposeAll clears
				// isPolling and the loop ends.
				NetworkManager.pollThread.IsBackground = false;
				NetworkManager.pollThread.Start();
			}
		}

		public static void ReadInvoice(bool reading = true)
		{
			try
			{
				// A request for the mode already set returns at once, without switching the
				// stations and without the 300 ms pause.
				if (NetworkManager.IsReadingInvoice != reading)
				{
					NetworkManager.IsReadingInvoice = reading;
					// Makes the poll loop skip its pass while stations are switching. The list is
					// walked under syncRoot, like the poll pass, adds and removes; an exception is
					// shown in a message box, and the old state is kept so that a later call tries
					// again.
					NetworkManager.isSwitchingMode = true;
					lock (NetworkManager.syncRoot)
					{
						foreach (Workstation workstation in NetworkManager.WorkstationList)
						{
							if (reading)
							{
								workstation.StartReadingInvoice();
							}
							else
							{
								workstation.StopReadingInvoice();
							}
						}
					}
					NetworkManager.isSwitchingMode = false;
					Thread.Sleep(300);
				}
			}
			catch (Exception ex)
			{
				NetworkManager.IsReadingInvoice = !reading;
				MessageBox.Show(ex.Message);
			}
			finally
			{
				NetworkManager.isSwitchingMode = false;
			}
		}

		/// <summary>
		/// The loop checks isPolling once per pass, so stopping can take one full pass plus one
		/// NetworkDelay sleep.
		/// </summary>
		private static void PollWorkstations()
		{
			NetworkManager.isPolling = true;
			while (NetworkManager.isPolling)
			{
				if (!NetworkManager.isSwitchingMode)
				{
					lock (NetworkManager.syncRoot)
					{
						foreach (Workstation workstation in NetworkManager.WorkstationList)
						{
							workstation.CheckInoice(NetworkManager.IsReadingInvoice);
						}
					}
				}
				Thread.Sleep(NetworkManager.NetworkDelay);
			}
		}

		public static void DisposeAll()
		{
			try
			{
				// One statement clears both flags. The loop ends after its current pass, and the
				// reading mode reads as off.
				NetworkManager.IsReadingInvoice = (NetworkManager.isPolling = false);
				if (NetworkManager.pollThread != null)
				{
					// Blocks until the current pass and its sleep finish, so no poll is running
					// while the stations are disposed below.
					NetworkManager.pollThread.Join();
				}
			}
			finally
			{
				// Runs even if Join throws, so the stations are still disposed and the list
				// emptied.
				NetworkManager.pollThread = null;
				for (int i = 0; i < NetworkManager.WorkstationList.Count; i++)
				{
					NetworkManager.WorkstationList[i].Dispose();
					NetworkManager.WorkstationList[i] = null;
				}
				NetworkManager.WorkstationList.Clear();
			}
		}

		public static void RemoveWorkstation(Workstation ws)
		{
			lock (NetworkManager.syncRoot)
			{
				NetworkManager.WorkstationList.Remove(ws);
			}
			// Disposed after leaving the lock.
			ws.Dispose();
		}

		private static Thread pollThread;

		private static bool isPolling;

		private static bool isSwitchingMode;

		private static object syncRoot;

		private static int networkDelay;

		private static int timeoutBypassCount;

		private static List<Workstation> workstationList;

		private static bool smallNetwork;

		private static bool isReadingInvoice;
	}
}
