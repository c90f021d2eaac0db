/*
 * Turns "-key value" pairs into a dictionary: elements at even positions are keys with every
 * hyphen removed, and each value is the element after the key's first occurrence.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ElleLia 
{
    public class ParseArguments 
    {
        static public Dictionary<string, string> GetArguments(string[] args) 
        {
            IEnumerable<string> keys = args.Where((arg, idx) => idx % 2 == 0);

            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (string key in keys)
            {
                var pos = Array.IndexOf(args, key);
                string? value = null;

                if (pos > -1 && pos + 1 < args.Length)
                {
                    value = args[pos + 1];
                }

                // Example: ["-action", "backup", "-db"] gives action = "backup" and db = "",
                // because a trailing key has no value.
                result[key.Replace("-", "")] = value ?? "";

            }
            return result;            
        }

        static public string GetAction(string[] args)
        {
            // Returns the element after the first "-action", or an empty string when that flag is
            // missing or is the last element.
            var pos = Array.IndexOf(args, "-action");
            if (pos > -1 && pos + 1 < args.Length)
            {
                return args[pos + 1];
            }
            else
            {
                return "";
            }
        }
    }
}
