/*
 * Reads data from whichever external management system the configuration names and hands it to the
 * Sync methods of the CO classes. Each getter reads the manager settings on every call and
 * switches on manager.Name to the matching DAO. A value with no branch throws "Sistema não
 * definido.". The string overload of TestConnection matches a system name instead. filterDate is
 * passed through unchanged; callers use null for a full sync.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Logistics;
using Starter.Library.BO.Persons;
using Starter.Library.CO.General;
using Starter.Library.DAO.Synchronize;
using System;
using System.Collections.Generic;

namespace Starter.Library.CO.Synchronize
{
	public static class SyncCO
	{
		/// <summary>
		/// Byte-backed, with the first member 0 and the second 1. TestConnection compares their
		/// names as strings, so renaming a member breaks that match.
		/// </summary>
		public enum ESystem : byte { Moderniza, Uniplus }

		public static bool TestConnection(string system, string host, int port, string user, string passwd, string database = "")
		{
			switch (system)
			{
				case "Moderniza":
					// Only this branch uses a database name; an empty argument falls back to the
					// configured one.
					string db = (!string.IsNullOrEmpty(database)) ? database : ConfigurationCO.GetManagerInfo().Database;
					return ModernizaDAO.TestConnection(host, port, user, passwd, db);
				case "Uniplus":
					return UniplusDAO.TestConnection(host, port, user, passwd);
				default:
					// An unrecognized system name returns false rather than throwing.
					return false;
			}
		}

		/// <summary>
		/// Enum.GetName turns manager.Name into the string the other overload switches on. A
		/// non-numeric Port throws FormatException before any connection is tried.
		/// </summary>
		public static bool TestConnection()
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();

			//Testar conexão
			return TestConnection(Enum.GetName(typeof(ESystem), manager.Name), manager.Host, int.Parse(manager.Port), manager.User, manager.Password, manager.Database);
		}

		public static DateTime GetServerDate()
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();

			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetServerDate(manager);
				case ESystem.Uniplus:
					return UniplusDAO.GetServerDate(manager);
				default:
					throw new Exception("Sistema não definido.");
			}
		}

		internal static CompanyBO GetCompany()
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();
			// The company setting is a string. The first branch parses it to an int, so
			// non-numeric text throws FormatException there; the second branch passes it
			// unchanged.
			string company = ConfigurationCO.GetCompany();

			//Capturar empresa no sistema em uso
			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetCompany(manager, int.Parse(company));
				case ESystem.Uniplus:
					return UniplusDAO.GetCompany(manager, company);
				default:
					throw new Exception("Sistema não definido.");
			}
		}

		internal static IEnumerable<UserBO> GetUsers()
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();

			//Capturar usuários no sistema em uso
			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetUsers(manager);
				case ESystem.Uniplus:
					return UniplusDAO.GetUsers(manager);
				default:
					throw new Exception("Sistema não definido.");
			}
		}

		/// <summary>
		/// The only getter without filterDate, which matches SellerCO.Sync always doing a full
		/// pass.
		/// </summary>
		internal static IEnumerable<SellerBO> GetSellers()
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();

			//Capturar vendedores no sistema em uso
			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetSellers(manager);
				case ESystem.Uniplus:
					return UniplusDAO.GetSellers(manager);
				default:
					throw new Exception("Sistema não definido.");
			}
		}

		internal static IEnumerable<CustomerBO> GetCustomers(DateTime? filterDate)
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();

			//Capturar clientes no sistema em uso
			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetCustomers(manager, filterDate);
				case ESystem.Uniplus:
					return UniplusDAO.GetCustomers(manager, filterDate);
				default:
					throw new Exception("Sistema não definido.");
			}
		}

		internal static IEnumerable<ProductBO> GetProducts(DateTime? filterDate)
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();
			// Read on every call, but only the second branch uses companyId.
			string companyId = ConfigurationCO.GetCompany();

			//Capturar produtos no sistema em uso
			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetProducts(manager, filterDate);
				case ESystem.Uniplus:
					return UniplusDAO.GetProducts(manager, filterDate, companyId);
				default:
					throw new Exception("Sistema não definido.");
			}
		}

		internal static IEnumerable<CodeBO> GetCodes(DateTime? filterDate)
		{
			//Capturar dados da configuração
			ConfigurationBO.Manager manager = ConfigurationCO.GetManagerInfo();

			//Capturar códigos no sistema em uso
			switch (manager.Name)
			{
				case ESystem.Moderniza:
					return ModernizaDAO.GetCodes(manager, filterDate);
				case ESystem.Uniplus:
					return UniplusDAO.GetCodes(manager, filterDate);
				default:
					throw new Exception("Sistema não definido.");
			}
		}
	}
}
