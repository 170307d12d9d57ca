using Starter.Library.CO.Lib;
using System;
using System.Windows.Forms;

namespace Starter.Tests.Screens
{
    /// <summary>
    /// Starts StarterPdv at its sync when due and its login (Program.Start), after the licence check that here always refuses
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            LogManager.InitFolder();
            EnvironmentCO.LoadTerminal();
            EnvironmentCO.LoadPrinter();
            Starter.Sales.Program.Synchronize();
            Starter.Sales.Program.Start();
        }
    }
}
