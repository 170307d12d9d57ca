/*
 * Writes semicolon-separated text files into the configured export directory. ExportOperation
 * writes a "DV-" file: a header from the operation and company, then one line per non-canceled
 * item. It returns the file's identifier. ExportFinancial writes a one-line "RC-" file for a value
 * and customer code. Both build file names from the terminal letter and the operation Id, write
 * amounts with a period as decimal separator, and overwrite any file of the same name.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Operations;
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Operations;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Starter.Library.CO.Synchronize
{
	public static class ExportCO
	{
		public static void ExportFinancial(int operationId, string customerCode, decimal value)
		{
			// Returns silently when the configured manager system is not the one checked here, or
			// when export is inactive, unset or its directory is missing. ExportOperation skips
			// the system check and throws ExceptionCO when export is off or unreachable.
			if (ConfigurationCO.GetManagerInfo().Name != SyncCO.ESystem.Uniplus) return;

			//Capturar dados do Export
			ConfigurationBO.Export export = ConfigurationCO.GetExportInfo();
			if (!export.Active || string.IsNullOrEmpty(export.Location)) return;
			if (!Directory.Exists(export.Location)) return;

			//Exportar para Uniplus
			ExportFinancialUniplus(operationId, customerCode, value, export.Location);
		}

		public static string ExportOperation(int operationId)
		{
			//Capturar dados do Export
			ConfigurationBO.Export export = ConfigurationCO.GetExportInfo();
			if (!export.Active || string.IsNullOrEmpty(export.Location)) throw new ExceptionCO("Exportação desabilitada ou não configurada.");
			if (!Directory.Exists(export.Location)) throw new ExceptionCO("Diretório de exportação não está acessível.");

			//Exportar para Uniplus
			return ExportOperationUniplus(operationId, export.Location);
		}

		private static void ExportFinancialUniplus(int operationId, string customerCode, decimal value, string location)
		{
			//Capturar dados da operação
			DataTable operation = OperationCO.GetById(operationId);
			if (operation.Rows.Count < 1) throw new ExceptionCO("Não foi possível carregar os dados da operação.");

			//Capturar dados da empresa
			DataTable company = CompanyCO.GetSingle();
			if (company.Rows.Count < 1) throw new ExceptionCO("Não foi possível carregar os dados da empresa.");

			//Montar cabeçalho do arquivo
			string pdv = string.Format("{0}{1}", GetTerminalId(), operation.Rows[0]["Id"]);
			DateTime createdDate = Convert.ToDateTime(operation.Rows[0]["CreatedDate"]);
			StringBuilder sb = new StringBuilder();
			// The identifier joins the terminal letter and the operation Id. For example, terminal
			// "2" and operation 154 give "B154", and the file is "RC-B154.txt".
			sb.Append(string.Format("RC;R;8;STR-{0};{1};1;", pdv, company.Rows[0]["Id"]));
			// The second date is the creation date plus 30 days; both are written as yyyyMMdd.
			sb.Append(string.Format("{0:yyyyMMdd};{1:yyyyMMdd};", createdDate, createdDate.AddDays(30)));

			// en-us formatting keeps a period as the decimal separator whatever the machine
			// culture, so 12.5 becomes "12.50".
			CultureInfo culture = new CultureInfo("en-us");
			sb.Append(value.ToString("0.00", culture) + ";0.00;" + customerCode + ";");
			sb.Append(string.Format("Starter - Terminal: {0} Operacao: {1} Data: {2:dd/MM/yyyy HH:mm};", EnvironmentCO.GetTerminal(), operation.Rows[0]["Id"], createdDate));

			sb.Append(value.ToString("0.00", culture) + ";;A;");

			//Criar arquivo
			using (StreamWriter outfile = new StreamWriter(Path.Combine(location, "RC-" + pdv + ".txt")))
			{
				outfile.Write(sb);
			}
		}

		private static string ExportOperationUniplus(int operationId, string location)
		{
			//Capturar dados da operação
			DataTable operation = OperationCO.GetById(operationId);
			if (operation.Rows.Count < 1) throw new ExceptionCO("Não foi possível carregar os dados da operação.");

			//Capturar dados da empresa
			DataTable company = CompanyCO.GetSingle();
			if (company.Rows.Count < 1) throw new ExceptionCO("Não foi possível carregar os dados da empresa.");

			//Capturar itens da operação
			DataTable items = OperationDetailCO.GetByOperation(operationId);
			if (items.Rows.Count < 1) throw new ExceptionCO("Não foi possível carregar os itens da operação.");

			//Montar cabeçalho do arquivo
			string pdv = string.Format("{0}{1}", GetTerminalId(), operation.Rows[0]["Id"]);
			string createdDate = Convert.ToDateTime(operation.Rows[0]["CreatedDate"]).ToString("yyyyMMdd");
			// The operation-level Discount goes into the header with two decimals; item discounts
			// go on the item lines.
			string discount = Convert.ToDecimal(operation.Rows[0]["Discount"]).ToString("0.00", new CultureInfo("en-us"));

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format("DV;;{0};1;;{1};;;;{2};{3};;;2;;;;;;;;;1;;;;;;;", company.Rows[0]["Id"], createdDate, discount, pdv));

			//Montar itens do arquivo
			CultureInfo culture = new CultureInfo("en-us");
			foreach (DataRow item in items.Rows)
			{
				// GetByOperation is called with noCanceled false, so canceled items are loaded and
				// skipped here. If every item is canceled, the file holds only the header line.
				if (Convert.ToBoolean(item["Canceled"])) continue;
				// Quantity and price use three decimals, so quantity 2 and price 3.5 become
				// "2.000" and "3.500".
				string quantity = Convert.ToDecimal(item["Quantity"]).ToString("0.000", culture);
				string price = Convert.ToDecimal(item["Price"]).ToString("0.000", culture);
				string itemdiscount = Convert.ToDecimal(item["Discount"]).ToString("0.00", culture);

				sb.AppendLine(string.Format("ID;{0};{1};{2};{3};;;;;0;1;{4};", item["Code"], quantity, price, itemdiscount, item["Unit"]));
			}

			//Limpar arquivos antigos
			DeleteOldFiles(location);

			//Criar arquivo
			using (StreamWriter outfile = new StreamWriter(Path.Combine(location, "DV-" + pdv + ".txt")))
			{
				outfile.Write(sb);
			}

			return pdv;
		}

		private static string GetTerminalId()
		{
			string[] idList = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };
			// Terminal numbers 1 to 10 map to letters A to J, so "3" gives "C". Zero or a number
			// above 10 throws IndexOutOfRangeException, and non-numeric text throws
			// FormatException.
			int terminalNumber = int.Parse(EnvironmentCO.GetTerminal());
			return idList[terminalNumber - 1];
		}

		/// <summary>
		/// Called only after operation, company and items have loaded, so a failure there leaves
		/// the previous file in place. Any error here is logged and swallowed, so the new file is
		/// still written.
		/// </summary>
		private static void DeleteOldFiles(string location)
		{
			try
			{
				string[] files = Directory.GetFiles(location);
				foreach (var item in files)
				{
					FileInfo file = new FileInfo(item);
					// Matches .txt files starting with "DV-" plus this terminal's letter, so other
					// terminals' files stay.
					if (file.Name.StartsWith("DV-" + GetTerminalId()) && file.Extension == ".txt") file.Delete();
				}
			}
			catch (Exception ex)
			{
				LogManager.Write(ex);
			}
		}
	}
}
