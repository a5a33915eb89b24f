/*
 * Implements a file-based management agent that passes import and export data through files in the
 * MA folder rather than connecting to a system itself. GetConfigParameters declares the settings
 * shown on each configuration page, and the later run steps read those same settings back by name.
 * WriteImportFile appends to the engine's import file the MA-folder path of the file configured
 * for the current import type. ReadExportFile copies the engine's export file to the configured
 * export file in the chosen encoding. Capabilities reports delta import and attribute-replace
 * export, and ValidateConfigParameters accepts any values.
 */
using Microsoft.MetadirectoryServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Collections;

namespace FIM.ECMA2.FileBased.Powershell
{
    public class EzmaExtension :
      IMAExtensible2FileImport,
      IMAExtensible2FileExport,
      IMAExtensible2GetCapabilities,
      IMAExtensible2GetParameters
    {
        // MA configuration parameter names
        private struct myParamStrings
        {
            // schema settings
            public const string disableRemoteSchemaUpdate = "Perform schema update localy";
            public const string SchemaFile = "Schema File";
            public const string SchemaFileHelpText = "* Schema powershell script to execute and build schema definition";

            // Powershell Remote Connection Prarams names.
            public const string enableRemotePowershell = "Enable remote powershell";
            public const string remoteServer = "Remote Server";
            public const string userName = "User Name";
            public const string domain = "Domain";
            public const string password = "Password";
            public const string validateRemotePowershell = "Validate Remote Powershell Execution";
            public const string validateRemotePowershellHelpText = "* Executes a Get-Host command on specified remote host to validate the functionality";

            // Powershell execution config params
            public const string PowershellFileName = "Powershell File Name";
            public const string treatWarningsAsError = "Treat warnings as error";
            public const string forceLocalRunSpace = "Run powershell localy";

            // export params
            public const string MAExportTypeLabel = "Object Export type";
            public const string MAExportTypeConfigName = "MAExportType";
            public const string MAExportTypeList = "AttributeReplace,AttributeUpdate,ObjectReplace";

            // import params
            public const string FullImportFile = "Full Import File";
            public const string DeltaImportFile = "Delta Import File";
            public const string FullObjectImportFile = "Full Object Import File";

            // export params
            public const string ExportFile = "Export File";
            public const string ExportEncoding = "Export Encoding";

            /// <summary>
            /// These dropdown choices must match the case labels in ReadExportFile exactly, because
            /// a value that matches none of them falls through to UTF8.
            /// </summary>
            public const string ExportEncodingOptions = "ASCII,Unicode,UTF8";
            public const string ExportEncodingDefaultOption = "UTF8";
        }

        public EzmaExtension()
        {
        }
        #region "IMAExtensible2FileImport"

        //-------------------------------------------------------------------------
        /// <summary>
        /// Capabilities
        /// </summary>

        public MACapabilities Capabilities
        {
            get
            {
                // The getter builds a new capabilities object on every read, so changing the
                // returned object does not change later reads.
                MACapabilities myCapabilities = new MACapabilities();
                myCapabilities.ConcurrentOperation = true;
                myCapabilities.ObjectRename = false;
                myCapabilities.DeleteAddAsReplace = true;
                myCapabilities.DeltaImport = true;
                myCapabilities.DistinguishedNameStyle = MADistinguishedNameStyle.None;
                myCapabilities.ExportType = MAExportType.AttributeReplace;
                myCapabilities.NoReferenceValuesInFirstExport = false;
                myCapabilities.Normalizations = MANormalizations.None;

                return myCapabilities;
            }
        }
        //-------------------------------------------------------------------------
        public IList<ConfigParameterDefinition> GetConfigParameters(KeyedCollection<string, ConfigParameter> configParameters, ConfigParameterPage page)
        {
            List<ConfigParameterDefinition> parameters = new List<ConfigParameterDefinition>();

            // The Connectivity, RunStep and any unlisted pages get an empty list, so they show no
            // settings from this agent.
            switch (page)
            {
                case ConfigParameterPage.Connectivity:
                    break;

                case ConfigParameterPage.Global:
                    // These Global-page names are the keys that WriteImportFile and ReadExportFile
                    // later look up, so each run step depends on its setting existing.
                    parameters.Add(ConfigParameterDefinition.CreateStringParameter(myParamStrings.FullObjectImportFile, ""));
                    parameters.Add(ConfigParameterDefinition.CreateStringParameter(myParamStrings.FullImportFile, ""));
                    parameters.Add(ConfigParameterDefinition.CreateStringParameter(myParamStrings.DeltaImportFile, ""));
                    parameters.Add(ConfigParameterDefinition.CreateStringParameter(myParamStrings.ExportFile, ""));
                    parameters.Add(ConfigParameterDefinition.CreateDropDownParameter(myParamStrings.ExportEncoding, myParamStrings.ExportEncodingOptions, false, myParamStrings.ExportEncodingDefaultOption));
                    break;

                case ConfigParameterPage.RunStep:
                    break;

                case ConfigParameterPage.Partition:
                    // The Partition page holds the PowerShell run options, which are declared here
                    // but never read by the shown run steps.
                    parameters.Add(ConfigParameterDefinition.CreateCheckBoxParameter(myParamStrings.forceLocalRunSpace, false));
                    parameters.Add(ConfigParameterDefinition.CreateStringParameter(myParamStrings.PowershellFileName, ""));
                    parameters.Add(ConfigParameterDefinition.CreateCheckBoxParameter(myParamStrings.treatWarningsAsError, false));
                    break;

                default:
                    break;
            }
            return parameters;
        }


        //-------------------------------------------------------------------------
        public ParameterValidationResult
          ValidateConfigParameters(KeyedCollection<String, ConfigParameter> configParameters,
                                   ConfigParameterPage page)
        {
            // The result is returned without inspecting configParameters or page, so no setting is
            // ever rejected.
            ParameterValidationResult results = new ParameterValidationResult();
            return results;
        }
        //-------------------------------------------------------------------------
        public WriteImportFileResults WriteImportFile(KeyedCollection<string, ConfigParameter> configParameters, Schema types, WriteImportFileRunStep importRunStep)
        {
            // The second argument opens the file in append mode, so the path lines go after any
            // existing content, and the file is created if it does not exist.
            StreamWriter writer = new StreamWriter(importRunStep.FilePath, true);
            string path = null;
            // For an import type other than Full, FullObject or Delta, path stays null, and
            // WriteLine(null) writes only a line break, giving two empty lines.
            switch (importRunStep.ImportType)
            {
                case OperationType.Full:
                    path = MAUtils.MAFolder + "\\" + configParameters[myParamStrings.FullImportFile].Value;
                    break;

                case OperationType.FullObject:
                    path = MAUtils.MAFolder + "\\" + configParameters[myParamStrings.FullObjectImportFile].Value;
                    break;

                case OperationType.Delta:
                    path = MAUtils.MAFolder + "\\" + configParameters[myParamStrings.DeltaImportFile].Value;
                    break;

                default:
                    break;
            }
            // The output is the data file path followed by a blank line.
            writer.WriteLine(path);
            writer.WriteLine();
            writer.Close();
            // An empty results object is returned, so no settings are passed back to the engine.
            return new WriteImportFileResults();
        }
        //-------------------------------------------------------------------------
        public void ReadExportFile(KeyedCollection<string, ConfigParameter> configParameters, Schema types, ReadExportFileRunStep exportRunStep)
        {
            // The engine's export data is written to the configured export file in the MA folder.
            Encoding encoding;
            // The lookup throws if the Export Encoding setting is missing, and any value other
            // than ASCII or Unicode, including UTF8, selects UTF-8.
            switch (configParameters[myParamStrings.ExportEncoding].Value)
            {
                case "ASCII":
                    encoding = Encoding.ASCII;
                    break;

                case "Unicode":
                    encoding = Encoding.Unicode;
                    break;

                default:
                    encoding = Encoding.UTF8;
                    break;
            }
            // Path.Combine returns the configured value unchanged when it is an absolute path, so
            // the export can land outside the MA folder.
            string path = Path.Combine(MAUtils.MAFolder, configParameters[myParamStrings.ExportFile].Value);
            // The whole export file is read into memory, with its encoding detected from a byte
            // order mark or assumed to be UTF-8. It is then written out in the chosen encoding,
            // overwriting any earlier copy. With UTF8 or Unicode, a byte order mark is written
            // first.
            File.WriteAllText(path, File.ReadAllText(exportRunStep.FilePath), encoding);
        }

        #endregion
    }
}
