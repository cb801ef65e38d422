using Selvaren.Model;
using Selvaren.Net;
using Selvaren.Service.Common;
using BrivoRia.DB.Data;
using BrivoRia.Data;
using BrivoRia.DB.EF;
using RequestType = BrivoRia.DB.Data.RequestType;
using BrivoRia.DB.Repositories;
using Invoicing;
using RegistrySettings;
using ResourceStrings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RequestDispatch
{
    /// <summary>
    /// Sends each pending workstation request to its networked workstation on a background thread
    /// and stores the outcome; when nothing is pending it lets the invoice reader run.
    /// </summary>
    internal class RequestDispatcher : IDisposable
    {

        // Get Repository Instances
        private readonly WorkstationNodeRepository workstationNodeRepository;
        private readonly WorkstationRequestRepository workstationRequestRepository;
        private readonly RequestRepository requestRepository;
        private readonly PluRepository pluRepository;
        private readonly SystemSettingRepository systemSettingRepository;

        #region Functions

        /// <summary>
        /// Checks for new requests every second
        /// without delay freezes
        /// </summary>
        private void RunLoop()
        {
            try
            {
                while (isRunning)
                {
                    // Sleeping both before and after processing gives at least two seconds per
                    // pass, plus the time spent processing.
                    Thread.Sleep(1000);
                    ProcessPending();
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // A single exception ends the loop for good, and the thread exits after logging
                // it.
                GLog.Log(StringTable.Get(unchecked(1246801016 - -583800338) ^ 1830607448) + ex.Message);
            }
        }

        /// <summary>
        /// Performs setup operations for the provided Request
        /// </summary>
        /// <param name="request">Request item</param>
        private void ProcessRequest(BrivoRia.DB.EF.WorkstationRequest request)
        {
            CommandResult result = CommandResult.None;
            // This flag stays set until IsWithinReadingDelay finds the delay has passed.
            isSending = true;

            // Create Database Connection
            using (var db = new BrivoRiaEntities())
            {
                // Get request from main table
                var reqObj = requestRepository.GetAll(x => x.Id == request.RequestId).Single();
                // Get node from main table
                var workstation = workstationNodeRepository.GetAll(x => x.Id == request.WorkstationId).Single();
                // Check if workstation is connected
                var node = Workstations.SingleOrDefault(x => x.IPAddress.Equals(workstation.IPAddress));
                // The node is found by IP address in the in-memory list given to Start, not in the
                // database; a node missing from that list counts as unavailable.
                if (node?.WorkstationStatus != WorkstationStatus.Ready)
                {
                    result = CommandResult.WorkstationUnavailable;
                }
                else
                {
                    // Execute relevant operations based on request type
                    switch ((RequestType)reqObj.RequestTypeId)
                    {
                        // Set workstation serial number and time
                        case RequestType.Time:
                            {
                                GLog.Log(node.IPAddress, StringTable.Get(1079360118 ^ 1079354012));
                                result = node.SendDateTime(DateTime.Now);
                                break;
                            }
                        // Transfer settings to workstation
                        case RequestType.SystemSetting:
                            {
                                // Take the required settings to send
                                var setting = systemSettingRepository.GetAll(x => x.RequestId == request.RequestId).SingleOrDefault();
                                // With no setting row for this request, the request is marked Error
                                // and the method returns.
                                if (setting is null)
                                {
                                    workstationRequestRepository.UpdateStatus(request.WorkstationId, request.RequestId, StatusType.Error);
                                    return;
                                }
                                GLog.Log(node.IPAddress, StringTable.Get(1415637944 ^ 1707311559 ^ 832795511));
                                result = node.SendSystemSetting(ToNetSystemSetting(setting));
                                break;
                            }
                        // Transfer articles to workstation
                        case RequestType.PluAll:
                            {
                                // Take the required transfer items
                                var products = pluRepository.GetAll(x => x.RequestId == request.RequestId);
                                if (products is null)
                                {
                                    GLog.Log(node.IPAddress, StringTable.Get(-1803034069 >> 4 ^ -112695528));
                                    return;
                                }
                                // Check if barcode is duplicate
                                if (products.Where(x => !string.IsNullOrWhiteSpace(x.Barcode)).GroupBy(x => x.Barcode.Trim(), x => x).Where(e => e.Count() > 1).Count() > 0)
                                {
                                    GLog.Log(StringTable.Get(-1071064534 ^ -1071070376));
                                    workstationRequestRepository.UpdateStatus(request.WorkstationId, request.RequestId, StatusType.Error);
                                    return;
                                }
                                // Check if product number is duplicate
                                if (products.Where(x => x.ProductId > 0).GroupBy(x => x.ProductId, x => x).Where(e => e.Count() > 1)
                                    .Count() > 0)
                                {
                                    GLog.Log(StringTable.Get(-359685596 ^ -359679090));
                                    workstationRequestRepository.UpdateStatus(request.WorkstationId, request.RequestId, StatusType.Error);
                                    return;
                                }
                                // Convert 
                                var listProduct = new List<netPLU>();

                                foreach (var item in products)
                                {
                                    // One product failing validation aborts the whole transfer.
                                    // The items already converted are discarded and the request is
                                    // marked Error.
                                    if (!ValidatePlu(item))
                                    {
                                        workstationRequestRepository.UpdateStatus(request.WorkstationId, request.RequestId, StatusType.Error);
                                        return;
                                    }
                                    listProduct.Add(ToNetPlu(item));
                                }
                                // Send to workstation
                                GLog.Log(node.IPAddress, StringTable.Get(-1515457098 >> 3 ^ -189438114));
                                result = node.SendPLUAll(listProduct, out int count);
                                break;
                            }
                        case RequestType.Plu:
                            {
                                // Get the item to be transferred
                                var plu = pluRepository.GetAll(x => x.RequestId == request.RequestId);
                                if (plu is null)
                                    return;
                                int counter = 0;
                                foreach (var item in plu)
                                {
                                    // The counter is logged from 1, so the first item is shown as
                                    // 1.
                                    GLog.Log(node.IPAddress, string.Format(StringTable.Get(~1707036152 ^ -1707038709), (counter += 1)));
                                    result = node.SendPLUSingle(ToNetPlu(item));
                                    // Sending stops at the first result other than OK, which then
                                    // becomes the result of the whole request. Items before it
                                    // have already been sent.
                                    if (result != CommandResult.OK) break;
                                    // Waits between single items, and after the last item as well.
                                    Thread.Sleep(SettingsStore.DelayBetweenCommands);
                                }
                                break;
                            }
                    }
                }

                GLog.Log(workstation.IPAddress, string.Format(StringTable.Get(1626577436 ^ 1626570784), result));

                if (result == CommandResult.ExceptionError)
                {
                    GLog.Log(node.IPAddress, StringTable.Get(~2090004405 ^ -2090005988) + node.LastError);
                }
            }

            // A request is marked Completed only when the result is OK, and Error for any other
            // value except None. The early returns above for a missing setting row and a duplicate
            // or invalid product mark Error themselves and skip the delay below.
            if (result == CommandResult.OK)
            {
                workstationRequestRepository.UpdateStatus(request.WorkstationId, request.RequestId, StatusType.Completed);
            }
            else if (result != CommandResult.None)
            {
                workstationRequestRepository.UpdateStatus(request.WorkstationId, request.RequestId, StatusType.Error);
            }
            // Spaces consecutive requests by the configured command delay.
            Thread.Sleep(SettingsStore.DelayBetweenCommands);
        }

        /// <summary>
        /// Performs validation on the PLU sent to the workstation
        /// based on the information received from the workstation
        /// </summary>
        /// <param name="plu"></param>
        /// <returns></returns>
        private bool ValidatePlu(Plu plu)
        {
            // Both ProductId and Price are limited to eight digits, so 99999999 is accepted and
            // 100000000 is rejected.
            if (plu.ProductId > 99999999)
            {
                GLog.Log(StringTable.Get(165939965 ^ 165941399));
            }
            else if (plu.Price > 99999999)
            {
                GLog.Log(StringTable.Get(unchecked(-(-2111160626)) ^ 2111167474));
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Converts the provided setting to a setting object for the workstation
        /// </summary>
        /// <param name="x">Setting</param>
        /// <returns>netSettings</returns>
        private netSystemSetting ToNetSystemSetting(SystemSetting x)
        {
            return new netSystemSetting
            {
                AutoLogin = x.AutoLogin,
                Beep = x.Beep,
                AutoManualInvoiceReset = true,
                Currency = x.Currency,
                GorfehName = x.GorfehName,
                Tax = x.Tax,
                TaxAmount = x.TaxAmount,
                WorkstationNumber = x.WorkstationNumber
            };
        }

        /// <summary>
        /// Converts the provided object to a PLU object for the scale
        /// </summary>
        /// <param name="x">plu</param>
        /// <returns>PLU</returns>
        private netPLU ToNetPlu(Plu x)
        {
            return new netPLU
            {
                plu_index = x.Memory - 1,
                barcode = x.Barcode,
                prod_id = x.ProductId,
                tax = (byte)x.Tax,
                unit = GetUnitCode(x.Unit),
                name = x.Name,
                price = x.Price
            };
        }
        /// <summary>
        /// convert unit string to byte type
        /// </summary>
        /// <param name="x">unit</param>
        /// <returns></returns>
        private byte GetUnitCode(string x)
        {
            // Matching ignores surrounding whitespace and uses current-culture, case-insensitive
            // comparison.
            x = x.Trim();
            if (x.Equals(StringTable.Get(1986366993 ^ 1986364099), StringComparison.CurrentCultureIgnoreCase))
            {
                return (byte)Unit.QUANTITY;
            }
            if (x.Equals(StringTable.Get(779031109 ^ 779034249), StringComparison.CurrentCultureIgnoreCase))
            {
                return (byte)Unit.WEIGHT;
            }
            // Any unit that matches neither name, including an empty one after trimming, gets AUTO.
            return (byte)Unit.AUTO;
        }
        /// <summary>
        /// Go to read the last opened invoice after passing the required time limit
        /// </summary>
        /// <returns>bool</returns>
        private bool IsWithinReadingDelay()
        {
            // Within the delay this returns true. Otherwise it also clears isSending, which is the
            // only place that flag is reset.
            if (DateTime.Now.Subtract(lastInvoiceReadTime).TotalSeconds <= SettingsStore.ReadingInvoiceDelay)
                return true;
            else
                isSending = false;

            return false;
        } 

        /// <summary>
        /// Records the time of a request for the first time after a near-time reviewer, after this time reports an item
        /// </summary>
        /// <param name="interrupted">force or end</param>
        private void MarkInvoiceRead(bool interrupted = false)
        {
            GLog.Log(StringTable.Get(unchecked(-(-1633171692)) ^ 1633166304));

            // An interrupted call only logs and leaves the last read time unchanged.
            if (interrupted is false)
                lastInvoiceReadTime = DateTime.Now;
        }
        #endregion
        #region تعریف اجرای عملیات تخریب
        private bool isRunning, isSending;
        private List<Workstation> workstations;
        private readonly Thread workerThread;
        public DateTime lastInvoiceReadTime;
        #endregion
        #region تعریف رویداد ها
        private static object syncRoot = new object();
        public static object SyncRoot => syncRoot;
        #endregion
        #region خواص مورد نیاز
        public List<Workstation> Workstations
        {
            get => workstations;
            set => workstations = value;
        }
        #endregion
        #region اعلان متغییر های لازم
        private WorkstationController invoiceReader;
        public WorkstationController InvoiceReader
        {
            get => invoiceReader;
            internal set => invoiceReader = value;
        }
        #endregion
        #region حلقه بروزرسانی
        /// <summary>
        /// This is async void and every exception is logged, not thrown. RunLoop does not await it,
        /// so the loop's sleeps only pace calls and do not wait for an awaited reader call to finish.
        /// </summary>
        async void ProcessPending()
        {
            try
            {
                using (new BrivoRiaEntities())
                {
                    // Unpublished requests at the start of the service
                    var list = workstationRequestRepository.GetAll(x => x.RequestStatusId == (int)StatusType.Ready) as IEnumerable<WorkstationRequest>;
                    // Force to read last invoice
                    if (list is null || list.Count() == 0)
                    {
                        // This is the idle branch. Invoice reading is started only when the reader
                        // is not already running and the delay since the last mark has passed.
                        if (!InvoiceReader.IsReading() && !IsWithinReadingDelay())
                        {
                            await InvoiceReader.SetReadingAsync(true, false);
                        }
                        return;
                    }
                    // Read last invoice before send workstation npt interrupted send request
                    if (IsWithinReadingDelay())
                        return;
                    else if (InvoiceReader.IsReading())
                        await InvoiceReader.SetReadingAsync(false, false);
                    else
                        foreach (var request in list)
                        {
                            ProcessRequest(request);
                        }
                    // Resets the delay window that IsWithinReadingDelay measures from.
                    MarkInvoiceRead();
                }
            }
            catch (Exception ex)
            {
                GLog.Log(ex.Message);
            }
        }
        #endregion
        #region سازنده کلاس 
        public RequestDispatcher()
        {
            workerThread = new Thread(RunLoop);
            systemSettingRepository = new SystemSettingRepository();
            workstationNodeRepository = new WorkstationNodeRepository();
            workstationRequestRepository = new WorkstationRequestRepository();
            pluRepository = new PluRepository();
            requestRepository = new RequestRepository();
        }
        #endregion
        #region اجرای عملیات بدو کلاس
        /// <summary>
        /// Uses after WorkstationConnect
        /// </summary>
        public void Start(List<Workstation> workstationNodes)
        {
            // Copies the list, so later changes to the caller's list do not affect the
            // workstations used here.
            Workstations = new List<Workstation>(workstationNodes);
            NetworkManager.ReadInvoice(true);
            // isRunning is set here, before the worker thread starts, so an early Dispose stops it.
            if (!isRunning)
            {
                isRunning = true;
                workerThread.Start();
            }
        }
        #endregion
        #region تخریب کردن
        public void Dispose()
        {
            if (isRunning is true)
            {
                isRunning = false;
                // Join can block for up to one full pass: both sleeps plus any request currently
                // being sent.
                workerThread.Join();
            }
        }
        #endregion
    }
}
