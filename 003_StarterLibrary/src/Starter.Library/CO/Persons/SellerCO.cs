/*
 * Lists enabled sellers, searches them, and syncs them from the source system. Sync always does a
 * full pass: it disables every seller, then updates or inserts each returned seller by Id. It
 * commits once, or rolls back and rethrows on any failure.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Persons;
using Starter.Library.CO.Synchronize;
using Starter.Library.DAO.Persons;
using System.Linq;

namespace Starter.Library.CO.Persons
{
	public static class SellerCO
	{
		public static System.Data.DataTable GetEnabled()
		{
			return SellerDAO.GetEnabled();
		}

		public static System.Data.DataTable Find(string filterCode, string filterName)
		{
			return SellerDAO.Find(filterCode, filterName);
		}

		public static void Sync()
		{
			//Capturar lista de vendedores no sistema existente
			var sellers = SyncCO.GetSellers();
			// An empty source list returns before DisableAll, so existing sellers are left
			// unchanged.
			if (!sellers.Any()) return;

			DbSqlServerBO database = new DbSqlServerBO();
			try
			{
				//Desabilitar registros invalidados
				SellerDAO.DisableAll(database);

				//Alterar ou inserir vendedores
				foreach (var item in sellers)
				{
					if (SellerDAO.Any(database, item.Id)) SellerDAO.Update(database, item);
					else SellerDAO.Insert(database, item);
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
