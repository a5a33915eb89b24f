using Microsoft.MetadirectoryServices;
using System.Security;
using System.Security.Cryptography;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;


namespace FIM.XMA
{
    /// <summary>
    /// Opens PowerShell runspaces, loads snap-ins and script files, and runs pipelines while
    /// turning the error and warning streams into a single message.
    /// </summary>
    public class PowershellUtils
    {
        public Runspace OpenRunSpace(string host, string user, SecureString password)
        {
            string schemaUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
            Runspace runspace;
            // With no host, the runspace is local and the user and password are not used at all.
            if(string.IsNullOrEmpty(host))
            {
                runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                return runspace;
            }
            
            PSCredential cred;
            Uri serverUri;
            WSManConnectionInfo connectionInfo;
            //create credential, connectionuri and connectioninfo for remote commands
            cred = CreatePSCredential(user, password);

            // if the host is a name without port (5985) add it 
            if (Uri.CheckHostName(host) != UriHostNameType.Unknown)
            {
                // The port suffix is appended only to a bare host name or address; a host given
                // with a scheme, port or path is kept as it is.
                host = host + ":5985/wsman";
            }

            // Check url formatting
            if (!host.ToLower().StartsWith("http://") && !host.ToLower().StartsWith("https://"))
            {
                    host = "HTTP://" + host;
            }

            // Throws UriFormatException if the assembled string is not a valid URI; nothing here
            // catches it.
            serverUri = new Uri(host);
            connectionInfo = new WSManConnectionInfo(serverUri, schemaUri, cred);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Default;
            
            runspace = RunspaceFactory.CreateRunspace(connectionInfo);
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

        public PSCredential CreatePSCredential(string username, SecureString password)
        {
            PSCredential creds = new PSCredential(username, password);
            return creds;
        }

        /// <summary>
        /// Each comma-separated name is loaded by its own PowerShell instance on the shared
        /// runspace. Spaces around the names are trimmed, and a failed snap-in load throws.
        /// </summary>
        public void AddPlugins(string plugins, ref Runspace runspace)
        {
            string[] pluginsArray = plugins.Split(',');
            foreach (string plugin in pluginsArray)
            {
                using PowerShell powershell = PowerShell.Create();
                powershell.Runspace = runspace;
                powershell.AddCommand("Add-PSSnapin");
                powershell.AddParameter("name", plugin.Trim());
                powershell.AddParameter("ErrorAction", "Stop");
                powershell.Invoke();
            }
        }

        /// <summary>
        /// The script is only queued on the pipeline; it runs when the caller invokes it. A missing
        /// file throws from the StreamReader constructor.
        /// </summary>
        public void AddScriptFromFile(string filename, ref PowerShell powershell)
        {
            //open the scriptfilereader and add all PS content to the local Powershell runspace
            using (StreamReader script = new StreamReader(filename))
            {
                string scriptContent = script.ReadToEnd();
                powershell.AddScript(scriptContent);
            }
        }

        public bool ExecutePowershell(PowerShell powershell, ref string errorMsg, bool treatWarningsAsError = false)
        {
            ICollection<PSObject> psResults = null; // dummy variable to pass in and match method.
            return ExecutePowershell(powershell, ref psResults, ref errorMsg, treatWarningsAsError);
        }
        /// <summary>
        /// Returns false on any error record, on an exception, or on warnings when
        /// treatWarningsAsError is set. Only the last error or warning is kept in errorMsg, because
        /// each record overwrites it. On success errorMsg is set to null, even when warnings were
        /// present.
        /// </summary>
        public bool ExecutePowershell(PowerShell powershell, ref ICollection<PSObject> psResults, ref string errorMsg, bool treatWarningsAsError = false)
        {
            try
            {
                psResults = powershell.Invoke();

                // Errors are checked before warnings, so when both streams hold records the
                // message is always the error.
                if (powershell.Streams.Error.Count > 0)
                {
                    foreach (ErrorRecord record in powershell.Streams.Error)
                    {
                        errorMsg = "Error : " + record.Exception.Message;
                    }

                    return false;
                }
                if (powershell.Streams.Warning.Count > 0)
                {
                    foreach (WarningRecord record in powershell.Streams.Warning)
                    {
                        errorMsg = "Warning : " + record.Message;
                    }
                    if (treatWarningsAsError)
                    {
                        return false;
                    }
                }
            }
            catch(Exception e)
            {
                errorMsg = e.Message;
                return false;
            }

            errorMsg = null;
            return true;
        }

        /// <summary>
        /// Turns "name", "name.ps1" or a full path into an existing .ps1 path. The name as given,
        /// relative to the current directory, is tried before the extensions directory, and null is
        /// returned when neither holds the file.
        /// </summary>
        public string resolvePSFileName(string fileName)
        {
            /* returns a valid physical script path when receiving a 'virtual' (scriptname.ps or scriptname.ps1) or physical script name
            */
            if(string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // (re)assure that the scriptname has the .ps1 part
            string psName = fileName;
            string extensionpath = Utils.ExtensionsDirectory;

            // The suffix check ignores case, so "x.PS1" is kept, and "x.ps" becomes "x.ps.ps1".
            if(!psName.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                psName = psName + ".ps1";
            } 

            if(File.Exists(psName))
            {
                return psName;
            }

            if(File.Exists(extensionpath+@"\"+psName))
            {
                return extensionpath+@"\"+psName;
            }

            return null;


        }


    }
}
