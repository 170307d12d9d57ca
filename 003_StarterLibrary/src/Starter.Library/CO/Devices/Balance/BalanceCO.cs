/*
 * Reads a weight from a serial scale. GetWeight picks the reader by the configured model and opens
 * a SerialPort whose DataReceived handler appends each received chunk to the static BalanceBuffer
 * under BufferLock. Each reader clears the buffer, sends one control character, waits 500 ms,
 * parses the buffered text, divides by 1000, then closes and disposes the port. Failures return
 * false with weight 0. All readings share the one static buffer, so they must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using Starter.Library.BO.General;
using Starter.Library.CO.General;
using Starter.Library.CO.Lib;

namespace Starter.Library.CO.Devices.Balance
{
    public static class BalanceCO
    {
        /// <summary>
        /// Shared by every port and reader. Readers replace it with a new list before each reading,
        /// and the handler creates it if it is still null.
        /// </summary>
        public static List<string> BalanceBuffer { set; get; }
        /// <summary>
        /// Guards reader enumeration against concurrent Add calls from DataReceived, which
        /// SerialPort raises on a secondary thread.
        /// </summary>
        internal static readonly object BufferLock = new object();
        /// <summary>
        /// Reads the scale settings through ConfigurationCO.GetBalanceInfo and delegates to the
        /// overload below.
        /// </summary>
        public static bool GetWeight(out decimal weight) { return GetWeight(ConfigurationCO.GetBalanceInfo(), out weight); }
        public static bool GetWeight(ConfigurationBO.Balance balanceData, out decimal weight)
        {
            try
            {
                // A null or empty model throws, and the catch below turns that into false with
                // weight 0.
                if (string.IsNullOrEmpty(balanceData.Model)) { throw new ExceptionCO("Modelo de balança não implementado."); }
                // A bad port name or unparsable serial setting also throws here and ends in the
                // catch.
                SerialPort serialPort = CreateSerialPort(balanceData);

                // Model names must match exactly, including case. Each reader takes ownership of
                // the port and disposes it.
                if (balanceData.Model == "Filizola") { return FilizolaBalance.GetWeight(serialPort, out weight); }
                if (balanceData.Model == "Toledo") { return ToledoBalance.GetWeight(serialPort, out weight); }
                if (balanceData.Model == "Urano") { return UranoBalance.GetWeight(serialPort, out weight); }
                // An unknown model gets no reader, so the port is disposed here instead.
                serialPort.Dispose();
                weight = 0;
                return false;
            }
            catch { weight = 0; return false; }
        }

        private static SerialPort CreateSerialPort(ConfigurationBO.Balance balanceData)
        {
            string port = balanceData.Port;
            // int.Parse and Enum.Parse throw on empty or malformed text. Enum.Parse is
            // case-sensitive and accepts member names such as "None" or "One", or their numeric
            // text.
            int bps = int.Parse(balanceData.Bps);
            int dataBits = int.Parse(balanceData.DataBits);
            Parity parity = (Parity)Enum.Parse(typeof(Parity), balanceData.Parity);
            StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), balanceData.StopBits);
            SerialPort serialPort = new SerialPort(port, bps, parity, dataBits, stopBits) { ReadTimeout = 500 };
            // Open throws if the port cannot be opened, and that exception reaches GetWeight's
            // catch.
            if (!serialPort.IsOpen) { serialPort.Close(); serialPort.Open(); }
            // From here on, every chunk this port receives is routed into BalanceBuffer.
            serialPort.DataReceived += SerialDataReceived;
            return serialPort;
        }
        /// <summary>
        /// ReadExisting takes whatever has arrived, decoded with the port's Encoding. The chunk is
        /// appended under BufferLock. Exceptions are swallowed, so a failed read just loses that
        /// chunk.
        /// </summary>
        private static void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string data = ((SerialPort)sender).ReadExisting();
                lock (BufferLock)
                {
                    // Creates the list if no reader has set it yet.
                    if (BalanceBuffer == null) { BalanceBuffer = new List<string>(); }
                    BalanceBuffer.Add(data);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Reads a Filizola scale: every ASCII digit from all received chunks is joined in arrival
    /// order, and other characters are ignored; the number is read as thousandths.
    /// </summary>
    internal static class FilizolaBalance
    {
        public static bool GetWeight(SerialPort serialPort, out decimal weight)
        {
            weight = 0m;
            try
            {
                // Starts from an empty buffer so replies from earlier readings are not mixed in.
                BalanceCO.BalanceBuffer = new List<string>();
                serialPort.Encoding = Encoding.UTF8;
                // Sends the character with code 5, followed by the port's NewLine ("\n" unless
                // changed).
                serialPort.WriteLine(Convert.ToString((char)05));
                // Only data received within this 500 ms wait is parsed.
                System.Threading.Thread.Sleep(500);
                StringBuilder digits = new StringBuilder();
                lock (BalanceCO.BufferLock)
                {
                    foreach (string buffer in BalanceCO.BalanceBuffer)
                    {
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            char character = buffer[i];
                            // Every digit in every chunk is kept. For example, chunks "00" and
                            // "1250" give "001250", which parses as 1250.
                            if (character >= '0' && character <= '9') { digits.Append(character.ToString()); }
                        }
                    }
                }
                // No digits gives an empty string, which TryParse rejects, so the method returns
                // false with weight 0.
                if (!decimal.TryParse(digits.ToString(), out weight)) { return false; }
                // Example: 1250 becomes 1.250.
                weight = weight / 1000m;
                // The buffer is cleared again only on success; after a failure, the old chunks
                // stay until the next reading resets them.
                BalanceCO.BalanceBuffer = new List<string>();
                return true;
            }
            catch { return false; }
            finally { if (serialPort != null) { if (serialPort.IsOpen) { serialPort.Close(); } serialPort.Dispose(); } }
        }
    }

    /// <summary>
    /// Follows the same steps as FilizolaBalance: a code-5 request, a 500 ms wait, all digits
    /// joined, then division by 1000.
    /// </summary>
    internal static class ToledoBalance
    {
        public static bool GetWeight(SerialPort serialPort, out decimal weight)
        {
            weight = 0m;
            try
            {
                BalanceCO.BalanceBuffer = new List<string>();
                serialPort.Encoding = Encoding.UTF8;
                serialPort.WriteLine(Convert.ToString((char)05));
                System.Threading.Thread.Sleep(500);
                StringBuilder digits = new StringBuilder();
                lock (BalanceCO.BufferLock)
                {
                    foreach (string buffer in BalanceCO.BalanceBuffer)
                    {
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            char character = buffer[i];
                            if (character >= '0' && character <= '9') { digits.Append(character.ToString()); }
                        }
                    }
                }
                if (!decimal.TryParse(digits.ToString(), out weight)) { return false; }
                weight = weight / 1000m;
                BalanceCO.BalanceBuffer = new List<string>();
                return true;
            }
            catch { return false; }
            finally { if (serialPort != null) { if (serialPort.IsOpen) { serialPort.Close(); } serialPort.Dispose(); } }
        }
    }

    /// <summary>
    /// Reads an Urano scale by joining all chunks and taking the seven characters right after the
    /// first "PESO:" marker, read as thousandths.
    /// </summary>
    internal static class UranoBalance
    {
        public static bool GetWeight(SerialPort serialPort, out decimal weight)
        {
            weight = 0m;
            try
            {
                BalanceCO.BalanceBuffer = new List<string>();
                serialPort.Encoding = Encoding.UTF8;
                serialPort.WriteLine(Convert.ToString((char)05));
                System.Threading.Thread.Sleep(500);
                StringBuilder result = new StringBuilder();
                lock (BalanceCO.BufferLock) { foreach (string buffer in BalanceCO.BalanceBuffer) { result.Append(buffer); } }
                // String IndexOf here compares under the current culture.
                int indexOf = result.ToString().IndexOf("PESO:");
                bool parsed = false;
                if (indexOf >= 0)
                {
                    // Requires at least 13 characters from the marker's start. With the marker at
                    // index 10, Length must be at least 23, while the value spans indexes 15 to
                    // 21.
                    if (result.Length >= indexOf + 13)
                    {
                        // Example: "PESO:0001250" followed by at least one more character yields
                        // "0001250", which parses as 1250 and becomes 1.25. TryParse uses the
                        // current culture and allows surrounding spaces.
                        parsed = decimal.TryParse(result.ToString().Substring(indexOf + 5, 7), out weight);
                    }
                }
                // A missing marker, too little text or an unparsable value all return false with
                // weight 0.
                if (!parsed) { return false; }
                weight = weight / 1000m;
                BalanceCO.BalanceBuffer = new List<string>();
                return true;
            }
            catch { return false; }
            finally { if (serialPort != null) { if (serialPort.IsOpen) { serialPort.Close(); } serialPort.Dispose(); } }
        }
    }
}
