using System;
using System.Drawing;
using System.Windows.Forms;

namespace Starter.Controls.Example
{
    /// <summary>
    /// Exemplo dos controles: um NumericInput (2 casas decimais, aceita negativos) e um SimpleTab com duas páginas
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// WinForms controls must run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            var tabs = new SimpleTab { Dock = DockStyle.Fill };
            var values = new TabPage("Valores");
            var about = new TabPage("Sobre");
            tabs.TabPages.Add(values);
            tabs.TabPages.Add(about);

            // Valor is set after the initializer, so the decimal places, sign rule and maximum
            // already apply when -1234.5 is formatted. In an en-US culture it shows as -1,234.50,
            // in red.
            var input = new NumericInput { CasasDecimais = 2, AceitaNegativo = true, ValorMaximo = 999999, Location = new Point(120, 20), Width = 150 };
            input.Valor = -1234.5;
            values.Controls.Add(new Label { Text = "Valor:", Location = new Point(20, 23), AutoSize = true });
            values.Controls.Add(input);
            // This gives focus somewhere to go, so leaving the NumericInput runs its formatting.
            values.Controls.Add(new TextBox { Location = new Point(120, 55), Width = 150 });
            about.Controls.Add(new Label { Text = "Starter.Controls: NumericInput e SimpleTab", Location = new Point(20, 20), AutoSize = true });

            var form = new Form { Text = "Starter.Controls", ClientSize = new Size(320, 140) };
            form.Controls.Add(tabs);
            Application.Run(form);
        }
    }
}
