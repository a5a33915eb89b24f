/*
 * Splits a parameter line into a name, an embedded "[//base/attribute]" directive and any trailing
 * text, returning the pieces through out parameters.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace FIM.Extensions.Common.Library {
    public class regExUtils {

        public void resolveParameters(string parameterLine, out string parameterName, out string command, out string parameterBase, out string parameterAttribute, out string optionalText)
        {
            parameterName = null;
            command = null;
            parameterBase = null;
            parameterAttribute = null;
            optionalText = null;

            // If parameter value contains [//....] that is the command directive to modify the parameter value
            Regex r = new Regex(@"\A(?<parameterName>.*)(?<command>\x5B//(?<parameterBase>[a-öA-Ö0-9]*)/(?<parameterAttribute>[a-öA-Ö0-9]*)])(?<optionalText>.*)",RegexOptions.CultureInvariant); 
            // Because the leading group is greedy, the last directive on the line is used; "-Name
            // [//Person/AccountName]x" gives name "Name", base "Person", attribute "AccountName"
            // and optional text "x". With no directive the match fails and every output becomes an
            // empty string, not null.
            Match mt = r.Match(parameterLine);
            // Parameter name
            parameterName = mt.Groups["parameterName"].Value.Trim(' ').TrimStart('-');
            // Command
            command = mt.Groups["command"].Value;
            // Base
            parameterBase = mt.Groups["parameterBase"].Value;
            // Attribute
            parameterAttribute = mt.Groups["parameterAttribute"].Value;
            // Optional value
            optionalText = mt.Groups["optionalText"].Value;
        }
    }
}
