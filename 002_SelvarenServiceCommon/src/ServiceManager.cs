using System;
using System.Collections.Generic;

namespace Selvaren.Service.Common
{
    /// <summary>
    /// مدیریت سرویس
    /// </summary>
    public class ServiceManager : IDisposable
    {
        /// <summary>
        /// Static, so all ServiceManager instances drive the same manager and station list.
        /// </summary>
        private static NetworkManagerService m_pNetworkManager = new NetworkManagerService();
        /// <summary>
        /// سرویس را با لیست ایستگاه های داده شده اجرا می کند
        /// </summary>
        public void Start(string workstationList)
        {
            // Clearing first makes Start replace the stations rather than merge with them.
            // Otherwise a repeated IP would be rejected as a duplicate.
            m_pNetworkManager.ClearWorkstationList();
            m_pNetworkManager.AddRange(workstationList);
            // Reading starts after every station is added, because ReadingInvoice reaches only
            // stations already listed.
            m_pNetworkManager.ReadingInvoice(true);
        }
        /// <summary>
        /// سرویس را متوقف می کند
        /// </summary>
        public void Stop()
        {
            // Reading stops before the stations are disposed.
            m_pNetworkManager.ReadingInvoice(false);
            m_pNetworkManager.ClearWorkstationList();
        }
        /// <summary>
        /// تمام منابح ادعا شده توسط این شی را آزاد می کند
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// لیست ایستگاه های فروش را پاک می کند
        /// </summary>
        public void LoadWorkstationList()
        {
            m_pNetworkManager.ClearWorkstationList();
        }
    }
}
