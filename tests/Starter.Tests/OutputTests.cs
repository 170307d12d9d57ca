/*
 * Checks what the program sends out. Printed receipts, slips and summaries are captured as PDF
 * files and read back as text, the summary e-mail is caught as a file in a mail folder, and export
 * files are written to a per-test temporary folder. Each test starts from a reset database and a
 * loaded terminal. It builds its data with SaleTests.RecordSale and the operation classes, then
 * calls the printer, e-mail or export class and searches the result for expected strings.
 */
using Starter.Library.BO.Lib;
using Starter.Library.CO.Devices.Printer;
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Operations;
using Starter.Library.CO.Synchronize;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// The jobs that leave the program: printing on the CUPS PDF queue, the e-mail summary, the Uniplus and CSV exports
    /// </summary>
    [Collection("database")]
    public class OutputTests
    {
        /// <summary>
        /// The folder under the user's home where the PDF queue's output is expected to appear.
        /// </summary>
        private static readonly string PdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        /// <summary>
        /// Three levels up from the test binaries. Each message sent to the local mail server is
        /// expected to land here as a new file.
        /// </summary>
        private static readonly string MailFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "out", "maildir", "new"));
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder named
        /// with a fresh GUID.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "starter-export-" + Guid.NewGuid().ToString("N"));

        public OutputTests()
        {
            Database.Reset();
            Database.UseModerniza();
            EnvironmentCO.LoadTerminal();
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Prints through PrinterCO on the PDF queue and returns the text of the PDF file that CUPS writes
        /// </summary>
        private static string Print(Action<string> print)
        {
            // Files already present are noted so the new PDF can be told apart from earlier ones.
            var before = Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder).ToList() : new System.Collections.Generic.List<string>();
            print("PDF");
            var deadline = DateTime.Now.AddSeconds(30);
            string file = null;
            // Polls every 300 ms for up to 30 s, because the file appears some time after the
            // print call returns.
            while (file == null && DateTime.Now < deadline)
            {
                Thread.Sleep(300);
                file = Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf").Except(before).FirstOrDefault() : null;
            }
            Assert.NotNull(file);
            Thread.Sleep(500);
            // -layout keeps printed columns on their lines, and '-' sends the text to standard
            // output. The output is read in full before waiting for the process to exit.
            var process = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{file}\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Runs of spaces and tabs become a single space, so the assertions do not depend on
            // column padding.
            return Regex.Replace(text, @"[ \t]+", " ");
        }

        [Fact]
        public void ReceiptAndCancellationArePrinted()
        {
            var id = SaleTests.RecordSale();
            var receipt = Print(printer => PrinterCO.PrintReceipt(id, printer));
            Assert.Contains("MERCADO BOM PREÇO", receipt);
            Assert.Contains("CLIENTE: Cliente Silva", receipt);
            Assert.Contains("CPF/CNPJ: 123.456.789-09", receipt);
            Assert.Contains("001 - ARROZ 5KG", receipt);
            // Item 1 is 2 x 25.90 = 51.80 less a 1.80 discount, which gives the 50.00 total. The
            // cancelled 0.5 x 40 item shows as -20.00. Cash is printed as the 50 paid plus the 10
            // change.
            Assert.Contains("DESCONTO -1.80", receipt);
            Assert.Contains("ITEM CANCELADO -20.00", receipt);
            Assert.Contains("TOTAL R$ 50.00", receipt);
            Assert.Contains("DINHEIRO 60.00", receipt);
            Assert.Contains("TROCO R$ 10.00", receipt);
            Assert.Contains("Vendedor: Vera Vendedora", receipt);
            Assert.Contains("Operador: Bruno Caixa", receipt);

            var cancellation = Print(printer => PrinterCO.PrintCancellation(id, printer));
            Assert.Contains("CANCELAMENTO", cancellation);
            // The cancellation slip shows 51.80, which is the item value before the discount.
            Assert.Contains("VALOR R$: 51.80", cancellation);
        }

        [Fact]
        public void SummariesAndSupplySlipArePrinted()
        {
            SaleTests.RecordSale();
            var supply = OperationCO.Insert(null, OperationCO.EOperation.Supply, 2);
            var database = new DbSqlServerBO();
            OperationPaymentCO.Insert(database, supply, OperationPaymentCO.EPayment.Money, 100m, 0);
            database.Commit();
            var discounted = OperationCO.Insert(null, OperationCO.EOperation.Sale, 2); // a sale's discount, paid by two other means than cash
            OperationDetailCO.Insert(discounted, 100, 1, 25.90m, 25.90m);
            // A 5.00 sale discount leaves 25.90 - 5 = 20.90, which is paid as 10 by debit card
            // plus 10.90 by PIX.
            OperationCO.Update(database, discounted, null, null, 5m);
            OperationPaymentCO.Insert(database, discounted, OperationPaymentCO.EPayment.DebitCard, 10m, 0);
            OperationPaymentCO.Insert(database, discounted, OperationPaymentCO.EPayment.PIX, 10.90m, 0);
            database.Commit();

            var slip = Print(printer => PrinterCO.PrintOperation(supply, printer));
            Assert.Contains("SUPRIMENTO", slip);
            Assert.Contains("VALOR R$: 100.00", slip);

            var resume = Print(printer => PrinterCO.PrintResume(-1, DateTime.Today, DateTime.Today, printer));
            Assert.Contains("OPERADOR: (Todos os Operadores)", resume);
            // Sales add up to 50 + 20.90 = 70.90. Only the 5.00 sale discount counts as discount
            // in sales, not the 1.80 item discount. Only the sale with a seller gives a seller
            // line.
            Assert.Contains("VENDAS: 70.90", resume);
            Assert.Contains("DESCONTO EM VENDAS: 5.00", resume);
            Assert.Contains("SUPRIMENTO: 100.00", resume);
            Assert.Contains("ITENS CANCELADOS: 20.00", resume);
            Assert.Contains("Vera Vendedora: 50.00", resume);
            // Cash in the drawer is the 50 cash sale plus the 100 supply. The debit card and PIX
            // payments are left out.
            Assert.Contains("DINHEIRO EM CAIXA: 150.00", resume);

            var products = Print(printer => PrinterCO.PrintProductResume(DateTime.Today, DateTime.Today, printer));
            Assert.Contains("RELATORIO DE PRODUTOS", products);
            Assert.Contains("100 - ARROZ 5KG", products);

            // A range from nine to eight days back has no operations, so it is refused with an
            // ExceptionCO.
            var error = Assert.Throws<ExceptionCO>(() => PrinterCO.PrintResume(-1, DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-8), "PDF"));
            Assert.Equal("Não há dados para os parâmetros selecionados.", error.Message);
        }

        [Fact]
        public void UnknownPrinterIsRefused()
        {
            var id = SaleTests.RecordSale();
            // Assert.Throws matches the exact type, so the refusal has to be a plain Exception and
            // not an ExceptionCO.
            var error = Assert.Throws<Exception>(() => PrinterCO.PrintReceipt(id, "NoSuchPrinter"));
            Assert.Equal("Impressora não identificada.", error.Message);
        }

        private static string SendEmail()
        {
            // Points mail at a local server on port 2525 without SSL.
            ConfigurationCO.SetMailInfo("127.0.0.1", 2525, false, "pdv@example.com", "starter");
            var before = Directory.GetFiles(MailFolder).ToList();
            EmailCO.SendEmail(-1, DateTime.Today, DateTime.Today, "gerente@example.com").Wait();
            // Single fails unless exactly one new message is there once the send task has
            // completed.
            var file = Directory.GetFiles(MailFolder).Except(before).Single();
            // ISO-8859-1 maps each byte to one character, so the escapes below can be decoded byte
            // by byte.
            var message = File.ReadAllText(file, System.Text.Encoding.GetEncoding("ISO-8859-1"));
            // Quoted-printable soft line breaks (= at a line end) are removed first so that split
            // escapes join up. Then each =XX becomes the character with that hex code, so =3D
            // becomes =.
            var quoted = Regex.Replace(message, "=\r?\n", "");
            return Regex.Replace(quoted, "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
        }

        [Fact]
        public void SummaryIsEmailedWithSellerLinesOnlyWhenASaleHasASeller()
        {
            var id = OperationCO.Insert(null, OperationCO.EOperation.Sale, 2);
            OperationDetailCO.Insert(id, 100, 1, 25.90m, 25.90m);
            var database = new DbSqlServerBO();
            OperationCO.Update(database, id, null, null, 2.50m);
            // 25.90 less the 2.50 sale discount is 23.40, paid in full by PIX.
            OperationPaymentCO.Insert(database, id, OperationPaymentCO.EPayment.PIX, 23.40m, 0);
            database.Commit();

            var mail = SendEmail();
            Assert.Contains("To: gerente@example.com", mail);
            Assert.Contains("Resumo", mail);
            Assert.Contains("(Todos os Operadores)", mail);
            Assert.Contains("<td>PIX</td><td>R$23.40</td>", mail);
            Assert.Contains("<td>Desconto em vendas</td><td>R$2.50</td>", mail);
            // When no sale carries a seller, the seller block is hidden with display:none. After a
            // sale with a seller, its line appears and the hiding style is gone.
            Assert.Contains("display:none;", mail);

            SaleTests.RecordSale();
            mail = SendEmail();
            Assert.Contains("<td>Vera Vendedora</td><td>R$50.00</td>", mail);
            Assert.DoesNotContain("display:none;", mail);
        }

        [Fact]
        public void SaleIsExportedToUniplusFiles()
        {
            ConfigurationCO.SetManagerInfo("Uniplus", "127.0.0.1", 5432, "starter", "starter");
            ConfigurationCO.SetExportInfo(true, _folder);
            // A leftover file from another sale, which the export is expected to delete.
            File.WriteAllText(Path.Combine(_folder, "DV-A999.txt"), "old");
            var id = SaleTests.RecordSale();

            // The export name is the sale id prefixed with A. It is reused in both the DV and RC
            // file names.
            Assert.Equal("A" + id, ExportCO.ExportOperation(id));
            var lines = File.ReadAllLines(Path.Combine(_folder, $"DV-A{id}.txt"));
            Assert.StartsWith($"DV;;1;1;;{DateTime.Today:yyyyMMdd};;;;0.00;A{id};", lines[0]);
            Assert.Equal("ID;100;2.000;25.900;1.80;;;;;0;1;UN;", lines[1]);
            // There are only two lines, the header and the rice item, because the cancelled item
            // gets no ID line.
            Assert.Equal(2, lines.Length);
            Assert.False(File.Exists(Path.Combine(_folder, "DV-A999.txt")));

            ExportCO.ExportFinancial(id, "20", 50m);
            // The financial export writes its own RC file for the same sale.
            Assert.StartsWith($"RC;R;8;STR-A{id};1;1;", File.ReadAllText(Path.Combine(_folder, $"RC-A{id}.txt")));
        }

        [Fact]
        public void ExportIsRefusedWhenDisabledOrTheFolderIsMissing()
        {
            var id = SaleTests.RecordSale();
            ConfigurationCO.SetExportInfo(false, _folder);
            // A disabled export and an enabled export to a missing folder are each refused with
            // their own message.
            Assert.Equal("Exportação desabilitada ou não configurada.", Assert.Throws<ExceptionCO>(() => ExportCO.ExportOperation(id)).Message);
            ConfigurationCO.SetExportInfo(true, Path.Combine(_folder, "missing"));
            Assert.Equal("Diretório de exportação não está acessível.", Assert.Throws<ExceptionCO>(() => ExportCO.ExportOperation(id)).Message);
        }

        [Fact]
        public void ProductSummaryIsExportedAsCsv()
        {
            SaleTests.RecordSale();
            var name = ExcelCO.ExportProductsResume(DateTime.Today, DateTime.Today, _folder);

            var lines = File.ReadAllLines(Path.Combine(_folder, name));
            // A leading BOM is trimmed if one is still there, so the header compares the same
            // either way.
            Assert.Equal("Código;Descrição;Unidade medida;Quantidade;Preço médio;Total;", lines[0].TrimStart('\uFEFF'));
            Assert.StartsWith("100;Arroz 5kg;UN;2;25.9", lines[1]);
            // An empty date range raises an ExceptionCO.
            Assert.Throws<ExceptionCO>(() => ExcelCO.ExportProductsResume(DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-8), _folder));
        }
    }
}
