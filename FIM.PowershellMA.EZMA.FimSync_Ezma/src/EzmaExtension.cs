/*
 * Connects the synchronization engine's extensible connector interfaces to PowerShell scripts
 * named in the agent's settings, so every export, import and schema read is done by a script. The
 * open calls pick the script (the partition-level file first, then the global one), read the
 * connection settings through populateConnectionProperties and open a runspace. That runspace is
 * kept in fields that the Put/Get calls reuse and the close calls release, so the engine's open,
 * work, close order is required. Exports run the script once per entry with the change split into
 * hash tables. Imports run it once per page and turn the hash tables it returns into CSEntryChange
 * objects, checked against the schema saved at open. GetSchema uses a separate, short-lived
 * runspace, and GetConfigParameters/ValidateConfigParameters define and check the settings these
 * steps read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using FIM.Extensions.Common.Library;
using System.Collections;
using exportEntries = FIM.XMA.exportEntries;
using schemaUtils = FIM.XMA.schemaUtils;

namespace FIM.PowershellMA.EZMA.FimSync_Ezma
{
    //
    // Define the Powershell MA as an extension
    //
    public class EzmaExtension :
        Microsoft.MetadirectoryServices.IMAExtensible2CallExport,
        Microsoft.MetadirectoryServices.IMAExtensible2CallImport,
        Microsoft.MetadirectoryServices.IMAExtensible2GetSchema,
        Microsoft.MetadirectoryServices.IMAExtensible2GetCapabilities,
        Microsoft.MetadirectoryServices.IMAExtensible2GetParameters
        
    {
        #region Globals

        //
        // General global variables for MA
        //
        public string myRemoteServer;
        public string myUserName;
        public string myDomain;
        /// <summary>
        /// The script that the import or export calls run, set at open time.
        /// ValidateConfigParameters also overwrites it as a side effect when it checks the Global
        /// and Partition pages.
        /// </summary>
        public string myPowershellFile;
        /// <summary>
        /// Written only by Connectivity validation; GetSchema resolves the schema script path into
        /// a local variable of its own and does not read this field.
        /// </summary>
        public string mySchemaPSFile;
        //
        // Global variables for the import part
        public int myImportPageSize;
        /// <summary>
        /// Backing values for ImportDefaultPageSize and ImportMaxPageSize; nothing in this class
        /// assigns them after initialisation.
        /// </summary>
        int m_importDefaultPageSize = 10;
        int m_importMaxPageSize = 500;

        /// <summary>
        /// Running total of entries returned so far in the current import. OpenImportConnection
        /// resets it to 0. It is passed to the script as ImportLastCount and decides whether the
        /// log file is started again or appended to.
        /// </summary>
        public long myImportLastCount;

        //
        // Global variables for the Export part
        public int myExportPageSize;
        /// <summary>
        /// Export page size backing fields; OpenExportConnection replaces the maximum with the run
        /// step's batch size.
        /// </summary>
        int m_exportDefaultPageSize = 10;
        int m_exportMaxPageSize = 500;
        
        // 
        // Globals shared by both import and export
        public System.Security.SecureString myPassword;
        /// <summary>
        /// Set from the MAExportType drop-down during Connectivity validation; an option not listed
        /// in that switch leaves the previous value in place.
        /// </summary>
        public Microsoft.MetadirectoryServices.MAExportType MyExportType;
        /// <summary>
        /// Saved by OpenImportConnection; GetImportEntries looks up each returned object type and
        /// attribute here to find anchors and multi-valued attributes.
        /// </summary>
        public Microsoft.MetadirectoryServices.Schema schema;
        /// <summary>
        /// Holds the export type or the import type of whichever run step is open, and is sent to
        /// the script as the enum's name string.
        /// </summary>
        public Microsoft.MetadirectoryServices.OperationType RunStepType;
        /// <summary>
        /// Distinguished name of the run step's partition, passed unchanged to every import and
        /// export script call.
        /// </summary>
        public string RunStepPartition;
        public string errorStatusProperty;

        /// <summary>
        /// Shared by the open, work and close calls of one run and reused by GetSchema. The
        /// commands are cleared before each execution so the pipeline holds only the current script
        /// and its parameters.
        /// </summary>
        private PowerShell myPowerShell;
        private Runspace myRunSpace;
 
        #region My Parameters

        /// <summary>
        /// These constants are both the labels shown on the configuration pages and the keys used
        /// to read configParameters. Renaming one therefore stops values saved under the old name
        /// from being found.
        /// </summary>
        private struct myParamStrings
              {
                  /// <summary>
                  /// Check box whose value "1" makes populateConnectionProperties keep schema reads
                  /// local even when remote PowerShell is enabled.
                  /// </summary>
                  public const string disableRemoteSchemaUpdate = "Perform schema update localy";

                  public const string SchemaFile = "Schema File";
                  public const string SchemaFileHelpText = "* Schema powershell script to execute and build schema definition";
                  
                  // IMA Config Page 
                  public const string enableRemotePowershell = "Enable remote powershell";
                  public const string remoteServer = "Remote Server";
                  public const string userName = "User Name";
                  public const string domain = "Domain";
                  public const string password = "Password";

                  // Global Setting Config Page
                  public const string exportPowershellFileName = "Global Export Powershell File Name";
                  public const string importPowershellFileName = "Global Import Powershell File Name";

                  // Run Step Config Page
                  public const string runStepPowershellFileName = "Powershell File Name";
                  public const string treatWarningsAsError = "Treat warnings as error";
                  /// <summary>
                  /// Partition-page check box; the value "1" makes populateConnectionProperties
                  /// return before any remote credentials are read.
                  /// </summary>
                  public const string forceLocalRunSpace = "Run powershell localy";

                  // MAExportType Drop Down
                  public const string MAExportTypeLabel = "Object Export type";
                  public const string MAExportTypeConfigName = "MAExportType";
                  /// <summary>
                  /// Comma-separated options of the drop-down; each one must match a case in
                  /// ValidateConfigParameters to change MyExportType.
                  /// </summary>
                  public const string MAExportTypeList =  "AttributeReplace,AttributeUpdate,ObjectReplace";

                  
              }
        #endregion

        #endregion




        #region IMAExtensible2CallExport Members

        #region Export Properties
        //
        // Current Export Page Size
        //
        public int ExportDefaultPageSize
        {
            get
            {
                return m_exportDefaultPageSize;
            }
            set
            {
                m_exportDefaultPageSize = value;
            }
        }

        //
        // Max Adv Export Page Size
        //
        public int ExportMaxPageSize
        {
            get
            {
                return m_exportMaxPageSize;
            }
            set
            {
                m_exportMaxPageSize = value;
            }
        }
        #endregion

        //
        // Open the connection to the powershell runspace
        // Get all the required and saved parameters
        //
        public void OpenExportConnection(System.Collections.ObjectModel.KeyedCollection<string, Microsoft.MetadirectoryServices.ConfigParameter> configParameters, 
                                        Microsoft.MetadirectoryServices.Schema types, 
                                        Microsoft.MetadirectoryServices.OpenExportConnectionRunStep exportRunStep)
        {
            // Records the run step data, picks the script to run and opens the runspace that every
            // PutExportEntries call of this run reuses.
            var util = new PowershellUtils();
            
            // These run-step values are sent to the export script again with every entry.
            RunStepType = exportRunStep.ExportType;
            // From here on, the engine's batch size is what ExportMaxPageSize reports for this
            // instance.
            m_exportMaxPageSize = exportRunStep.BatchSize;
            RunStepPartition = exportRunStep.StepPartition.DN;
            //
            // First Connection - Create a single, simple command
            //  1. Retrieve the powershell file name to execute
            //  2. If load script is also supplied , check that it exists
            //  3. Create a new powershell runspace and runspace
            //
            if (configParameters.Contains(myParamStrings.runStepPowershellFileName) &&
                !string.IsNullOrEmpty(configParameters[myParamStrings.runStepPowershellFileName].Value))
            {
                // The partition-level script takes precedence over the global export script; for
                // example, when both are set, the partition file is used. An empty value counts as
                // missing and falls through to the next choice.
                myPowershellFile = util.resolvePSFileName(configParameters[myParamStrings.runStepPowershellFileName].Value);
            }
            else if (configParameters.Contains(myParamStrings.exportPowershellFileName) &&
                !string.IsNullOrEmpty(configParameters[myParamStrings.exportPowershellFileName].Value))
            {
                myPowershellFile = util.resolvePSFileName(configParameters[myParamStrings.exportPowershellFileName].Value);
            }
            else
            {
                // With neither name given, the run step fails before any runspace is opened.
                throw new System.IO.FileNotFoundException("No export powershell script was specified");
            }

            myPowerShell = PowerShell.Create();
            // Must run before OpenRunSpace because it resets and then fills the server, user and
            // password fields that the call reads; in the local cases they stay null.
            populateConnectionProperties(configParameters);

            myRunSpace = util.OpenRunSpace(myRemoteServer, myUserName, myPassword, "Default");
            // Attaching the runspace here lets each entry's script run reuse one connection
            // instead of connecting per entry.
            myPowerShell.Runspace = myRunSpace;

        }


        //
        // The Export Call
        //
        public Microsoft.MetadirectoryServices.PutExportEntriesResults PutExportEntries(IList<Microsoft.MetadirectoryServices.CSEntryChange> csentries)
        {

            // Runs the export script once per CSEntryChange, in list order, and hands it the
            // change as a set of hash tables built by exportEntries.
            var exportUtil = new exportEntries();
            var psUtil = new PowershellUtils();
            //
            // We need to loop on all the incoming entries
            //
            foreach (Microsoft.MetadirectoryServices.CSEntryChange csentry in csentries)
            {

                //
                // Define the objects we export to the script
                //
                String ModificationType = null;
                String DN = null;
                Hashtable changedAttributes = new Hashtable();
                Hashtable removeValues = new Hashtable();
                Hashtable addValues = new Hashtable();
                // New tables for each entry, so no values from the previous entry reach the next
                // script call.
                Hashtable anchorAttributes = new Hashtable();

                //
                // Build all the export hash tables from the export entries 
                //
                exportUtil.UpdateExportHashTables(csentry,          // in 
                    ref ModificationType,                           // out
                    ref DN,                                         // out
                    ref anchorAttributes,                           // out
                    ref changedAttributes,                          // out
                    ref addValues,                                  // out
                    ref removeValues                                // out
                    );

                //
                // Define a collection the powershell script will outpu 
                // as blobs of objects
                //
                ICollection<PSObject> results = null;
                string errormessage = null;


                //
                // Add the value type parameter to the runspace
                //
                myPowerShell.Commands.Clear();

                // The pipeline is rebuilt for this entry: the clear above, then the script, then
                // its parameters. Without the clear, the previous entry's commands would still be
                // queued.
                psUtil.AddScriptFromFile(myPowershellFile, ref myPowerShell);

                // First add the standart export parameters to the script 
                myPowerShell.AddParameter("ModificationType", ModificationType);
                // The script must declare these parameter names. The hash tables are passed as
                // objects, while the run step type goes as its enum name string.
                myPowerShell.AddParameter("DN", DN);
                myPowerShell.AddParameter("AnchorAttributes", anchorAttributes);
                myPowerShell.AddParameter("ChangedAttributes", changedAttributes);
                myPowerShell.AddParameter("AddValues", addValues);
                myPowerShell.AddParameter("RemoveValues", removeValues);
                myPowerShell.AddParameter("RunStepType", RunStepType.ToString());
                myPowerShell.AddParameter("RunStepPartition", RunStepPartition);

                //
                // Execute the powershell script in the runspace
                //
                Boolean StatusSuccessfull = psUtil.ExecutePowershell(myPowerShell, ref results, ref errormessage, false);

                // The first failing entry throws and ends the batch. Entries before it have
                // already been run by the script, and entries after it are not attempted.
                if (!StatusSuccessfull)
                {
                    throw new System.Exception(errormessage);
                }
            }

            // No per-entry results are added, so success or failure is signalled only by whether
            // this method threw.
            Microsoft.MetadirectoryServices.PutExportEntriesResults returnresults = new Microsoft.MetadirectoryServices.PutExportEntriesResults();
            return returnresults;
        }

        //
        // End of Export Run , close the runspace, dispose the PowerShell 
        //
        public void CloseExportConnection(Microsoft.MetadirectoryServices.CloseExportConnectionRunStep exportRunStep)
        {
            
            //Stop and clean up the runspace
            myRunSpace.Close();
            // Relies on OpenExportConnection having set both fields; the runspace is closed before
            // the PowerShell object that uses it is disposed.
            myPowerShell.Dispose();

        }
  
        #endregion

        #region IMAExtensible2CallImport Members

        /// <summary>
        /// Prepares a paged import: saves the schema for later type lookups, resets the running
        /// count, resolves the script and opens the runspace that each GetImportEntries page
        /// reuses.
        /// </summary>
        public Microsoft.MetadirectoryServices.OpenImportConnectionResults OpenImportConnection(
                            System.Collections.ObjectModel.KeyedCollection<string, Microsoft.MetadirectoryServices.ConfigParameter> configParameters,
                            Microsoft.MetadirectoryServices.Schema types,
                            Microsoft.MetadirectoryServices.OpenImportConnectionRunStep importRunStep)
        {

            var util = new PowershellUtils();
            
            schema = types;

            RunStepPartition = importRunStep.StepPartition.DN;

            // Initialize the import run step variables
            myImportLastCount = 0;
            // Page size from the engine; GetImportEntries passes it to the script and stops asking
            // for pages once a page comes back shorter than this.
            myImportPageSize = importRunStep.PageSize;
            RunStepType = importRunStep.ImportType;


            //
            // First Connection - Create a single, simple command
            //  1. Retrieve the powershell file name to execute
            //  2. If load script is also supplied , check that it exists
            //  3. Create a new powershell runspace and runspace
            //
            if (configParameters.Contains(myParamStrings.runStepPowershellFileName) &&
                !string.IsNullOrEmpty(configParameters[myParamStrings.runStepPowershellFileName].Value))
            {
                // Same precedence as for export: the partition script first, then the global
                // import script, and an empty value counts as unset.
                myPowershellFile = util.resolvePSFileName(configParameters[myParamStrings.runStepPowershellFileName].Value);
            }
            else if (configParameters.Contains(myParamStrings.importPowershellFileName) &&
                !string.IsNullOrEmpty(configParameters[myParamStrings.importPowershellFileName].Value))
            {
                myPowershellFile = util.resolvePSFileName(configParameters[myParamStrings.importPowershellFileName].Value);
            }
            else
            {
                throw new System.IO.FileNotFoundException("No import powershell script was specified");
            }

            // Here the settings are read before the PowerShell object is created. The order
            // between the two does not matter, only that both happen before OpenRunSpace.
            populateConnectionProperties(configParameters);

            myPowerShell = PowerShell.Create();
            myRunSpace = util.OpenRunSpace(myRemoteServer, myUserName, myPassword, "Default");
            myPowerShell.Runspace = myRunSpace;

            #region Custom Data
            // we have to pass back some sort of information that defines 
            // which types of objects we're going to process with more calls
            String customDataValue = "Custom Data";
            #endregion

            // and this actually pack up the information. 
            Microsoft.MetadirectoryServices.OpenImportConnectionResults resultObject
                = new Microsoft.MetadirectoryServices.OpenImportConnectionResults(customDataValue);
            // The custom data is a fixed string that this class never reads back.
            return resultObject;
        }




        /// <summary>
        /// Runs the import script once per page and converts each Hashtable it outputs into a
        /// CSEntryChange. Keys starting with "." carry object metadata; every other key is either
        /// "attribute" or "attribute|operation".
        /// </summary>
        public Microsoft.MetadirectoryServices.GetImportEntriesResults GetImportEntries(Microsoft.MetadirectoryServices.GetImportEntriesRunStep importRunStep)
        {

            var util = new PowershellUtils();
            Microsoft.MetadirectoryServices.GetImportEntriesResults returnInformation;
    
            // We'll collect all the entries here
            List<Microsoft.MetadirectoryServices.CSEntryChange> csentries = new List<Microsoft.MetadirectoryServices.CSEntryChange>();


            ICollection<PSObject> results = null;
            string errormessage = null;

            myPowerShell.Commands.Clear();

            // The pipeline is rebuilt each page from the script plus four parameters, with the
            // page size and count passed as strings.
            util.AddScriptFromFile(myPowershellFile, ref myPowerShell);

            // Add the value type parameter to the runspace
            myPowerShell.AddParameter("RunStepType", RunStepType.ToString());
            myPowerShell.AddParameter("RunStepPartition", RunStepPartition);
            myPowerShell.AddParameter("PageSize", myImportPageSize.ToString());
            // Example: with page size 100 and two full pages already returned, the script gets
            // PageSize "100" and ImportLastCount "200" and should return the next page.
            myPowerShell.AddParameter("ImportLastCount", myImportLastCount.ToString());

            Boolean StatusSuccessfull = util.ExecutePowershell(myPowerShell, ref results, ref errormessage, false);

            if (!StatusSuccessfull)
            {
                // A failed script run fails the whole page with the script's error message, before
                // any entry is built.
                throw new System.Exception(errormessage);
            }

            //
            // Loop on the return list, from powershell , returned objects are hash tables
            //
            foreach (PSObject hashobject in results)
            {
                // Every object the script outputs must wrap a Hashtable. Any other type throws an
                // InvalidCastException here, outside the per-attribute catch, which fails the
                // page.
                Hashtable h = (Hashtable)hashobject.BaseObject;

                // Create a new change
                Microsoft.MetadirectoryServices.CSEntryChange change = Microsoft.MetadirectoryServices.CSEntryChange.Create();

                // Define the object type , if no type was specified , return error in state
                if (h.ContainsKey(".objectType"))
                {
                    // Cast directly to string, so a .objectType value of another type throws here
                    // and fails the page.
                    change.ObjectType = (string)h[".objectType"];
                }
                // Update the modification type 
                switch (h[".ObjectModificationType"]?.ToString().ToLower())
                {
                    // The null-conditional lookup sends a missing key to the default case, and
                    // matching ignores case, so "Add" and "ADD" both become Add.
                    case "add":
                        change.ObjectModificationType = Microsoft.MetadirectoryServices.ObjectModificationType.Add;
                        break;
                    case "delete":
                        change.ObjectModificationType = Microsoft.MetadirectoryServices.ObjectModificationType.Delete;
                        break;
                    case "update":
                        change.ObjectModificationType = Microsoft.MetadirectoryServices.ObjectModificationType.Update;
                        break;
                    case "replace":
                        change.ObjectModificationType = Microsoft.MetadirectoryServices.ObjectModificationType.Replace;
                        break;
                    default:
                        // Any unrecognised value marks the entry Unexpected; a key that is missing
                        // altogether is re-marked ObjectModificationTypeMissing further down.
                        change.ErrorCodeImport = Microsoft.MetadirectoryServices.MAImportError.Unexpected;
                        break;
                }

                //
                // A full import only accepts add and replace modification types
                //
                if (RunStepType == Microsoft.MetadirectoryServices.OperationType.Full &&
                    !change.ObjectModificationType.Equals(Microsoft.MetadirectoryServices.ObjectModificationType.Add) &&
                    !change.ObjectModificationType.Equals(Microsoft.MetadirectoryServices.ObjectModificationType.Replace))
                {
                    // Each check only assigns ErrorCodeImport, so when several checks fail, the
                    // last one to run decides the code that is reported.
                    change.ErrorCodeImport = Microsoft.MetadirectoryServices.MAImportError.Unexpected;

                }

                //
                // Set error if ObjectType is null
                // 
                if (string.IsNullOrEmpty(change.ObjectType))
                {
                    // Example: an object with neither .objectType nor .ObjectModificationType ends
                    // up as ObjectModificationTypeMissing, because that check runs after this one.
                    change.ErrorCodeImport = Microsoft.MetadirectoryServices.MAImportError.InvalidObjectType;
                }

                //
                // Set error if ObjectIModificationType is null
                // 
                if (!h.ContainsKey(".ObjectModificationType"))
                {
                    change.ErrorCodeImport = Microsoft.MetadirectoryServices.MAImportError.ObjectModificationTypeMissing;
                }

                //
                // Errors found above will skip the attributes import section
                //
                if (change.ErrorCodeImport.Equals(Microsoft.MetadirectoryServices.MAImportError.Success))
                {

                    // Iterate over the hash table for this object 
                    foreach (DictionaryEntry myDE in h)
                    {
                        // For a key such as "member|insert", the part before "|" is the attribute
                        // name and the part after it is the operation. A key without "|" leaves
                        // attrOp null.
                        String attr = myDE.Key.ToString().Split('|')[0];
                        Object valueObject = myDE.Value;
                        String attrOp = null;

                        // Stamp the attribute operation mod type id existing
                        if (myDE.Key.ToString().Contains("|"))
                        {
                            attrOp = myDE.Key.ToString().Split('|')[1];
                        }
                        
                        // skip attribute starting with .
                        if (attr.StartsWith("."))
                        {
                            // Skips metadata keys such as .objectType and .ObjectModificationType,
                            // which describe the object rather than an attribute.
                            continue;
                        }

                        // Any exception below, whether from an operation check, a schema lookup or
                        // a value cast, marks the whole entry AttributeValueConversionFailure. The
                        // loop still goes on to the remaining attributes.
                        try
                        {

                            //
                            // Attribute operation show never be null and can only be udpate 
                            // for object update modification type
                            //
                            if (change.ObjectModificationType != Microsoft.MetadirectoryServices.ObjectModificationType.Update &&
                                !string.IsNullOrEmpty(attrOp) && attrOp.ToLower() != "delete")

                            {
                                // For Add, Delete and Replace objects the switch below overwrites
                                // attrOp anyway, so what this block does in the end is reject
                                // unknown operations. For example, "title|foo" on an Add object
                                // throws and marks the entry.
                                if (attrOp.ToLower() == "insert" || attrOp.ToLower() == "replace")
                                {
                                    attrOp = "add";
                                }
                                else
                                {
                                    throw new System.InvalidOperationException("Attribute " + attr + " contained invalid operation " + attrOp);
                                }
                            }

                            //
                            // Treat add and repalce default values 
                            //
                            switch (change.ObjectModificationType)
                            {
                                case Microsoft.MetadirectoryServices.ObjectModificationType.Add:
                                    // The object's modification type decides the attribute
                                    // operation regardless of the key's suffix. Only Update
                                    // objects keep their per-attribute operation, which defaults
                                    // to replace when none is given.
                                    attrOp = "add";
                                    break;
                                case Microsoft.MetadirectoryServices.ObjectModificationType.Delete:
                                    attrOp = "delete";
                                    break;
                                case Microsoft.MetadirectoryServices.ObjectModificationType.Replace:
                                    attrOp = "replace";
                                    break;
                                case Microsoft.MetadirectoryServices.ObjectModificationType.Update:
                                    if (string.IsNullOrEmpty(attrOp))
                                        attrOp = "replace";
                                    break;

                            }


                            // First get the attribute type from the schema , so we can cast the objects
                            Microsoft.MetadirectoryServices.AttributeType attrType
                                = schema.Types[change.ObjectType].Attributes[attr].DataType;


                            // Anchor attributes are handled before the multi-valued check, and
                            // they also set the DN from the value's string form. A null anchor
                            // value throws and is caught as a conversion failure.
                            if (schema.Types[change.ObjectType].AnchorAttributes.Contains(attr))
                            {
                                if (valueObject == null)
                                    throw new Microsoft.MetadirectoryServices.InvalidDNException("DN Attribute value is null");
        
                                change.AnchorAttributes.Add(
                                        Microsoft.MetadirectoryServices.AnchorAttribute.Create(attr, valueObject)
                                        );
                                change.DN = valueObject.ToString();
                            }
                            else if (schema.Types[change.ObjectType].Attributes[attr].IsMultiValued)
                            {
                                // Multi-valued values must arrive as an object array, such as a
                                // PowerShell array. A single scalar fails this cast and marks the
                                // entry.
                                IList<object> theAttributeValues = ((object[])myDE.Value);

                                switch (attrOp.ToLower())
                                {
                                    // An empty array under add produces no change. Under replace
                                    // it becomes a delete of the attribute, so @() with
                                    // "member|replace" clears member.
                                    case "add":
                                        if (theAttributeValues.Count > 0)
                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeAdd(attr, theAttributeValues));
                                        break;
                                    case "replace":
                                        if (theAttributeValues.Count > 0)
                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeReplace(attr, theAttributeValues));
                                        else
                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeDelete(attr));
                                        break;

                                    // Value-level inserts merge into an existing change for the
                                    // same attribute. For example, keys "member|insert" = @("a")
                                    // and "member|remove" = @("b") give one update change holding
                                    // ValueAdd a and ValueDelete b, in the Hashtable's enumeration
                                    // order.
                                    case "insertvalue":
                                    case "insert":
                                        List<Microsoft.MetadirectoryServices.ValueChange> addValueList = new List<Microsoft.MetadirectoryServices.ValueChange>();
                                        if (change.AttributeChanges.Contains(attr))
                                        {
                                            foreach (Object value in theAttributeValues)
                                                change.AttributeChanges[attr].ValueChanges.Add(Microsoft.MetadirectoryServices.ValueChange.CreateValueAdd(value));

                                        }
                                        else
                                        {
                                            foreach (Object value in theAttributeValues)
                                                addValueList.Add(Microsoft.MetadirectoryServices.ValueChange.CreateValueAdd(value));

                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeUpdate(attr, addValueList));
                                        }
                                        break;

                                    // Mirrors the insert case with value deletes, and reuses a
                                    // change already created for the attribute by an earlier key.
                                    case "remove":
                                    case "removevalue":
                                        List<Microsoft.MetadirectoryServices.ValueChange> deleteValueList = new List<Microsoft.MetadirectoryServices.ValueChange>();
                                        if (change.AttributeChanges.Contains(attr))
                                        {
                                            foreach (Object value in theAttributeValues)
                                                change.AttributeChanges[attr].ValueChanges.Add(Microsoft.MetadirectoryServices.ValueChange.CreateValueDelete(value));

                                        }
                                        else
                                        {

                                            foreach (Object value in theAttributeValues)
                                                deleteValueList.Add(Microsoft.MetadirectoryServices.ValueChange.CreateValueDelete(value));

                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeUpdate(attr, deleteValueList));
                                        }
                                        break;

                                    // Removes the whole attribute; the supplied values are not
                                    // read.
                                    case "delete":
                                        change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeDelete(attr));
                                        break;


                                }
                            }
                            else
                            {

                                // Single-valued attributes handle only add, replace and delete, so
                                // an Update key such as "title|insert" adds no change here.
                                switch (attrOp.ToLower())
                                {
                                    case "add":
                                        // A null value is skipped under add, while under replace
                                        // it becomes a delete of the attribute.
                                        if (!object.ReferenceEquals(valueObject, null))
                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeAdd(attr, valueObject));
                                        break;
                                    case "replace":
                                        if (!object.ReferenceEquals(valueObject, null))
                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeReplace(attr, valueObject));
                                        else
                                            change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeDelete(attr));
                                        break;

                                    case "delete":
                                        change.AttributeChanges.Add(Microsoft.MetadirectoryServices.AttributeChange.CreateAttributeDelete(attr));
                                        break;

                                }
                            }
                        }
                        catch (Exception)
                        {
                            change.ErrorCodeImport = Microsoft.MetadirectoryServices.MAImportError.AttributeValueConversionFailure;
                        }

                    }
                }
                // Entries are added even when ErrorCodeImport is set, so the engine gets each
                // object's error instead of the whole page failing.
                csentries.Add(change);

            }


            // The first page of a run starts the file again and later pages append to it, so it
            // holds the entries of the current run. It is only a debug aid, so a page does not
            // fail because the file cannot be written.
            try
            {
                using (var logFile = new System.IO.StreamWriter("C:\\psLog.txt", myImportLastCount > 0)) {
                    foreach (var csentry in csentries) {
                        logFile.WriteLine("DN = " + csentry.DN);
                        logFile.WriteLine("ObjectModificationType = " + csentry.ObjectModificationType.ToString());
                        logFile.WriteLine("ObjectType = " + csentry.ObjectType);
                        foreach (var anchorAttr in csentry.AnchorAttributes) {
                            logFile.WriteLine("AcnhorAttr:" + anchorAttr.Name + " = " + anchorAttr.Value);
                        }
                        foreach (var changedAttr in csentry.ChangedAttributeNames) {
                            logFile.WriteLine("ChangedAttributeName:" + changedAttr);
                        }
                        foreach (var changedAttr in csentry.AttributeChanges) {
                            foreach (var newValue  in changedAttr.ValueChanges) { 
                                // Only value-level changes are written per line; a whole-attribute
                                // delete carries no value changes and appears only in the changed
                                // attribute names above.
                                logFile.WriteLine(changedAttr.Name + " [" + newValue.ModificationType.ToString() + "] = " + newValue.Value.ToString());
                            }

                        }
                    }
                    logFile.Flush();
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
            }



            // Counted only after the log write, so on the first page of a run the count is still 0
            // and the log file is started again.
            myImportLastCount = myImportLastCount + csentries.Count;
            returnInformation = new Microsoft.MetadirectoryServices.GetImportEntriesResults();
            returnInformation.CSEntries = csentries;
            returnInformation.CustomData = "Custom Data";


            // Example: with page size 100, a page of 100 asks for another call and a page of 37
            // ends the import. When the total is an exact multiple of the page size, one extra
            // call returning 0 entries ends it.
            if (csentries.Count < myImportPageSize)
            {
                returnInformation.MoreToImport = false;
            }
            else
            {
                returnInformation.MoreToImport = true;
            }
           return returnInformation;

        }

        /// <summary>
        /// Read-only limits that report the fixed initial values; unlike the export maximum, no run
        /// step changes them.
        /// </summary>
        public int ImportMaxPageSize
        {
            get
            {
                return m_importMaxPageSize;
            }
        }

        public int ImportDefaultPageSize
        {
            get
            {
                return m_importDefaultPageSize;
            }
        }


        /// <summary>
        /// Releases the runspace opened by OpenImportConnection; like the export close, it relies
        /// on the open call having run first.
        /// </summary>
        public Microsoft.MetadirectoryServices.CloseImportConnectionResults CloseImportConnection(Microsoft.MetadirectoryServices.CloseImportConnectionRunStep importRunStepInfo)
        {
            //Stop and clean up the runspace
            myRunSpace.Close();
            myPowerShell.Dispose();

            Microsoft.MetadirectoryServices.CloseImportConnectionResults returnInformation = new Microsoft.MetadirectoryServices.CloseImportConnectionResults();
            returnInformation.CustomData = "Import finished, closing powershell";

            return returnInformation;
        }
        #endregion

        #region IMAExtensible2GetSchema Members

        /// <summary>
        /// Runs the schema script in a runspace of its own and merges each Hashtable it outputs
        /// into a new Schema through schemaUtils. It returns null when no schema file is set or
        /// when anything throws, and writes the outcome to the event log.
        /// </summary>
        public Microsoft.MetadirectoryServices.Schema GetSchema(System.Collections.ObjectModel.KeyedCollection<string, Microsoft.MetadirectoryServices.ConfigParameter> configParameters)
        {
            //
            // Build the schhema object
            //
            Microsoft.MetadirectoryServices.Schema mySchema = Microsoft.MetadirectoryServices.Schema.Create();

 
            var util = new PowershellUtils();
            try
            {
                string mySchemaPSFile = null;
                // This path is not checked for existence here; Connectivity validation performs
                // that check when the settings are saved.
                if (configParameters.Contains(myParamStrings.SchemaFile))
                {
                    mySchemaPSFile = util.resolvePSFileName(configParameters[myParamStrings.SchemaFile].Value);
                }

                if (string.IsNullOrEmpty(mySchemaPSFile))
                {
                    return null;
                }

                myPowerShell = PowerShell.Create();
                // Passing true selects the schema branch in populateConnectionProperties, so the
                // local-schema check box can keep this run local even when remote PowerShell is
                // on.
                populateConnectionProperties(configParameters,true);
                myRunSpace = util.OpenRunSpace(myRemoteServer, myUserName, myPassword, "Default");
                myPowerShell.Runspace = myRunSpace;
                util.AddScriptFromFile(mySchemaPSFile, ref myPowerShell);

                ICollection<PSObject> results = null;
                string errormessage = null;
                bool StatusSuccessfull = util.ExecutePowershell(myPowerShell, ref results, ref errormessage, true);

                //
                // Dispose the runspace and powershell 
                //
                myRunSpace.Close();
                // The runspace and PowerShell object are released before the results are read, so
                // nothing below needs them.
                myPowerShell.Dispose();

                if (StatusSuccessfull)
                {
                    schemaUtils schemaUtil = new schemaUtils();

                    foreach (PSObject hashobject in results)
                    {
                        // Each output object must wrap a Hashtable; any other type throws, and the
                        // catch below then returns null.
                        Hashtable resultHashTable = (Hashtable)hashobject.BaseObject;
                        schemaUtil.AddToSchemaFromHashTable(resultHashTable, ref mySchema);
                    }
                }

                EventLog.WriteEntry("FIM.Powershell.XMA", "Schema refresh completed", EventLogEntryType.SuccessAudit);
                return mySchema;
            }
            catch (Exception ex)
            {
                // Either field may still be null, or left over from an earlier call, depending on
                // where the exception happened, hence the null checks before disposing.
                if (myRunSpace != null) myRunSpace.Dispose();
                if (myPowerShell != null) myPowerShell.Dispose();
                EventLog.WriteEntry("FIM.Powershell.XMA", "Schema refresh failed with following error : " + System.Environment.NewLine + ex.Message, EventLogEntryType.Error);
                return null;
            }
        }

        #endregion

        #region IMAExtensible2GetCapabilities Members


        /// <summary>
        /// Builds a fixed capability set on every read. Delta import, full export, renames,
        /// object-replace exports and concurrent operation are declared whatever the configuration
        /// says.
        /// </summary>
        public Microsoft.MetadirectoryServices.MACapabilities Capabilities
        {
            get
            {
                //
                // Build the capabilities 
                //
                Microsoft.MetadirectoryServices.MACapabilities myCapabilities = new Microsoft.MetadirectoryServices.MACapabilities();
                myCapabilities.ObjectConfirmation = Microsoft.MetadirectoryServices.MAObjectConfirmation.Normal;
                myCapabilities.ExportPasswordInFirstPass = true;
                myCapabilities.ConcurrentOperation = true;
                myCapabilities.ObjectRename = true;
                myCapabilities.DeleteAddAsReplace = true;
                myCapabilities.DeltaImport = true;
                myCapabilities.DistinguishedNameStyle = Microsoft.MetadirectoryServices.MADistinguishedNameStyle.Generic;
                myCapabilities.ExportType = Microsoft.MetadirectoryServices.MAExportType.ObjectReplace;
                myCapabilities.NoReferenceValuesInFirstExport = false;
                myCapabilities.Normalizations = Microsoft.MetadirectoryServices.MANormalizations.None;
                myCapabilities.FullExport = true;

                return myCapabilities;
            }
        }

        #endregion

        #region IMAExtensible2GetParameters Members

        /// <summary>
        /// Returns the setting definitions for one configuration page. The names come from
        /// myParamStrings, so the same constants are used when the values are read back in
        /// populateConnectionProperties and the open calls.
        /// </summary>
        public IList<Microsoft.MetadirectoryServices.ConfigParameterDefinition> GetConfigParameters(KeyedCollection<string, Microsoft.MetadirectoryServices.ConfigParameter> configParameters, Microsoft.MetadirectoryServices.ConfigParameterPage page)
        {

            //
            // Create the list of parameters
            // 
            List<Microsoft.MetadirectoryServices.ConfigParameterDefinition> returnparameters = new List<Microsoft.MetadirectoryServices.ConfigParameterDefinition>();


            //
            // The one is the definition of the remaining parameters in the config page
            //
            switch (page)
            {
                case Microsoft.MetadirectoryServices.ConfigParameterPage.Connectivity:

                    #region Connectivity Properties

                    // Use remote powershell
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateCheckBoxParameter(myParamStrings.enableRemotePowershell,
                                                                                                false));
                    
                    // Define the rest of the connectivity parameters , Remote server name and credentials 
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter
                                                (myParamStrings.remoteServer, "", System.Environment.MachineName));

                    // The user name starts empty, while the server and domain default to this
                    // machine's name and the current user's domain.
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter
                                                (myParamStrings.userName, "")); 

                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter
                                                (myParamStrings.domain, "", System.Environment.UserDomainName));

                    // Encrypted, which is why populateConnectionProperties reads the password
                    // through SecureValue instead of Value.
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateEncryptedStringParameter
                                                (myParamStrings.password, ""));

                    #endregion

                    #region Schema Initialization Connectivity Parameters
                    // Define a divider , to make this section standout 
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateDividerParameter());

                    

                    // Next we have the schema update mechanics
                    // If checked , run powershell with admin privs in currect host and not remotly
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateCheckBoxParameter(myParamStrings.disableRemoteSchemaUpdate,
                                                                                                true));
                                                                                                
                    // Schema file definition and related help text
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter(myParamStrings.SchemaFile, ""));                                               
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateLabelParameter(myParamStrings.SchemaFileHelpText));
                    
                    #endregion

                    #region Adv. Connectivity Paramerters
                    // The chosen option is read back under MAExportTypeConfigName and mapped to
                    // MyExportType in ValidateConfigParameters.
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateDropDownParameter(myParamStrings.MAExportTypeConfigName, myParamStrings.MAExportTypeList, false));
                    #endregion

                    break;

                case Microsoft.MetadirectoryServices.ConfigParameterPage.Global:
                    // The global script names are the fallback that the open calls use when the
                    // partition page leaves its script name empty.
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter(myParamStrings.importPowershellFileName, ""));
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter(myParamStrings.exportPowershellFileName, ""));
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateDividerParameter());
                    break;

                case Microsoft.MetadirectoryServices.ConfigParameterPage.Partition:

                    // Partition settings override global ones: the force-local box skips remote
                    // credentials, and the script name here takes precedence over the global
                    // import or export script.
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateCheckBoxParameter(myParamStrings.forceLocalRunSpace,
                                                                                                false));

                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateStringParameter(myParamStrings.runStepPowershellFileName, ""));
                    returnparameters.Add(Microsoft.MetadirectoryServices.ConfigParameterDefinition.CreateCheckBoxParameter(myParamStrings.treatWarningsAsError, false));
           
                    break;

                case Microsoft.MetadirectoryServices.ConfigParameterPage.RunStep:
                    // The run-step page defines no settings, so an empty list is returned.
                    break;
               
            }

            return returnparameters;
        }

        /// <summary>
        /// Checks one page's settings. Each failing check overwrites Code, ErrorParameter and
        /// ErrorMessage, so when several checks fail, the last one found is reported.
        /// </summary>
        public Microsoft.MetadirectoryServices.ParameterValidationResult ValidateConfigParameters(KeyedCollection<string, Microsoft.MetadirectoryServices.ConfigParameter> configParameters, Microsoft.MetadirectoryServices.ConfigParameterPage page)
        {

            //
            // Create the list of parameters
            // 
            networkUtils myNetUtil = new networkUtils();

            Microsoft.MetadirectoryServices.ParameterValidationResult results = new Microsoft.MetadirectoryServices.ParameterValidationResult();
            //
            // validation is page based
            //
            PowershellUtils psUtil = new PowershellUtils();

            switch (page)
            {
                case Microsoft.MetadirectoryServices.ConfigParameterPage.Connectivity:
                        //
                        // Check if the schema file is valid and exist 
                        //
                        mySchemaPSFile = psUtil.resolvePSFileName(configParameters[myParamStrings.SchemaFile].Value);
                        // The Schema File key must exist on this page because it is read by
                        // indexer without a Contains check. An empty resolved name fails, and the
                        // break skips the remote checks.
                        if (string.IsNullOrEmpty(mySchemaPSFile))
                        {
                            results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                            results.ErrorParameter = myParamStrings.SchemaFile;
                            results.ErrorMessage = "Schema File is not specified";
                            break;
                        }
                        else
                        {
                            // Existence is checked on the resolved path, and the message reports
                            // that path rather than the raw setting.
                            if (!System.IO.File.Exists(mySchemaPSFile))
                            {
                                results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                                results.ErrorParameter = myParamStrings.SchemaFile;
                                results.ErrorMessage = mySchemaPSFile +
                                    ", File not found";
                                break;
                            }

                        }


                        // Fills myRemoteServer only when remote PowerShell is enabled and not
                        // forced local, so the ping and user-name checks below apply only to
                        // remote setups.
                        populateConnectionProperties(configParameters);

                    if (!string.IsNullOrEmpty(myRemoteServer))
                    {
                        //ping the server to see if it is reachable
                        if (!myNetUtil.pingHost(myRemoteServer, out _))
                        {
                            // Only reachability matters here; the ping's second output is
                            // discarded. A missing user name, checked next, replaces this error if
                            // both fail.
                            results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                            results.ErrorParameter = "RemoteServer error";
                            results.ErrorMessage = "Faild to connecto to host " + myRemoteServer;
                        }

                        //
                        // Verify username is defined
                        //
                        if (string.IsNullOrEmpty(configParameters[myParamStrings.userName].Value))
                        {
                            results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                            results.ErrorParameter = myParamStrings.userName;
                            results.ErrorMessage = "User Name not specified";
                        }
                    }

                    // As a side effect of validation, stores the export type choice in
                    // MyExportType; an option not in the switch leaves the field unchanged.
                    if (configParameters.Contains(myParamStrings.MAExportTypeConfigName))
                    {
                        switch (configParameters[myParamStrings.MAExportTypeConfigName].Value)
                        {
                            case "AttributeReplace":
                                MyExportType = Microsoft.MetadirectoryServices.MAExportType.AttributeReplace;
                                break;
                            case "AttributeUpdate":
                                MyExportType = Microsoft.MetadirectoryServices.MAExportType.AttributeUpdate;
                                break;
                            case "ObjectReplace":
                                MyExportType = Microsoft.MetadirectoryServices.MAExportType.ObjectReplace;
                                break;
                        }


                    }
                    break;

                case Microsoft.MetadirectoryServices.ConfigParameterPage.Global:

                    // 
                    // Check if export powershell file exists , if was provided on this page
                    //
                    if (configParameters.Contains(myParamStrings.exportPowershellFileName))
                    {
                        // Resolving also overwrites myPowershellFile. The import check that
                        // follows replaces both that field and any export error set here.
                        myPowershellFile = psUtil.resolvePSFileName(configParameters[myParamStrings.exportPowershellFileName].Value);
                        if (string.IsNullOrEmpty(myPowershellFile))
                        {
                            results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                            results.ErrorParameter = myParamStrings.exportPowershellFileName;
                            results.ErrorMessage = "Unable to find export file : " + configParameters[myParamStrings.exportPowershellFileName].Value;
                        }
                    }

                    //
                    // Check if import powershell file exists , if was provided on this page
                    //
                    if (configParameters.Contains(myParamStrings.importPowershellFileName))
                    {
                        myPowershellFile = psUtil.resolvePSFileName(configParameters[myParamStrings.importPowershellFileName].Value);
                        if (string.IsNullOrEmpty(myPowershellFile))
                        {
                            results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                            results.ErrorParameter = myParamStrings.importPowershellFileName;
                            results.ErrorMessage = "Unable to find import file : " + configParameters[myParamStrings.importPowershellFileName].Value;
                        }
                    }
                    break;

                case Microsoft.MetadirectoryServices.ConfigParameterPage.Partition:
                    // 
                    // Check if powershell file exists , if was provided on this page
                    //
                    if (configParameters.Contains(myParamStrings.runStepPowershellFileName))
                    {
                        // Same check for the partition-level script, which the open calls prefer
                        // over the global import or export script.
                        myPowershellFile = psUtil.resolvePSFileName(configParameters[myParamStrings.runStepPowershellFileName].Value);
                        if (string.IsNullOrEmpty(myPowershellFile))
                        {
                            results.Code = Microsoft.MetadirectoryServices.ParameterValidationResultCode.Failure;
                            results.ErrorParameter = myParamStrings.runStepPowershellFileName;
                            results.ErrorMessage = "Unable to find export file : " + configParameters[myParamStrings.runStepPowershellFileName].Value;
                        }
                    }
                    break;
                
            }
            return results;
        }

        #endregion

        #region Common Functions

        /// <summary>
        /// Resets the remote server, user and password, then fills them only for a remote run;
        /// every early return leaves them null, as OpenRunSpace receives them in the local cases.
        /// Example: with remote enabled and a schema read while the local-schema box is ticked, it
        /// returns with all three null.
        /// </summary>
        public void populateConnectionProperties(KeyedCollection<string, Microsoft.MetadirectoryServices.ConfigParameter> configParameters, bool performSchemaUpdate=false)
        {
            myRemoteServer = null;
            myUserName = null;
            myPassword = null;
            bool forceLocalRunSpace = false;

            // Retrieve the remote network information
            bool remotePowershellEnabled = configParameters[myParamStrings.enableRemotePowershell].Value.Equals("1");
            // Both check boxes are read by indexer, so the Connectivity settings must be present;
            // a box counts as ticked only when its value is exactly "1".
            bool localSchemaOnly = configParameters[myParamStrings.disableRemoteSchemaUpdate].Value.Equals("1");

            // Retrive the remtoe/local selection for non schema assembly
            if (configParameters.Contains(myParamStrings.forceLocalRunSpace))
            {
                // Read only when present, since the setting belongs to the partition page; when it
                // is absent the run is not forced local.
                forceLocalRunSpace = configParameters[myParamStrings.forceLocalRunSpace].Value.Equals("1");
            }


            //
            // Run has admin privilages in current host (non remote)
            //
            if (performSchemaUpdate)
            {
                  // The local-schema box matters only for schema reads; import and export runs
                  // pass false and skip this test.
                  if (localSchemaOnly)
                    {
                        return;
                    }
            }
            //
            // We are not schema update and not ep , run local
            //
            if (!remotePowershellEnabled)
            {
                return;
            }

            
            if (forceLocalRunSpace || !remotePowershellEnabled)
                return;



            // Both the server and user keys are required; if either is missing, the server stays
            // null even with remote PowerShell enabled.
            if (configParameters.Contains(myParamStrings.remoteServer) &&
                configParameters.Contains(myParamStrings.userName))
            {
                myRemoteServer = configParameters[myParamStrings.remoteServer].Value;

                // Example: domain "DOM" and user "svc" give "DOM\svc"; without a Domain key the
                // bare user name is used.
                if (configParameters.Contains(myParamStrings.domain))
                    myUserName = configParameters[myParamStrings.domain].Value +
                                    "\\" +
                                    configParameters[myParamStrings.userName].Value;
                else
                    myUserName = configParameters[myParamStrings.userName].Value;

                
                if (configParameters.Contains(myParamStrings.password))
                {
                    // The password is passed on as a SecureString; this class never turns it into
                    // plain text.
                    myPassword = configParameters[myParamStrings.password]
                                    .SecureValue;
                }
            }
        }
        #endregion

    }
}
