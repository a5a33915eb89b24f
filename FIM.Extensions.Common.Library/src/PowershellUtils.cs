using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using System.Security;
using Microsoft.MetadirectoryServices;

namespace FIM.Extensions.Common.Library {
    // Defines a Powershell utility class
    public class PowershellUtils
    {
        // Activates a runspace on the host provided
        public Runspace OpenRunSpace(string host, string user, SecureString password, string psAuthMechanism)
        {
            // Define the resource type
            string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";

            Runspace runspace;
            // An empty or null host opens a local runspace; user, password and psAuthMechanism are
            // then never read.
            if (string.IsNullOrEmpty(host)) {
                runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                return runspace;
            }

            // Create the credentials
            PSCredential credential = CreatePSCredential(user, password);

            // Ensure that the scheme is correct
            if (Uri.CheckHostName(host) != UriHostNameType.Unknown)
            {
                // A bare host name or address gets the WinRM HTTP port path appended, so "srv01"
                // becomes "srv01:5985/wsman" before the scheme is added; a given port, path or
                // scheme is kept as it is.
                host += ":5985/wsman";
            }
            if (!host.ToLower().StartsWith("http://") && !host.ToLower().StartsWith("https://"))
            {
                host = "HTTP://" + host;
            }

            // Define the connection
            Uri connectionUri = new Uri(host);

            // Establish the connection
            WSManConnectionInfo connection = new WSManConnectionInfo(connectionUri, shellUri, credential);

            // psAuthMechanism must not be null. Matching is case-insensitive, and any unrecognised
            // name falls back to Default rather than failing.
            switch(psAuthMechanism.ToLower())
	        {
                case "default":                        
                    connection.AuthenticationMechanism = AuthenticationMechanism.Default;
                    break;
                case "basic":
                    connection.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    break;
                case "credssp":
                    connection.AuthenticationMechanism = AuthenticationMechanism.Credssp;
                    break;
                case "digest":
                    connection.AuthenticationMechanism = AuthenticationMechanism.Digest;
                    break;
                case "kerberos":
                    connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                    break;
                case "negotiate":
                    connection.AuthenticationMechanism = AuthenticationMechanism.Negotiate;
                    break;
                case "negotiatewithimplicitcredential":
                    connection.AuthenticationMechanism = AuthenticationMechanism.NegotiateWithImplicitCredential;
                break;
                default:
                    connection.AuthenticationMechanism = AuthenticationMechanism.Default;
                break;
	        }
            

            // Create the runspace and open it
            runspace = RunspaceFactory.CreateRunspace(connection);
            // Open connects to the remote host, so network or credential problems surface here as
            // exceptions to the caller, after the runspace is disposed.
            try
            {
                runspace.Open();
            }
            catch
            {
                runspace.Dispose();
                throw;
            }
            return runspace;
        }

        // Creates a PSCredential variable
        public PSCredential CreatePSCredential(string username, SecureString password)
        {
            PSCredential credential = new PSCredential(username, password);
            return credential;
        }

        // Adds the plugins to the current Powershell
        public void AddPlugins(string plugins, ref Runspace runspace)
        {
            if (!string.IsNullOrEmpty(plugins))
            {
                // Names are split on commas and trimmed, so "A, B" passes "B" to Add-PSSnapin.
                foreach (string plugin in plugins.Split(','))
                {
                    using (PowerShell shell = PowerShell.Create())
                    {
                        shell.Runspace = runspace;
                        shell.AddCommand("Add-PSSnapin");
                        shell.AddParameter("name", plugin.Trim());
                        // A snap-in that fails to load stops the call with an exception.
                        shell.AddParameter("ErrorAction", "Stop");
                        shell.Invoke();
                    }
                }
            }
        }

        // Adds the powershell script to the powershell object
        public void AddScriptFromFile(string filename, ref PowerShell powershell)
        {
            // The whole file is added as one script; a missing file throws from the StreamReader
            // constructor.
            using (var reader = new StreamReader(filename))
            {
                var script = reader.ReadToEnd();
                powershell.AddScript(script);
            }
        }

        // Executes the Powershell object
        public bool ExecutePowershell(PowerShell powershell, ref string errorMsg, bool treatWarningsAsError = false)
        {
            ICollection<PSObject> psResults = null;
            return ExecutePowershell(powershell, ref psResults, ref errorMsg, treatWarningsAsError);
        }

        // Executes the Powershell object
        public bool ExecutePowershell(PowerShell powershell, ref ICollection<PSObject> psResults, ref string errorMsg, bool treatWarningsAsError = false)
        {
            // Cleared first so the caller never sees a message from an earlier call.
            errorMsg = null;
            try
            {
                // Writes to the "Test" event source before every invoke; writing needs that source
                // to exist or rights to create it, and without them the script still runs.
                try
                {
                    EventLog.WriteEntry("Test", "- Invoke as user : " + WindowsIdentity.GetCurrent().Name, EventLogEntryType.Information);
                }
                catch (Exception)
                {
                }
                psResults = powershell.Invoke();    // Invoke the powershell script
                // Errors are checked before warnings, so when both exist only the error text is
                // returned.
                if (powershell.Streams.Error.Count > 0)
                {
                    errorMsg = "{Error}";
                    foreach (ErrorRecord errorStreamObject in powershell.Streams.Error)
                    {
                        // Each message is appended, e.g. two errors give "{Error}, first, second".
                        errorMsg += ", " + errorStreamObject.Exception.Message;
                    }
                    return false;
                }
                if(powershell.Streams.Warning.Count > 0)
                {
                    errorMsg = "{Warning}";
                    foreach (WarningRecord warningStreamObject in powershell.Streams.Warning)
                    {
                        errorMsg += ", " + warningStreamObject.Message;
                    }
                    // Without treatWarningsAsError the warning text is built but then cleared
                    // below and the call succeeds.
                    if (treatWarningsAsError) 
                    {
                        return false;
                    }
                }
                errorMsg = null;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from Invoke are turned into a false result, so callers only need to
                // check the return value.
                errorMsg = "{Exception}, " + ex.Message;
                return false;
            }
        }

        // Resolve the designated filename
        public string resolvePSFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            String psFile = fileName;
            String extensionsDir = Utils.ExtensionsDirectory;
            // ".ps1" is appended unless the name ends with it in any case, so "run.PS1" is kept.
            if (!psFile.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                psFile += ".ps1";
            }
            // A path relative to the current directory, or an absolute one, wins over the
            // extensions directory.
            if (File.Exists(psFile))
            {
                return psFile;
            }
            else if (File.Exists(extensionsDir + "\\" + psFile))
            {
                return extensionsDir + "\\" + psFile;
            }
            else
            {
                return null;
            }
        }

        // Converts a string to a securestring.
        public SecureString ConvertToSecureString(string plainString)
        {
            // Null or empty input gives null rather than an empty SecureString.
            if (string.IsNullOrEmpty(plainString))
            {
                return null;
            }
            char[] passwordChars = plainString.ToCharArray();
            SecureString sString = new SecureString();
            foreach (char c in passwordChars)
            {
                sString.AppendChar(c);
            }
            return sString;
        }
    }
}
