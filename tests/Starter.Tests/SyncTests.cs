/*
 * Runs the sync program's background loops, which are private static methods of FrmMain, by
 * reflection. It checks their effect on the local database, its internal status values and the
 * daily log. The loops are driven by the static s_run flag: RunUntil raises it, starts a loop on a
 * thread, waits for a condition and lowers the flag again so the loop can end. The constructor
 * rebuilds both databases and gives FrmMain a tray icon and a window handle before any loop runs.
 */
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Persons;
using Starter.Sync;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// StarterSync's processes (FrmMain) against Uniplus on PostgreSQL and Moderniza on the stand-in
    /// </summary>
    [Collection("database")]
    public class SyncTests
    {
        /// <summary>
        /// FrmMain keeps this state in private static members, so the helpers reach its fields and
        /// methods by name with non-public static binding.
        /// </summary>
        private static void SetStatic(string field, object value) => typeof(FrmMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        private static object GetStatic(string field) => typeof(FrmMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private static void Invoke(string method) => typeof(FrmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        /// <summary>
        /// There is one log file per day, named with today's date.
        /// </summary>
        private static string LogPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", $"StarterSync_{DateTime.Now:yyyy-MM-dd}.txt");
        /// <summary>
        /// A missing log reads as empty, so length offsets taken before a step still work.
        /// </summary>
        private static string Log() => File.Exists(LogPath) ? File.ReadAllText(LogPath) : "";

        public SyncTests()
        {
            Database.Reset();
            Uniplus.Create();
            LogManager.InitFolder();
            SetStatic("s_trayIcon", new NotifyIcon());
            _ = new FrmMain().Handle; // the window whose thread sets the tray icon
        }

        /// <summary>
        /// Runs one of FrmMain's loops on its own thread until the condition holds, then stops it
        /// </summary>
        private static bool RunUntil(string process, Func<bool> condition)
        {
            // The flag is raised before the thread starts, so the loop finds it set from its first
            // check.
            SetStatic("s_run", true);
            var thread = new Thread(() => Invoke(process));
            thread.Start();
            // Polls every 200 ms for up to 20 s.
            var deadline = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < deadline) Thread.Sleep(200);
            SetStatic("s_run", false);
            // Join waits for the loop to notice the lowered flag and return.
            thread.Join();
            // The condition is checked again after the stop, so a timeout reports false.
            return condition();
        }

        [Fact]
        public void LinkMonitorMarksTheErpLinkActiveAndInactive()
        {
            // The monitor records StatusLink as the string 1 and sets s_activeLink once the ERP
            // database answers.
            Assert.True(RunUntil("LinkMonitorProcess", () => InternalCO.GetValue(InternalCO.EInternal.StatusLink) == "1"));
            Assert.True((bool)GetStatic("s_activeLink"));

            // Port 5499 is one the test expects to find closed, so the monitor should record 0.
            ConfigurationCO.SetManagerInfo("Uniplus", "127.0.0.1", 5499, "starter", "starter");
            Assert.True(RunUntil("LinkMonitorProcess", () => InternalCO.GetValue(InternalCO.EInternal.StatusLink) == "0"));

            // Switching with UseModerniza brings the status back to 1.
            Database.UseModerniza();
            Assert.True(RunUntil("LinkMonitorProcess", () => InternalCO.GetValue(InternalCO.EInternal.StatusLink) == "1"));
        }

        [Fact]
        public void ProductAndCustomerSyncBringTheErpChangesSinceTheLastSync()
        {
            // The sync loops run with the link already marked active instead of waiting for the
            // monitor.
            SetStatic("s_activeLink", true);
            var lastSync = DateTime.Now.AddDays(-1);
            // Both last-sync times are set back a day, so ERP changes made since then are picked
            // up.
            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastProductSync, lastSync.ToString());
            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastCustomerSync, lastSync.ToString());

            Assert.True(RunUntil("SyncProductProcess", () => ProductCO.Find("P700", "", true).Rows.Count == 1));
            Assert.Equal(14.50m, Convert.ToDecimal(ProductCO.Find("P700", "", true).Rows[0]["Price"]));
            Assert.Equal(0, ProductCO.Find("P701", "", false).Rows.Count);
            Assert.Equal("Café 500g", CodeCO.GetSingleWithProduct("7897000700001").Rows[0]["Name"]);
            // The product sync moves LastProductSync forward to more than an hour past the day-old
            // value.
            Assert.True(Convert.ToDateTime(InternalCO.GetValue(InternalCO.EInternal.LastProductSync)) > lastSync.AddHours(1));

            Assert.True(RunUntil("SyncCustomerProcess", () => CustomerCO.Find("C60", "").Rows.Count == 1));
            Assert.Equal("12345678909", CustomerCO.Find("C60", "").Rows[0]["Document"]);
            // C60 arrives with its document, and V61 is not among the customers.
            Assert.Equal(0, CustomerCO.Find("V61", "").Rows.Count);
        }

        [Fact]
        public void FullSyncBringsEveryRegisterFromUniplus()
        {
            ModernizaTests.SyncWork(false);

            var company = CompanyCO.GetSingle().Rows[0];
            Assert.Equal("44555666000177", company["Document"]);
            Assert.Equal("11987654321", company["Phone"]);
            Assert.Equal("04567000", company["PostalCode"]);
            Assert.True(Convert.ToBoolean(UserCO.GetSingle(40).Rows[0]["IsManager"]));
            Assert.Equal("Vendedor Uniplus", SellerCO.GetEnabled().Rows[0]["Name"]);
            Assert.Equal(14.50m, Convert.ToDecimal(ProductCO.Find("P700", "", true).Rows[0]["Price"]));
            Assert.Equal(4.50m, Convert.ToDecimal(ProductCO.Find("P701", "", true).Rows[0]["Price"]));
            Assert.Equal("Café 500g", CodeCO.GetSingleWithProduct("P700").Rows[0]["Name"]);
            // The product is found both by its own code and by its barcode.
            Assert.Equal("Café 500g", CodeCO.GetSingleWithProduct("7897000700001").Rows[0]["Name"]);
            // The full sync stamps LastCustomerSync with today's date.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(InternalCO.GetValue(InternalCO.EInternal.LastCustomerSync)).Date);
        }

        [Fact]
        public void ClearDeletesOperationsOlderThanTheConfiguredPeriod()
        {
            SaleTests.RecordSale();
            var old = SaleTests.RecordSale();
            var older = SaleTests.RecordSale();
            // Two of the three sales are moved back 20 and 400 days by editing CreatedDate
            // directly.
            Database.Execute($"UPDATE [Operation] SET CreatedDate = '{DateTime.Now.AddDays(-20):yyyy-MM-dd HH:mm:ss}' WHERE Id = {old}");
            Database.Execute($"UPDATE [Operation] SET CreatedDate = '{DateTime.Now.AddDays(-400):yyyy-MM-dd HH:mm:ss}' WHERE Id = {older}");

            ConfigurationCO.SetDeleteInfo(false, 0);
            Invoke("ClearProcess");
            // With deleting switched off, one of the three sales is still removed: 2 operations
            // and 4 items remain.
            Assert.Equal(2L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [Operation]")));
            Assert.Equal(4L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [OperationDetail]")));

            ConfigurationCO.SetDeleteInfo(true, 1);
            Invoke("ClearProcess");
            // With SetDeleteInfo(true, 1) only one sale is left, with its 2 items and 1 payment.
            Assert.Equal(1L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [Operation]")));
            Assert.Equal(2L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [OperationDetail]")));
            Assert.Equal(1L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [OperationPayment]")));
        }

        [Fact]
        public void SyncProcessStopsWhenSyncIsNotConfigured()
        {
            // An empty host and user count as not configured, so the loop ends with s_run false
            // and logs the reason.
            ConfigurationCO.SetManagerInfo("Uniplus", "", 5432, "", "");
            Invoke("SyncProcess");
            Assert.False((bool)GetStatic("s_run"));
            Assert.Contains("Não foram definidas as configurações de sincronização", Log());
        }

        [Fact]
        public void ApiControllerStartsAndStopsTheSyncThreads()
        {
            var controller = new Starter.Sync.Controllers.SynchronizeController();
            // The log length is noted before the calls, so only lines written by this test are
            // searched.
            var log = Log().Length;
            var results = new object[2];
            // Both concurrent Start calls return Ok, yet the log below must show the product loop
            // started only once.
            System.Threading.Tasks.Parallel.For(0, 2, i => results[i] = controller.Start()); // two requests close together
            Assert.All(results, r => Assert.IsType<System.Web.Http.Results.OkResult>(r));

            var deadline = DateTime.Now.AddSeconds(20);
            while (InternalCO.GetValue(InternalCO.EInternal.StatusLink) != "1" && DateTime.Now < deadline) Thread.Sleep(200);
            Assert.Equal("1", InternalCO.GetValue(InternalCO.EInternal.StatusLink));
            // The pause lets a second start, if there was one, reach the log before the lines are
            // counted.
            Thread.Sleep(1500);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Log().Substring(log), "Processo de atualização de produtos iniciado"));

            Assert.IsType<System.Web.Http.Results.OkResult>(controller.Stop());
            // Stop answers Ok, and by the time it returns StatusLink is 0 and s_run is false.
            Assert.Equal("0", InternalCO.GetValue(InternalCO.EInternal.StatusLink));
            Assert.False((bool)GetStatic("s_run"));
            // Gives the stopped threads time to wind down before the next test resets the
            // database.
            Thread.Sleep(1500);
        }

        [Fact]
        public void ApiFailsToStartWhenItsPortIsTaken()
        {
            // Holds loopback port 10009 so that starting the API fails.
            var taken = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 10009);
            taken.Start();
            try
            {
                var log = Log().Length;
                // ApiProcess is an instance method, so it is run on a new FrmMain.
                typeof(FrmMain).GetMethod("ApiProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new FrmMain(), null);
                var added = Log().Substring(log);
                Assert.Contains("Não foi possível iniciar a API do StarterSync", added);
                Assert.DoesNotContain("API do StarterSync Iniciada", added);
            }
            finally
            {
                // The port is released even when an assertion fails.
                taken.Stop();
            }
        }
    }
}
