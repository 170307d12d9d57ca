/*
 * Reads and updates single values in INI-style text files by scanning lines. A line in brackets
 * starts a group, and key=value lines belong to the latest group. Group and key names match
 * ignoring case, and WriteKey rewrites the whole file on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Starter.Shared.Internal
{
    /// <summary>
    /// Leitura e escrita de arquivos INI ([grupo] chave=valor)
    /// </summary>
    public static class IniFile
    {
        public static string ReadKey(string file, string group, string key)
        {
            // A missing file, group or key all give the same empty string as a key set to nothing.
            if (!File.Exists(file)) return string.Empty;
            var inGroup = false;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) { inGroup = IsGroup(line, group); continue; }
                var index = line.IndexOf('=');
                // index > 0 skips lines with no '=' or starting with '='. The first matching key
                // wins, and a group name repeated later in the file is searched as well.
                if (inGroup && index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(index + 1).Trim();
            }
            return string.Empty;
        }

        public static void WriteKey(string file, string group, string key, string value)
        {
            var lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            var groupLine = lines.FindIndex(l => IsGroup(l.Trim(), group));
            if (groupLine < 0)
            {
                lines.Add($"[{group}]");
                lines.Add($"{key}={value}");
            }
            else
            {
                // end stops at the next line starting with '[' or at the end of the file, so a new
                // key is inserted just before the next group.
                var end = groupLine + 1;
                while (end < lines.Count && !lines[end].Trim().StartsWith("[")) end++;
                var keyLine = lines.FindIndex(groupLine + 1, end - groupLine - 1, l => l.Contains("=") && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase));
                if (keyLine >= 0) lines[keyLine] = $"{key}={value}";
                else lines.Insert(end, $"{key}={value}");
            }
            File.WriteAllLines(file, lines);
        }

        private static bool IsGroup(string line, string group)
        {
            return string.Equals(line, $"[{group}]", StringComparison.OrdinalIgnoreCase);
        }
    }
}
