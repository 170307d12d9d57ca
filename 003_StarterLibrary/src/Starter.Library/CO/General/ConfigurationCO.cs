/*
 * Stores and reads local settings in an INI file named Internal.ini in the application base
 * directory. Every setter and getter goes through WriteLocal or ReadLocal, which rebuild that path
 * on each call and hand the work to IniFile. Each area has its own section: General, Printer,
 * Balance, Sale, TagBalance, Remove, Manager, Mail and Export. Flags are written as "1" or "0" and
 * read back as true only for exactly "1". The Validate methods read the same keys and return false
 * at the first missing or non-numeric required value. The database and mail passwords are encoded
 * on write and decoded on read by matching helper pairs.
 */
using Starter.Library.BO.General;
using Starter.Library.CO.Synchronize;
using Starter.Shared.Helpers;
using Starter.Shared.Internal;
using System;
using System.IO;
using static Starter.Library.BO.General.ConfigurationBO;

namespace Starter.Library.CO.General
{
    /// <summary>
    /// Classe de controle de configurações locais
    /// </summary>
    public static class ConfigurationCO
    {
        /// <summary>
        /// Only a file name; it is joined to AppDomain.CurrentDomain.BaseDirectory on every access,
        /// so the current working directory plays no part.
        /// </summary>
        private const string FileName = "Internal.ini";
        /// <summary>
        /// Written for false flags. Readers test only against NumberOne, so any stored text other
        /// than "1", including a missing key, reads as false.
        /// </summary>
        private const string NumberZero = "0";
        private const string NumberOne = "1";

        #region IniFile

        /// <summary>
        /// Resolves the INI path on each call and passes the section and key to IniFile.ReadKey.
        /// Callers here treat a null and an empty result alike, through IsNullOrEmpty or a failed
        /// comparison with "1".
        /// </summary>
        public static string ReadLocal(string group, string key)
        {
            // Informa o caminho do arquivo de configuração que deve ser manipulado
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            return IniFile.ReadKey(fileName, group, key);
        }

        /// <summary>
        /// Writes a single key per call. The multi-key setters call this once per key, so a failure
        /// partway leaves the keys written before it in place.
        /// </summary>
        public static void WriteLocal(string group, string key, string value)
        {
            // Informa o caminho do arquivo de configuração que deve ser manipulado
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            IniFile.WriteKey(fileName, group, key, value);
        }

        #endregion

        #region Validações

        /// <summary>
        /// Valida se arquivo de configurações existe
        /// </summary>
        public static bool ConfigFileExists()
        {
            // Any exception while building the path yields false, the same result as a missing
            // file.
            try
            {
                string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                return File.Exists(fileName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Valida valores de configurações obrigatórias
        /// </summary>
        /// <returns></returns>
        public static bool Validate()
        {
            // Database não configurado
            if (string.IsNullOrEmpty(ReadLocal("Manager", "DbSystem"))) return false;

            // Valida se o terminal está configurado
            string terminal = ReadLocal("General", "Terminal");
            // int.TryParse accepts text such as "3" and rejects "A1". Blank text is already
            // rejected by IsNullOrEmpty, and the method returns false at the first failing check.
            if (string.IsNullOrEmpty(terminal) || !int.TryParse(terminal, out _)) return false;

            // Valida se o empresa está configurado
            string company = ReadLocal("General", "Company");
            if (string.IsNullOrEmpty(company) || !int.TryParse(company, out _)) return false;

            // Valida se o identificador é válido
            var balanceTag = GetTagInfo();
            // For the tag values only presence is checked; they are not parsed as numbers here.
            if (string.IsNullOrEmpty(balanceTag.DigitIdentifier) || string.IsNullOrEmpty(balanceTag.CodeSize)) return false;

            return true;
        }

        /// <summary>
        /// Valida as configurações do banco de dados
        /// </summary>
        public static bool ValidateManager()
        {
            // The same DbSystem check as in Validate, repeated so that this method can be called
            // on its own.
            if (string.IsNullOrEmpty(ReadLocal("Manager", "DbSystem")))
            {
                return false;
            }

            // Reads all Manager keys at once. Port is kept as text, so it is parsed below only to
            // confirm that it is an integer.
            var manager = GetManagerInfo();
            if (string.IsNullOrEmpty(manager.Host))
            {
                return false;
            }

            if (string.IsNullOrEmpty(manager.Port) || !int.TryParse(manager.Port, out _))
            {
                return false;
            }

            // The user and the password must both be non-empty, and the password tested is the
            // already decoded value.
            if (string.IsNullOrEmpty(manager.User) || string.IsNullOrEmpty(manager.Password))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Valida as configurações para envio de e-mail
        /// </summary>
        /// <returns></returns>
        public static bool ValidateMail()
        {
            // Unlike ValidateManager there is no system check. The password tested is the one
            // returned by GetMailInfo after decryption.
            var mail = GetMailInfo();
            if (string.IsNullOrEmpty(mail.Host))
            {
                return false;
            }

            if (string.IsNullOrEmpty(mail.Port) || !int.TryParse(mail.Port, out _))
            {
                return false;
            }

            if (string.IsNullOrEmpty(mail.User) || string.IsNullOrEmpty(mail.Password))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Configurações

        /// <summary>
        /// Configurações do terminal (identificador)
        /// </summary>
        public static void SetTerminal(string id) => WriteLocal("General", "Terminal", id);

        /// <summary>
        /// Configurações do empresa (identificador)
        /// </summary>
        public static void SetCompany(string id) => WriteLocal("General", "Company", id);

        /// <summary>
        /// Configurações do impressor
        /// </summary>
        public static void SetPrinterInfo(bool active, string printer)
        {
            // The flag and the printer name are two separate writes; GetPrinterInfo reads them
            // back the same way.
            WriteLocal("Printer", "UsePrinter", active ? NumberOne : NumberZero);
            WriteLocal("Printer", "PrinterName", printer);
        }

        /// <summary>
        /// Configurações da balança
        /// </summary>
        public static void SetBalanceInfo(bool active, string model, string port, string bps, string dataBits, string parity, string stopBits)
        {
            // The serial settings are stored as given, without checks, and GetBalanceInfo returns
            // them as strings.
            WriteLocal("Balance", "UseBalance", active ? NumberOne : NumberZero);
            WriteLocal("Balance", "BalanceModel", model);
            WriteLocal("Balance", "BalancePort", port);
            WriteLocal("Balance", "BalanceBps", bps);
            WriteLocal("Balance", "BalanceDataBits", dataBits);
            WriteLocal("Balance", "BalanceParity", parity);
            WriteLocal("Balance", "BalanceStopBits", stopBits);
        }

        /// <summary>
        /// Configurações de vendas
        /// </summary>
        public static void SetSaleInfo(bool requireSeller, bool useWeight, bool sellInactive, bool optionalPrint)
        {
            // The SellInactive key is read back into the SellInactiveProduct property by
            // GetSaleInfo.
            WriteLocal("Sale", "RequireSeller", requireSeller ? NumberOne : NumberZero);
            WriteLocal("Sale", "SaleByWeight", useWeight ? NumberOne : NumberZero);
            WriteLocal("Sale", "SellInactive", sellInactive ? NumberOne : NumberZero);
            WriteLocal("Sale", "OptionalPrint", optionalPrint ? NumberOne : NumberZero);
        }

        /// <summary>
        /// Configurações do identificador de código de barras
        /// </summary>
        public static void SetTagInfo(bool sellByWeight, string digitIdentifier, string codeSize)
        {
            // This SellByWeight key lives in the TagBalance section and is separate from the Sale
            // section's SaleByWeight key.
            WriteLocal("TagBalance", "SellByWeight", sellByWeight ? NumberOne : NumberZero);
            WriteLocal("TagBalance", "DigitIdentifier", digitIdentifier);
            WriteLocal("TagBalance", "CodeSize", codeSize);
        }

        /// <summary>
        /// Configurações de exclusão de vendas encerradas
        /// </summary>
        public static void SetDeleteInfo(bool active, int index)
        {
            WriteLocal("Remove", "AutoRemove", active ? NumberOne : NumberZero);
            // The index is stored as its decimal text and read back by GetDeleteInfo into
            // IgnoreIndex.
            WriteLocal("Remove", "RemoveIndex", index.ToString());
        }

        /// <summary>
        /// Configurações de acesso ao banco de dados
        /// </summary>
        public static void SetManagerInfo(string system, string server, int port, string user, string password)
        {
            // The password is stored Base64-encoded and GetManagerInfo decodes it; an empty
            // password is written as empty without encoding. The port is written as text, for
            // example 8080 becomes "8080".
            string passwd = string.IsNullOrEmpty(password) ? string.Empty : HashHelper.Base64Encode(password);
            WriteLocal("Manager", "DbSystem", system);
            WriteLocal("Manager", "DbHost", server);
            WriteLocal("Manager", "DbPort", port.ToString());
            WriteLocal("Manager", "DbUser", user);
            WriteLocal("Manager", "DbPassword", passwd);
        }

        /// <summary>
        /// Configurações de envio de e-mail
        /// </summary>
        public static void SetMailInfo(string host, int port, bool useSsl, string user, string password)
        {
            // The password is AES-encrypted with a key string that must match the one used in
            // GetMailInfo, or stored values cannot be decrypted. An empty password is stored as
            // empty.
            string passwd = string.IsNullOrEmpty(password) ? string.Empty : EncryptHelper.AESEncrypt(password, "<MAIL_ENCRYPTION_KEY>");
            WriteLocal("Mail", "MailHost", host);
            WriteLocal("Mail", "MailPort", port.ToString());
            WriteLocal("Mail", "MailSsl", useSsl ? NumberOne : NumberZero);
            WriteLocal("Mail", "MailUser", user);
            WriteLocal("Mail", "MailPassword", passwd);
        }

        /// <summary>
        /// Configurações para exportação de arquivos
        /// </summary>
        public static void SetExportInfo(bool active, string location)
        {
            WriteLocal("Export", "ExportActive", active ? NumberOne : NumberZero);
            WriteLocal("Export", "ExportLocation", location);
        }

        /// <summary>
        /// Valor para terminal (id)
        /// </summary>
        /// <returns></returns>
        public static string GetTerminal() => ReadLocal("General", "Terminal");

        /// <summary>
        /// Valor para empresa (id)
        /// </summary>
        /// <returns></returns>
        public static string GetCompany() => ReadLocal("General", "Company");

        /// <summary>
        /// Valor para printer configurado
        /// </summary>
        /// <returns></returns>
        public static Printer GetPrinterInfo()
        {
            // Active is true only when the stored text is exactly "1".
            return new Printer
            {
                Active = ReadLocal("Printer", "UsePrinter") == NumberOne,
                Name = ReadLocal("Printer", "PrinterName")
            };
        }

        /// <summary>
        /// Configurações da balança
        /// </summary>
        /// <returns></returns>
        public static Balance GetBalanceInfo()
        {
            return new Balance
            {
                Active = ReadLocal("Balance", "UseBalance") == NumberOne,
                Model = ReadLocal("Balance", "BalanceModel"),
                Port = ReadLocal("Balance", "BalancePort"),
                Bps = ReadLocal("Balance", "BalanceBps"),
                DataBits = ReadLocal("Balance", "BalanceDataBits"),
                Parity = ReadLocal("Balance", "BalanceParity"),
                StopBits = ReadLocal("Balance", "BalanceStopBits"),
            };
        }

        /// <summary>
        /// Valores de configurações de vendas
        /// </summary>
        /// <returns></returns>
        public static Sale GetSaleInfo()
        {
            return new Sale
            {
                RequireSeller = ReadLocal("Sale", "RequireSeller") == NumberOne,
                SaleByWeight = ReadLocal("Sale", "SaleByWeight") == NumberOne,
                SellInactiveProduct = ReadLocal("Sale", "SellInactive") == NumberOne,
                OptionalPrint = ReadLocal("Sale", "OptionalPrint") == NumberOne
            };
        }

        /// <summary>
        /// Configurações do identificador de código de barras
        /// </summary>
        public static BalanceTag GetTagInfo()
        {
            // Validate requires the DigitIdentifier and CodeSize read here to be non-empty.
            return new BalanceTag
            {
                SellByWeight = ReadLocal("TagBalance", "SellByWeight") == NumberOne,
                DigitIdentifier = ReadLocal("TagBalance", "DigitIdentifier"),
                CodeSize = ReadLocal("TagBalance", "CodeSize")
            };
        }

        /// <summary>
        /// Informações sobre exclusão de vendas antigas
        /// </summary>
        /// <returns></returns>
        public static SaleRemove GetDeleteInfo()
        {
            // A missing or non-numeric RemoveIndex fails TryParse and leaves removeIndex at 0, so
            // IgnoreIndex becomes 0.
            int.TryParse(ReadLocal("Remove", "RemoveIndex"), out int removeIndex);
            return new SaleRemove
            {
                Active = ReadLocal("Remove", "AutoRemove") == NumberOne,
                IgnoreIndex = removeIndex
            };
        }

        /// <summary>
        /// Configurações de acesso ao banco de dados
        /// </summary>
        /// <returns></returns>
        public static Manager GetManagerInfo()
        {
            // Every switch branch assigns name, so it is definitely set before the object is
            // built.
            SyncCO.ESystem name;
            string database = string.Empty;
            string dbSystem = ReadLocal("Manager", "DbSystem");
            string password = ReadLocal("Manager", "DbPassword");
            string dbName = ReadLocal("Manager", "DbName");
            // In the first case the database name falls back to a fixed default when DbName is
            // blank. The second case and any other value leave Database empty, and an unrecognized
            // or blank DbSystem maps to the same enum member as the first case.
            switch (dbSystem)
            {
                case "Moderniza":
                    name = SyncCO.ESystem.Moderniza;
                    database = string.IsNullOrEmpty(dbName) ? "Lojamix" : dbName;
                    break;
                case "Uniplus":
                    name = SyncCO.ESystem.Uniplus;
                    break;
                default:
                    name = SyncCO.ESystem.Moderniza;
                    break;
            }
            // Port stays a string for callers to parse. The password is decoded only when
            // something was stored.
            return new Manager
            {
                Name = name,
                Host = ReadLocal("Manager", "DbHost"),
                Port = ReadLocal("Manager", "DbPort"),
                User = ReadLocal("Manager", "DbUser"),
                Password = string.IsNullOrEmpty(password) ? string.Empty : HashHelper.Base64Decode(password),
                Database = database
            };
        }

        /// <summary>
        /// Valores de configuração de e-mail
        /// </summary>
        /// <returns></returns>
        public static Mailer GetMailInfo()
        {
            // Decryption runs only when a password is stored, and it uses the same key string as
            // SetMailInfo.
            string password = ReadLocal("Mail", "MailPassword");
            return new Mailer
            {
                Host = ReadLocal("Mail", "MailHost"),
                Port = ReadLocal("Mail", "MailPort"),
                UseSsl = ReadLocal("Mail", "MailSsl") == NumberOne,
                User = ReadLocal("Mail", "MailUser"),
                Password = string.IsNullOrEmpty(password) ? string.Empty : EncryptHelper.AESDecrypt(password, "<MAIL_ENCRYPTION_KEY>")
            };
        }

        /// <summary>
        /// Configurações para exportação de arquivos
        /// </summary>
        /// <returns></returns>
        public static Export GetExportInfo()
        {
            // ExportLocation is returned exactly as stored; nothing here checks that the folder
            // exists.
            return new Export
            {
                Active = ReadLocal("Export", "ExportActive") == NumberOne,
                Location = ReadLocal("Export", "ExportLocation")
            };
        }

        #endregion
    }
}
