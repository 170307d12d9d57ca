using Starter.Library.CO.Operations;
using System.Drawing;
using System.Windows.Forms;

namespace Starter.Sales.Operations
{
    /// <summary>
    /// Itens de uma venda
    /// </summary>
    public class FrmOperationDetails : Form
    {
        private readonly DataGridView dgvList = new DataGridView();

        /// <summary>
        /// The whole layout is built in code. Items are loaded once here and never refreshed.
        /// </summary>
        public FrmOperationDetails(int operationId)
        {
            Text = $"Detalhes da operação {operationId}";
            ClientSize = new Size(983, 480);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // This lets the form's KeyDown see Escape before the grid does.
            KeyPreview = true;
            KeyDown += (sender, e) => { if (e.KeyCode == Keys.Escape) Close(); };

            // Only the seven declared columns show. The data source must expose Code, Name,
            // Quantity, Price, Discount, Total and Canceled.
            dgvList.AutoGenerateColumns = false;
            dgvList.AllowUserToAddRows = false;
            dgvList.AllowUserToDeleteRows = false;
            dgvList.AllowUserToResizeRows = false;
            dgvList.ReadOnly = true;
            dgvList.RowHeadersVisible = false;
            dgvList.MultiSelect = false;
            dgvList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvList.BackgroundColor = SystemColors.Control;
            dgvList.EnableHeadersVisualStyles = false;
            dgvList.ColumnHeadersHeight = 35;
            dgvList.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.ControlDark;
            dgvList.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.HighlightText;
            dgvList.ColumnHeadersDefaultCellStyle.Font = new Font("Open Sans", 11.25F);
            dgvList.RowTemplate.Height = 35;
            dgvList.RowTemplate.DefaultCellStyle.Font = new Font("Open Sans", 11.25F);
            dgvList.RowTemplate.DefaultCellStyle.SelectionBackColor = Color.LightBlue;
            dgvList.RowTemplate.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            dgvList.Location = new Point(11, 11);
            dgvList.Size = new Size(960, 458);
            dgvList.Columns.Add(Column("Code", "Código", 120, null));
            // A width of 0 makes the product name fill the remaining space.
            dgvList.Columns.Add(Column("Name", "Produto", 0, null));
            dgvList.Columns.Add(Column("Quantity", "Quantidade", 110, "#,##0.000"));
            dgvList.Columns.Add(Column("Price", "Preço", 110, "#,##0.00"));
            dgvList.Columns.Add(Column("Discount", "Desconto", 110, "#,##0.00"));
            dgvList.Columns.Add(Column("Total", "Total", 120, "#,##0.00"));
            dgvList.Columns.Add(new DataGridViewCheckBoxColumn { DataPropertyName = "Canceled", HeaderText = "Cancelado", Width = 100 });
            Controls.Add(dgvList);

            // The data source is bound last, after all columns exist.
            dgvList.DataSource = OperationDetailCO.GetByOperation(operationId);
        }

        /// <summary>
        /// A width of 0 or less means Fill. A non-null format also right-aligns the cell, and
        /// numbers use the current culture's separators.
        /// </summary>
        private static DataGridViewTextBoxColumn Column(string property, string header, int width, string format)
        {
            var column = new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header, SortMode = DataGridViewColumnSortMode.NotSortable };
            if (width > 0) column.Width = width; else column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            if (format != null) { column.DefaultCellStyle.Format = format; column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight; }
            return column;
        }
    }
}
