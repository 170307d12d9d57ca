/*
 * Maps a JSON object with a string "hash" and an integer "locked" field, using Newtonsoft.Json
 * property names.
 */
using Newtonsoft.Json;

namespace Starter.Library.BO.Remote
{
    internal sealed class LicenseDTO
    {
        [JsonProperty("hash")] public string Hash { get; set; }
        [JsonProperty("locked")] public int Locked { get; set; }
    }
}
