/*
 * Decides whether a restricted action may go ahead. The logged user's own flag is checked first.
 * Only when that flag is false does a credentials dialog let another user authenticate and lend
 * their permission. Authenticate turns each refusal result into a warning message, and
 * FrmCredentials is the modal dialog that collects the login and password.
 */
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using System;
using System.Data;
using System.Windows.Forms;

namespace Starter.Sales.Lib.Helpers
{
    /// <summary>
    /// Autorização de funções restritas: o usuário logado ou outro usuário informado no diálogo
    /// </summary>
    internal static class AuthHelper
    {
        public static bool IsManager(string title)
        {
            // This short-circuits: a manager gets no dialog, and anyone else must have a manager's
            // credentials typed in through Authorize.
            return EnvironmentCO.GetLoggedUser().IsManager || Authorize(title, "IsManager");
        }

        public static bool CanCancelOperation(string title)
        {
            return EnvironmentCO.GetLoggedUser().CancelOperation || Authorize(title, "CancelOperation");
        }

        /// <summary>
        /// permission is used as a column name of the user row returned by UserCO.GetSingle, so it
        /// must name a column of that row, as "IsManager" and "CancelOperation" do here.
        /// </summary>
        private static bool Authorize(string title, string permission)
        {
            using (var frmCredentials = new FrmCredentials(title))
            {
                // Cancelling or closing the dialog denies without any message. A failed login has
                // already shown its alert inside Authenticate.
                if (frmCredentials.ShowDialog() != DialogResult.OK) return false;
                if (!Authenticate(frmCredentials, out int userId)) return false;

                DataTable user = UserCO.GetSingle(userId);
                // An id with no matching row denies. Otherwise the permission column goes through
                // Convert.ToBoolean, so a DBNull value there throws instead of denying.
                return user.Rows.Count > 0 && Convert.ToBoolean(user.Rows[0][permission]);
            }
        }

        /// <summary>
        /// Valida login e senha informados, exibindo a mensagem de cada recusa
        /// </summary>
        public static bool Authenticate(FrmCredentials frmCredentials, out int userId)
        {
            // Any result other than Success, Unknown and InactiveUser falls to the default branch
            // and is reported as an invalid password.
            switch (UserCO.Authenticate(frmCredentials.Login, frmCredentials.Password, out userId))
            {
                case UserCO.EAuthentication.Success:
                    return true;
                case UserCO.EAuthentication.Unknown:
                    MsgHelper.Alert("Usuário não encontrado.");
                    return false;
                case UserCO.EAuthentication.InactiveUser:
                    MsgHelper.Alert("Usuário inativo.");
                    return false;
                default:
                    MsgHelper.Alert("Senha inválida.");
                    return false;
            }
        }
    }

    /// <summary>
    /// Diálogo de login e senha
    /// </summary>
    internal sealed class FrmCredentials : Form
    {
        private readonly TextBox txtLogin = new TextBox { Location = new System.Drawing.Point(90, 17), Width = 180 };
        private readonly TextBox txtPassword = new TextBox { Location = new System.Drawing.Point(90, 52), Width = 180, UseSystemPasswordChar = true };

        /// <summary>
        /// Login is trimmed but Password is returned as typed, so leading and trailing spaces count
        /// in the password.
        /// </summary>
        public string Login => txtLogin.Text.Trim();
        public string Password => txtPassword.Text;

        public FrmCredentials(string title)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(290, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            var btnOk = new Button { Text = "Confirmar", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(90, 90), BackColor = System.Drawing.Color.Gainsboro };
            var btnCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(195, 90), BackColor = System.Drawing.Color.Gainsboro };
            Controls.AddRange(new Control[] {
                new Label { Text = "Usuário:", Location = new System.Drawing.Point(12, 20), AutoSize = true }, txtLogin,
                new Label { Text = "Senha:", Location = new System.Drawing.Point(12, 55), AutoSize = true }, txtPassword,
                btnOk, btnCancel });
            // Enter confirms and Esc cancels. Both buttons carry a DialogResult, so clicking
            // either closes the modal dialog with that result.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }
    }
}
