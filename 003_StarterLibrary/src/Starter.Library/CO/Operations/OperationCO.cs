/*
 * Names operation types and reads operations, and passes insert, update, cancel and delete calls
 * through to OperationDAO. GetByFilter adds a display-name column to the table the DAO returns.
 * Methods that take a DbSqlServerBO run inside the caller's database object, which the caller must
 * commit.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Operations;
using Starter.Library.CO.Lib;
using Starter.Library.DAO.Operations;
using System;
using System.Data;

namespace Starter.Library.CO.Operations
{
	public static class OperationCO
	{
		/// <summary>
		/// Byte-backed with Sale = 1, Supply = 2 and Drawal = 3. Zero and values above 3 have no
		/// member.
		/// </summary>
		public enum EOperation : byte { Sale = 1, Supply, Drawal }

		public static string GetOperationName(EOperation type)
		{
			switch(type)
			{
				case EOperation.Sale:
					return "Venda";
				case EOperation.Supply:
					return "Suprimento";
				case EOperation.Drawal:
					return "Retirada";
				default:
					// Any value without a member, such as (EOperation)0, falls through to this
					// label.
					return "Gerencial";
			}
		}

		public static DataTable GetByFilter(int userId, DateTime startDate, DateTime endDate)
		{
			//Ajustar datas (horas)
			startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 00, 00, 00);
			endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

			DataTable table = OperationDAO.GetByFilter(userId, startDate, endDate);

            //Acertando os tipos de operação
            table.Columns.Add("OperationName", typeof(string));
            // Each row's Type text goes through Enum.Parse. The text "1" gives Sale, and a number
            // with no member parses without error and gets the default label. Only canceled sales
            // get the " cancelada" suffix ("Venda cancelada"); canceled supplies and drawals keep
            // their plain name.
            for (int i = 0; i < table.Rows.Count; i++)
                //Testa se a operação foi cancelada e caso seja, acrescenta a denominação 'cancelada'
                if (Convert.ToBoolean(table.Rows[i]["Canceled"]) && (EOperation)Enum.Parse(typeof(EOperation), table.Rows[i]["Type"].ToString()) == EOperation.Sale)
                    table.Rows[i]["OperationName"] = string.Format("{0} {1}", GetOperationName((EOperation)Enum.Parse(typeof(EOperation), table.Rows[i]["Type"].ToString())), "cancelada");
                else table.Rows[i]["OperationName"] = GetOperationName((EOperation)Enum.Parse(typeof(EOperation), table.Rows[i]["Type"].ToString()));

			return table;
		}

		public static DataTable GetById(int operationId)
		{
			return OperationDAO.GetById(operationId);
		}

		#region CRUD

		public static void CancelOperation(int operationId)
		{
			OperationDAO.CancelOperation(operationId);
		}

		public static void CancelUnfinished()
		{
			OperationDAO.CancelUnfinished();
		}

		public static int Insert(DbSqlServerBO database, EOperation type, int userId)
		{
			//Valida se o tipo existe
			if(!Enum.IsDefined(typeof(EOperation), type))
				throw new Exception("O valor do atributo tipo de operação é inválido!");

			// Enum.IsDefined above rejects values such as 0 or 4 before anything is written. The
			// DAO's int result is returned unchanged.
			return OperationDAO.Insert(database, type, userId);
		}

		public static void Update(DbSqlServerBO database, int operationId, int? customerId, int? sellerId, decimal discount)
		{
			OperationDAO.Update(database, operationId, customerId, sellerId, discount);
		}

		public static void DeleteAll(DbSqlServerBO database, DateTime earlierDate)
		{
			OperationDAO.DeleteAll(database, earlierDate);
		}
		#endregion
	}
}
