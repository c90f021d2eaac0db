/*
 * Returns no error text for any arguments, so Program always continues past its argument check.
 */
using System.Collections.Generic;

namespace ElleLia
{
    public class CheckArguments
    {
        public static string Execute(Dictionary<string, string> arguments)
        {
            return "";
        }
    }
}
