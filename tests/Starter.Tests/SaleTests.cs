/*
 * Records sales and other operations through OperationCO, OperationDetailCO and OperationPaymentCO
 * and checks what the read and summary queries return. RecordSale builds one fixed sale that the
 * output and sync tests also use, so its amounts set the figures those tests expect. Each test
 * starts from a reset database. The writes that follow a sale's header and items go through a
 * DbSqlServerBO that is committed at the end.
 */
using Starter.Library.BO.Lib;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Operations;
using System;
using System.Data;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// Sale recording, operations and the summaries that the reports print, on the stand-in's StarterPdv
    /// </summary>
    [Collection("database")]
    public class SaleTests
    {
        /// <summary>
        /// xUnit creates the class once per test, so each test begins with a reset database.
        /// </summary>
        public SaleTests() { Database.Reset(); }

        /// <summary>
        /// A sale as the sale screen records it: 2 x Arroz (discount 1.80), a cancelled Queijo, customer, seller, payment with change
        /// </summary>
        internal static int RecordSale(int userId = 2)
        {
            var id = OperationCO.Insert(null, OperationCO.EOperation.Sale, userId);
            // Item totals are passed in already worked out: 2 x 25.90 = 51.80 and 0.5 x 40 = 20.
            OperationDetailCO.Insert(id, 100, 2, 25.90m, 51.80m);
            OperationDetailCO.Insert(id, 101, 0.5m, 40m, 20m);
            // The items are read back to get their ids. Rows[0] is taken as the first item
            // inserted and Rows[1] as the second.
            var items = OperationDetailCO.GetByOperation(id);
            OperationDetailCO.SetDiscount(Convert.ToInt32(items.Rows[0]["Id"]), 1.80m);
            OperationDetailCO.CancelItem(Convert.ToInt32(items.Rows[1]["Id"]));

            var database = new DbSqlServerBO();
            // Customer 20, seller 7 and no sale discount, then a 50 cash payment with 10 change,
            // all committed together.
            OperationCO.Update(database, id, 20, 7, 0m);
            OperationPaymentCO.Insert(database, id, OperationPaymentCO.EPayment.Money, 50m, 10m);
            database.Commit();
            return id;
        }

        [Fact]
        public void SaleIsRecordedWithItemsDiscountCancelledItemAndPayment()
        {
            var id = RecordSale();

            var operation = OperationCO.GetById(id).Rows[0];
            Assert.Equal("Cliente Silva", operation["CustomerName"]);
            Assert.Equal("Vera Vendedora", operation["SellerName"]);
            Assert.Equal(20, operation["CustomerId"] as int?);
            var items = OperationDetailCO.GetByOperation(id);
            // The discounted item's Total is 51.80 - 1.80 = 50.00.
            Assert.Equal(50.00m, Convert.ToDecimal(items.Rows[0]["Total"]));
            Assert.Equal(1.80m, Convert.ToDecimal(items.Rows[0]["Discount"]));
            Assert.True(Convert.ToBoolean(items.Rows[1]["Canceled"]));
            // Passing true drops the cancelled item, which leaves one row.
            Assert.Equal(1, OperationDetailCO.GetByOperation(id, true).Rows.Count);
            Assert.Equal(10m, Convert.ToDecimal(OperationPaymentCO.GetByOperation(id).Rows[0]["ChangeValue"]));

            var list = OperationCO.GetByFilter(2, DateTime.Today, DateTime.Today);
            Assert.Equal("Venda", list.Rows[0]["OperationName"]);
            // The list shows TotalItems as 51.80, the 2 x 25.90 before the discount, beside the 50
            // paid.
            Assert.Equal(51.80m, Convert.ToDecimal(list.Rows[0]["TotalItems"]));
            Assert.Equal(50m, Convert.ToDecimal(list.Rows[0]["TotalPayment"]));
        }

        [Fact]
        public void InvalidValuesAreRefused()
        {
            var id = OperationCO.Insert(null, OperationCO.EOperation.Sale, 2);
            // Quantities of zero and of one million are both refused, as is a discount on an item
            // id that does not exist.
            Assert.Throws<ExceptionCO>(() => OperationDetailCO.Insert(id, 100, 0, 25.90m, 0));
            Assert.Throws<ExceptionCO>(() => OperationDetailCO.Insert(id, 100, 1000000, 1m, 1000000));
            Assert.Throws<ExceptionCO>(() => OperationDetailCO.SetDiscount(999999, 1m));
            // Unknown operation and payment types and a zero payment raise a plain Exception
            // rather than an ExceptionCO.
            Assert.Throws<Exception>(() => OperationCO.Insert(null, (OperationCO.EOperation)9, 2));
            var database = new DbSqlServerBO();
            Assert.Throws<Exception>(() => OperationPaymentCO.Insert(database, id, (OperationPaymentCO.EPayment)99, 10m, 0));
            Assert.Throws<Exception>(() => OperationPaymentCO.Insert(database, id, OperationPaymentCO.EPayment.PIX, 0m, 0));
            database.Rollback();
            // After the rollback the sale has no items, so none of the refused inserts left a row
            // behind.
            Assert.Equal(0, OperationDetailCO.GetByOperation(id).Rows.Count);
        }

        [Fact]
        public void PaymentsAreReplacedWithDeleteAll()
        {
            var id = RecordSale();
            var database = new DbSqlServerBO();
            // DeleteAll and the new payment share one transaction, so after the commit the old
            // cash payment has been replaced by one PIX row.
            OperationPaymentCO.DeleteAll(database, id);
            OperationPaymentCO.Insert(database, id, OperationPaymentCO.EPayment.PIX, 50m, 0);
            database.Commit();

            var payments = OperationPaymentCO.GetByOperation(id);
            Assert.Equal(1, payments.Rows.Count);
            // Type comes back as a short, so the enum is compared at that width.
            Assert.Equal((short)OperationPaymentCO.EPayment.PIX, Convert.ToInt16(payments.Rows[0]["Type"]));
        }

        [Fact]
        public void CancelledAndUnfinishedSalesAreMarked()
        {
            var paid = RecordSale();
            var unfinished = OperationCO.Insert(null, OperationCO.EOperation.Sale, 2);

            // CancelOperation relabels the paid sale as a cancelled sale, and CancelUnfinished
            // flags the sale that never got items or a payment.
            OperationCO.CancelOperation(paid);
            OperationCO.CancelUnfinished();

            var list = OperationCO.GetByFilter(2, DateTime.Today, DateTime.Today);
            Assert.Equal("Venda cancelada", list.Select($"Id = {paid}")[0]["OperationName"]);
            Assert.True(Convert.ToBoolean(list.Select($"Id = {unfinished}")[0]["Canceled"]));
            // The first filter argument is the user, and user 1 has no operations in this test.
            Assert.Equal(0, OperationCO.GetByFilter(1, DateTime.Today, DateTime.Today).Rows.Count);
        }

        [Fact]
        public void SummariesOfOneOperatorAndOfAll()
        {
            RecordSale(2);
            RecordSale(1);
            var supply = OperationCO.Insert(null, OperationCO.EOperation.Supply, 1);
            var database = new DbSqlServerBO();
            OperationPaymentCO.Insert(database, supply, OperationPaymentCO.EPayment.Money, 100m, 0);
            database.Commit();

            var payments = OperationPaymentCO.GetResume(2, DateTime.Today, DateTime.Today);
            // Only user 2's sale is listed, with its seller 7.
            Assert.Equal(1, payments.Rows.Count);
            Assert.Equal(7, payments.Rows[0]["SellerId"] as int?);
            var all = OperationPaymentCO.GetResume(-1, DateTime.Today, DateTime.Today);
            // All payments add up to 50 + 50 + 100 = 200, and the rows with OperationType 1 add up
            // to 100.
            Assert.Equal(200m, Convert.ToDecimal(all.Compute("SUM(Value)", string.Empty)));
            Assert.Equal(100m, Convert.ToDecimal(all.Compute("SUM(Value)", "OperationType = 1")));

            var details = OperationDetailCO.GetResume(-1, DateTime.Today, DateTime.Today);
            // There are two items per sale, cancelled ones included, and the cancelled ones add up
            // to 2 x 20 = 40.
            Assert.Equal(4, details.Rows.Count);
            Assert.Equal(40m, Convert.ToDecimal(details.Compute("SUM(Total)", "CanceledItem = 1")));

            var products = ProductCO.GetResume(DateTime.Today, DateTime.Today, true);
            Assert.Equal(1, products.Rows.Count);
            Assert.Equal("Arroz 5kg", products.Rows[0]["Name"]);
            // There is one product row because the cancelled item is left out. Rice totals 2 + 2 =
            // 4 units and 50 + 50 = 100.
            Assert.Equal(4m, Convert.ToDecimal(products.Rows[0]["Quantity"]));
            Assert.Equal(100m, Convert.ToDecimal(products.Rows[0]["Total"]));
            // A range with no sales gives an empty table.
            Assert.Equal(0, ProductCO.GetResume(DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-2), true).Rows.Count);
        }
    }
}
