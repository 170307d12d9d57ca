/*
 * Builds an HTML summary of payments and item totals for one operator, or for every operator, over
 * a date range and mails it. SendEmail loads payment and detail summaries and checks that there is
 * data and a company row. It then fills numbered placeholders in Templates.EmailReport by Replace,
 * with amounts from DataTable.Compute sums filtered by OperationType, PaymentType and cancel
 * flags. Server, sender and credentials come from ConfigurationCO.GetMailInfo.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Lib;
using Starter.Library.CO.General;
using Starter.Library.CO.Operations;
using Starter.Library.CO.Persons;
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Starter.Shared.Helpers;
using System.Data;

namespace Starter.Library.CO.Lib
{
    public static class EmailCO
    {
        public static async Task SendEmail(int userId, DateTime startDate, DateTime endDate, string sendTo)
        {
            DataTable dtPayment = OperationPaymentCO.GetResume(userId, startDate, endDate);
            DataTable dtDetail = OperationDetailCO.GetResume(userId, startDate, endDate);
            // Throws only when both tables are empty. With one empty table the report is still
            // sent, and the sums drawn from that table show zero.
            if (dtPayment.Rows.Count < 1 && dtDetail.Rows.Count < 1)
            {
                throw new ExceptionCO("Não há dados para os parâmetros selecionados.");
            }

            DataTable dtCompany = CompanyCO.GetSingle();
            if (dtCompany.Rows.Count < 1)
            {
                throw new ExceptionCO("Não foi possível carregar os dados da empresa.");
            }

            // A userId of 0 or less means all operators. A positive id reads Rows[0] of UserCO's
            // result with no row-count check.
            string userName = userId > 0 ? UserCO.GetSingle(userId).Rows[0]["Name"].ToString() : "(Todos os Operadores)";

            StringBuilder sb = new StringBuilder(Templates.EmailReport);

            // The dates are compared by their short date text, so times are ignored. Two times on
            // the same day print one date; otherwise the text reads "start à end".
            string period = startDate.ToShortDateString() == endDate.ToShortDateString() ? startDate.ToShortDateString() : startDate.ToShortDateString() + " à " + endDate.ToShortDateString();
            sb.Replace("{0}", period);
            sb.Replace("{1}", userName);

            // The terminal id comes from the value cached by EnvironmentCO, so
            // EnvironmentCO.LoadTerminal must have run first.
            string terminalComp = string.Format("{0} ({1})", EnvironmentCO.GetTerminal(), TextHelper.DocumentFormat(dtCompany.Rows[0]["Document"].ToString()));
            sb.Replace("{2}", terminalComp);

            // A Compute SUM over no matching rows returns DBNull, whose empty text fails TryParse
            // and leaves the total at 0. OperationType 1, 2 and 3 fill {3}, {4} and {5}.
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1").ToString(), out decimal valSale);
            sb.Replace("{3}", valSale.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 2").ToString(), out decimal valReceive);
            sb.Replace("{4}", valReceive.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 3").ToString(), out decimal valExpend);
            sb.Replace("{5}", valExpend.ToString("N2"));

            // Adds Total and Discount for rows of cancelled operations whose item was not
            // cancelled on its own. For example, Total 90 and Discount 10 give 100, formatted with
            // two decimals; item-level cancellations go to {7}.
            decimal.TryParse(dtDetail.Compute("SUM(Total)", "CanceledOperation = 1 AND CanceledItem = 0").ToString(), out decimal canceledSale);
            decimal.TryParse(dtDetail.Compute("SUM(Discount)", "CanceledOperation = 1 AND CanceledItem = 0").ToString(), out decimal canceledSaleDiscount);
            sb.Replace("{6}", (canceledSale + canceledSaleDiscount).ToString("N2"));

            decimal.TryParse(dtDetail.Compute("SUM(Total)", "CanceledItem = 1").ToString(), out decimal canceledItem);
            decimal.TryParse(dtDetail.Compute("SUM(Discount)", "CanceledItem = 1").ToString(), out decimal canceledItemDiscount);
            sb.Replace("{7}", (canceledItem + canceledItemDiscount).ToString("N2"));
            decimal saleDiscount = OperationPaymentCO.GetSaleDiscount(dtPayment);
            sb.Replace("{8}", saleDiscount.ToString("N2"));
            decimal.TryParse(dtDetail.Compute("SUM(Discount)", "CanceledOperation = 0 AND CanceledItem = 0").ToString(), out decimal itemDiscount);
            sb.Replace("{9}", itemDiscount.ToString("N2"));

            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 1").ToString(), out decimal moneyValue);
            sb.Replace("{10}", moneyValue.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 2").ToString(), out decimal chequeValue);
            sb.Replace("{11}", chequeValue.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 3").ToString(), out decimal creditValue);
            sb.Replace("{12}", creditValue.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 4").ToString(), out decimal debitValue);
            sb.Replace("{13}", debitValue.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 5").ToString(), out decimal foodValue);
            sb.Replace("{14}", foodValue.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 6").ToString(), out decimal mealValue);
            sb.Replace("{15}", mealValue.ToString("N2"));
            decimal.TryParse(dtPayment.Compute("SUM(Value)", "OperationType = 1 AND PaymentType = 7").ToString(), out decimal tradeValue);
            sb.Replace("{16}", tradeValue.ToString("N2"));

            // Seller lines are built only when some payment row has a SellerId and enabled sellers
            // exist. Otherwise {17} and the display:none style stay in the HTML.
            if (int.TryParse(dtPayment.Compute("COUNT(SellerId)", "SellerId IS NOT NULL").ToString(), out int sellerSale) && sellerSale > 0)
            {
                DataTable dtSeller = SellerCO.GetEnabled();
                if (dtSeller.Rows.Count > 0)
                {
                    StringBuilder line = new StringBuilder();
                    foreach (DataRow row in dtSeller.Rows)
                    {
                        // The seller Id is formatted directly into the filter. Only sellers whose
                        // summed sales are above zero get a line, with the name fitted to 35
                        // characters.
                        if (decimal.TryParse(dtPayment.Compute("SUM(Value)", string.Format("OperationType = 1 AND SellerId = {0}", row["Id"])).ToString(), out decimal value) && value > 0m)
                        {
                            line.Append(Templates.EmailSellerLine);
                            line.Replace("{0}", TextHelper.AdjustText(row["Name"].ToString(), 35));
                            line.Replace("{1}", value.ToString("N2"));
                        }
                    }
                    sb.Replace("{17}", line.ToString());
                    // Removes every display:none; in the whole body, not only in the seller block.
                    sb.Replace("display:none;", string.Empty);
                }
            }

            // Buscar e dados do email
            ConfigurationBO.Mailer email = ConfigurationCO.GetMailInfo();

            string subject = string.Format("Resumo {0} - {1}", DateTime.Now.ToShortDateString(), userName);

            // The configured mail user is both the sender address and the SMTP login.
            using (MailMessage mail = new MailMessage(email.User, sendTo, subject, sb.ToString()))
            {
                mail.SubjectEncoding = Encoding.GetEncoding("ISO-8859-1");
                mail.BodyEncoding = Encoding.GetEncoding("ISO-8859-1");
                mail.IsBodyHtml = true;

                // int.Parse throws on a missing or non-numeric MailPort, the same conditions that
                // ValidateMail reports as false.
                using (SmtpClient mailclient = new SmtpClient(email.Host, int.Parse(email.Port)))
                {
                    mailclient.EnableSsl = email.UseSsl;
                    mailclient.UseDefaultCredentials = false;
                    mailclient.Credentials = new NetworkCredential(email.User, email.Password);
                    await mailclient.SendMailAsync(mail);
                }
            }
        }
    }
}
