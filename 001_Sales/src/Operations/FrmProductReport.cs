/*
 * A small dialog that asks for a date range and either prints a product summary or exports it to a
 * spreadsheet file in a folder the user picks. Both actions need a manager's approval through
 * AuthHelper. While an action runs, DisableControls turns the buttons off, and a finally block
 * turns them back on. Keyboard shortcuts reach the buttons through the form-level KeyDown handler,
 * which works because KeyPreview is set in InitializeComponent.
 */
using Starter.Library.CO.Devices.Printer;
using Starter.Library.CO.Lib;
using Starter.Sales.Lib.Helpers;
using System;
using System.Windows.Forms;

namespace Starter.Sales.Operations
{
    public class FrmProductReport : Form
    {
        #region Variables

        /// <summary>
        /// Holds designer-created components so that Dispose can release them along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private Label label2;
        private DateTimePicker dtpEnd;
        private DateTimePicker dtpStart;
        private Label label1;
        private Button btnClose;
        private Button btnPrint;
        private Button btnExport;

        #endregion

        #region Constructors

        public FrmProductReport()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Limits both pickers to dates no earlier than 365 days before today at midnight. Only a
        /// lower bound is set, so future dates are still accepted.
        /// </summary>
        private void FrmProductReport_Load(object sender, EventArgs e)
        {
            var limitDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(365));

            this.dtpStart.MinDate = limitDate;
            this.dtpEnd.MinDate = limitDate;
        }

        /// <summary>
        /// Runs before the focused control sees the key because KeyPreview is true. The button
        /// handlers check their own Enabled state, so shortcuts pressed while an action is running
        /// do nothing.
        /// </summary>
        private void FrmProductReport_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    this.btnClose.PerformClick();
                    break;
                case Keys.F3:
                    this.btnPrint.PerformClick();
                    break;
                case Keys.F5:
                    this.btnExport.PerformClick();
                    break;
                // Swallows the arrow keys so they don't step the focused date picker's value.
                case Keys.Up:
                    e.SuppressKeyPress = true;
                    break;
                case Keys.Down:
                    e.SuppressKeyPress = true;
                    break;
                // Enter moves focus to the next tab stop and Shift+Enter to the previous one,
                // wrapping at the ends. The key is suppressed so no control acts on it as well.
                case Keys.Enter:
                    this.SelectNextControl(this.ActiveControl, !e.Shift, true, true, true);
                    e.SuppressKeyPress = true;
                    break;
            }
        }

        /// <summary>
        /// The print path is: manager approval, disable the buttons, send the range and printer
        /// name to PrinterCO, then close the form. Errors of type ExceptionCO show their own
        /// message, while any other error is logged first and then shown with a generic prefix.
        /// </summary>
        private void BtnPrint_Click(object sender, EventArgs e)
        {
            if (!this.btnPrint.Enabled)
            {
                return;
            }

            try
            {
                if (AuthHelper.IsManager("Autorização para imprimir relatório de produtos"))
                {
                    // Disables the buttons so the print can't be started again while it runs.
                    this.DisableControls(true);

                    // An empty printer name is passed when no printer is active in the
                    // environment.
                    var printerName = EnvironmentCO.PrinterIsActive() ? EnvironmentCO.GetPrinterName() : string.Empty;
                    PrinterCO.PrintProductResume(this.dtpStart.Value, this.dtpEnd.Value, printerName);

                    this.Close();
                }
                else
                {
                    MsgHelper.Alert("Usuário sem permissão para imprimir relatório de produtos.");
                    this.dtpStart.Focus();
                }
            }
            catch (ExceptionCO ex)
            {
                MsgHelper.Alert(ex.Message);
            }
            catch (Exception ex)
            {
                LogManager.Write(ex);
                MsgHelper.Alert("Houve um erro no processamento do relatório.\n\n" + ex.Message);
            }
            finally
            {
                // Runs on every outcome, including denial and errors, and leaves the buttons
                // enabled again with focus on the start date.
                this.DisableControls(false);
                this.dtpStart.Focus();
            }
        }

        private void BtnExport_Click(object sender, EventArgs e)
        {
            if (!this.btnPrint.Enabled)
            {
                return;
            }

            try
            {
                if (AuthHelper.IsManager("Autorização para exportar relatório de produtos"))
                {
                    this.DisableControls(true);

                    var path = string.Empty;

                    // Cancelling the folder dialog returns from inside the try block, but finally
                    // still runs, so the buttons come back on.
                    using (var folderBrowserDialog = new FolderBrowserDialog())
                    {
                        if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                        {
                            MsgHelper.Alert("Selecione um caminho para salvar o arquivo.");
                            return;
                        }

                        path = folderBrowserDialog.SelectedPath;
                    }

                    // ExcelCO returns only the file name, and the message below joins it to the
                    // chosen folder with a backslash.
                    var fileName = ExcelCO.ExportProductsResume(
                        this.dtpStart.Value, this.dtpEnd.Value, path
                        );

                    MsgHelper.Information($"Arquivo gerado com sucesso!\n\n{path}\\{fileName}");

                    this.Close();
                }
                else
                {
                    MsgHelper.Alert("Usuário sem permissão para exportar relatório de produtos.");
                    this.dtpStart.Focus();
                }
            }
            catch (ExceptionCO ex)
            {
                MsgHelper.Alert(ex.Message);
            }
            catch (Exception ex)
            {
                LogManager.Write(ex);
                MsgHelper.Alert("Houve um erro no processamento do arquivo.\n\n" + ex.Message);
            }
            finally
            {
                this.DisableControls(false);
                this.dtpStart.Focus();
            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            if (this.btnClose.Enabled)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Switches the print and close buttons together; true turns them off.
        /// </summary>
        private void DisableControls(bool disabled)
        {
            this.btnPrint.Enabled = !disabled;
            this.btnClose.Enabled = !disabled;
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// groupBox1 is placed at a negative offset, so its top border and caption lie outside the
        /// client area.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmProductReport));
            this.groupBox1 = new GroupBox();
            this.label2 = new Label();
            this.dtpEnd = new DateTimePicker();
            this.dtpStart = new DateTimePicker();
            this.label1 = new Label();
            this.btnClose = new Button();
            this.btnPrint = new Button();
            this.btnExport = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.dtpEnd);
            this.groupBox1.Controls.Add(this.dtpStart);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Font = new System.Drawing.Font("Open Sans SemiBold", 11.25F, System.Drawing.FontStyle.Bold);
            this.groupBox1.Location = new System.Drawing.Point(-19, -44);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(557, 111);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Open Sans SemiBold", 11F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(291, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "à";
            // 
            // dtpEnd
            // 
            this.dtpEnd.Font = new System.Drawing.Font("Open Sans", 11.25F);
            this.dtpEnd.Format = DateTimePickerFormat.Short;
            this.dtpEnd.Location = new System.Drawing.Point(322, 66);
            this.dtpEnd.Name = "dtpEnd";
            this.dtpEnd.Size = new System.Drawing.Size(159, 28);
            this.dtpEnd.TabIndex = 3;
            // 
            // dtpStart
            // 
            this.dtpStart.Font = new System.Drawing.Font("Open Sans", 11.25F);
            this.dtpStart.Format = DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(121, 66);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new System.Drawing.Size(159, 28);
            this.dtpStart.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Open Sans SemiBold", 11F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(47, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Período:";
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Gainsboro;
            this.btnClose.Font = new System.Drawing.Font("Open Sans", 12F);
            this.btnClose.Location = new System.Drawing.Point(345, 77);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(160, 35);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Fechar (ESC)";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new EventHandler(this.BtnClose_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.BackColor = System.Drawing.Color.DarkCyan;
            this.btnPrint.FlatStyle = FlatStyle.Flat;
            this.btnPrint.Font = new System.Drawing.Font("Open Sans", 12F);
            this.btnPrint.ForeColor = System.Drawing.SystemColors.Window;
            this.btnPrint.Location = new System.Drawing.Point(13, 77);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(160, 35);
            this.btnPrint.TabIndex = 1;
            this.btnPrint.Text = "Imprimir (F3)";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new EventHandler(this.BtnPrint_Click);
            // 
            // btnExport
            // 
            this.btnExport.BackColor = System.Drawing.Color.SteelBlue;
            this.btnExport.FlatStyle = FlatStyle.Flat;
            this.btnExport.Font = new System.Drawing.Font("Open Sans", 12F);
            this.btnExport.ForeColor = System.Drawing.SystemColors.Window;
            this.btnExport.Location = new System.Drawing.Point(179, 77);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(160, 35);
            this.btnExport.TabIndex = 2;
            this.btnExport.Text = "Exportar Excel (F5)";
            this.btnExport.UseVisualStyleBackColor = false;
            this.btnExport.Click += new EventHandler(this.BtnExport_Click);
            // 
            // FrmProductReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(518, 123);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnPrint);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmProductReport";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Relatório de produtos";
            this.Load += new EventHandler(this.FrmProductReport_Load);
            this.KeyDown += new KeyEventHandler(this.FrmProductReport_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
