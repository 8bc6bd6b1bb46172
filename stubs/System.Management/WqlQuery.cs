// Part of the System.Management (WMI) stand-in: the WMI service's side. Answers a WQL
// "SELECT props FROM Class [WHERE condition]" from the instances a run provides.
//
// Instance data: the folder named by the WMI_INSTANCES environment variable holds one file per
// class, <Class>.xml, for example Win32_DiskDrive.xml:
//   <instances namespace="root\cimv2">
//     <instance DeviceID="\\.\PHYSICALDRIVE0" Model="Disk" SerialNumber="S1" />
//     <instance EventCode="6008"><InsertionStrings><item>10:00:00</item></InsertionStrings></instance>
//     <instance><VendorSpecific type="uint8">16 0 194 ...</VendorSpecific></instance>
//   </instances>
// An attribute is a string property; a child element with <item> children a string array; a
// child element with type="uint8" a byte array of its space-separated numbers. The namespace
// defaults to root\cimv2. A class without a file has no instances. A condition is built of
// property = 'text' or number, property > number, AND, OR and parentheses.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    internal static class WqlQuery
    {
        private static readonly Regex SelectPattern = new Regex(
            @"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<cls>\w+)(\s+WHERE\s+(?<where>.+))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex TokenPattern = new Regex(
            @"\s*('(?:[^']|'')*'|[=>()]|[^\s=>()]+)");

        public static List<ManagementObject> Run(string scopePath, string wql)
        {
            Match select = SelectPattern.Match(wql ?? string.Empty);
            if (!select.Success)
            {
                // Only a SELECT from a plain class name is read here; real WQL also takes
                // ASSOCIATORS OF, REFERENCES OF and event queries, which all end here as "Invalid
                // query".
                throw new ManagementException("Invalid query");
            }

            string[] selected = select.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToArray();
            List<Token> condition = Tokenize(select.Groups["where"].Value);
            List<ManagementObject> result = new List<ManagementObject>();
            foreach (Dictionary<string, object> instance in LoadInstances(scopePath, select.Groups["cls"].Value))
            {
                int position = 0;
                if (condition.Count > 0 && !Or(condition, ref position, instance))
                {
                    continue;
                }

                List<PropertyData> properties = new List<PropertyData>();
                foreach (string name in selected[0] == "*" ? instance.Keys.ToArray() : selected)
                {
                    object value;
                    // A selected property that the instance lacks comes back with a null value,
                    // whereas WMI rejects a property the class does not define as an invalid
                    // query.
                    instance.TryGetValue(name, out value);
                    properties.Add(new PropertyData(name, value));
                }
                result.Add(new ManagementObject(properties));
            }
            return result;
        }

        private static IEnumerable<Dictionary<string, object>> LoadInstances(string scopePath, string className)
        {
            string folder = Environment.GetEnvironmentVariable("WMI_INSTANCES");
            string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, className + ".xml");
            if (file == null || !File.Exists(file))
            {
                // A class without an instance file gives an empty result here, whereas real WMI
                // throws "Invalid class" for a class it does not know.
                yield break;
            }

            XElement root = XElement.Load(file);
            string ns = (string)root.Attribute("namespace") ?? @"root\cimv2";
            if (!string.Equals(NormalizeNamespace(ns), NormalizeNamespace(scopePath), StringComparison.OrdinalIgnoreCase))
            {
                yield break;
            }

            foreach (XElement element in root.Elements("instance"))
            {
                Dictionary<string, object> instance = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (XAttribute attribute in element.Attributes())
                {
                    instance[attribute.Name.LocalName] = attribute.Value;
                }
                foreach (XElement child in element.Elements())
                {
                    if ((string)child.Attribute("type") == "uint8")
                    {
                        instance[child.Name.LocalName] = child.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                            .Select(b => byte.Parse(b, CultureInfo.InvariantCulture)).ToArray();
                    }
                    else
                    {
                        instance[child.Name.LocalName] = child.Elements("item").Select(i => i.Value).ToArray();
                    }
                }
                yield return instance;
            }
        }

        /// <summary>"ROOT/WMI" and "root\wmi\" name the same namespace (compared without case).</summary>
        private static string NormalizeNamespace(string path)
        {
            return (path ?? string.Empty).Replace('/', '\\').Trim('\\');
        }

        private class Token
        {
            public string Text;
            public bool Quoted;
        }

        private static List<Token> Tokenize(string text)
        {
            List<Token> tokens = new List<Token>();
            foreach (Match match in TokenPattern.Matches(text ?? string.Empty))
            {
                string value = match.Groups[1].Value;
                // Only single quotes delimit text here; WQL also accepts double quotes, which stay
                // part of the token here.
                bool quoted = value.Length > 1 && value[0] == '\'';
                tokens.Add(new Token
                {
                    Text = quoted ? value.Substring(1, value.Length - 2).Replace("''", "'") : value,
                    Quoted = quoted
                });
            }
            return tokens;
        }

        private static bool IsWord(List<Token> tokens, int position, string word)
        {
            return position < tokens.Count && !tokens[position].Quoted
                && string.Equals(tokens[position].Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Or(List<Token> tokens, ref int position, Dictionary<string, object> instance)
        {
            bool value = And(tokens, ref position, instance);
            while (IsWord(tokens, position, "OR"))
            {
                position++;
                value = And(tokens, ref position, instance) | value;
            }
            return value;
        }

        private static bool And(List<Token> tokens, ref int position, Dictionary<string, object> instance)
        {
            bool value = Primary(tokens, ref position, instance);
            while (IsWord(tokens, position, "AND"))
            {
                position++;
                value = Primary(tokens, ref position, instance) & value;
            }
            return value;
        }

        private static bool Primary(List<Token> tokens, ref int position, Dictionary<string, object> instance)
        {
            if (IsWord(tokens, position, "("))
            {
                position++;
                bool inner = Or(tokens, ref position, instance);
                position++; // ")"
                return inner;
            }
            if (position + 2 >= tokens.Count)
            {
                throw new ManagementException("Invalid query");
            }

            string property = tokens[position].Text;
            string op = tokens[position + 1].Text;
            string literal = tokens[position + 2].Text;
            position += 3;

            object actual;
            instance.TryGetValue(property, out actual);
            int? order = Compare(actual as string, literal);
            switch (op)
            {
                case "=": return order == 0;
                case ">": return order > 0;
                // Only = and > are known here; real WQL also has <, <=, >=, <>, !=, LIKE, IS NULL
                // and NOT, which throw here.
                default: throw new ManagementException("Invalid query");
            }
        }

        /// <summary>Numbers compare as numbers, other values as text without case; null is no order.</summary>
        private static int? Compare(string actual, string literal)
        {
            if (actual == null)
            {
                return null;
            }
            double left, right;
            if (double.TryParse(actual, NumberStyles.Float, CultureInfo.InvariantCulture, out left)
                && double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out right))
            {
                return left.CompareTo(right);
            }
            return string.Compare(actual, literal, StringComparison.OrdinalIgnoreCase);
        }
    }
}
