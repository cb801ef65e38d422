/*
 * Drives RequestDispatcher end to end through a fresh database and registered scale nodes. Each
 * test starts the controller and dispatcher as Form1 does, queues requests as Ready
 * WorkstationRequest rows, and polls their stored status until the dispatcher moves it on. The
 * first test checks which request kinds end Completed and which end Error. The second checks that
 * these all end Error with their log lines: bad product lists, a request with no setting row, a
 * node unknown to the dispatcher, and a node that cannot be reached. Stop runs shutdown off the
 * test thread because the dispatcher can be waiting on it for logging.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrivoRia.DB.Data;
using BrivoRia.DB.EF;
using BrivoRia.DB.Repositories;
using Invoicing;
using RegistrySettings;
using RequestDispatch;
using ResourceStrings;
using Selvaren.Service.Common;
using Xunit;

namespace BrivoRia.Tests
{
    public class DispatcherTests
    {
        /// <summary>
        /// The scales and the dispatcher as Form1 starts them, with the log in a list box.
        /// </summary>
        static RequestDispatcher Start(WorkstationController controller, ListBox log)
        {
            // Reading Handle forces the list box's window to be created before GLog is attached to
            // it.
            var handle = log.Handle;
            GLog.Attach(log);
            // Small delay settings keep each dispatch round short enough for the polling limits
            // used below.
            SettingsStore.ReadingInvoiceDelay = 1;
            SettingsStore.DelayBetweenCommands = 100;
            // Follows Form1's order: load the nodes, give the same list to NetworkManager, then
            // start the dispatcher with the controller as its invoice reader.
            controller.LoadWorkstations();
            Selvaren.Net.NetworkManager.SetWorkStationList(WorkstationController.Workstations);
            var dispatcher = new RequestDispatcher();
            dispatcher.InvoiceReader = controller;
            dispatcher.Start(WorkstationController.Workstations);
            return dispatcher;
        }

        /// <summary>
        /// As Form1's exit does; the dispatcher may be waiting for this thread to take a log line.
        /// </summary>
        static void Stop(RequestDispatcher dispatcher, WorkstationController controller)
        {
            // Dispose and StopAll run on a pool thread so that this thread stays free while
            // WaitFor polls for them to finish, for up to 60.
            var stopping = System.Threading.Tasks.Task.Run(() => { dispatcher.Dispose(); controller.StopAll(); });
            StandIns.WaitFor(() => stopping.IsCompleted, 60);
        }

        /// <summary>
        /// Stores a request with its products, then a Ready WorkstationRequest linking it to one
        /// node; Ready is the state the dispatcher picks up.
        /// </summary>
        static int Queue(BrivoRia.DB.Data.RequestType type, int workstationId, params Plu[] plus)
        {
            var request = new Request { RegisterDate = DateTime.Now, RequestTypeId = (int)type };
            foreach (var plu in plus) request.Plus.Add(plu);
            Assert.True(new RequestRepository().Add(request));
            Assert.True(new WorkstationRequestRepository().Add(new WorkstationRequest { RequestId = request.Id, WorkstationId = workstationId, RequestStatusId = (int)StatusType.Ready }));
            return request.Id;
        }

        /// <summary>
        /// Single() requires exactly one WorkstationRequest per request, which Queue creates.
        /// </summary>
        static int Status(int requestId) => new WorkstationRequestRepository().GetAll(x => x.RequestId == requestId).Single().RequestStatusId;

        /// <summary>
        /// Products differ only by memory slot, id, barcode and price. The default price of 500 is
        /// what the price case overrides.
        /// </summary>
        static Plu Product(int memory, int id, string barcode, int price = 500) => new Plu { Memory = memory, ProductId = id, Name = "p" + id, Barcode = barcode, Price = price, Unit = "W", Tax = 9 };

        [Fact]
        public void Dispatcher_SendsQueuedRequestsAndStoresTheirOutcome()
        {
            DatabaseTests.NewDatabase();
            Assert.True(new WorkstationNodeRepository().Add(new WorkstationNode { Id = 1, IPAddress = "127.0.0.1", Port = 8899 }));
            var controller = new WorkstationController();
            var dispatcher = Start(controller, new ListBox());
            try
            {
                // Nothing is queued until the controller is reading.
                Assert.True(StandIns.WaitFor(() => controller.IsReading()));
                int time = Queue(BrivoRia.DB.Data.RequestType.Time, 1);
                // A fresh serial makes the shop name unique, so the log check below matches this
                // run's settings and not an earlier run's.
                string shop = "shop" + StandIns.NewSerial();
                int setting = Queue(BrivoRia.DB.Data.RequestType.SystemSetting, 1);
                Assert.True(new SystemSettingRepository().Add(new SystemSetting { RequestId = setting, GorfehName = shop, WorkstationNumber = 3, TaxAmount = 9, Currency = 4 }));
                int plus = Queue(BrivoRia.DB.Data.RequestType.PluAll, 1, Product(1, 10, "111"), Product(2, 11, "112"));
                int single = Queue(BrivoRia.DB.Data.RequestType.Plu, 1, Product(3, 12, "113"));

                // Only the last queued request is awaited; the earlier ones are asserted without
                // waiting, which assumes they are handled in queue order.
                Assert.True(StandIns.WaitFor(() => Status(single) != (int)StatusType.Ready, 60));
                Assert.Equal((int)StatusType.Completed, Status(time));
                Assert.Equal((int)StatusType.Completed, Status(setting));
                Assert.Equal((int)StatusType.Error, Status(plus));
                Assert.Equal((int)StatusType.Error, Status(single));
                // The scale log must show the settings command built from the setting row, with
                // this run's shop name and WorkstationNumber 3.
                Assert.Contains("system settings: ~$#g;i_gorfeh:" + shop + ";i_id_gorfeh:3", StandIns.ScaleLog());
                // With nothing pending, reading comes back on.
                Assert.True(StandIns.WaitFor(() => controller.IsReading()));
            }
            finally
            {
                Stop(dispatcher, controller);
            }
        }

        [Fact]
        public void Dispatcher_MarksBadProductsAMissingSettingAndAScaleNotReadyOrNotLoadedAsErrors()
        {
            DatabaseTests.NewDatabase();
            Assert.True(new WorkstationNodeRepository().Add(new WorkstationNode { Id = 1, IPAddress = "127.0.0.1", Port = 8899 }));
            // Node 2 on port 1 supplies the not-ready case.
            Assert.True(new WorkstationNodeRepository().Add(new WorkstationNode { Id = 2, IPAddress = "127.0.0.2", Port = 1 }));
            var controller = new WorkstationController();
            var log = new ListBox();
            var dispatcher = Start(controller, log);
            try
            {
                // A node added after the start is in the database but not in the dispatcher's list.
                Assert.True(new WorkstationNodeRepository().Add(new WorkstationNode { Id = 3, IPAddress = "127.0.0.3", Port = 8899 }));
                // Node 3 was added after Start, so the dispatcher's list lacks it and the request
                // ends Error as not loaded.
                int notLoaded = Queue(BrivoRia.DB.Data.RequestType.Time, 3);
                // These are three invalid product lists: a repeated barcode, a repeated product
                // id, and a price of 100000000, all of which the dispatcher refuses.
                int barcode = Queue(BrivoRia.DB.Data.RequestType.PluAll, 1, Product(1, 10, "111"), Product(2, 11, "111"));
                int product = Queue(BrivoRia.DB.Data.RequestType.PluAll, 1, Product(1, 10, "111"), Product(2, 10, "112"));
                int price = Queue(BrivoRia.DB.Data.RequestType.PluAll, 1, Product(1, 10, "111", 100000000));
                // No SystemSetting row is added for this request, so it goes down the
                // missing-setting path.
                int setting = Queue(BrivoRia.DB.Data.RequestType.SystemSetting, 1);
                int notReady = Queue(BrivoRia.DB.Data.RequestType.Time, 2);

                // The not-ready request is queued last, so waiting on it gives the earlier ones
                // time to be handled.
                Assert.True(StandIns.WaitFor(() => Status(notReady) == (int)StatusType.Error, 60));
                string lines = string.Join("\n", log.Items.Cast<string>());
                // The expected log lines are looked up from the string table by entry number, in
                // the same form the dispatcher writes them.
                Assert.Contains(StringTable.Get(-1071064534 ^ -1071070376), lines);
                Assert.Contains(StringTable.Get(-359685596 ^ -359679090), lines);
                Assert.Contains(StringTable.Get(unchecked(-(-2111160626)) ^ 2111167474), lines);
                foreach (int refused in new[] { notLoaded, barcode, product, price, setting })
                    Assert.Equal((int)StatusType.Error, Status(refused));
            }
            finally
            {
                Stop(dispatcher, controller);
            }
        }
    }
}
