/*
 * Builds and checks a local licence string. The machine code is a short hash of this machine's
 * name, processor and first network MAC. The licence is Base64 of machineCode|hash|signature.
 * Validate splits it back, requires the machine code to equal the current one and recomputes the
 * signature.
 */
using System;
using Starter.Shared.Helpers;
using Starter.Shared.Internal;

namespace Starter.Shared.License
{
    /// <summary>
    /// Licença local do terminal: gerada a partir do hash enviado pelo servidor de licenças
    /// e válida somente na máquina em que foi gerada.
    /// </summary>
    public static class AppLicense
    {
        public static string GetMachineCode()
        {
            var identity = OsConfiguration.LocalMachineName() + OsConfiguration.ProcessorName() + OsConfiguration.MacAddress(false, false);
            // Only the first 16 characters of the SHA-1 text are kept and uppercased, so the same
            // machine always gives the same code in the same case.
            return HashHelper.Sha1Encrypt(identity).Substring(0, 16).ToUpper();
        }

        public static string GetLocalLicense(string hash, string machineCode)
        {
            return HashHelper.Base64Encode($"{machineCode}|{hash}|{Sign(hash, machineCode)}");
        }

        public static bool Validate(string license, out string message)
        {
            message = "Licença inválida.";
            if (string.IsNullOrEmpty(license)) { message = "Licença não encontrada."; return false; }
            try
            {
                var parts = HashHelper.Base64Decode(license).Split('|');
                if (parts.Length != 3 || string.IsNullOrEmpty(parts[1])) return false;
                if (parts[0] != GetMachineCode()) { message = "Licença de outra máquina."; return false; }
                // A changed hash or machine code fails here, because Sign depends on both of them.
                if (parts[2] != Sign(parts[1], parts[0])) return false;
            }
            catch (FormatException) { return false; }
            message = string.Empty;
            return true;
        }

        private static string Sign(string hash, string machineCode)
        {
            return HashHelper.Sha1Encrypt($"{hash}:{machineCode}:Starter");
        }
    }
}
