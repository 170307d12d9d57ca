/*
 * Writes a semicolon-separated product summary for a date range to a timestamped CSV file in the
 * given folder and returns the file name. The text columns pass through CsvField, and the numeric
 * columns use their default ToString.
 */
using System.Data;
using System.Text;
using System.IO;
using System;
using Starter.Library.CO.Logistics;

namespace Starter.Library.CO.Lib
{
    public static class ExcelCO
    {
        public static string ExportProductsResume(DateTime startDate, DateTime endDate, string location)
        {
            DataTable dt = ProductCO.GetResume(startDate, endDate, false);
            if (dt.Rows.Count < 1)
            {
                throw new ExceptionCO("Não há dados para os parâmetros selecionados.");
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Código;Descrição;Unidade medida;Quantidade;Preço médio;Total;");

            foreach (DataRow row in dt.Rows)
            {
                sb.AppendLine(string.Format("{0};{1};{2};{3};{4};{5};",
                    CsvField(row["Code"]), CsvField(row["Name"]), CsvField(row["Unit"]), row["Quantity"], row["Price"], row["Total"]));
            }

            // The name has one-second resolution, and passing false makes StreamWriter overwrite
            // an existing file with that name.
            string filename = string.Format("Produtos_{0}.csv", DateTime.Now.ToString("yyyyMMddHHmmss"));
            using (StreamWriter output = new StreamWriter(Path.Combine(location, filename), false, Encoding.UTF8))
            {
                output.Write(sb);
            }

            return filename;
        }

        /// <summary>
        /// Quotes a field only when it contains a semicolon, a quote or a line break, and doubles
        /// any inner quotes. For example, Tube 1/2" becomes "Tube 1/2""".
        /// </summary>
        private static string CsvField(object value)
        {
            string text = value.ToString();
            return text.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
