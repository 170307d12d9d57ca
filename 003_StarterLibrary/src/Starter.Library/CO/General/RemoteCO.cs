/*
 * Keeps the local license in step with a remote service at most once per calendar day, and reports
 * this terminal's details to the same service. UpdateLicense and SendTerminalInfo both read the
 * LastRemoteSync value from InternalCO and go on only when today's date is later than the stored
 * one. They then call GetRequest or PostRequest, which set process-wide ServicePointManager
 * options, add a date-derived Authorization token, and turn failures into logged default results.
 * The shared s_updated flag remembers whether the last terminal post succeeded, and it decides how
 * much detail the next post carries.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Starter.Library.BO.Remote;
using Starter.Library.CO.Lib;
using Starter.Shared.Helpers;
using Starter.Shared.Internal;
using Starter.Shared.License;
using System.IO;
using System.Text;

namespace Starter.Library.CO.General
{
    public static class RemoteCO
    {
        /// <summary>
        /// Starts false, so the first post in a process sends the full TerminalDTO. After a
        /// successful post, later posts send the smaller BaseTerminalDTO.
        /// </summary>
        private static bool s_updated;

        /// <summary>
        /// Returns false only when the GET yields null. It returns true when today's check was
        /// already done, when the license is renewed, and when it is cleared.
        /// </summary>
        public static bool UpdateLicense()
        {
            var lastRemoteSync = InternalCO.GetValue(InternalCO.EInternal.LastRemoteSync);
            var license        = InternalCO.GetValue(InternalCO.EInternal.License);
            // Defaults to true, so a missing sync date or a missing license forces a remote check.
            var daysCheck      = true;

            if (!string.IsNullOrEmpty(lastRemoteSync) && !string.IsNullOrEmpty(license))
            {
                var lastRemoteUpdate   = Convert.ToDateTime(lastRemoteSync);
                // Only dates are compared, so a sync at 23:59 followed by a call at 00:01 the next
                // day gives 11 > 10 and a new check. A second call on the same day skips the
                // check.
                daysCheck              = DateTime.Compare(DateTime.Now.Date, lastRemoteUpdate.Date) > 0;
            }

            if (!daysCheck)
                return true;

            var server   = HashHelper.Base64Decode(@"aHR0cHM6Ly9zdGFydGVyLmRldmNvcmUuY29tLmJyL2FwaS9zeW5j");
            var machine  = AppLicense.GetMachineCode();
            // The path is the decoded base, then the company document, then the machine code.
            // GetDocument runs here, outside GetRequest's try, so its ExceptionCO reaches the
            // caller.
            var result   = GetRequest<LicenseDTO>($@"{server}/{GetDocument()}/{machine}");

            if (result == null)
                return false;

            // Only the unlocked branch records a new sync date. Any nonzero Locked value leaves
            // the date unchanged.
            if (result.Locked == 0)
            {
                var newLicense = AppLicense.GetLocalLicense(result.Hash, machine);

                InternalCO.InsertOrUpdate(InternalCO.EInternal.License, newLicense);
                InternalCO.InsertOrUpdate(InternalCO.EInternal.LastRemoteSync, DateTime.Now.ToString());
            }
            else
            {
                // An empty license makes daysCheck true on the next call, so a locked terminal
                // asks the server again every time.
                InternalCO.InsertOrUpdate(InternalCO.EInternal.License, string.Empty);
            }

            return true;
        }

        /// <summary>
        /// With verifyLastSync false the post always goes out. With true it is limited to once per
        /// day using the key UpdateLicense writes, and this method never writes that key itself.
        /// Exceptions from configuration reads, GetDocument or date parsing are swallowed, and
        /// s_updated then keeps its old value.
        /// </summary>
        public static void SendTerminalInfo(string appVersion, bool verifyLastSync = false)
        {
            try
            {
                var allowSend = true;
                if (verifyLastSync)
                {
                    var lastRemoteSync = InternalCO.GetValue(InternalCO.EInternal.LastRemoteSync);
                    if (!string.IsNullOrEmpty(lastRemoteSync))
                    {
                        var lastRemoteUpdate   = Convert.ToDateTime(lastRemoteSync);
                        allowSend              = DateTime.Compare(DateTime.Now.Date, lastRemoteUpdate.Date) > 0;
                    }

                }

                if (allowSend)
                {
                    var server     = HashHelper.Base64Decode(@"aHR0cHM6Ly9zdGFydGVyLmRldmNvcmUuY29tLmJyL2FwaS9zeW5j");
                    // GetTerminalInfo reads s_updated before the line below reassigns it, so the
                    // payload shape reflects the previous send's result.
                    var terminal   = GetTerminalInfo(appVersion);

                    s_updated = PostRequest(server, terminal);
                }
            }
            catch
            {
                // NOT IMPORTANT, IGNORE ERRORS
            }
        }

        #region - NETWORK -

        /// <summary>
        /// On any exception the error is logged and default(T) is returned, which is null for
        /// LicenseDTO. That includes the WebException that GetResponse raises for an error HTTP
        /// status or for the 5000 ms timeout.
        /// </summary>
        private static T GetRequest<T>(string path)
        {
            try
            {
                SetNetworkProtocol();

                var request = WebRequest.Create(path);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("Authorization", GetRequestToken());
                request.Method = "GET";
                request.Timeout = 5000;

                using (var response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.Write(exception);
                return default(T);
            }
        }

        /// <summary>
        /// Returns true once the body is written and a response arrives. The response content is
        /// ignored.
        /// </summary>
        private static bool PostRequest(string path, object content)
        {
            try
            {
                SetNetworkProtocol();

                var request = WebRequest.Create(path);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("Authorization", GetRequestToken());
                request.ContentType = "application/json";
                request.Method = "POST";
                request.Timeout = 5000;

                var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
                // ContentLength must be the UTF-8 byte count and not the string length, because
                // multi-byte characters take more than one byte each.
                request.ContentLength = message.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(message, 0, message.Length);
                }

                using (var response = request.GetResponse())
                {
                    response.Close();
                }

                return true;
            }
            catch (Exception exception)
            {
                LogManager.Write(exception);
                return false;
            }
        }

        /// <summary>
        /// These ServicePointManager settings are static, so they affect every WebRequest the
        /// process makes afterwards, not just these two.
        /// </summary>
        private static void SetNetworkProtocol()
        {
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 |
                                                   SecurityProtocolType.Tls13;
        }


        #endregion

        #region - PRIVATE METHODS -

        /// <summary>
        /// Only the first company row is read. The method throws ExceptionCO when there is no row,
        /// or when Document is not exactly 14 characters long.
        /// </summary>
        private static string GetDocument()
        {
            var table = CompanyCO.GetSingle();
            if (table.Rows.Count < 1)
                throw new ExceptionCO("Não foi possível carregar os dados da empresa.");

            var document = table.Rows[0]["Document"].ToString();
            if (string.IsNullOrEmpty(document) || document.Length != 14)
                throw new ExceptionCO("CNPJ da empresa não está preenchido.");

            return document;
        }

        /// <summary>
        /// The token changes daily. For example, day 5, month 3 and two-digit year 20 give 5*3*20*3
        /// = 900, and the text "900" is passed to Sha1Encrypt.
        /// </summary>
        private static string GetRequestToken()
        {
            var currTime = DateTime.Now;
            var currYear = currTime.ToString("yy");

            return HashHelper.Sha1Encrypt((currTime.Day * currTime.Month * int.Parse(currYear) * 3).ToString());
        }

        /// <summary>
        /// Both DTOs share the first eight fields, and the balance model and printer name are null
        /// when that device is inactive. The full variant adds processor, machine name, OS version,
        /// memory, MAC address and SQL server version.
        /// </summary>
        private static ITerminal GetTerminalInfo(string appVersion)
        {
            var balanceConfig  = ConfigurationCO.GetBalanceInfo();
            var printerConfig  = ConfigurationCO.GetPrinterInfo();

            if (s_updated)
            {
                return new BaseTerminalDTO
                {
                    Code = AppLicense.GetMachineCode().ToString(),
                    Document = GetDocument(),
                    Version = appVersion,
                    TerminalNumber = ConfigurationCO.GetTerminal(),
                    BalanceModel = balanceConfig.Active ? balanceConfig.Model : null,
                    PrinterName = printerConfig.Active ? printerConfig.Name : null,
                    ExportOperations = ConfigurationCO.GetExportInfo().Active,
                    RemoveOperations = ConfigurationCO.GetDeleteInfo().Active
                };
            }
            else
            {
                return new TerminalDTO
                {
                    Code = AppLicense.GetMachineCode().ToString(),
                    Document = GetDocument(),
                    Version = appVersion,
                    TerminalNumber = ConfigurationCO.GetTerminal(),
                    BalanceModel = balanceConfig.Active ? balanceConfig.Model : null,
                    PrinterName = printerConfig.Active ? printerConfig.Name : null,
                    ExportOperations = ConfigurationCO.GetExportInfo().Active,
                    RemoveOperations = ConfigurationCO.GetDeleteInfo().Active,
                    Processor = OsConfiguration.ProcessorName(),
                    MachineName = OsConfiguration.LocalMachineName(),
                    OsVersion = OsConfiguration.OsVersion(),
                    MemorySize = OsConfiguration.PhysicalMemory(),
                    MacAddress = OsConfiguration.MacAddress(true, false),
                    SqlVersion = DatabaseCO.GetServerVersion()
                };
            }
        }

        #endregion
    }
}
