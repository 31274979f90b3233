/*
 * Reads and updates single values in an INI file by scanning all its lines on each call, with no
 * caching. Section and key names match without regard to case. A missing file reads as empty and
 * is created by the first Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuadaRo.Update.IniInfo
{
    using File = System.IO.File;

    /// <summary>
    /// Reads and writes one INI file: [section] headers followed by key=value lines.
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        public string Read(string section, string key)
        {
            if (!File.Exists(_path))
            {
                return null;
            }

            string current = null;
            foreach (string line in File.ReadAllLines(_path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A bracketed line sets the section that the key lines after it belong to;
                    // spaces inside the brackets are trimmed.
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (IsKeyLine(line, key) && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    // The first matching key wins. The value is everything after the first '=',
                    // trimmed, so "Path = a=b " reads as "a=b".
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// "true" in any case, or a non-zero number, is true; a missing key is false.
        /// </summary>
        public bool GetBoolean(string section, string key)
        {
            string value = Read(section, key);
            // "TRUE" gives true, "0" gives false and "2" gives true; "yes" or a missing value
            // gives false.
            return bool.TryParse(value, out bool result) ? result : int.TryParse(value, out int number) && number != 0;
        }

        /// <summary>
        /// Replaces the key's value in its section, or adds the key (and the section) when missing.
        /// </summary>
        public void Write(string section, string key, string value)
        {
            List<string> lines = File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
            // Only the first matching header is used. A missing section is appended at the end of
            // the file together with the key.
            int sectionLine = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                // The section ends at the next line starting with '[' or at the end of the file,
                // so a new key is inserted just before the next header.
                int end = lines.FindIndex(sectionLine + 1, l => l.Trim().StartsWith("["));
                if (end < 0)
                {
                    end = lines.Count;
                }

                int keyLine = lines.FindIndex(sectionLine + 1, end - sectionLine - 1, l => IsKeyLine(l.Trim(), key));
                if (keyLine < 0)
                {
                    lines.Insert(end, key + "=" + value);
                }
                else
                {
                    // The replaced line is rewritten as key=value, so its original spacing is
                    // lost.
                    lines[keyLine] = key + "=" + value;
                }
            }
            File.WriteAllLines(_path, lines);
        }

        private static bool IsKeyLine(string line, string key)
        {
            int equals = line.IndexOf('=');
            // A line that starts with '=' has no key. The key text is trimmed before the
            // case-insensitive comparison.
            return equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
