/*
 * Splits each command-line word at its first '=' into a dictionary and strips "--" from keys:
 * "--host=db1" gives host mapped to db1, and "--help" gives help mapped to "". The action word is
 * added as a key too, and a repeated key makes Add throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElleLia
{
    public class ParseArguments
    {
        public static Dictionary<string, string> GetArguments(string[] args)
        {
            return args
                .Select(s => s.Split('=', 2))
                .Aggregate(new Dictionary<string, string>(), (acc, cur) =>
                {
                    acc.Add(cur[0].Replace("--", ""), cur.Length == 1 ? "" : cur[1]);
                    return acc;
                });
        }

        public static string GetAction(string[] args)
        {
            // The first word is the action, and an empty argument list gives "".
            return args.Length > 0 ? args[0] : "";
        }
    }
}
