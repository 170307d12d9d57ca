/*
 * Shows a window listing operations for one user and a date range, with actions on the selected
 * row: view details, cancel, reprint and export. LoadGrid queries OperationCO.GetByFilter and
 * binds the resulting DataTable to dgvList. The Get* helpers read the Type, Id, Canceled and
 * CreatedDate columns from the selected row's DataRowView. The action handlers first require a
 * selected row and an unset _lockedControls flag, hold the flag while they work and clear it in
 * finally. Function keys reach the same handlers through PerformClick, so shortcuts pass through
 * the same checks.
 */
using Starter.Library.CO.Devices.Printer;
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Operations;
using Starter.Library.CO.Synchronize;
using Starter.Sales.Lib.Helpers;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Starter.Sales.Operations
{
    public class FrmOperations : Form
    {
        /// <summary>
        /// While true, the grid double-click, refresh, close and every action handler return
        /// without doing anything; it is set around cancel, print and export work.
        /// </summary>
        private bool _lockedControls = false;
        /// <summary>
        /// Bold copy of a cell font, built on the first formatting of a selected cell and reused
        /// afterwards; released in Dispose.
        /// </summary>
        private Font _selectedFont;

        private System.ComponentModel.IContainer components = null;
        private Button btnClose;
        private GroupBox gbxSearch;
        private DataGridView dgvList;
        private Button btnCancel;
        private Button btnPrint;
        private Button btnDetail;
        private Button btnExport;
        private DateTimePicker dtpEnd;
        private DateTimePicker dtpStart;
        private ComboBox cbxUser;
        private Label label4;
        private Label label2;
        private Button btnRefresh;
        private Label label1;
        private DataGridViewTextBoxColumn colId;
        private DataGridViewTextBoxColumn colDate;
        private DataGridViewTextBoxColumn colUser;
        private DataGridViewTextBoxColumn colType;
        private DataGridViewTextBoxColumn ColTotalItems;
        private DataGridViewTextBoxColumn ColTotalPayment;

        public FrmOperations()
        {
            InitializeComponent();

            dgvList.AutoGenerateColumns = false;

            // Start and end pickers cannot go earlier than midnight 45 days before today. Because
            // this runs after InitializeComponent, it replaces the fixed MinDate the designer
            // gives dtpStart.
            DateTime dtStart = DateTime.Now.Date.Subtract(TimeSpan.FromDays(45));
            dtpStart.MinDate = dtStart;
            dtpEnd.MinDate = dtStart;
        }

        private void FrmOperations_Load(object sender, EventArgs e)
        {
            // Export is only offered when the manager system is Uniplus; PerformClick does not
            // raise Click on a hidden button, so F8 then does nothing.
            btnExport.Visible = ConfigurationCO.GetManagerInfo().Name == SyncCO.ESystem.Uniplus;

            // ValueMember and DisplayMember are set before DataSource so the bound list uses Id
            // and Name from the start.
            cbxUser.ValueMember = "Id";
            cbxUser.DisplayMember = "Name";
            cbxUser.DataSource = UserCO.GetActives(false);
            // Preselects the logged user, so the first load shows that user's operations.
            cbxUser.SelectedValue = EnvironmentCO.GetLoggedUser().Id;

            // Must run after the combo is bound, because LoadGrid reads cbxUser.SelectedValue.
            LoadGrid();
        }

        private void FrmOperations_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F5:
                    btnDetail.PerformClick();
                    break;

                case Keys.F6:
                    btnCancel.PerformClick();
                    break;

                case Keys.F7:
                    btnPrint.PerformClick();
                    break;

                case Keys.F8:
                    btnExport.PerformClick();
                    break;

                case Keys.Escape:
                    btnClose.PerformClick();
                    break;

                // Up and Down move the selection through SelectGrid; SuppressKeyPress stops the
                // grid from also handling the key and moving a second time.
                case Keys.Up:
                    SelectGrid(sender, e);
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Down:
                    SelectGrid(sender, e);
                    e.SuppressKeyPress = true;
                    break;
            }
        }

        private void DgvList_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Only cells of selected rows are restyled. The cached font comes from the first such
            // cell's style, and every later selected cell gets that same bold font.
            if (dgvList.Rows[e.RowIndex].Selected)
            {
                e.CellStyle.Font = _selectedFont ?? (_selectedFont = new Font(e.CellStyle.Font, FontStyle.Bold));
            }
        }

        private void DgvList_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (!_lockedControls)
            {
                btnDetail.PerformClick();
            }
        }

        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            if (!_lockedControls)
            {
                LoadGrid();
            }
        }

        private void BtnDetail_Click(object sender, EventArgs e)
        {
            if (dgvList.SelectedRows.Count < 1 || _lockedControls)
            {
                return;
            }

            // Only sales have a details window; any other type only shows an alert.
            if (GetOperationType() == OperationCO.EOperation.Sale)
            {
                using (FrmOperationDetails frmDetails = new FrmOperationDetails(GetOperationId()))
                {
                    frmDetails.ShowDialog();
                }
            }
            else
            {
                MsgHelper.Alert("Essa operação não possui detalhamento.");
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (dgvList.SelectedRows.Count < 1 || _lockedControls)
            {
                return;
            }

            // The checks run in order: sale type, not already canceled, within 24 hours
            // (GetIsExpired), still present in the database, user authorized, user confirmed.
            if (GetOperationType() != OperationCO.EOperation.Sale)
            {
                MsgHelper.Alert("Essa operação não é uma venda.");
                return;
            }

            if (GetIsCanceled())
            {
                MsgHelper.Alert("Essa operação já foi cancelada.");
                return;
            }
            if (GetIsExpired())
            {
                MsgHelper.Alert("O prazo para cancelamento da operação expirou.");
                return;
            }

            // The id is captured before LoadGrid runs, because LoadGrid reselects the last row and
            // the selection may no longer point at this operation.
            int operationId = GetOperationId();

            // Queries the operation again by id to confirm it still exists before asking for
            // authorization.
            if (OperationCO.GetById(operationId).Rows.Count > 0)
            {
                try
                {
                    if (AuthHelper.CanCancelOperation("Cancelamento de operação"))
                    {
                        DialogResult result = MsgHelper.Confirm("Cancelar operação selecionada?");
                        if (result == DialogResult.Yes)
                        {
                            _lockedControls = true;
                            OperationCO.CancelOperation(operationId);
                            // Reloading the grid refreshes the Canceled value, so later cancel or
                            // print attempts on this row are refused.
                            LoadGrid();
                            // PrintCancellation logs and swallows its own errors, so a printer
                            // failure still leads to the success message.
                            PrintCancellation(operationId);

                            MsgHelper.Information("Operação cancelada com sucesso!");
                        }
                    }
                    else
                    {
                        MsgHelper.Alert("Usuário não autorizado a cancelar operações.");
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Write(ex);
                    MsgHelper.Error("Falha ao cancelar a operação.\n\nErro: " + ex.Message);
                }
                finally
                {
                    _lockedControls = false;
                }
            }
            else
            {
                MsgHelper.Alert("Operação não foi encontrada.");
            }
        }

        private void BtnPrint_Click(object sender, EventArgs e)
        {
            if (dgvList.SelectedRows.Count < 1 || _lockedControls)
            {
                return;
            }

            if (GetOperationType() != OperationCO.EOperation.Sale)
            {
                MsgHelper.Alert("Essa operação não é uma venda.");
                return;
            }
            if (GetIsCanceled())
            {
                MsgHelper.Alert("Essa operação já foi cancelada e não pode ser impressa.");
                return;
            }

            try
            {
                _lockedControls = true;

                // When the printer is inactive or not configured, an alert is shown and nothing is
                // sent.
                if (EnvironmentCO.PrinterIsActive())
                {
                    PrinterCO.PrintReceipt(GetOperationId(), EnvironmentCO.GetPrinterName());
                    MsgHelper.Information("Impressão realizada com sucesso!");
                }
                else
                {
                    MsgHelper.Alert("Impressora desabilitada ou não configurada.");
                }
            }
            catch (Exception ex)
            {
                LogManager.Write(ex);
                MsgHelper.Alert("Ocorreu um erro ao imprimir a operação.\n\nErro: " + ex.Message);
            }
            finally
            {
                _lockedControls = false;
            }
        }

        private void BtnExport_Click(object sender, EventArgs e)
        {
            if (dgvList.SelectedRows.Count < 1 || _lockedControls)
            {
                return;
            }

            if (GetOperationType() != OperationCO.EOperation.Sale)
            {
                MsgHelper.Alert("Essa operação não é uma venda.");
                return;
            }
            if (GetIsCanceled())
            {
                MsgHelper.Alert("Essa operação já foi cancelada.");
                return;
            }

            try
            {
                _lockedControls = true;

                int operationId = GetOperationId();

                string id = ExportCO.ExportOperation(operationId);
                MsgHelper.Information("Exportação realizada com sucesso!\nCódigo: " + id);
            }
            catch (ExceptionCO ex)
            {
                MsgHelper.Alert(ex.Message);
            }
            catch (Exception ex)
            {
                LogManager.Write(ex);
                MsgHelper.Alert("Ocorreu um erro ao exportar a operação.\n\nErro: " + ex.Message);
            }
            finally
            {
                _lockedControls = false;
            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            if (!_lockedControls)
            {
                Close();
            }
        }

        /// <summary>
        /// Moves the selection one row up or down, staying inside the grid and doing nothing when
        /// there are fewer than two rows. For example, with 5 rows and row 4 selected, Down gives
        /// index 5, which fails the bound check. With row 0 selected, Up is skipped. Setting
        /// CurrentCell to column 1 keeps the current cell on the newly selected row.
        /// </summary>
        private void SelectGrid(object sender, KeyEventArgs e)
        {
            if (dgvList.RowCount > 1)
            {
                int index = dgvList.Rows.GetRowCount(DataGridViewElementStates.Selected) > 0 ? dgvList.SelectedRows[0].Index : 0;
                if (!(index == 0 && e.KeyCode == Keys.Up))
                {
                    if (!(index == dgvList.RowCount && e.KeyCode == Keys.Down))
                    {
                        int selectIndex = e.KeyCode == Keys.Up ? index - 1 : index + 1;
                        if (selectIndex >= 0 && selectIndex <= dgvList.RowCount - 1)
                        {
                            dgvList.Rows[selectIndex].Selected = true;
                            dgvList.CurrentCell = dgvList.Rows[selectIndex].Cells[1];
                        }
                    }
                }
            }
        }

        private void LoadGrid()
        {
            // Filters by the chosen user id and the picker values. Clearing DataSource first
            // removes the previous rows, so an empty result leaves the grid empty.
            DataTable table = OperationCO.GetByFilter(Convert.ToInt32(cbxUser.SelectedValue), dtpStart.Value, dtpEnd.Value);
            dgvList.DataSource = null;

            if (table.Rows.Count > 0)
            {
                dgvList.AutoGenerateColumns = false;
                dgvList.DataSource = table;
                // Scrolls to the last row and selects it.
                dgvList.FirstDisplayedScrollingRowIndex = dgvList.RowCount - 1;
                dgvList.Rows[dgvList.Rows.Count - 1].Selected = true;
            }
        }

        /// <summary>
        /// This helper and the next three read columns of the selected row's bound DataRowView and
        /// need at least one selected row, which every caller checks first.
        /// </summary>
        private OperationCO.EOperation GetOperationType()
        {
            return (OperationCO.EOperation)Convert.ToInt16(((DataRowView)dgvList.SelectedRows[0].DataBoundItem)["Type"]);
        }

        private int GetOperationId()
        {
            return Convert.ToInt32(((DataRowView)dgvList.SelectedRows[0].DataBoundItem)["Id"]);
        }

        private bool GetIsCanceled()
        {
            return Convert.ToBoolean(((DataRowView)dgvList.SelectedRows[0].DataBoundItem)["Canceled"]);
        }

        private bool GetIsExpired()
        {
            // True once CreatedDate plus 24 hours is earlier than now. For example, an operation
            // created at 10:00 is still cancelable at 09:59 the next day and expired at 10:01.
            return DateTime.Compare(Convert.ToDateTime(((DataRowView)dgvList.SelectedRows[0].DataBoundItem)["CreatedDate"]).AddHours(24), DateTime.Now) == -1;
        }

        /// <summary>
        /// Prints the cancellation slip only when the printer is active. Errors are logged and not
        /// shown, because the cancellation itself has already been saved by then.
        /// </summary>
        private void PrintCancellation(int operationId)
        {
            try
            {
                _lockedControls = true;

                if (EnvironmentCO.PrinterIsActive())
                {
                    PrinterCO.PrintCancellation(operationId, EnvironmentCO.GetPrinterName());
                }
            }
            catch (Exception ex)
            {
                LogManager.Write(ex);
            }
            finally
            {
                _lockedControls = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Also releases the cached bold font.
            if (disposing) { _selectedFont?.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Columns bind by DataPropertyName to Id, CreatedDate, UserName,
        /// OperationName, TotalItems and TotalPayment; LoadGrid relies on those names and on
        /// AutoGenerateColumns being false. KeyPreview lets the form's KeyDown handler receive keys
        /// before the focused control.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle dateStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle totalItemsStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle totalPaymentStyle = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmOperations));
            this.btnClose = new Button();
            this.gbxSearch = new GroupBox();
            this.btnRefresh = new Button();
            this.label1 = new Label();
            this.dtpEnd = new DateTimePicker();
            this.dtpStart = new DateTimePicker();
            this.cbxUser = new ComboBox();
            this.label4 = new Label();
            this.label2 = new Label();
            this.dgvList = new DataGridView();
            this.colId = new DataGridViewTextBoxColumn();
            this.colDate = new DataGridViewTextBoxColumn();
            this.colUser = new DataGridViewTextBoxColumn();
            this.colType = new DataGridViewTextBoxColumn();
            this.ColTotalItems = new DataGridViewTextBoxColumn();
            this.ColTotalPayment = new DataGridViewTextBoxColumn();
            this.btnCancel = new Button();
            this.btnPrint = new Button();
            this.btnDetail = new Button();
            this.btnExport = new Button();
            this.gbxSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvList)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.BackColor = Color.Gainsboro;
            this.btnClose.Font = new Font("Open Sans", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new Point(813, 567);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(158, 35);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Fechar (ESC)";
            this.btnClose.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new EventHandler(this.BtnClose_Click);
            // 
            // gbxSearch
            // 
            this.gbxSearch.Controls.Add(this.btnRefresh);
            this.gbxSearch.Controls.Add(this.label1);
            this.gbxSearch.Controls.Add(this.dtpEnd);
            this.gbxSearch.Controls.Add(this.dtpStart);
            this.gbxSearch.Controls.Add(this.cbxUser);
            this.gbxSearch.Controls.Add(this.label4);
            this.gbxSearch.Controls.Add(this.label2);
            this.gbxSearch.Font = new Font("Open Sans SemiBold", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.gbxSearch.Location = new Point(12, 5);
            this.gbxSearch.Name = "gbxSearch";
            this.gbxSearch.Size = new Size(959, 111);
            this.gbxSearch.TabIndex = 0;
            this.gbxSearch.TabStop = false;
            this.gbxSearch.Text = "Filtros";
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = Color.Gainsboro;
            this.btnRefresh.Font = new Font("Open Sans", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Location = new Point(532, 66);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(140, 28);
            this.btnRefresh.TabIndex = 6;
            this.btnRefresh.Text = "Aplicar filtro";
            this.btnRefresh.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRefresh.UseVisualStyleBackColor = false;
            this.btnRefresh.Click += new EventHandler(this.BtnRefresh_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Open Sans SemiBold", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(328, 66);
            this.label1.Name = "label1";
            this.label1.Size = new Size(18, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "à";
            // 
            // dtpEnd
            // 
            this.dtpEnd.Font = new Font("Open Sans", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.dtpEnd.Format = DateTimePickerFormat.Short;
            this.dtpEnd.Location = new Point(356, 64);
            this.dtpEnd.Name = "dtpEnd";
            this.dtpEnd.Size = new Size(161, 28);
            this.dtpEnd.TabIndex = 5;
            // 
            // dtpStart
            // 
            this.dtpStart.Font = new Font("Open Sans", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.dtpStart.Format = DateTimePickerFormat.Short;
            this.dtpStart.Location = new Point(157, 64);
            this.dtpStart.MinDate = new DateTime(2020, 1, 1, 0, 0, 0, 0);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new Size(161, 28);
            this.dtpStart.TabIndex = 3;
            // 
            // cbxUser
            // 
            this.cbxUser.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxUser.Font = new Font("Open Sans", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbxUser.FormattingEnabled = true;
            this.cbxUser.Location = new Point(157, 29);
            this.cbxUser.Name = "cbxUser";
            this.cbxUser.Size = new Size(360, 28);
            this.cbxUser.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Open Sans SemiBold", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(13, 32);
            this.label4.Name = "label4";
            this.label4.Size = new Size(82, 20);
            this.label4.TabIndex = 0;
            this.label4.Text = "Operador:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Open Sans SemiBold", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(13, 70);
            this.label2.Name = "label2";
            this.label2.Size = new Size(48, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "Data:";
            // 
            // dgvList
            // 
            this.dgvList.AllowUserToAddRows = false;
            this.dgvList.AllowUserToDeleteRows = false;
            this.dgvList.AllowUserToResizeColumns = false;
            this.dgvList.AllowUserToResizeRows = false;
            this.dgvList.BackgroundColor = SystemColors.Control;
            this.dgvList.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = SystemColors.ControlDark;
            headerStyle.Font = new Font("Open Sans", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = SystemColors.HighlightText;
            headerStyle.Padding = new Padding(0, 3, 0, 3);
            headerStyle.SelectionBackColor = SystemColors.ControlDark;
            headerStyle.SelectionForeColor = SystemColors.HighlightText;
            headerStyle.WrapMode = DataGridViewTriState.True;
            this.dgvList.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dgvList.ColumnHeadersHeight = 35;
            this.dgvList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvList.Columns.AddRange(new DataGridViewColumn[] {
            this.colId,
            this.colDate,
            this.colUser,
            this.colType,
            this.ColTotalItems,
            this.ColTotalPayment});
            defaultStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultStyle.BackColor = SystemColors.Window;
            defaultStyle.Font = new Font("Microsoft Tai Le", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            defaultStyle.ForeColor = SystemColors.ControlText;
            defaultStyle.SelectionBackColor = SystemColors.Control;
            defaultStyle.SelectionForeColor = SystemColors.ControlText;
            defaultStyle.WrapMode = DataGridViewTriState.True;
            this.dgvList.DefaultCellStyle = defaultStyle;
            this.dgvList.EnableHeadersVisualStyles = false;
            this.dgvList.Location = new Point(11, 125);
            this.dgvList.MultiSelect = false;
            this.dgvList.Name = "dgvList";
            this.dgvList.ReadOnly = true;
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = SystemColors.Control;
            rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = SystemColors.WindowText;
            rowHeaderStyle.SelectionBackColor = Color.LightBlue;
            rowHeaderStyle.SelectionForeColor = SystemColors.WindowText;
            rowHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.dgvList.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.dgvList.RowHeadersVisible = false;
            this.dgvList.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvList.RowTemplate.DefaultCellStyle.Font = new Font("Open Sans", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.dgvList.RowTemplate.DefaultCellStyle.ForeColor = SystemColors.ControlText;
            this.dgvList.RowTemplate.DefaultCellStyle.Padding = new Padding(0, 3, 0, 3);
            this.dgvList.RowTemplate.DefaultCellStyle.SelectionBackColor = Color.LightBlue;
            this.dgvList.RowTemplate.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            this.dgvList.RowTemplate.Height = 35;
            this.dgvList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvList.ShowCellErrors = false;
            this.dgvList.ShowCellToolTips = false;
            this.dgvList.ShowEditingIcon = false;
            this.dgvList.ShowRowErrors = false;
            this.dgvList.Size = new Size(960, 433);
            this.dgvList.StandardTab = true;
            this.dgvList.TabIndex = 1;
            this.dgvList.TabStop = false;
            this.dgvList.CellDoubleClick += new DataGridViewCellEventHandler(this.DgvList_CellDoubleClick);
            this.dgvList.CellFormatting += new DataGridViewCellFormattingEventHandler(this.DgvList_CellFormatting);
            // 
            // colId
            // 
            this.colId.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.colId.DataPropertyName = "Id";
            this.colId.HeaderText = "Número";
            this.colId.Name = "colId";
            this.colId.ReadOnly = true;
            this.colId.Resizable = DataGridViewTriState.False;
            this.colId.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colId.Width = 120;
            // 
            // colDate
            // 
            this.colDate.DataPropertyName = "CreatedDate";
            dateStyle.Format = "dd/MM/yyyy";
            dateStyle.NullValue = "-";
            this.colDate.DefaultCellStyle = dateStyle;
            this.colDate.HeaderText = "Data";
            this.colDate.Name = "colDate";
            this.colDate.ReadOnly = true;
            this.colDate.Resizable = DataGridViewTriState.False;
            this.colDate.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colDate.Width = 120;
            // 
            // colUser
            // 
            this.colUser.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colUser.DataPropertyName = "UserName";
            this.colUser.HeaderText = "Operador";
            this.colUser.Name = "colUser";
            this.colUser.ReadOnly = true;
            this.colUser.Resizable = DataGridViewTriState.False;
            this.colUser.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // colType
            // 
            this.colType.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.colType.DataPropertyName = "OperationName";
            this.colType.HeaderText = "Tipo";
            this.colType.Name = "colType";
            this.colType.ReadOnly = true;
            this.colType.Resizable = DataGridViewTriState.False;
            this.colType.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colType.Width = 160;
            // 
            // ColTotalItems
            // 
            this.ColTotalItems.DataPropertyName = "TotalItems";
            totalItemsStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            totalItemsStyle.Format = "#,##0.00";
            this.ColTotalItems.DefaultCellStyle = totalItemsStyle;
            this.ColTotalItems.HeaderText = "Total dos itens";
            this.ColTotalItems.Name = "ColTotalItems";
            this.ColTotalItems.ReadOnly = true;
            this.ColTotalItems.Resizable = DataGridViewTriState.False;
            this.ColTotalItems.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ColTotalItems.Width = 145;
            // 
            // ColTotalPayment
            // 
            this.ColTotalPayment.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.ColTotalPayment.DataPropertyName = "TotalPayment";
            totalPaymentStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            totalPaymentStyle.Format = "#,##0.00";
            this.ColTotalPayment.DefaultCellStyle = totalPaymentStyle;
            this.ColTotalPayment.HeaderText = "Total da operação";
            this.ColTotalPayment.Name = "ColTotalPayment";
            this.ColTotalPayment.ReadOnly = true;
            this.ColTotalPayment.Resizable = DataGridViewTriState.False;
            this.ColTotalPayment.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ColTotalPayment.Width = 145;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = Color.Gainsboro;
            this.btnCancel.Font = new Font("Open Sans", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new Point(176, 567);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(158, 35);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancelar (F6)";
            this.btnCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.BackColor = Color.Gainsboro;
            this.btnPrint.Font = new Font("Open Sans", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnPrint.Location = new Point(340, 567);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new Size(158, 35);
            this.btnPrint.TabIndex = 4;
            this.btnPrint.Text = "Reimprimir (F7)";
            this.btnPrint.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new EventHandler(this.BtnPrint_Click);
            // 
            // btnDetail
            // 
            this.btnDetail.BackColor = Color.Gainsboro;
            this.btnDetail.Font = new Font("Open Sans", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnDetail.Location = new Point(12, 567);
            this.btnDetail.Name = "btnDetail";
            this.btnDetail.Size = new Size(158, 35);
            this.btnDetail.TabIndex = 2;
            this.btnDetail.Text = "Detalhes (F5)";
            this.btnDetail.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnDetail.UseVisualStyleBackColor = false;
            this.btnDetail.Click += new EventHandler(this.BtnDetail_Click);
            // 
            // btnExport
            // 
            this.btnExport.BackColor = Color.Gainsboro;
            this.btnExport.Font = new Font("Open Sans", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnExport.Location = new Point(504, 567);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(158, 35);
            this.btnExport.TabIndex = 5;
            this.btnExport.Text = "Exportar (F8)";
            this.btnExport.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnExport.UseVisualStyleBackColor = false;
            this.btnExport.Click += new EventHandler(this.BtnExport_Click);
            // 
            // FrmOperations
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(983, 611);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnDetail);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.gbxSearch);
            this.Controls.Add(this.dgvList);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmOperations";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Operações";
            this.Load += new EventHandler(this.FrmOperations_Load);
            this.KeyDown += new KeyEventHandler(this.FrmOperations_KeyDown);
            this.gbxSearch.ResumeLayout(false);
            this.gbxSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvList)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
