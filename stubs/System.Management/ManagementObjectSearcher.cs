// Stand-in for Windows' WMI, built off Windows in place of System.Management. It holds only what
// src/Program.cs calls and answers its "select <Property> from <Class>" queries from a plain-text
// repository named by the environment variable WMI_REPOSITORY: one instance a line,
// "Class.Property=Value", in file order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string className, propertyName;

        public ManagementObjectSearcher(string queryString)
        {
            Match query = Regex.Match(queryString, @"^\s*select\s+(\w+)\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!query.Success) throw new ArgumentException("Unsupported query: " + queryString);
            propertyName = query.Groups[1].Value;
            className = query.Groups[2].Value;
        }

        // Throws when the repository can't be read, as WMI does when it can't be reached.
        public List<ManagementObject> Get()
        {
            string prefix = className + "." + propertyName + "=";
            var found = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines(Environment.GetEnvironmentVariable("WMI_REPOSITORY")))
                if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) found.Add(new ManagementObject(propertyName, line.Substring(prefix.Length)));
            return found;
        }

        public void Dispose() { }
    }

    public class ManagementObject
    {
        private readonly string propertyName, value;

        internal ManagementObject(string propertyName, string value) { this.propertyName = propertyName; this.value = value; }

        public object this[string name] => string.Equals(name, propertyName, StringComparison.OrdinalIgnoreCase) ? value : null;
    }
}
