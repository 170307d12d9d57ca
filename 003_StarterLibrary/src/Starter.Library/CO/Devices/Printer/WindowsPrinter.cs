/*
 * Prints a list of text lines, each with alignment, bold or regular font, bottom spacing and a
 * continuation flag. Output goes to a named printer, or to a maximized preview when no name is
 * set. PrintList stores the lines and runs a PrintDocument whose PrintPage handler,
 * CreateDocument, draws from a cursor (_currentLine, _currentHeight) until the page is full, then
 * asks for another page. Dispose releases the drawing objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace Starter.Library.CO.Devices.Printer
{
    internal sealed class WindowsPrinter : IDisposable
    {
        private readonly string _printerName;
        private readonly StringFormat _format;
        private readonly SolidBrush _brush;
        private readonly Font _fontRegular;
        private readonly Font _fontBold;

        /// <summary>
        /// These cursor fields carry state between successive PrintPage calls of one run.
        /// </summary>
        private List<PrintParameters> _lines;
        private float _currentHeight;
        private int _currentLine;

        public WindowsPrinter(string printerName)
        {
            _printerName = printerName;
            _format = new StringFormat();
            _brush = new SolidBrush(Color.Black);
            _fontRegular = new Font("Verdana", 7);
            _fontBold = new Font("Verdana", 7, FontStyle.Bold);
        }

        public void PrintList(List<PrintParameters> parameters)
        {
            _lines = parameters;
            using (PrintDocument doc = new PrintDocument())
            {
                doc.PrintController = new StandardPrintController();
                // Margins are zeroed on both the document and the printer defaults, so
                // MarginBounds covers the whole page.
                doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                doc.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // BeginPrint fires at the start of each print or preview run, so every run
                // restarts from the first line at the top.
                doc.BeginPrint += (sender, e) => { _currentLine = 0; _currentHeight = 0; };
                doc.PrintPage += CreateDocument;
                // The second check covers the first, so a null, empty or whitespace-only name goes
                // to the preview branch.
                if (!string.IsNullOrEmpty(_printerName) && !string.IsNullOrWhiteSpace(_printerName))
                {
                    // Mono falha (NullReferenceException) ao selecionar uma impressora que o CUPS não conhece
                    if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(_printerName)) { throw new System.Exception("Impressora não identificada."); }
                    // An installed name that the printer settings still report as not valid is
                    // rejected below.
                    doc.PrinterSettings.PrinterName = _printerName;
                    if (!doc.PrinterSettings.IsValid) { throw new System.Exception("Impressora não identificada."); }
                    // Print blocks until done and calls CreateDocument once per page.
                    doc.Print();
                }
                else
                {
                    // Preview at 130% zoom; the dialog renders its pages through the same
                    // PrintPage handler.
                    using (PrintPreviewDialog previewDialog = new PrintPreviewDialog { PrintPreviewControl = { Zoom = 1.3 }, Document = doc, WindowState = FormWindowState.Maximized })
                    {
                        previewDialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Draws lines from _currentLine onward while each one fits. When a line does not fit, the
        /// height resets, HasMorePages is set and the method returns, so that same line opens the
        /// next page.
        /// </summary>
        private void CreateDocument(object sender, PrintPageEventArgs e)
        {
            while (_currentLine < _lines.Count)
            {
                PrintParameters line = _lines[_currentLine];
                Font font = line.Font == FontStyle.Bold ? _fontBold : _fontRegular;
                // A line fits while _currentHeight is below the page height minus the font height.
                // Example: with a height of 1100 and a 12-pixel font, a line is drawn only while
                // _currentHeight is below 1088.
                if (_currentHeight < e.MarginBounds.Height - font.Height)
                {
                    _format.Alignment = line.Alignment;
                    // Empty or null text is replaced by a row of '=' characters and drawn at a
                    // point. The new text is written back into the caller's PrintParameters, so a
                    // later run sees the separator text.
                    if (string.IsNullOrEmpty(line.Text))
                    {
                        line.Text = "===================================";
                        e.Graphics.DrawString(line.Text, font, _brush, 5, _currentHeight, _format);
                    }
                    else
                    {
                        // The text wraps at a width of 280 and is aligned within it.
                        e.Graphics.DrawString(line.Text, font, _brush, new RectangleF(5, _currentHeight, 280, 0), _format);
                    }

                    // A line with HasContinuation does not advance the height, so the next line is
                    // drawn at the same y. For example, a left-aligned and a right-aligned text
                    // can share one row.
                    if (line.HasContinuation == false) { _currentHeight += e.Graphics.MeasureString(line.Text, font).Height + line.BottomSpace; }
                    _currentLine++;
                }
                else
                {
                    // Resetting the height here lets the next page start at the top.
                    _currentHeight = 0;
                    e.HasMorePages = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the list passed to PrintList, which is the caller's own object, then disposes the
        /// format, brush and fonts, so the instance cannot print again.
        /// </summary>
        public void Dispose()
        {
            _lines?.Clear();
            _format?.Dispose();
            _brush?.Dispose();
            _fontRegular?.Dispose();
            _fontBold?.Dispose();
        }
    }
}
