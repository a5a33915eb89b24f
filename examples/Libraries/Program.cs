// One short example per library:
//   Libraries xma <script.ps1> [host]
//   Libraries common <script.ps1> "<parameter line>" <settings.xml>
//   Libraries resources "<script text>"
using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace Libraries
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the step name and its first argument are needed, so with fewer than two
            // arguments the switch sees null and ends in the usage text with exit code 2; "common"
            // also needs exactly four arguments, so three or five fall to usage too.
            switch (args.Length > 1 ? args[0] : null)
            {
                // The host is optional: a third argument turns on the ping after the script has
                // run.
                case "xma": return Xma(args[1], args.Length > 2 ? args[2] : null);
                case "common" when args.Length == 4: return Common(args[1], args[2], args[3]);
                case "resources": return Resources(args[1]);
                default:
                    Console.Error.WriteLine("usage: Libraries xma <script.ps1> [host] | common <script.ps1> \"<parameter line>\" <settings.xml> | resources \"<script text>\"");
                    return 2;
            }
        }

        /// <summary>
        /// Turns a library's run result into the exit code. On failure only the error text is shown
        /// and 1 is returned, with the results untouched. On success each result is printed by its
        /// string form and 0 is returned.
        /// </summary>
        private static int Print(bool success, ICollection<PSObject> results, string errorMsg)
        {
            if (!success)
            {
                Console.WriteLine("error: " + errorMsg);
                return 1;
            }
            foreach (PSObject result in results)
            {
                Console.WriteLine(result);
            }
            return 0;
        }

        private static int Xma(string script, string host)
        {
            var util = new FIM.XMA.PowershellUtils();
            // A null name means the script was not found, and the example stops with 1 before any
            // runspace is opened.
            string file = util.resolvePSFileName(script);
            if (file == null)
            {
                Console.WriteLine("error: no script " + script);
                return 1;
            }
            PowerShell powershell = PowerShell.Create();
            // The library's runspace is attached to the pipeline, so the script runs in it rather
            // than in a default one.
            powershell.Runspace = util.OpenRunSpace(null, null, null);
            util.AddScriptFromFile(file, ref powershell);
            // Both are filled by ExecutePowershell through ref and then handed to Print.
            ICollection<PSObject> results = null;
            string errorMsg = null;
            // The exit code comes from the script run alone; the ping below is printed but never
            // changes it.
            int code = Print(util.ExecutePowershell(powershell, ref results, ref errorMsg), results, errorMsg);
            if (host != null)
            {
                Console.WriteLine("ping " + host + ": " + new FIM.XMA.networkUtils().pingHost(host));
            }
            return code;
        }

        private static int Common(string script, string parameterLine, string settingsPath)
        {
            var util = new FIM.Extensions.Common.Library.PowershellUtils();
            string file = util.resolvePSFileName(script);
            // Starts as failure so a missing script gives 1, yet the parameter parsing and the
            // settings file below still run in that case.
            int code = 1;
            if (file == null)
            {
                Console.WriteLine("error: no script " + script);
            }
            else
            {
                PowerShell powershell = PowerShell.Create();
                powershell.Runspace = util.OpenRunSpace(null, null, null, null);
                util.AddScriptFromFile(file, ref powershell);
                ICollection<PSObject> results = null;
                string errorMsg = null;
                code = Print(util.ExecutePowershell(powershell, ref results, ref errorMsg), results, errorMsg);
            }

            // The library splits the parameter line into five parts, which are printed as they
            // come back, null or empty ones included.
            new FIM.Extensions.Common.Library.regExUtils().resolveParameters(parameterLine, out string name, out string command, out string parameterBase, out string attribute, out string optionalText);
            Console.WriteLine("parameterName=" + name + " command=" + command + " parameterBase=" + parameterBase + " parameterAttribute=" + attribute + " optionalText=" + optionalText);

            // Writes the settings file to the given path with the fixed values passed here,
            // whether or not the script ran.
            new FIM.Extensions.Common.Library.xmlUtils().createXMLConfig(settingsPath, "10", "500", "10", "500", "ObjectReplace");
            Console.WriteLine("settings: " + settingsPath);
            return code;
        }

        private static int Resources(string scriptText)
        {
            var util = new FIM.PS.Resources.PowershellUtils();
            PowerShell powershell = PowerShell.Create();
            powershell.Runspace = util.OpenRunSpace(null, null, null, null);
            // The text is run as given, with no file lookup, in the runspace opened by this
            // library.
            powershell.AddScript(scriptText);
            ICollection<PSObject> results = null;
            string errorMsg = null;
            return Print(util.ExecutePowershell(powershell, ref results, ref errorMsg), results, errorMsg);
        }
    }
}
