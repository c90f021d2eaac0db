/*
 * Returns an error message when the arguments are null, have no "action" key, or have a blank
 * action; an empty string means they passed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ElleLia 
{
    public class CheckArguments 
    {
        public static string Execute(Dictionary<string, string> arguments) 
        {
            if (arguments == null || arguments.ContainsKey("action") == false || arguments["action"].Trim() == "")
            {
                return "Missing argument -action";
            }

            return "";
        }
    }
}
