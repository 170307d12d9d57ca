/*
 * Reads operation items and a per-user item summary, and changes items by discounting, canceling,
 * inserting and deleting them. SetDiscount reads the item first and recomputes its total from the
 * stored values before writing. Insert validates the amounts and builds a new item with no
 * discount.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Operations;
using Starter.Library.CO.Lib;
using Starter.Library.DAO.Operations;
using System;
using System.Data;

namespace Starter.Library.CO.Operations
{
	public static class OperationDetailCO
	{
		public static DataTable GetByOperation(int operationId, bool noCanceled=false)
		{
			return OperationDetailDAO.GetByOperation(operationId, noCanceled);
		}

		public static DataTable GetById(int itemId)
		{
			return OperationDetailDAO.GetById(itemId);
		}

		public static DataTable GetResume(int userId, DateTime startDate, DateTime endDate)
		{
			//Ajustar datas (horas)
			startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 00, 00, 00);
			endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

			return OperationDetailDAO.GetResume(userId, startDate, endDate);
		}

		#region CRUD

		public static void SetDiscount(int itemId, decimal discount)
		{
			//Captura os dados do item
			DataTable item = GetById(itemId);
			// Throws ExceptionCO with the id when no row matches itemId.
			if (item.Rows.Count < 1) throw new ExceptionCO(string.Format("Item ({0}) não encontrado.", itemId));

			//Calcular valor total
			decimal total = decimal.Parse(item.Rows[0]["Total"].ToString());
			decimal discountCurr = decimal.Parse(item.Rows[0]["Discount"].ToString());
			// Total is treated as net of the current discount, so that discount is added back
			// before the new one is taken off. For example, Total 90 with Discount 10 and a new
			// discount of 15 gives 90 + 10 − 15 = 85.
			decimal totalReal = total + discountCurr - discount;

			//Acertar desconto
			OperationDetailDAO.SetDiscount(itemId, discount, totalReal);
		}

		public static void CancelItem(int itemId)
		{
			OperationDetailDAO.CancelItem(itemId);
		}

		public static void Insert(int operationId, int productId, decimal quantity, decimal price, decimal total)
		{
			//Validar valores
			if (quantity <= 0) throw new ExceptionCO("A quantidade do produto não pode ser zero.");
			// Quantity must be above zero and at most 999999, and total at most 9999999. Price is
			// not checked.
			if (quantity > 999999) throw new ExceptionCO("A quantidade do produto é maior que o permitido.");
			if (total > 9999999) throw new ExceptionCO("A valor total do produto é maior que o permitido.");

			//Gravar registro
			OperationDetailBO orderItem = new OperationDetailBO()
			{
				OperationId = operationId,
				ProductId = productId,
				Canceled = false,
                Quantity = quantity,
                Price = price,
                Discount = 0,
                Total=total
			};
			// New items start uncanceled with Discount 0, so a later SetDiscount adds nothing
			// back. Unlike DeleteAll, this call receives no DbSqlServerBO.
			OperationDetailDAO.Insert(orderItem);
		}

		public static void DeleteAll(DbSqlServerBO database, DateTime earlierDate)
		{
			OperationDetailDAO.DeleteAll(database, earlierDate);
		}
		#endregion
	}
}
