using BrivoRia.DB.EF;
using BrivoRia.DB.Repositories;
using Selvaren.Model;
using Selvaren.Net;
using Selvaren.Service.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Invoicing
{
    /// <summary>
    /// Keeps the program's scales: loads them from the database, shows them in the main window's
    /// list, stores each invoice they send and passes it on, and switches invoice reading.
    /// </summary>
    internal class WorkstationController
    {
        public delegate void ErrorHandler(string text);
        public delegate void InvoiceReceivedHandler(Workstation ws, netReceiptHeader header, IList<netReceiptDetail> details, int lastReceiptNo);
        public delegate void RefreshHandler();

        public event ErrorHandler ErrorRaised;
        public event InvoiceReceivedHandler InvoiceReceived;
        public event RefreshHandler Refreshed;

        public static List<Workstation> Workstations { get; } = new List<Workstation>();

        /// <summary>
        /// One checkable row a scale; the row's Text is the scale's address.
        /// </summary>
        public ListView WorkstationList { get; set; }

        /// <summary>
        /// Reads the scale nodes through the repositories and starts a station for each.
        /// </summary>
        public void LoadWorkstations()
        {
            var nodes = ReadNodes(new WorkstationNodeRepository());
            if (nodes == null)
                return;
            foreach (WorkstationNode node in nodes)
            {
                CommandResult result = AddWorkstation(node.IPAddress, node.Port, false);
                if (result != CommandResult.OK)
                    ErrorRaised?.Invoke(string.Format("[{0}] {1}", node.IPAddress, result));
            }
        }

        /// <summary>
        /// Starts a station that watches and polls itself; startReading switches its invoice
        /// reading on when reading is on.
        /// </summary>
        public CommandResult AddWorkstation(string ip, int port, bool startReading)
        {
            if (Workstations.Any(x => x.IPAddress == ip))
                return CommandResult.DuplicateIP;
            var ws = new Workstation();
            CommandResult result = ws.Start(ip, port);
            if (result != CommandResult.OK)
                return result;
            ws.InvoiceReceivedWithCallback += OnInvoiceReceived;
            ws.WorkstationStatusChanged += OnStatusChanged;
            Workstations.Add(ws);
            NetworkManager.SetWorkStationList(Workstations);
            WorkstationList?.Items.Add(new ListViewItem(new[] { ws.IPAddress, ws.Port.ToString(), ws.WorkstationStatus.ToString() }));
            if (startReading && IsReading())
                ws.StartReadingInvoice();
            Refreshed?.Invoke();
            return result;
        }

        /// <summary>
        /// Adds to the database the stations that are not stored there yet.
        /// </summary>
        public void SaveWorkstationNodes()
        {
            var repository = new WorkstationNodeRepository();
            var nodes = ReadNodes(repository);
            if (nodes == null)
                return;
            int id = nodes.Select(x => x.Id).DefaultIfEmpty(0).Max();
            foreach (Workstation ws in Workstations.Where(w => !nodes.Any(n => n.IPAddress == w.IPAddress)))
            {
                if (!repository.Add(new WorkstationNode { Id = ++id, IPAddress = ws.IPAddress, Port = ws.Port }))
                    ErrorRaised?.Invoke(repository.LastError);
            }
        }

        /// <summary>
        /// The stored scale nodes, or null after raising the error that kept them from loading.
        /// </summary>
        private List<WorkstationNode> ReadNodes(WorkstationNodeRepository repository)
        {
            var nodes = repository.GetAll(x => true)?.ToList();
            if (nodes == null)
                ErrorRaised?.Invoke(repository.LastError);
            return nodes;
        }

        public void RemoveWorkstation(string ip)
        {
            Workstation ws = Workstations.Find(x => x.IPAddress == ip);
            if (ws == null)
                return;
            Workstations.Remove(ws);
            NetworkManager.SetWorkStationList(Workstations);
            ws.Dispose();
            ListViewItem item = WorkstationList?.Items.Cast<ListViewItem>().FirstOrDefault(x => x.Text == ip);
            if (item != null)
                WorkstationList.Items.Remove(item);
            Refreshed?.Invoke();
        }

        /// <summary>
        /// The stations whose rows are checked, or null when none is.
        /// </summary>
        public IList<Workstation> GetCheckedWorkstations()
        {
            var list = WorkstationList.CheckedItems.Cast<ListViewItem>()
                .Select(item => Workstations.Find(x => x.IPAddress == item.Text))
                .Where(x => x != null).ToList();
            return list.Count == 0 ? null : list;
        }

        /// <summary>
        /// Switches invoice reading on every station; force switches each station even when the
        /// network manager already reports that state.
        /// </summary>
        public Task SetReadingAsync(bool reading, bool force)
        {
            return Task.Run(() =>
            {
                if (force)
                {
                    foreach (Workstation ws in Workstations.ToArray())
                    {
                        if (reading) ws.StartReadingInvoice(); else ws.StopReadingInvoice();
                    }
                }
                NetworkManager.ReadInvoice(reading);
            });
        }

        public bool IsReading()
        {
            return NetworkManager.IsReadingInvoice;
        }

        public void StopAll()
        {
            NetworkManager.ReadInvoice(false);
            foreach (Workstation ws in Workstations.ToArray())
                ws.Dispose();
            Workstations.Clear();
        }

        /// <summary>
        /// Stores the invoice; a failed store leaves done false, so the scale sends it again.
        /// </summary>
        private void OnInvoiceReceived(Workstation ws, netReceiptHeader header, IList<netReceiptDetail> details, int lastReceiptNo, out bool done)
        {
            done = DataAccess.InsertInvoice(ws.IPAddress, header, details);
            if (!done)
            {
                ErrorRaised?.Invoke(string.Format("[{0}] {1}", ws.IPAddress, DataAccess.LastError));
                return;
            }
            InvoiceReceived?.Invoke(ws, header, details, lastReceiptNo);
        }

        private void OnStatusChanged(Workstation ws, WorkstationStatus status)
        {
            ListView list = WorkstationList;
            if (list == null || !list.IsHandleCreated)
                return;
            list.BeginInvoke(new MethodInvoker(() =>
            {
                ListViewItem item = list.Items.Cast<ListViewItem>().FirstOrDefault(x => x.Text == ws.IPAddress);
                if (item != null)
                    item.SubItems[2].Text = status.ToString();
            }));
        }
    }
}
