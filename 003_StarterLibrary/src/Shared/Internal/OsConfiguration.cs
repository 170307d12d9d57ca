using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Starter.Shared.Internal
{
    /// <summary>
    /// Informações do sistema operacional e da máquina do terminal
    /// </summary>
    public static class OsConfiguration
    {
        public static string ProcessorName()
        {
            var name = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            if (string.IsNullOrEmpty(name) && File.Exists("/proc/cpuinfo"))
                name = File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
            return name ?? string.Empty;
        }

        public static string LocalMachineName() => Environment.MachineName;

        public static string OsVersion() => Environment.OSVersion.VersionString;

        /// <summary>
        /// Memória física total (MemTotal de /proc/meminfo, onde o Mono roda)
        /// </summary>
        public static string PhysicalMemory()
        {
            if (!File.Exists("/proc/meminfo")) return string.Empty;
            return File.ReadAllLines("/proc/meminfo").Where(l => l.StartsWith("MemTotal:")).Select(l => l.Substring(9).Trim()).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Endereço MAC da primeira interface de rede (somente as ativas, com ou sem separador)
        /// </summary>
        public static string MacAddress(bool onlyActive, bool withSeparator)
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .FirstOrDefault(n => !onlyActive || n.OperationalStatus == OperationalStatus.Up);
            if (nic == null) return string.Empty;
            var bytes = nic.GetPhysicalAddress().GetAddressBytes();
            return string.Join(withSeparator ? ":" : string.Empty, bytes.Select(b => b.ToString("X2")));
        }
    }
}
