/*
 * An operations report dialog that takes a date range and an operator, then prints a summary or
 * emails it to the address stored in the company record. Both paths disable the buttons, run
 * CheckNeedRestart, and then do their work. Any date or license check failure is recorded in the
 * public NeedRestart flag for whoever opened the form. Printing requires manager approval.
 * Emailing instead requires a mail configuration, a company row with an email address, and the
 * user's confirmation. Errors are shown in a message box, and unexpected ones are logged first.
 */
using Starter.Library.CO.Devices.Printer;
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Sales.Lib.Helpers;
using Starter.Shared.License;
using System;
using System.Data;
using System.Windows.Forms;

namespace Starter.Sales.Operations
{
    public class FrmReport : Form
    {
        #region Variables

        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private Label label1;
        private Button btnClose;
        private Button btnPrint;
        private Label label4;
        private ComboBox cbxUser;
        private DateTimePicker dtpStart;
        private Button btnEmail;
        private Label label2;
        private DateTimePicker dtpEnd;

        #endregion

        #region Properties

        /// <summary>
        /// Starts false and is set only by CheckNeedRestart. Once set to true it is never reset
        /// inside this form.
        /// </summary>
        public bool NeedRestart { get; private set; }

        #endregion

        #region Constructors

        public FrmReport()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds the operator list by Id and Name, preselects the logged-in user, and limits both
        /// pickers to the last 395 days.
        /// </summary>
        private void FrmReport_Load(object sender, EventArgs e)
        {
            this.cbxUser.ValueMember = "Id";
            this.cbxUser.DisplayMember = "Name";
            this.cbxUser.DataSource = UserCO.GetActives(true);
            this.cbxUser.SelectedValue = EnvironmentCO.GetLoggedUser().Id;

            var limitDate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(395));

            this.dtpStart.MinDate = limitDate;
            this.dtpEnd.MinDate = limitDate;
        }

        private void FrmReport_KeyDown(object sender, KeyEventArgs e)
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
                    this.btnEmail.PerformClick();
                    break;
                case Keys.Up:
                    // Arrow keys are swallowed except when the operator combo box has focus, so
                    // they can still move its selection but don't step the date pickers.
                    if (!this.cbxUser.Focused)
                    {
                        e.SuppressKeyPress = true;
                    }
                    break;
                case Keys.Down:
                    if (!this.cbxUser.Focused)
                    {
                        e.SuppressKeyPress = true;
                    }
                    break;
                // Enter and Shift+Enter move focus forward and back through tab stops, wrapping
                // around.
                case Keys.Enter:
                    this.SelectNextControl(this.ActiveControl, !e.Shift, true, true, true);
                    e.SuppressKeyPress = true;
                    break;
            }
        }

        private void BtnPrint_Click(object sender, EventArgs e)
        {
            if (!this.btnPrint.Enabled)
            {
                return;
            }

            try
            {
                // Printing continues only after a manager authorizes it.
                if (AuthHelper.IsManager("Autorização para imprimir operações"))
                {
                    this.DisableControls(true);
                    // Called after the buttons are disabled and before printing. It never throws,
                    // because CheckNeedRestart catches its own errors.
                    this.CheckNeedRestart();

                    var printerName = EnvironmentCO.PrinterIsActive() ? EnvironmentCO.GetPrinterName() : string.Empty;
                    // SelectedValue holds the Id of the chosen operator, because ValueMember was
                    // set to "Id" in Load.
                    PrinterCO.PrintResume(Convert.ToInt32(this.cbxUser.SelectedValue), this.dtpStart.Value, this.dtpEnd.Value, printerName);

                    this.Close();
                }
                else
                {
                    MsgHelper.Alert("Usuário sem permissão para imprimir operações.");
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
                this.DisableControls(false);
                this.dtpStart.Focus();
            }
        }

        /// <summary>
        /// This handler is async void, so the UI stays responsive while the email is sent. The
        /// buttons stay disabled until finally runs after the await completes. Each early return
        /// and a "No" at the confirmation still go through finally.
        /// </summary>
        private async void BtnEmail_Click(object sender, EventArgs e)
        {
            if (!this.btnEmail.Enabled)
            {
                return;
            }

            try
            {
                if (ConfigurationCO.ValidateMail() == false)
                {
                    MsgHelper.Alert("As configurações para envio de email não foram definidas.");
                    return;
                }

                var company = CompanyCO.GetSingle();

                // An empty company table stops the send before any row is indexed.
                if (company.Rows.Count < 1)
                {
                    MsgHelper.Alert("Não foi possível carregar as informações da empresa.");
                    return;
                }

                var email = company.Rows[0]["Email"].ToString();

                if (string.IsNullOrEmpty(email))
                {
                    MsgHelper.Alert("Email não foi definido no cadastro da empresa.");
                    return;
                }

                if (MsgHelper.Confirm($"Confirma o envio de email para\n{email}?") == DialogResult.Yes)
                {
                    this.DisableControls(true);
                    this.CheckNeedRestart();

                    // Sends the same operator and date range that printing uses, to the company's
                    // address.
                    await EmailCO.SendEmail(Convert.ToInt32(this.cbxUser.SelectedValue), this.dtpStart.Value, this.dtpEnd.Value, email);

                    MsgHelper.Information("E-mail enviado com sucesso!");

                    this.Close();
                }
            }
            catch (ExceptionCO ex)
            {
                MsgHelper.Alert(ex.Message);
            }
            catch (Exception ex)
            {
                LogManager.Write(ex);
                MsgHelper.Alert("Ocorreu um erro ao enviar o email.\n\n" + ex.Message);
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

        private void DisableControls(bool disabled)
        {
            this.btnPrint.Enabled = !disabled;
            this.btnEmail.Enabled = !disabled;
            this.btnClose.Enabled = !disabled;
        }

        /// <summary>
        /// Sets NeedRestart to true if the system date check fails, if the stored license key
        /// doesn't validate, or if either check throws. In the throwing case the error is logged.
        /// The date check comes first, so the license is read only when the date is valid.
        /// </summary>
        private void CheckNeedRestart()
        {
            try
            {
                if (DateControl.ValidateDate() == false)
                {
                    this.NeedRestart = true;
                    return;
                }

                var systemKey = InternalCO.GetValue(InternalCO.EInternal.License);
                // Overwrites any earlier value, so a passing license check resets the flag to
                // false.
                this.NeedRestart = AppLicense.Validate(systemKey, out _) == false;
            }
            catch (Exception ex)
            {
                this.NeedRestart = true;
                LogManager.Write(ex);
            }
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
        /// groupBox1 is offset to a negative position, which pushes its caption and top edge
        /// outside the client area.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmReport));
            this.groupBox1 = new GroupBox();
            this.label2 = new Label();
            this.dtpEnd = new DateTimePicker();
            this.dtpStart = new DateTimePicker();
            this.cbxUser = new ComboBox();
            this.label4 = new Label();
            this.label1 = new Label();
            this.btnClose = new Button();
            this.btnPrint = new Button();
            this.btnEmail = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.dtpEnd);
            this.groupBox1.Controls.Add(this.dtpStart);
            this.groupBox1.Controls.Add(this.cbxUser);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Font = new System.Drawing.Font("Open Sans SemiBold", 11.25F, System.Drawing.FontStyle.Bold);
            this.groupBox1.Location = new System.Drawing.Point(-19, -44);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(557, 160);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Open Sans SemiBold", 11F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(315, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "à";
            // 
            // dtpEnd
            // 
            this.dtpEnd.Font = new System.Drawing.Font("Open Sans", 11.25F);
            this.dtpEnd.Format = DateTimePickerFormat.Short;
            this.dtpEnd.Location = new System.Drawing.Point(346, 66);
            this.dtpEnd.Name = "dtpEnd";
            this.dtpEnd.Size = new System.Drawing.Size(159, 28);
            this.dtpEnd.TabIndex = 3;
            // 
            // dtpStart
            // 
            this.dtpStart.Font = new System.Drawing.Font("Open Sans", 11.25F);
            this.dtpStart.Format = DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(145, 66);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new System.Drawing.Size(159, 28);
            this.dtpStart.TabIndex = 1;
            // 
            // cbxUser
            // 
            this.cbxUser.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxUser.Font = new System.Drawing.Font("Open Sans", 11.25F);
            this.cbxUser.FormattingEnabled = true;
            this.cbxUser.Location = new System.Drawing.Point(145, 105);
            this.cbxUser.Name = "cbxUser";
            this.cbxUser.Size = new System.Drawing.Size(360, 28);
            this.cbxUser.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Open Sans SemiBold", 11F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(47, 108);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 20);
            this.label4.TabIndex = 4;
            this.label4.Text = "Operador:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Open Sans SemiBold", 11F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(47, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Data:";
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Gainsboro;
            this.btnClose.Font = new System.Drawing.Font("Open Sans", 12F);
            this.btnClose.Location = new System.Drawing.Point(345, 129);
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
            this.btnPrint.Location = new System.Drawing.Point(13, 129);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(160, 35);
            this.btnPrint.TabIndex = 1;
            this.btnPrint.Text = "Imprimir (F3)";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new EventHandler(this.BtnPrint_Click);
            // 
            // btnEmail
            // 
            this.btnEmail.BackColor = System.Drawing.Color.SteelBlue;
            this.btnEmail.FlatStyle = FlatStyle.Flat;
            this.btnEmail.Font = new System.Drawing.Font("Open Sans", 12F);
            this.btnEmail.ForeColor = System.Drawing.SystemColors.Window;
            this.btnEmail.Location = new System.Drawing.Point(179, 129);
            this.btnEmail.Name = "btnEmail";
            this.btnEmail.Size = new System.Drawing.Size(160, 35);
            this.btnEmail.TabIndex = 2;
            this.btnEmail.Text = "Enviar email (F5)";
            this.btnEmail.UseVisualStyleBackColor = false;
            this.btnEmail.Click += new EventHandler(this.BtnEmail_Click);
            // 
            // FrmReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(518, 179);
            this.Controls.Add(this.btnEmail);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnPrint);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmReport";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Relatório de operações";
            this.Load += new EventHandler(this.FrmReport_Load);
            this.KeyDown += new KeyEventHandler(this.FrmReport_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
