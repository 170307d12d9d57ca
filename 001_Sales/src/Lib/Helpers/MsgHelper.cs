/*
 * Wraps MessageBox so every message carries the same caption and an icon that matches its kind.
 * Confirm is the only one that asks Yes or No, and it returns the choice for the caller to test.
 */
using System.Windows.Forms;

namespace Starter.Sales.Lib.Helpers
{
    /// <summary>
    /// Mensagens exibidas ao usuário
    /// </summary>
    internal static class MsgHelper
    {
        private const string Title = "Starter";

        public static void Alert(string message) => MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);

        public static void Information(string message) => MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Information);

        public static void Error(string message) => MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

        public static DialogResult Confirm(string message) => MessageBox.Show(message, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
    }
}
