using System;
using System.Windows.Forms;

namespace Starter.Sync
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // ShowInTaskbar já falso antes de criar a janela: no Mono, alterá-lo no OnLoad recria a janela e repete o Load
            Application.Run(new FrmMain { ShowInTaskbar = false });
        }
    }
}
