using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Security;
using System.Security.Cryptography;
using System.Management.Automation.Runspaces;

// Logging


namespace FIM.PS.Resources
{
    /// <summary>
    /// Opens local or WinRM runspaces, loads snap-ins, and runs PowerShell commands, folding the
    /// error and warning streams into a single message string.
    /// </summary>
    public class PowershellUtils
    {
        public Runspace OpenRunSpace(string host, string user, System.Security.SecureString password, string psAuthMechanism)
        {
            // With no host, the user, password and psAuthMechanism are ignored and the runspace
            // runs in the current process under its identity.
            if (String.IsNullOrEmpty(host))
            {
                // Creates a default RunSpace so no need to create WinRm Connection
                // MIM / FIM Service apparently have permissions to execute PowerShell scripts.
                // However this should not be used in production or acceptance.
                Runspace runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                return runspace;
            }
            else
            {

                // This routine creates a Windows Remote Management connection to the specifed machine then creates
                // a RunSpace on that machine.

                // The OpenRunSpace method accepts optional credentials and authentication mechanism but
                // these are not required if the current User has local admin rights on the remote machine.

                // The WinRm connection string is hard coded in this method.

                // This is the PowerShell extention
                string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";

                // Create credentials
                PSCredential psCredentials = CreatePSCredential(user, password);

                // Add the default port x does not like the WinRm on http default of :80
                if (Uri.CheckHostName(host) != UriHostNameType.Unknown)
                {
                    // Only a bare host name or address gets ":5985/wsman"; a given scheme, port
                    // or path is kept as it is.
                    host = host + ":5985/wsman";
                }

                // Append the http string to the host
                if (host.ToLower().StartsWith("http://") == false && host.ToLower().StartsWith("https://") == false)
                {
                    host = "HTTP://" + host;
                }


                // Create WinRm URL
                Uri connectionUri = new Uri(host);

                // Create Connection info
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(connectionUri, shellUri, psCredentials);

                // Set the authentication mechanism
                switch (psAuthMechanism.ToLower())
                {
                    // psAuthMechanism must not be null because ToLower is called on it. Unknown
                    // names fall back to Default.
                    case "default":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Default;
                        break;
                    case "basic":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                        break;
                    case "credssp":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Credssp;
                        break;
                    case "digest":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Digest;
                        break;
                    case "kerberos":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                        break;
                    case "negotiate":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Negotiate;
                        break;
                    case "negotiatewithimplicitcredential":
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.NegotiateWithImplicitCredential;
                        break;
                    default:
                        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Default;
                        break;
                }

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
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
        }

        public PSCredential CreatePSCredential(string username, SecureString password)
        {
            // Create Credentials
            PSCredential psCred = new PSCredential(username, password);
            return psCred;
        }

        public void AddPlugins(string plugins, ref Runspace runspace)
        {
            // No plugins = use default
            if (String.IsNullOrEmpty(plugins) == false)
            {
                // Split on the string delimiter
                // Pipe appears to conflict with the PowerShell syntax and causes issues with ower encolsing of strings.
                // Suggesting using a comma delimited string.
                string[] pluginsArray = plugins.Split(',');

                // Names are trimmed, so "a, b" requests "b". A failing Add-PSSnapin throws.
                foreach (string plugin in pluginsArray)
                {
                    // Add the Plugin
                    using PowerShell psAddPlugin = PowerShell.Create();
                    psAddPlugin.Runspace = runspace;

                    psAddPlugin.AddCommand("Add-PSSnapin");
                    psAddPlugin.AddParameter("name", plugin.Trim());
                    psAddPlugin.AddParameter("ErrorAction", "Stop");

                    // Each snap-in uses its own PowerShell instance, which is disposed, also when
                    // Invoke throws, while the shared runspace stays open.
                    psAddPlugin.Invoke();
                }
            }
        }

        public bool ExecutePowershell(PowerShell powershell, ref System.Collections.Generic.ICollection<PSObject> psResults, ref string errorMsg)
        {
            // Warnings are treated as errors by default.
            psResults = null;
            // The four-argument overload replaces psResults with the Invoke output unless Invoke
            // throws.
            return ExecutePowershell(powershell, ref psResults, ref errorMsg, true);
        }

        public bool ExecutePowershell(PowerShell powershell, ref System.Collections.Generic.ICollection<PSObject> psResults, ref string errorMsg, bool treatWarningsAsError)
        {
            errorMsg = null;

            try
            {
                psResults = powershell.Invoke();

                // The runspace is closed only on the success path and in the catch block. When
                // this returns false for errors or warnings, the runspace stays open and the
                // caller still owns it.
                if (powershell.Streams.Error.Count > 0)
                {
                    // The message is a tag followed by one entry per record. Two errors give
                    // "{Error}, first message, second message".
                    errorMsg = "{Error}";
                    foreach (var psError in powershell.Streams.Error)
                    {
                        errorMsg = errorMsg + ", " + psError.Exception.Message;
                    }

                    return false;
                }

                // Warnings are checked only when there are no errors, so a failing run never
                // reports its warnings.
                if (powershell.Streams.Warning.Count > 0)
                {
                    errorMsg = "{Warning}";
                    foreach (var psWarning in powershell.Streams.Warning)
                    {
                        errorMsg = errorMsg + ", " + psWarning.Message;
                    }

                    if (treatWarningsAsError == true)
                    {
                        return false;
                    }
                }

                // Close the runspace
                powershell.Runspace.Close();
                // After a successful run the runspace is gone, so this PowerShell instance and
                // runspace cannot be invoked again.
                powershell.Runspace.Dispose();

                // This clears any warnings collected while treatWarningsAsError is false, so a
                // true result always has a null message.
                errorMsg = null;
                return true;
            }
            catch (Exception ex)
            {
                powershell.Runspace.Close();
                powershell.Runspace.Dispose();

                // Exceptions are turned into a false result with a "{Exception}, " prefix instead
                // of being rethrown.
                errorMsg = "{Exception}, " + ex.Message;
                return false;
            }
        }

        public SecureString ConvertToSecureString(string plainString)
        {
            // Converts a system.string to a security string
            if (string.IsNullOrEmpty(plainString)) return null;

            //convert to char array
            char[] valueChars = plainString.ToCharArray();
            SecureString secureString = new SecureString();
            foreach (char c in valueChars)
            {
                // add each character to the secure string
                secureString.AppendChar(c);
            }

            return secureString;
        }
    }
}
