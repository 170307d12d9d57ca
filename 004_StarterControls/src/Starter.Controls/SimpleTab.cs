using System.Windows.Forms;

namespace Starter.Controls
{
    /// <summary>
    /// TabControl sem Borda
    /// </summary>
    public sealed class SimpleTab : TabControl
    {
        #region substitui a pintura da área de não cliente

        // Constantes
        private const int ID_MESSAGE = 0x1328;

        protected override void WndProc(ref Message m)
        {
            // Não executa o comportamento padrão (que desenharia a Borda)
            if (m.Msg != ID_MESSAGE || this.DesignMode)
                base.WndProc(ref m);
        }
        #endregion
    }
}
