/*
 * Reads a text file of key=value lines into a dictionary once, then answers lookups by key.
 */
using System.Collections.Generic;
using System.IO;

namespace CodeCollaboratorClient
{
    /// <summary>
    /// A file of one key=value a line.
    /// </summary>
    class Configuration
    {
        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        internal static Configuration Load(string path)
        {
            if (!File.Exists(path))
                return null;

            Configuration result = new Configuration();
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                // Lines without '=' or starting with it are skipped; a later duplicate key
                // overwrites the earlier one, and " a = b=c " stores key "a" with value "b=c".
                if (separator > 0)
                    result.mValues[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return result;
        }

        internal string GetValue(string key)
        {
            string value;
            // A missing key leaves value null, so unknown keys return null.
            mValues.TryGetValue(key, out value);
            return value;
        }

        Dictionary<string, string> mValues = new Dictionary<string, string>();
    }
}
