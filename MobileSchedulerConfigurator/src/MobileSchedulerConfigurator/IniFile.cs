/*
 * Finds one key in one section of an INI-style text file by rereading and scanning the whole file
 * on every Read call. Nothing is cached, so a change to the file shows on the next call.
 */
using System;
using System.IO;

namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// Reads values from an INI file. A missing file, section or key gives an empty string.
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
                return string.Empty;
            }

            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int separator = line.IndexOf('=');
                // Lines with no '=' and lines such as "=x", with nothing before the '=', are
                // skipped. Section and key compare case-insensitively, and the first match wins,
                // so a repeated key later in the file is never read. Lines before any section
                // header belong to a null section and match only when section is null.
                if (separator > 0
                    && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(separator + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
