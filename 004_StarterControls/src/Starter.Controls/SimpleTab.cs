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
        private const int TCM_ADJUSTRECT = 0x1328;

        /// <summary>
        /// Swallowing TCM_ADJUSTRECT lets pages fill the control with no border, except in the
        /// designer.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Não executa o comportamento padrão (que desenharia a Borda)
            if (m.Msg != TCM_ADJUSTRECT || this.DesignMode)
                base.WndProc(ref m);
        }
        #endregion
    }
}
