/*
 * Defines the JSON shapes of a terminal's data using Newtonsoft.Json names. A base shape carries
 * identity, version and device settings; an extended one adds machine details such as OS, SQL
 * version, processor, memory and MAC address. Both implement ITerminal, so code typed against that
 * interface can take either shape.
 */
using Newtonsoft.Json;

namespace Starter.Library.BO.Remote
{
    internal class BaseTerminalDTO : ITerminal
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("document")] public string Document { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        /// <summary>
        /// TerminalNumber is read and written under the JSON name "number", not under its property
        /// name.
        /// </summary>
        [JsonProperty("number")] public string TerminalNumber { get; set; }
        [JsonProperty("balance_model")] public string BalanceModel { get; set; }
        [JsonProperty("printer_name")] public string PrinterName { get; set; }
        /// <summary>
        /// These two flags serialize as JSON booleans; every other member of both shapes is a
        /// string.
        /// </summary>
        [JsonProperty("export_operations")] public bool ExportOperations { get; set; }
        [JsonProperty("remove_operations")] public bool RemoveOperations { get; set; }
    }
    
    /// <summary>
    /// Inherits all base members, so its JSON holds the base fields plus the six machine fields
    /// below.
    /// </summary>
    internal sealed class TerminalDTO : BaseTerminalDTO, ITerminal
    {
        [JsonProperty("machine_name")] public string MachineName { get; set; }
        [JsonProperty("os_version")] public string OsVersion { get; set; }
        [JsonProperty("sql_version")] public string SqlVersion { get; set; }
        [JsonProperty("processor")] public string Processor { get; set; }
        [JsonProperty("memory_size")] public string MemorySize { get; set; }
        [JsonProperty("mac_address")] public string MacAddress { get; set; }
    }
}
