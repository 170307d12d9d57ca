/*
 * Runs the synchronization service as a hidden window with a tray icon and a small local HTTP API.
 * Loading the form starts a coordinator thread and an API thread. The coordinator waits for the
 * local database, then launches a link monitor, product and customer update loops, and a one-off
 * purge of old operation records. All loops share the static s_run flag, which stop requests
 * clear, and s_activeLink, which the monitor sets and the update loops read before contacting the
 * server. Start and stop run under s_locker, and a new start first joins every thread from the
 * previous run.
 */
using System;
using System.Web;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Web.Http.SelfHost;
using Starter.Sync.App_Start;
using System.Globalization;
using Starter.Sync.Lib;
using Starter.Library.BO.Lib;
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Operations;
using Starter.Library.CO.Persons;
using Starter.Library.CO.Synchronize;
using Starter.Library.BO.General;

namespace Starter.Sync
{
    public partial class FrmMain : Form
    {
        public FrmMain()
        {
            InitializeComponent();
            // Kept statically so the static start/stop methods and icon setters, called from the
            // API controller and worker threads, can reach this form for BeginInvoke.
            s_form = this;
        }
        private HttpSelfHostServer _server = null;
        private static FrmMain s_form;
        private static NotifyIcon s_trayIcon;
        /// <summary>
        /// Shared run flag: each worker loop checks it every pass and every second of its wait, so
        /// clearing it ends all loops after their current pass and at most about one more second.
        /// </summary>
        private static bool s_run = false;
        /// <summary>
        /// Link state: null means unknown (at start or after a stop), true lets the product and
        /// customer loops run, and false pauses them.
        /// </summary>
        private static bool? s_activeLink = null;
        private static Thread s_thread = null;
        private static Thread s_linkMonitor = null;
        private static Thread s_updateProduct = null;
        private static Thread s_updateCustomer = null;
        private static readonly object s_locker = new object();
        protected override void OnLoad(EventArgs e)
        {
            // Hidden before the base OnLoad raises Load, so only the tray icon appears.
            Visible = false;
            ShowInTaskbar = false;
            base.OnLoad(e);
        }
        private void FrmMain_Load(object sender, EventArgs e)
        {
            //INICIAR BANDEJA DE ÍCONE
            ContextMenu context = new ContextMenu();
            context.MenuItems.Add("Iniciar", new EventHandler(StartSync));
            context.MenuItems.Add("Parar", new EventHandler(StopSync));
            context.MenuItems.Add("Reiniciar", new EventHandler(RestartSync));
            s_trayIcon = new NotifyIcon();
            // Starts with the inactive icon; it turns active once the local database answers.
            SetIconDeactive();
            s_trayIcon.ContextMenu = context;
            s_trayIcon.Visible = true;
            LogHelper.InitFolder();
            LogHelper.Write("Iniciando processos...");
            //INICIALIZAÇÃO DAS THREADS
            StartSyncThread();
            StartApi();
        }
        //AO FECHAR O SYNC
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Tells every loop to finish; the 1.3 s pause gives loops sleeping in one-second steps
            // time to see the flag.
            s_run = false;
            Thread.Sleep(1300);
        }
        //MÉTODOS DO CLICK DO MENU DO ÍCONE
        private void StartSync(object sender, EventArgs e)
        {
            StartSyncThread();
        }
        private void StopSync(object sender, EventArgs e)
        {
            StopSyncThread();
        }
        private void RestartSync(object sender, EventArgs e)
        {
            StopSyncThread();
            // Brief pause only; StartSyncThread still joins the old threads, so it is the join,
            // not this pause, that makes sure they have ended.
            Thread.Sleep(200);
            StartSyncThread();
        }
        private void StartApi()
        {
            // The API gets its own thread so the blocking OpenAsync().Wait() does not hold up the
            // window thread during Load.
            Thread thread = new Thread(new ThreadStart(ApiProcess))
            {
                CurrentCulture = CultureInfo.CurrentCulture
            };
            thread.Start();
        }

        //INICIA THREAD DE SINCRONIZAÇÃO
        public static void StartSyncThread()
        {
            // Makes start and stop calls from the tray menu and the API take effect one at a time.
            lock (s_locker)
            {
                if (!s_run)
                {
                    //AGUARDA O FIM DAS THREADS DA EXECUÇÃO ANTERIOR
                    s_thread?.Join();
                    s_linkMonitor?.Join();
                    s_updateProduct?.Join();
                    s_updateCustomer?.Join();

                    // Set before the thread starts, since the coordinator's database wait exits at
                    // once while s_run is false.
                    s_run = true;
                    // Copies the calling thread's culture, so date formatting and
                    // Convert.ToDateTime on stored sync times match in the workers.
                    s_thread = new Thread(new ThreadStart(SyncProcess))
                    {
                        CurrentCulture = CultureInfo.CurrentCulture
                    };
                    s_thread.Start();
                }
            }
        }
        //FINALIZA THREAD DE SINCRONIZAÇÃO
        public static void StopSyncThread()
        {
            lock (s_locker)
            {
                if (s_run)
                {
                    try
                    {
                        LogHelper.Write("Finalizando processos...");
                        // Clearing s_run ends the loops; resetting s_activeLink to unknown makes
                        // the monitor write the stored status again on the next run.
                        s_run = false;
                        s_activeLink = null;
                        // Gives the loops time to see the flag before the stored status is set; it
                        // does not join them, which StartSyncThread does later.
                        Thread.Sleep(1300);
                        SetIconDeactive();
                        InternalCO.InsertOrUpdate(InternalCO.EInternal.StatusLink, "0");
                        LogHelper.Write("Processos finalizados e link marcado como inativo.\n");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Write("Erro ao desligar link remoto", ex);
                    }
                }
            }
        }

        //THREAD PRINCIPAL DA API
        private void ApiProcess()
        {
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            HttpSelfHostConfiguration config = new HttpSelfHostConfiguration("http://localhost:10009/api-starter");

            LogHelper.Write("Iniciando API do StarterSync: http://localhost:10009/api-starter");

            // Routes and formatters are applied to the config before the server is created and
            // opened.
            RouteConfig.CreateRoutes(config.Routes);
            WebApiConfig.Config(config);

            _server = new HttpSelfHostServer(config);

            try
            {
                // Blocks this thread until the listener is open; a failure, such as the port
                // already in use, arrives wrapped in an AggregateException, hence GetBaseException
                // in the log.
                _server.OpenAsync().Wait();

                LogHelper.Write("API do StarterSync Iniciada.");
            }
            catch (Exception ex)
            {
                LogHelper.Write("Não foi possível iniciar a API do StarterSync.", ex.GetBaseException());
            }
        }

        //THREAD PRINCIPAL DE SINCRONIZAÇÃO
        private static void SyncProcess()
        {
            try
            {
                // Without valid manager settings nothing starts and s_run is reset, so a later
                // start can try again.
                if (ConfigurationCO.ValidateManager())
                {
                    bool connect = false;

                    // Retries the local database every 5 s until it answers or a stop clears
                    // s_run.
                    while (s_run)
                    {
                        LogHelper.Write("Testando conexão com o banco de dados local...");

                        if (DatabaseCO.TestConnection())
                        {
                            connect = true;

                            LogHelper.Write("Conexão local efetuada com sucesso.");
                            SetIconActive();
                            break;
                        }
                        else
                            Thread.Sleep(5000);
                    }

                    // connect stays false only when a stop ended the wait before the database
                    // answered.
                    if (!connect)
                    {
                        LogHelper.Write("Não foi possível realizar conexão com o banco de dados local.");
                        s_run = false;
                    }
                    else
                    {
                        // Workers start 0.5 s apart; each is kept in its static field so the next
                        // StartSyncThread can join it.
                        Thread.Sleep(500);
                        LogHelper.Write("Iniciando processo de monitoramento de link...");
                        s_linkMonitor = new Thread(new ThreadStart(LinkMonitorProcess))
                        {
                            CurrentCulture = CultureInfo.CurrentCulture
                        };
                        s_linkMonitor.Start();

                        Thread.Sleep(500);
                        LogHelper.Write("Iniciando processo de atualização de produtos...");
                        s_updateProduct = new Thread(new ThreadStart(SyncProductProcess))
                        {
                            CurrentCulture = CultureInfo.CurrentCulture
                        };
                        s_updateProduct.Start();
                        
                        Thread.Sleep(500);
                        LogHelper.Write("Iniciando processo de atualização de clientes...");
                        s_updateCustomer = new Thread(new ThreadStart(SyncCustomerProcess))
                        {
                            CurrentCulture = CultureInfo.CurrentCulture
                        };
                        s_updateCustomer.Start();

                        Thread.Sleep(500);

                        // The purge runs once per start on a pool thread; it is not stored, so
                        // StartSyncThread does not wait for it.
                        Task.Run(new Action(ClearProcess));
                    }
                }
                else
                {
                    LogHelper.Write("Não foram definidas as configurações de sincronização. Verifique as configurações do PDV.");
                    SetIconDeactive();
                    s_run = false;
                }
            }
            catch (Exception ex)
            {
                // Clearing s_run here also ends any worker already launched before the exception.
                LogHelper.Write("Não foi possível iniciar o StarterSync.", ex);
                SetIconDeactive();
                s_run = false;
            }
        }
        //THREAD DE MONITORAMENTO DO LINK REMOTO
        private static void LinkMonitorProcess()
        {
            LogHelper.Write("Processo de monitoramento de link iniciado.");

            while (s_run)
            {
                try
                {
                    // Stored status as text, "0" or "1", or empty if never written; a non-numeric
                    // value makes int.Parse throw into the catch below.
                    var value = InternalCO.GetValue(InternalCO.EInternal.StatusLink);

                    if (SyncCO.TestConnection())
                    {
                        // Writes status 1 only on a change: stored value missing or 0, or
                        // in-memory state unknown or false. Right after a start s_activeLink is
                        // null, so the first successful test writes 1 and unblocks the update
                        // loops.
                        if (string.IsNullOrEmpty(value) || int.Parse(value) == 0 || !s_activeLink.HasValue || !s_activeLink.GetValueOrDefault())
                        {
                            LogHelper.Write("Marcando link como ativo...");
                            SetIconActive();
                            s_activeLink = true;
                            InternalCO.InsertOrUpdate(InternalCO.EInternal.StatusLink, "1");
                        }
                    }
                    else if (string.IsNullOrEmpty(value) || int.Parse(value) == 1 || !s_activeLink.HasValue || s_activeLink.GetValueOrDefault())
                    {
                        LogHelper.Write("Marcando link como inativo... Sem conexão com o servidor");
                        SetIconDeactive();
                        s_activeLink = false;
                        InternalCO.InsertOrUpdate(InternalCO.EInternal.StatusLink, "0");
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the next pass retries after the usual wait.
                    LogHelper.Write("Erro durante a atualização de status do link remoto", ex);
                }

                // Waits 15 s in one-second steps so a stop is noticed within about a second.
                for (int i = 0; i < 15 && s_run; i++)
                    Thread.Sleep(1000);
            }

            LogHelper.Write("Processo de monitoramento de link finalizado.");
        }
        //THREAD DE ATUALIZAÇÃO DOS PRODUTOS
        private static void SyncProductProcess()
        {
            LogHelper.Write("Processo de atualização de produtos iniciado.");

            while (s_run)
            {
                // Skips the pass while the link is unknown or down.
                if (s_activeLink.HasValue && s_activeLink.GetValueOrDefault())
                {
                    try
                    {
                        var value = InternalCO.GetValue(InternalCO.EInternal.LastProductSync);

                        // With no stored mark nothing syncs; this loop does not create
                        // LastProductSync itself.
                        if (!string.IsNullOrEmpty(value))
                        {
                            var lastSync = Convert.ToDateTime(value);
                            // Server time is read before the sync and saved after it, so records
                            // changed while syncing fall after the saved mark and are fetched
                            // again next pass.
                            var serverDate = SyncCO.GetServerDate();

                            // Products, then codes, from the same mark; if either throws, the mark
                            // is not updated and the same window repeats after 60 s.
                            ProductCO.Sync(lastSync);
                            CodeCO.Sync(lastSync);

                            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastProductSync, serverDate.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Write("Erro durante a atualização de produtos", ex);
                    }
                }

                // Waits 60 s in one-second steps.
                for (int i = 0; i < 60 && s_run; i++)
                    Thread.Sleep(1000);
            }

            LogHelper.Write("Processo de atualização de produtos finalizado.");
        }
        //THREAD DE ATUALIZAÇÃO DOS CLIENTES
        private static void SyncCustomerProcess()
        {
            LogHelper.Write("Processo de atualização de clientes iniciado.");

            while (s_run)
            {
                if (s_activeLink.HasValue && s_activeLink.GetValueOrDefault())
                {
                    try
                    {
                        // Same pattern as products, with its own LastCustomerSync mark.
                        var value = InternalCO.GetValue(InternalCO.EInternal.LastCustomerSync);

                        if (!string.IsNullOrEmpty(value))
                        {
                            var lastSync = Convert.ToDateTime(value);
                            var serverDate = SyncCO.GetServerDate();

                            CustomerCO.Sync(lastSync);

                            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastCustomerSync, serverDate.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Write("Erro durante a atualização de clientes", ex);
                    }
                }

                // Waits 120 s in one-second steps.
                for (int i = 0; i < 120 && s_run; i++)
                    Thread.Sleep(1000);
            }

            LogHelper.Write("Processo de atualização de clientes finalizado.");
        }
        //THREAD DE REMOÇÃO DOS DADOS ANTIGOS
        private static void ClearProcess()
        {
            LogHelper.Write("Iniciando remoção de registros...");

            DbSqlServerBO dbContext = null;

            try
            {
                DateTime endDate;
                ConfigurationBO.SaleRemove deleteInfo = ConfigurationCO.GetDeleteInfo();

                if (deleteInfo.Active)
                {
                    // IgnoreIndex sets the days kept: 0 keeps 3, 1 keeps 15, 2 keeps 45, anything
                    // else 90. For example, index 1 gives midnight today minus 15 days, and older
                    // records are deleted.
                    switch (deleteInfo.IgnoreIndex)
                    {
                        case 0:
                            endDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(3));
                            break;
                        case 1:
                            endDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(15));
                            break;
                        case 2:
                            endDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(45));
                            break;
                        default:
                            endDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(90));
                            break;
                    };
                }
                else
                    endDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(395));

                // One context is shared by all three deletes, so they commit or roll back
                // together.
                dbContext = new DbSqlServerBO();

                OperationPaymentCO.DeleteAll(dbContext, endDate);
                OperationDetailCO.DeleteAll(dbContext, endDate);
                OperationCO.DeleteAll(dbContext, endDate);

                dbContext.Commit();

                LogHelper.Write("Remoção de registros realizada com sucesso!");
            }
            catch (Exception ex)
            {
                // Null when the failure came from reading the settings, before the context
                // existed.
                dbContext?.Rollback();

                LogHelper.Write("Erro durante a remoção de registros", ex);
            }
            finally
            {
                // Runs on success and on failure.
                dbContext?.CloseConnection();
            }
        }

        //SETA ÍCONE DE ATIVO/INATIVO
        // (na thread da janela, que desenha o ícone: no Mono, trocá-lo em outra thread derruba o StarterSync)
        private static void SetIconActive()
        {
            // BeginInvoke queues the change on the form's thread and returns at once, so worker
            // threads do not wait on the UI.
            s_form.BeginInvoke(new Action(() =>
            {
                s_trayIcon.Text = "StarterSync - Serviço de Sincronização Ativo";
                // A new 16x16 icon is built from the resource on each call.
                s_trayIcon.Icon = new Icon(Properties.Resources.sync_active, 16, 16);
            }));
        }
        private static void SetIconDeactive()
        {
            s_form.BeginInvoke(new Action(() =>
            {
                s_trayIcon.Text = "StarterSync - Serviço de Sincronização Inativo";
                s_trayIcon.Icon = new Icon(Properties.Resources.sync_deactive, 16, 16);
            }));
        }
    }
}
