/*
 * Builds the main window as a column of four fixed buttons, each opening one modal screen. Each
 * button also gets a function key whose press runs the same click handler. The title shows the
 * terminal and the logged user.
 */
using Starter.Library.CO.Lib;
using Starter.Sales.General;
using Starter.Sales.Operations;
using System.Drawing;
using System.Windows.Forms;

namespace Starter.Sales
{
    /// <summary>
    /// Janela principal: um botão (e tecla) para cada tela
    /// </summary>
    public class FrmMain : Form
    {
        public FrmMain()
        {
            // The title is read once here, so a later change of user or terminal does not show
            // until the form is built again.
            Text = $"Starter PDV - Terminal {EnvironmentCO.GetTerminal()} - {EnvironmentCO.GetLoggedUser().Name}";
            ClientSize = new Size(360, 250);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            // KeyPreview lets the form see function keys before the focused button does, which the
            // KeyDown handlers added in AddButton rely on.
            KeyPreview = true;
            AddButton(0, "Sincronizar (F2)", Keys.F2, () => { using (var frm = new FrmSynchronize(false)) frm.ShowDialog(this); });
            AddButton(1, "Operações (F3)", Keys.F3, () => { using (var frm = new FrmOperations()) frm.ShowDialog(this); });
            AddButton(2, "Relatório de operações (F4)", Keys.F4, () =>
            {
                using (var frm = new FrmReport())
                {
                    frm.ShowDialog(this);
                    // NeedRestart is checked only after the report dialog has closed;
                    // Application.Restart then ends this process and starts a new instance.
                    if (frm.NeedRestart) Application.Restart();
                }
            });
            AddButton(3, "Relatório de produtos (F5)", Keys.F5, () => { using (var frm = new FrmProductReport()) frm.ShowDialog(this); });
        }

        /// <summary>
        /// index sets the vertical slot as top = 20 + index * 55. Index 3 therefore starts at 185
        /// and ends at 230, inside the 250-pixel client height.
        /// </summary>
        private void AddButton(int index, string text, Keys key, MethodInvoker open)
        {
            var button = new Button
            {
                Text = text,
                BackColor = Color.Gainsboro,
                Font = new Font("Open Sans", 12F),
                Location = new Point(20, 20 + index * 55),
                Size = new Size(320, 45)
            };
            button.Click += (sender, e) => open();
            Controls.Add(button);
            // Each call adds one more KeyDown handler to the form. PerformClick goes through the
            // button's Click event, so the key and a mouse click open the same dialog.
            KeyDown += (sender, e) => { if (e.KeyCode == key) button.PerformClick(); };
        }
    }
}
