/*
 * Builds printed slips for a single operation, its cancellation, a customer receipt, and period
 * summaries of operations and products, then sends each one to a named Windows printer. Each
 * public method loads DataTables from other CO classes and throws ExceptionCO when required rows
 * are missing. It then starts from the company header that CreateHeader returns and appends line
 * descriptors made by CreateLine, in printing order. Sums come from DataTable.Compute results
 * parsed with TryParse, so an aggregate that matches no rows becomes 0. The finished list goes to
 * WindowsPrinter.PrintList inside a using block.
 */
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Operations;
using Starter.Library.CO.Persons;
using Starter.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace Starter.Library.CO.Devices.Printer
{
    /// <summary>
    /// Holds no state of its own; every call reads fresh data, so printing the same operation twice
    /// queries everything again.
    /// </summary>
    public static class PrinterCO
    {
        #region Print Methods

        /// <summary>
        /// Prints a short slip for one operation, titled by its Type. It needs at least one
        /// operation row and one payment row; otherwise it throws before the company header is
        /// loaded or a printer is opened.
        /// </summary>
        public static void PrintOperation(int operationId, String printerName)
        {
            DataTable dtOperation = OperationCO.GetById(operationId);
            DataTable dtPayment = OperationPaymentCO.GetByOperation(operationId);

            if (dtOperation.Rows.Count < 1 || dtPayment.Rows.Count < 1)
                throw new ExceptionCO("Não foi possível carregar os dados da operação.");

            // CreateHeader can also throw when there is no company row, so a failed header means
            // nothing reaches the printer.
            List<PrintParameters> parameters = CreateHeader();

            // The title comes from GetTitleOperation: Type 2 gives SUPRIMENTO, 3 gives RETIRADA,
            // and any other value gives GERENCIAL.
            parameters.Add(CreateLine(GetTitleOperation(dtOperation.Rows[0]["Type"]), FontStyle.Regular, StringAlignment.Center));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // hasMore is true on the number line, which is always followed by the right-aligned
            // date line; every label and value pair in this class uses the same pattern.
            parameters.Add(CreateLine($"OPERACAO N°: {operationId}", FontStyle.Regular, StringAlignment.Near, true));
            // Convert.ToDateTime throws on a DBNull cell. Date and time print in the current
            // culture's short formats.
            DateTime dateOperation = Convert.ToDateTime(dtOperation.Rows[0]["CreatedDate"]);
            string dateString = $"DATA: {dateOperation.ToShortDateString()} {dateOperation.ToShortTimeString()}";
            parameters.Add(CreateLine(dateString, FontStyle.Regular, StringAlignment.Far));
            // A blank line with BottomSpace 5 separates the heading block from the amount.
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near, false, 5));

            parameters.Add(CreateLine("VALOR R$:", FontStyle.Bold, StringAlignment.Near, true));
            // Only the first payment row's Value is printed; any further payment rows are not read
            // here. N2 gives two decimals, so 12.5 prints as 12.50, with separators from the
            // current culture.
            parameters.Add(CreateLine($"{Convert.ToDecimal(dtPayment.Rows[0]["Value"]):N2}", FontStyle.Bold, StringAlignment.Far, false, 5));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near, false, 5));

            parameters.Add(CreateLine($"Operador: {dtOperation.Rows[0]["UserName"]}", FontStyle.Regular, StringAlignment.Near));
            parameters.Add(CreateLine($"Terminal: {EnvironmentCO.GetTerminal()}", FontStyle.Regular, StringAlignment.Near));

            // The using block disposes the printer even if PrintList throws.
            using (WindowsPrinter printer = new WindowsPrinter(printerName))
            {
                printer.PrintList(parameters);
            }
        }

        /// <summary>
        /// Prints a cancellation slip. It requires an operation row and at least one detail row,
        /// and its amount comes from the detail rows rather than from payments.
        /// </summary>
        public static void PrintCancellation(Int32 operationId, String printerName)
        {
            DataTable dtOperation = OperationCO.GetById(operationId);
            DataTable dtDetail = OperationDetailCO.GetByOperation(operationId, false);

            if (dtOperation.Rows.Count < 1 || dtDetail.Rows.Count < 1)
                throw new ExceptionCO("Não foi possível carregar os dados da operação.");

            List<PrintParameters> parameters = CreateHeader();

            parameters.Add(CreateLine("CANCELAMENTO", FontStyle.Regular, StringAlignment.Center));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            parameters.Add(CreateLine($"OPERACAO N°: {operationId}", FontStyle.Regular, StringAlignment.Near, true));
            DateTime dateOperation = Convert.ToDateTime(dtOperation.Rows[0]["CreatedDate"]);
            string dateString = $"DATA: {dateOperation.ToShortDateString()} {dateOperation.ToShortTimeString()}";
            parameters.Add(CreateLine(dateString, FontStyle.Regular, StringAlignment.Far));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near, false, 5));

            // Compute over rows with Canceled = 0 returns DBNull when none match.
            // DBNull.ToString() is empty, so TryParse fails and leaves the total at 0.
            Decimal.TryParse(dtDetail.Compute("SUM(Total)", "Canceled = 0").ToString(), out Decimal totalItems);
            Decimal.TryParse(dtDetail.Compute("SUM(Discount)", "Canceled = 0").ToString(), out Decimal totalDiscount);

            parameters.Add(CreateLine("VALOR R$:", FontStyle.Bold, StringAlignment.Near, true));
            // The printed value is the sum of Total plus the sum of Discount over the non-canceled
            // items. For example, totals of 90 with discounts of 10 print 100.00.
            parameters.Add(CreateLine($"{(totalItems + totalDiscount):N2}", FontStyle.Bold, StringAlignment.Far, false, 5));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near, false, 5));

            parameters.Add(CreateLine($"Operador: {dtOperation.Rows[0]["UserName"]}", FontStyle.Regular, StringAlignment.Near));
            parameters.Add(CreateLine($"Terminal: {EnvironmentCO.GetTerminal()}", FontStyle.Regular, StringAlignment.Near));

            using (WindowsPrinter printer = new WindowsPrinter(printerName))
            {
                printer.PrintList(parameters);
            }
        }

        /// <summary>
        /// Prints an itemised receipt. It requires operation, detail and payment rows, and any one
        /// of them being empty throws before printing.
        /// </summary>
        public static void PrintReceipt(int operationId, String printerName)
        {
            DataTable dtOperation = OperationCO.GetById(operationId);
            DataTable dtDetail = OperationDetailCO.GetByOperation(operationId, false);
            DataTable dtPayment = OperationPaymentCO.GetByOperation(operationId);

            if (dtOperation.Rows.Count < 1 || dtDetail.Rows.Count < 1 || dtPayment.Rows.Count < 1)
                throw new ExceptionCO("Não foi possível carregar os dados da operação.");

            List<PrintParameters> parameters = CreateHeader();

            parameters.Add(CreateLine("DOCUMENTO NAO FISCAL", FontStyle.Regular, StringAlignment.Center));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            parameters.Add(CreateLine($"PEDIDO N°: {operationId}", FontStyle.Regular, StringAlignment.Near, true));
            DateTime dateOperation = Convert.ToDateTime(dtOperation.Rows[0]["CreatedDate"]);
            parameters.Add(CreateLine($"DATA: {dateOperation.ToShortDateString()} {dateOperation.ToShortTimeString()}", FontStyle.Regular, StringAlignment.Far));

            // The "as Int32?" cast yields null when the cell is DBNull or holds a non-Int32 value,
            // and in either case the customer block is skipped.
            int? customerId = dtOperation.Rows[0]["CustomerId"] as Int32?;

            if (customerId.HasValue)
            {
                parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));
                parameters.Add(CreateLine("CLIENTE: " + dtOperation.Rows[0]["CustomerName"].ToString().AdjustText(40), FontStyle.Regular, StringAlignment.Near));

                // A DBNull document becomes an empty string through ToString, so a missing
                // document line is skipped just like an empty one.
                string document = dtOperation.Rows[0]["Document"].ToString();

                if (!String.IsNullOrEmpty(document))
                    parameters.Add(CreateLine("CPF/CNPJ: " + document.DocumentFormat(), FontStyle.Regular, StringAlignment.Near));
            }

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // Every detail row, canceled or not, prints its name line followed by quantity, price
            // and total lines chained with hasMore; discount and cancel lines are added after
            // them.
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                // The item number is 1-based and zero-padded to three characters: i = 0 gives
                // "001", and i = 11 gives "012".
                string item = (i + 1).ToString().PadLeft(3, '0');
                parameters.Add(CreateLine(item + " - " + dtDetail.Rows[i]["Name"].ToString().AdjustText(30).ToUpper(), FontStyle.Regular, StringAlignment.Near));
                // Quantity is padded to width 15 plus " x", and the formatted price to width 45.
                // Both carry hasMore, so they chain into the right-aligned total line that
                // follows.
                parameters.Add(CreateLine(dtDetail.Rows[i]["Quantity"].ToString().PadLeft(15) + " x", FontStyle.Regular, StringAlignment.Near, true));
                parameters.Add(CreateLine($"{Convert.ToDecimal(dtDetail.Rows[i]["Price"]):N2}".PadLeft(45), FontStyle.Regular, StringAlignment.Near, true));
                parameters.Add(CreateLine($"{Convert.ToDecimal(dtDetail.Rows[i]["Total"]):N2}", FontStyle.Regular, StringAlignment.Far));

                // Convert.ToDecimal and Convert.ToBoolean throw on DBNull, so every detail row
                // needs Discount and Canceled filled in.
                decimal discount = Convert.ToDecimal(dtDetail.Rows[i]["Discount"]);
                bool canceled = Convert.ToBoolean(dtDetail.Rows[i]["Canceled"]);

                // An item discount is shown only for non-canceled items. Math.Abs times -1 always
                // prints it as negative, so 2.5 prints as -2.50.
                if (discount > 0 && !canceled)
                {
                    parameters.Add(CreateLine("DESCONTO", FontStyle.Regular, StringAlignment.Near, true));
                    parameters.Add(CreateLine($"{Math.Abs(discount) * -1:N2}", FontStyle.Regular, StringAlignment.Far));
                }

                // A canceled item's total was already printed above, and here it is repeated as a
                // negative amount under ITEM CANCELADO.
                if (canceled)
                {
                    parameters.Add(CreateLine("ITEM CANCELADO", FontStyle.Regular, StringAlignment.Near, true));
                    parameters.Add(CreateLine($"{Math.Abs(Convert.ToDecimal(dtDetail.Rows[i]["Total"])) * -1:N2}", FontStyle.Regular, StringAlignment.Far));
                }
            }

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // This is the operation-level Discount, separate from the per-item discounts printed
            // in the loop.
            decimal totalDiscount = Convert.ToDecimal(dtOperation.Rows[0]["Discount"]);

            if (totalDiscount > 0)
            {
                parameters.Add(CreateLine("DESCONTO", FontStyle.Regular, StringAlignment.Near, true));
                parameters.Add(CreateLine($"{Math.Abs(totalDiscount) * -1:N2}", FontStyle.Regular, StringAlignment.Far));
            }

            // TOTAL is the sum of non-canceled item totals minus the operation discount; per-item
            // Discount values are not subtracted here. For example, items of 10 and 5 plus a
            // canceled 3, with an operation discount of 2, print 13.00.
            Decimal.TryParse(dtDetail.Compute("SUM(Total)", "Canceled = 0").ToString(), out Decimal totalItems);

            parameters.Add(CreateLine("TOTAL R$", FontStyle.Bold, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{(totalItems - totalDiscount):N2}", FontStyle.Bold, StringAlignment.Far, false, 5));

            foreach (DataRow dr in dtPayment.Rows)
            {
                // Enum.Parse accepts either the member name or numeric text, and throws
                // ArgumentException on empty or unknown names. A number that is not defined still
                // parses.
                OperationPaymentCO.EPayment type = (OperationPaymentCO.EPayment)Enum.Parse(typeof(OperationPaymentCO.EPayment), dr["Type"].ToString());
                parameters.Add(CreateLine(OperationPaymentCO.GetPaymentName(type), FontStyle.Regular, StringAlignment.Near, true));
                // Each payment line shows Value plus ChangeValue. For example, Value 13 and
                // ChangeValue 7 print 20.00, and the 7 is then reported on the TROCO line.
                decimal newValue = Convert.ToDecimal(dr["Value"]) + Convert.ToDecimal(dr["ChangeValue"]);
                parameters.Add(CreateLine($"{newValue:N2}", FontStyle.Regular, StringAlignment.Far));
            }

            // An empty filter makes Compute sum ChangeValue over every payment row, and the change
            // line appears only when that sum is positive.
            Decimal.TryParse(dtPayment.Compute("SUM(ChangeValue)", String.Empty).ToString(), out Decimal changeValue);

            if (changeValue > 0)
            {
                parameters.Add(CreateLine("TROCO R$", FontStyle.Regular, StringAlignment.Near, true));
                parameters.Add(CreateLine($"{changeValue:N2}", FontStyle.Regular, StringAlignment.Far));
            }

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // As with the customer, the seller line appears only when SellerId holds an Int32
            // value.
            int? sellerId = dtOperation.Rows[0]["SellerId"] as Int32?;

            if (sellerId.HasValue)
                parameters.Add(CreateLine($"Vendedor: {dtOperation.Rows[0]["SellerName"]}", FontStyle.Regular, StringAlignment.Near));

            parameters.Add(CreateLine($"Operador: {dtOperation.Rows[0]["UserName"]}", FontStyle.Regular, StringAlignment.Near));
            // BottomSpace 10 separates the operator block from the closing messages.
            parameters.Add(CreateLine($"Terminal: {EnvironmentCO.GetTerminal()}", FontStyle.Regular, StringAlignment.Near, false, 10));

            parameters.Add(CreateLine("OBRIGADO PELA PREFERENCIA", FontStyle.Regular, StringAlignment.Center));
            parameters.Add(CreateLine("VOLTE SEMPRE!", FontStyle.Regular, StringAlignment.Center));

            using (WindowsPrinter printer = new WindowsPrinter(printerName))
            {
                printer.PrintList(parameters);
            }
        }

        /// <summary>
        /// Summarises payments and item details for one operator, or for all operators when userId
        /// is 0 or less, over a date range. It throws only when both tables are empty. If only one
        /// has rows, the report still prints, and every sum from the empty table is 0.
        /// </summary>
        public static void PrintResume(int userId, DateTime startDate, DateTime endDate, string printerName)
        {
            DataTable dtOperation = OperationPaymentCO.GetResume(userId, startDate, endDate);
            DataTable dtDetail = OperationDetailCO.GetResume(userId, startDate, endDate);

            if (dtOperation.Rows.Count < 1 && dtDetail.Rows.Count < 1)
                throw new ExceptionCO("Não há dados para os parâmetros selecionados.");

            List<PrintParameters> parameters = CreateHeader();

            parameters.Add(CreateLine("RELATORIO DE OPERACOES", FontStyle.Regular, StringAlignment.Center));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // Comparing short date strings means a range inside one calendar day prints a single
            // date, even when the times differ.
            string dateString = startDate.ToShortDateString() == endDate.ToShortDateString() ? startDate.ToShortDateString() : startDate.ToShortDateString() + " à " + endDate.ToShortDateString();
            parameters.Add(CreateLine("MOVIMENTO DO DIA: " + dateString, FontStyle.Regular, StringAlignment.Near));

            // The user lookup runs only for a positive id, and the first returned row's Name is
            // used.
            string userName = userId > 0 ? UserCO.GetSingle(userId).Rows[0]["Name"].ToString() : "(Todos os Operadores)";
            parameters.Add(CreateLine("OPERADOR: " + userName, FontStyle.Regular, StringAlignment.Near));

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // Each of the three sums covers Value for one OperationType. The sums for types 2 and
            // 3 also feed the cash total near the end.
            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1").ToString(), out decimal totalSale);
            parameters.Add(CreateLine("VENDAS:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalSale:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 2").ToString(), out decimal totalSupply);
            parameters.Add(CreateLine("SUPRIMENTO:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalSupply:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 3").ToString(), out decimal totalRemoval);
            parameters.Add(CreateLine("RETIRADA:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalRemoval:N2}", FontStyle.Regular, StringAlignment.Far));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // Canceled sales are rows whose operation was canceled but whose item was not, counted
            // as Total plus Discount, the same formula as PrintCancellation. An item canceled
            // inside a canceled operation is counted only under ITENS CANCELADOS.
            decimal.TryParse(dtDetail.Compute("SUM(Total)", "CanceledOperation = 1 AND CanceledItem = 0").ToString(), out decimal totalCancelledSale);
            decimal.TryParse(dtDetail.Compute("SUM(Discount)", "CanceledOperation = 1 AND CanceledItem = 0").ToString(), out decimal totalDiscountCancelledSale);
            parameters.Add(CreateLine("VENDAS CANCELADAS:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{(totalCancelledSale + totalDiscountCancelledSale):N2}", FontStyle.Regular, StringAlignment.Far));

            // Individually canceled items are counted here whatever the state of their operation.
            decimal.TryParse(dtDetail.Compute("SUM(Total)", "CanceledItem = 1").ToString(), out decimal totalCancelledItem);
            decimal.TryParse(dtDetail.Compute("SUM(Discount)", "CanceledItem = 1").ToString(), out decimal totalDiscountCancelledItem);
            parameters.Add(CreateLine("ITENS CANCELADOS:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{(totalCancelledItem + totalDiscountCancelledItem):N2}", FontStyle.Regular, StringAlignment.Far));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // The sale discount comes from OperationPaymentCO.GetSaleDiscount over the payment
            // table. The item discount below, by contrast, is a Compute over the detail table.
            decimal discountSale = OperationPaymentCO.GetSaleDiscount(dtOperation);
            parameters.Add(CreateLine("DESCONTO EM VENDAS:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{discountSale:N2}", FontStyle.Regular, StringAlignment.Far));

            // Item discounts count only rows where neither the operation nor the item is canceled.
            decimal.TryParse(dtDetail.Compute("SUM(Discount)", "CanceledOperation = 0 AND CanceledItem = 0").ToString(), out decimal discountItem);
            parameters.Add(CreateLine("DESCONTO EM ITENS:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{discountItem:N2}", FontStyle.Regular, StringAlignment.Far));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // Payment-type sums are limited to OperationType 1, so type 2 and type 3 entries stay
            // out of them. PaymentType values 1 to 7 each get a fixed label, and any other value
            // appears on no line.
            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 1").ToString(), out decimal totalMoney);
            parameters.Add(CreateLine("DINHEIRO:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalMoney:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 2").ToString(), out decimal totalCheck);
            parameters.Add(CreateLine("CHEQUE:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalCheck:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 3").ToString(), out decimal totalTicket);
            parameters.Add(CreateLine("TICKET:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalTicket:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 4").ToString(), out decimal totalDebit);
            parameters.Add(CreateLine("DEBITO:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalDebit:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 5").ToString(), out decimal totalCredit);
            parameters.Add(CreateLine("CREDITO:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalCredit:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 6").ToString(), out decimal totalCreditInBank);
            parameters.Add(CreateLine("CREDIARIO:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalCreditInBank:N2}", FontStyle.Regular, StringAlignment.Far));

            decimal.TryParse(dtOperation.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 7").ToString(), out decimal totalPix);
            parameters.Add(CreateLine("PIX:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalPix:N2}", FontStyle.Regular, StringAlignment.Far));

            // The seller section appears only when the count parses and at least one payment row
            // has a non-null SellerId.
            if (int.TryParse(dtOperation.Compute("COUNT(SellerId)", "SellerId IS NOT NULL").ToString(), out int countSeller) && countSeller > 0)
            {
                // Sellers come from SellerCO.GetEnabled, and a seller absent from that table gets
                // no line even if it has sales in the period.
                DataTable dtSeller = SellerCO.GetEnabled();

                if (dtSeller.Rows.Count > 0)
                {
                    parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));
                    parameters.Add(CreateLine("VENDAS POR VENDEDOR", FontStyle.Regular, StringAlignment.Center));

                    foreach (DataRow dr in dtSeller.Rows)
                    {
                        // The filter text is built from each seller's Id and sums type 1 Values
                        // for that seller. Sellers whose sum is 0 or less are left out.
                        decimal.TryParse(dtOperation.Compute("SUM(Value)", $"OperationType = 1 AND SellerId = {dr["Id"]}").ToString(), out decimal totalSeller);

                        if (totalSeller > 0)
                        {
                            parameters.Add(CreateLine(dr["Name"].ToString().AdjustText(30) + ":", FontStyle.Regular, StringAlignment.Near, true));
                            parameters.Add(CreateLine($"{totalSeller:N2}", FontStyle.Regular, StringAlignment.Far));
                        }
                    }
                }
            }

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // Cash in the drawer is money sales plus supply minus removal, so 100 + 50 - 30 prints
            // 120.00. The other payment types are not included.
            decimal totalCash = totalMoney + totalSupply - totalRemoval;
            parameters.Add(CreateLine("DINHEIRO EM CAIXA:", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine($"{totalCash:N2}", FontStyle.Regular, StringAlignment.Far));

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            parameters.Add(CreateLine($"Terminal: {EnvironmentCO.GetTerminal()}", FontStyle.Regular, StringAlignment.Near, true));
            // The footer time is the moment of printing in a fixed pattern, not the report range.
            parameters.Add(CreateLine(DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss"), FontStyle.Regular, StringAlignment.Far));

            using (WindowsPrinter printer = new WindowsPrinter(printerName))
            {
                printer.PrintList(parameters);
            }
        }

        /// <summary>
        /// Prints one left and right line pair per product row from ProductCO.GetResume, and throws
        /// when no rows come back.
        /// </summary>
        public static void PrintProductResume(DateTime startDate, DateTime endDate, string printerName)
        {
            DataTable dtProduct = ProductCO.GetResume(startDate, endDate, true);

            if (dtProduct.Rows.Count < 1)
                throw new ExceptionCO("Não há dados para os parâmetros selecionados.");

            List<PrintParameters> parameters = CreateHeader();

            parameters.Add(CreateLine("RELATORIO DE PRODUTOS", FontStyle.Regular, StringAlignment.Center));
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            // The range form is always used, even when start and end fall on the same day, unlike
            // PrintResume.
            string dateString = startDate.ToShortDateString() + " à " + endDate.ToShortDateString();
            parameters.Add(CreateLine("PERIODO: " + dateString, FontStyle.Regular, StringAlignment.Near));


            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            for (int i = 0; i < dtProduct.Rows.Count; i++)
            {
                // The code and name on the left chain into the right-aligned quantity and unit.
                // Quantity prints with the cell's default ToString, not N2.
                parameters.Add(CreateLine($"{dtProduct.Rows[i]["Code"]} - {dtProduct.Rows[i]["Name"].ToString().AdjustText(30).ToUpper()}", FontStyle.Regular, StringAlignment.Near, true));
                parameters.Add(CreateLine($"{dtProduct.Rows[i]["Quantity"]} {dtProduct.Rows[i]["Unit"]}", FontStyle.Regular, StringAlignment.Far));
            }

            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            parameters.Add(CreateLine($"Terminal: {EnvironmentCO.GetTerminal()}", FontStyle.Regular, StringAlignment.Near, true));
            parameters.Add(CreateLine(DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss"), FontStyle.Regular, StringAlignment.Far));

            using (WindowsPrinter printer = new WindowsPrinter(printerName))
            {
                printer.PrintList(parameters);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the opening block that every print method extends. It throws ExceptionCO when
        /// there is no company row, which happens before any printer is opened.
        /// </summary>
        private static List<PrintParameters> CreateHeader()
        {
            DataTable dtCompany = CompanyCO.GetSingle();

            if (dtCompany.Rows.Count < 1)
                throw new ExceptionCO("Não foi possível carregar os dados da empresa.");

            List<PrintParameters> parameters = new List<PrintParameters>();

            string companyName = dtCompany.Rows[0]["Name"].ToString();
            parameters.Add(CreateLine(companyName.AdjustText(40).ToUpper(), FontStyle.Bold, StringAlignment.Near));

            // The street line needs a non-empty street. Number is appended unchecked, so an empty
            // number leaves a trailing ", ".
            string street = dtCompany.Rows[0]["Street"].ToString();
            string number = dtCompany.Rows[0]["Number"].ToString();

            if (!String.IsNullOrEmpty(street))
                parameters.Add(CreateLine(street.AdjustText(35).ToUpper() + ", " + number, FontStyle.Regular, StringAlignment.Near));

            string city = dtCompany.Rows[0]["City"].ToString();
            string state = dtCompany.Rows[0]["State"].ToString();
            string postalCode = dtCompany.Rows[0]["PostalCode"].ToString();

            // Only the city is checked. State and the ZipCodeFormat result are appended even when
            // empty.
            if (!String.IsNullOrEmpty(city))
                parameters.Add(CreateLine(city.AdjustText(30).ToUpper() + " - " + state + " - CEP: " + postalCode.ZipCodeFormat(), FontStyle.Regular, StringAlignment.Near));

            // The trailing blank line separates the header from each slip's title.
            parameters.Add(CreateLine(String.Empty, FontStyle.Regular, StringAlignment.Near));

            return parameters;
        }

        /// <summary>
        /// With its defaults, a call with only text gives a regular, left-aligned line with no
        /// continuation and no extra space. Callers here pass space values of 0, 5 or 10.
        /// </summary>
        private static PrintParameters CreateLine(string text, FontStyle font = FontStyle.Regular, StringAlignment alignment = StringAlignment.Near, bool hasMore = false, int space = 0)
        {
            return new PrintParameters { Text = text, Font = font, Alignment = alignment, HasContinuation = hasMore, BottomSpace = space };
        }

        /// <summary>
        /// Matching on ToString lets an int or a string cell select the same case. DBNull gives an
        /// empty string and falls to GERENCIAL, while a null reference throws
        /// NullReferenceException.
        /// </summary>
        private static string GetTitleOperation(object operationType)
        {
            switch (operationType.ToString())
            {
                case "2":
                    return "SUPRIMENTO";

                case "3":
                    return "RETIRADA";

                default:
                    return "GERENCIAL";
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries one line's text and layout to WindowsPrinter.PrintList. It has no access modifier,
    /// so it is internal, and in this class it is created only through CreateLine.
    /// </summary>
    sealed class PrintParameters
    {
        public string Text { get; set; }
        public FontStyle Font { get; set; }
        public StringAlignment Alignment { get; set; }
        /// <summary>
        /// Set true on label lines that are immediately followed by their right-aligned value line.
        /// </summary>
        public bool HasContinuation { get; set; }
        /// <summary>
        /// Comes from CreateLine's space argument and stays 0 unless that argument is passed.
        /// </summary>
        public int BottomSpace { get; set; }
    }
}
