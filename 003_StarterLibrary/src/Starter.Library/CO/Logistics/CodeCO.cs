/*
 * Loads product barcodes from the configured source system into the local store, and looks one
 * barcode up together with its product. A sync without filterDate is a full reload: it truncates
 * the table, then bulk inserts the DataTable built by LoadCodes. A sync with a date upserts each
 * code instead. Both paths use one DbSqlServerBO and commit it at the end.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Logistics;
using Starter.Library.CO.Synchronize;
using Starter.Library.DAO.Logistics;
using System;
using System.Data;
using System.Linq;

namespace Starter.Library.CO.Logistics
{
	public static class CodeCO
	{
		public static DataTable GetSingleWithProduct(string barcode)
		{
			return CodeDAO.GetSingleWithProduct(barcode);
		}

		public static void Sync(DateTime? filterDate)
		{
			//Capturar lista de códigos no sistema existente
			var codes = SyncCO.GetCodes(filterDate);
			// An empty source list returns before the database is opened, so a full sync never
			// truncates the table to nothing.
			if (!codes.Any()) return;

			DbSqlServerBO database = new DbSqlServerBO();
			try
			{
				if(!filterDate.HasValue)
				{
					CodeDAO.TruncateTable(database);
					CodeDAO.InsertAll(database, LoadCodes(codes));
				}
				else
				{
					foreach (var item in codes)
					{
						if (CodeDAO.Any(database, item.Code)) CodeDAO.Update(database, item);
						else CodeDAO.Insert(database, item);
					}
				}
					
				//Aplicar alterações
				database.Commit();
			}
			catch
			{
				// On any failure the work done through database is rolled back and the exception
				// is rethrown to the caller.
				database.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Keeps the first entry for each Code before the bulk insert. For example, ("789", 1) and
		/// ("789", 2) yield a single row with ProductId 1.
		/// </summary>
		private static DataTable LoadCodes(System.Collections.Generic.IEnumerable<CodeBO> codes)
		{
			//Remover dados em duplicidade
			var distinctReg = codes.GroupBy(x => x.Code).Select(g => g.First());

			//Preencher datatable
			DataTable result = new DataTable();
			result.Columns.Add("Code", typeof(string));
			result.Columns.Add("ProductId", typeof(int));
			foreach (var reg in distinctReg)
			{
				DataRow row = result.NewRow();
				row["Code"] = reg.Code;
				row["ProductId"] = reg.ProductId;

				result.Rows.Add(row);
			}

			return result;
		}
	}
}
