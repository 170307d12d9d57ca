/*
 * Runs a data synchronization inside a progress window. When the form is shown, it checks the
 * server connection and then runs SyncWork on a long-running background task. That task pauses the
 * local StarterSync process over HTTP, syncs the company, users, sellers, customers, products and
 * barcodes, records the server date, optimizes the local database and restarts StarterSync. The
 * worker sends its messages through an IProgress<string> to StatusBar, which updates the label and
 * the bar and logs each message. On success the form closes itself; on failure the close button is
 * enabled, and it or Esc closes the form, which has no control box.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Starter.Library.BO.Lib;
using Starter.Library.CO.General;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Persons;
using Starter.Library.CO.Synchronize;

namespace Starter.Sales.General
{
    /// <summary>
    /// Form para exibir a sincronização de dados.
    /// </summary>
    public partial class FrmSynchronize : Form
    {
        private readonly bool _dailySync;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="FrmSynchronize"/>.
        /// </summary>
        /// <param name="dailySync">Sincronização diária forçada</param>
        public FrmSynchronize(bool dailySync)
        {
            InitializeComponent();
            // In daily mode only the caption changes here; the stored flag drives the date window
            // in SyncWork.
            if (dailySync)
            {
                Text = "Sincronização diária obrigatória";
            }
            _dailySync = dailySync;
        }

        /// <summary>
        /// Ao mostrar o formulário.
        /// </summary>
        private async void FrmSynchronize_Shown(object sender, EventArgs e)
        {
            StatusBar("Iniciando sincronização...");
            // The connection test runs on the UI thread before any work starts, so a failure here
            // leaves StarterSync untouched and only unlocks the close button.
            if (!SyncCO.TestConnection())
            {
                StatusBar("ERRO: Não foi possível conectar-se com o servidor.");
                btnExit.Enabled = true;
                return;
            }

            try
            {
                // Progress<string> is created on the UI thread, so each report is posted back to
                // it and StatusBar can safely touch the controls. Each of the ten reports in
                // SyncWork adds 9 to the bar, and the success message adds 10, for 100 in total.
                var progress = new Progress<string>(s => StatusBar(s, 9));
                // LongRunning asks for a dedicated thread instead of a pool thread; awaiting the
                // task rethrows any exception from SyncWork into the catch below.
                await Task.Factory.StartNew(() => SyncWork(progress), TaskCreationOptions.LongRunning);
                StatusBar("Sincronização realizada com sucesso!\n", 10);
                Close();
            }
            catch (Exception ex)
            {
                // Inicia o StarterSync
                StartStarterSync();
                // SyncWork may have stopped StarterSync before it failed, which is why StarterSync
                // is started again above before the error is shown.
                StatusBar("ERRO: Não foi possível realizar a sincronização.");
                LogManager.Write(ex);
                btnExit.Enabled = true;
            }
        }

        /// <summary>
        /// Evento de botão pressionado.
        /// </summary>
        private void FrmSynchronize_KeyDown(object sender, KeyEventArgs e)
        {
            // Fecha o formulário caso o botão ESC tenha sido pressionado
            if (e.KeyCode == Keys.Escape && btnExit.Enabled)
            {
                // Esc only closes the form once the button is enabled, which happens only after a
                // failure; SuppressKeyPress keeps the key from reaching other controls.
                Close();
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Evento de clique do botão 'Fechar'.
        /// </summary>
        private void BtnExit_Click(object sender, EventArgs e)
        {
            if (btnExit.Enabled)
            {
                Close();
            }
        }

        /// <summary>
        /// Realiza o procedimento de sincronização de dados.
        /// </summary>
        private void SyncWork(IProgress<string> progress)
        {
            // begin stays null unless a daily sync runs on a day other than the 1st. For example,
            // a server date of 15 March gives begin = 15 February, while on 1 March begin stays
            // null. Only the customer, product and barcode syncs receive it.
            DateTime? begin = null;
            var date = SyncCO.GetServerDate();
            if (_dailySync && date.Day != 1)
            {
                begin = date.AddMonths(-1);
            }

            // Para o StarterSync
            progress.Report("Parando ferramentas auxiliares...");
            StopStarterSync();

            progress.Report("Carregando dados da empresa...");
            CompanyCO.Sync();

            progress.Report("Carregando usuários...");
            UserCO.Sync();

            progress.Report("Carregando vendedores...");
            SellerCO.Sync();

            progress.Report("Carregando clientes...");
            CustomerCO.Sync(begin);

            progress.Report("Carregando produtos...");
            ProductCO.Sync(begin);

            progress.Report("Carregando códigos de barras...");
            CodeCO.Sync(begin);

            progress.Report("Atualizando dados internos...");
            // All three timestamps store the server date read at the start of SyncWork, not the
            // time the sync finished.
            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastCustomerSync, date.ToString());
            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastProductSync, date.ToString());
            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastCodeSync, date.ToString());

            // Atualiza os índices/estatísticas
            progress.Report("Otimizando banco de dados...");
            OptimizeDatabase();

            // Inicia o StarterSync
            progress.Report("Iniciando ferramentas auxiliares...");
            StartStarterSync();
        }

        /// <summary>
        /// Otimiza o banco de dados.
        /// </summary>
        private void OptimizeDatabase()
        {
            // One database object carries every step, so the commit after the loop applies them
            // together and any exception rolls them back. That failure is only logged, so the sync
            // still reports success.
            var database = new DbSqlServerBO();

            try
            {
                DatabaseCO.UpdateIndex(database);
                DatabaseCO.ShrinkDatabase(database, "StarterPdv");
                // Each returned row supplies index_name and table_name for one DefragIndex call.
                var indexes = DatabaseCO.GetFragmentedIndex(database, "StarterPdv", 30);
                for (var i = 0; i < indexes.Rows.Count; i++)
                {
                    var indexName = indexes.Rows[i]["index_name"].ToString();
                    var tableName = indexes.Rows[i]["table_name"].ToString();
                    DatabaseCO.DefragIndex(database, "StarterPdv", indexName, tableName);
                }
                database.Commit();
            }
            catch
            {
                database.Rollback();
                LogManager.Write("Não foi possível otimizar o banco de dados.");
            }
        }

        /// <summary>
        /// Para a aplicação StarterSync.
        /// </summary>
        private void StopStarterSync()
        {
            // The HTTP call is attempted only while a process named StarterSync is running;
            // otherwise the method does nothing.
            if (Process.GetProcessesByName("StarterSync").Length > 0)
            {
                try
                {
                    var request = WebRequest.Create("http://localhost:10009/api-starter/Sync/stop");
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.Method = "GET";
                    // Timeout is in milliseconds, so the request waits up to 3 seconds. Any
                    // failure is logged and swallowed, and the sync continues.
                    request.Timeout = 3000;

                    // Trata a resposta da aplicação StarterSync
                    using (var response = request.GetResponse())
                    {
                        response.Close();
                    }

                    // Aguarda 200 ms
                    Thread.Sleep(200);
                }
                catch
                {
                    LogManager.Write("Não foi possível parar o StarterSync. Verfique se o agente está ativo.");
                }
            }
        }

        /// <summary>
        /// Inicia a aplicação StarterSync.
        /// </summary>
        private void StartStarterSync()
        {
            if (Process.GetProcessesByName("StarterSync").Length > 0)
            {
                try
                {
                    // Uses the same process guard and error handling as StopStarterSync, but sends
                    // a POST with an empty body.
                    var request = WebRequest.Create("http://localhost:10009/api-starter/Sync/start");
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.Method = "POST";
                    request.Timeout = 3000;
                    request.ContentLength = 0;
                    request.ContentType = "application/json"; // o self-host do Mono não responde a um POST sem Content-Type

                    // Trata a resposta da aplicação StarterSync
                    using (var response = request.GetResponse())
                    {
                        response.Close();
                    }
                }
                catch
                {
                    LogManager.Write("Não foi possível iniciar o StarterSync. Verfique se o agente está ativo.");
                }
            }
        }

        /// <summary>
        /// Exibe uma mensagem de progresso.
        /// </summary>
        private void StatusBar(string message, int progress = 0)
        {
            // Increment adds to the current value, so the default of 0 changes only the text. The
            // Refresh calls force an immediate repaint.
            progressStatus.Increment(progress);
            progressStatus.Refresh();
            lblStatus.Text = message;
            lblStatus.Refresh();
            Refresh();
            LogManager.Write(message);
        }
    }
}
