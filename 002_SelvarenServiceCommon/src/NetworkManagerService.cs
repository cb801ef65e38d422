using Selvaren.Model;
using Selvaren.Net;
using BrivoRia.DB.EF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Selvaren.Service.Common
{
    /// <summary>
    /// سرویس مدیریت اتصال را فراهم می سازد
    /// </summary>
    public class NetworkManagerService : IDisposable
    {
        /// <summary>
        /// مسیر لیست ایستگاه کاری را مشخص می کند
        /// </summary>
        public string WorkstationListPath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WorkstationList.xml");
            }
        }

        /// <summary>
        /// Static, so every instance shares one list. Clearing or disposing any instance empties it
        /// for all.
        /// </summary>
        private static List<Workstation> m_liWorkstationList = new List<Workstation>();
        /// <summary>
        /// لیست ایستگاه های کاری را باز می گرداند
        /// </summary>
        public static List<Workstation> WorkstationList
        {
            get { return m_liWorkstationList; }
        }

        internal delegate void InvoiceReceivedDelegate(Workstation ws, netReceiptHeader header, IList<netReceiptDetail> details, int lastReceiptNo);

        internal event InvoiceReceivedDelegate InvoiceReceived;

        internal bool LoadWorkstationList()
        {
            try
            {
                // A missing file counts as success and leaves the list unchanged.
                if (!File.Exists(this.WorkstationListPath))
                {
                    return true;
                }

                using StreamReader stream = new StreamReader(this.WorkstationListPath);

                XmlSerializer serializer = new XmlSerializer(typeof(List<WorkstationNode>));

                // A malformed file fails here, before any station is added, and the method returns
                // false; the reader is closed all the same.
                List<WorkstationNode> liWorkstationNodeList = (List<WorkstationNode>)serializer.Deserialize(stream);

                foreach (WorkstationNode it in liWorkstationNodeList)
                {
                    // Entries whose IP is already listed are skipped, and the result of each Add
                    // is ignored.
                    Add(it.IPAddress, it.Port);
                }

                stream.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal CommandResult Add(string ip, int port)
        {
            // Stations are unique by IP only. The same IP on another port returns DuplicateIP.
            if (Find(ip) == null)
            {
                Workstation ws = new Workstation();
                ws.WorkstationStatusChanged += new Workstation.WorkstationStatusChangedDelegate(ws_WorkstationStatusChanged);
                ws.InvoiceReceived += ws_InvoiceReceived;
                // The station joins the list whatever Start returns; the result is only passed
                // back.
                CommandResult result = ws.Start(ip, port, false);
                m_liWorkstationList.Add(ws);
                return result;
            }
            return CommandResult.DuplicateIP;
        }

        void ws_WorkstationStatusChanged(Workstation ws, WorkstationStatus status)
        {
        }

        /// <summary>
        /// Forwards to subscribers, if any. With none attached the call is skipped.
        /// </summary>
        void ws_InvoiceReceived(Workstation ws, netReceiptHeader header, IList<netReceiptDetail> receiptDetail, int lastReceiptNo)
        {
            if (InvoiceReceived != null)
            {
                InvoiceReceived(ws, header, receiptDetail, lastReceiptNo);
            }
        }

        private Workstation Find(string ip)
        {
            foreach (var item in m_liWorkstationList)
            {
                // Exact string match, so two spellings of one address count as two stations.
                if (item.IPAddress == ip)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// مشخص می کند که آیا بازخوانی فاکتور در جریان است یا خیر
        /// </summary>
        public bool IsReadingInvoice { get; set; }

        /// <summary>
        /// شروغ و توقف بازخوانی فاکتور  را مشخص می سازد
        /// </summary>
        /// <param name="reading_invoice">True تنظیم می شود بازخوانی فاکتور در صورت</param>
        public void ReadingInvoice(bool reading_invoice)
        {
            // Only stations already in the list are started or stopped. Stations added later do
            // not follow this flag.
            IsReadingInvoice = reading_invoice;

            foreach (Workstation ws in m_liWorkstationList)
            {
                if (IsReadingInvoice)
                {
                    ws.StartReadingInvoice();
                }
                else
                {
                    ws.StopReadingInvoice();
                }
            }
        }

        /// <summary>
        /// تمامی منابع اتخاذ شده توسط این شی مدیریت شبکه را رها می کند
        /// </summary>
        public void Dispose()
        {
            ClearWorkstationList();
        }

        /// <summary>
        /// لیست ایستگاه های کاری را پاک می کند
        /// </summary>
        public void ClearWorkstationList()
        {
            // Iterates a copy, so the loop is unaffected if disposing a station changes the list.
            foreach (Workstation ws in m_liWorkstationList.ToArray())
            {
                ws.Dispose();
            }
            m_liWorkstationList.Clear();
        }

        internal void AddRange(string workstation_list)
        {
            // ';', ',' and ':' are interchangeable and entries alternate host and port.
            // "hostA:9100;hostB:9101" adds two stations. An odd last entry is ignored, and a
            // non-numeric port throws FormatException.
            var workstations = workstation_list.Split(new char[] { ';', ',', ':' }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < workstations.Length / 2; i++)
            {
                Add(workstations[i * 2], Convert.ToInt32(workstations[i * 2 + 1]));
            }
        }
    }
}
