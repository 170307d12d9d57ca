/*
 * Searches customers and syncs them from the source system. Sync updates or inserts each customer
 * inside one DbSqlServerBO and commits only after all of them succeed.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Persons;
using Starter.Library.CO.Synchronize;
using Starter.Library.DAO.Persons;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Starter.Library.CO.Persons
{
	public static class CustomerCO
	{
		public static System.Data.DataTable Find(string filterCode, string filterName)
		{
			return CustomerDAO.Find(filterCode, filterName);
		}

		public static void Sync(DateTime? filterDate)
		{
			//Capturar lista de clientes no sistema existente
			IEnumerable<CustomerBO> customers = SyncCO.GetCustomers(filterDate);
			// An empty list returns before DisableAll, so even a full sync then leaves existing
			// customers enabled.
			if (!customers.Any()) return;

			DbSqlServerBO database = new DbSqlServerBO();
			try
			{
				//Desabilitar registros invalidados
				if (!filterDate.HasValue) CustomerDAO.DisableAll(database);

				//Alterar ou inserir clientes
				foreach (var item in customers)
				{
					// An existing Id is updated and a new one inserted. After a full sync's
					// DisableAll, customers the source did not send stay disabled.
					if (CustomerDAO.Any(database, item.Id)) CustomerDAO.Update(database, item);
					else CustomerDAO.Insert(database, item);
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
