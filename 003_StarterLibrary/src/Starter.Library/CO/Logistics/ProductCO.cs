/*
 * Searches products, summarizes them over a date range, and syncs them from the source system.
 * Sync updates or inserts each product by Id inside one DbSqlServerBO, committed once at the end.
 * A full sync (no filterDate) first disables every local product, so products the source no longer
 * sends stay disabled.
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
	public static class ProductCO
	{
		public static DataTable Find(string filterCode, string filterName, bool activeOnly)
		{
			return ProductDAO.Find(filterCode, filterName, activeOnly);
		}

		public static DataTable GetResume(DateTime startDate, DateTime endDate, bool useLimit)
		{
			//Ajustar datas (horas)
			startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 00, 00, 00);
			// Widens the range to whole days. A start at 14:30 becomes 00:00:00, and an end at
			// 09:10 becomes 23:59:59 of the same day.
			endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

			return ProductDAO.GetResume(startDate, endDate, useLimit);
		}

		public static void Sync(DateTime? filterDate)
		{
			//Capturar lista de produtos no sistema existente
			var products = SyncCO.GetProducts(filterDate);
			if (!products.Any()) return;

			DbSqlServerBO database = new DbSqlServerBO();
			try
			{
				//Desabilitar registros invalidados
				if (!filterDate.HasValue) ProductDAO.DisableAll(database);

				//Alterar ou inserir produtos
				foreach (var item in products)
				{
					if (ProductDAO.Any(database, item.Id)) ProductDAO.Update(database, item);
					else ProductDAO.Insert(database, item);
				}

				//Aplicar alterações
				database.Commit();
			}
			catch
			{
				database.Rollback();
				throw;
			}
		}
	}
}
