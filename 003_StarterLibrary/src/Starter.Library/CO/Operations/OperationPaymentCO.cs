/*
 * Names payment types, reads an operation's payments and a per-user payment summary, and inserts
 * or deletes payments. GetSaleDiscount reduces a GetResume table to one discount per sale. Insert
 * and both DeleteAll overloads run inside the caller's DbSqlServerBO.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Operations;
using Starter.Library.DAO.Operations;
using System;
using System.Data;
using System.Linq;

namespace Starter.Library.CO.Operations
{
	public static class OperationPaymentCO
	{
		/// <summary>
		/// Short-backed. Undefined = 0 is a defined member, so it passes Insert's IsDefined check.
		/// </summary>
		public enum EPayment : short {
			Undefined = 0, 
			Money = 1,
			Check = 2,
			Ticket = 3,
			DebitCard = 4,
			CreditCard = 5,
			Crediary = 6,
			PIX = 7
		}

		public static string GetPaymentName(EPayment type)
		{
			switch(type)
			{
				case EPayment.Money:
					return "DINHEIRO";
				case EPayment.Check:
					return "CHEQUE";
				case EPayment.Ticket:
					return "TICKET";
				case EPayment.DebitCard:
					return "CARTÃO DE DÉBITO";
				case EPayment.CreditCard:
					return "CARTÃO DE CRÉDITO";
				case EPayment.Crediary:
					return "CREDIÁRIO";
				case EPayment.PIX:
					return "PIX";
				default:
					// Undefined, and any value without a member, gets the discount label.
					return "DESCONTO";
			}
		}
		public static DataTable GetByOperation(int operationId)
		{
			return OperationPaymentDAO.GetByOperation(operationId);
		}

		public static DataTable GetResume(int userId, DateTime startDate, DateTime endDate)
		{
			//Ajustar datas (horas)
			startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 00, 00, 00);
			endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

			return OperationPaymentDAO.GetResume(userId, startDate, endDate);
		}

		/// <summary>
		/// Desconto das vendas de um resumo (GetResume), que traz uma linha por pagamento: contado uma vez por venda
		/// </summary>
		public static decimal GetSaleDiscount(DataTable resume)
		{
			// Keeps rows with OperationType 1 (the value of EOperation.Sale), groups them by
			// OperationId, and takes Discount from the first row of each group. For example, sale
			// 7 paid by money and card, with each row carrying Discount 5, adds 5, not 10.
			return resume.Select("OperationType = 1").GroupBy(r => r["OperationId"]).Sum(g => Convert.ToDecimal(g.First()["Discount"]));
		}

		#region CRUD

		public static void Insert(DbSqlServerBO database, int operationId, EPayment type, decimal value, decimal changeValue)
		{
			//Valida se o tipo existe
			if(!Enum.IsDefined(typeof(EPayment), type))
				throw new Exception("O valor do atributo tipo de pagamento é inválido!");
			// A zero or negative value throws, and the message quotes the numeric payment type,
			// such as 4. changeValue is stored unchecked.
			if(value <= 0) throw new Exception(string.Format("O valor do pagamento {0} deve ser maior que zero.", (short)type));

			OperationPaymentBO payment = new OperationPaymentBO()
			{
				OperationId= operationId,
				Type = type,
				Value = value,
                ChangeValue=changeValue
			};

			OperationPaymentDAO.Insert(database, payment);
		}
		
		public static void DeleteAll(DbSqlServerBO database, int operationId)
		{
			OperationPaymentDAO.DeleteAll(database, operationId);
		}

		/// <summary>
		/// Overload keyed by a date instead of an operation id. Both overloads only forward to
		/// OperationPaymentDAO.
		/// </summary>
		public static void DeleteAll(DbSqlServerBO database, DateTime earlierDate)
		{
			OperationPaymentDAO.DeleteAll(database, earlierDate);
		}

        #endregion
    }
}
