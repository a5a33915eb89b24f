// Stand-in for the FIM Synchronization Service's extension API (Microsoft.MetadirectoryServicesEx):
// the interfaces a management agent implements, the configuration the engine hands in and the
// results and run steps it exchanges with the agent. The engine itself is not here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security;

namespace Microsoft.MetadirectoryServices
{
    public interface IMAExtensible2GetCapabilities
    {
        MACapabilities Capabilities { get; }
    }

    public interface IMAExtensible2GetParameters
    {
        IList<ConfigParameterDefinition> GetConfigParameters(KeyedCollection<string, ConfigParameter> configParameters, ConfigParameterPage page);
        ParameterValidationResult ValidateConfigParameters(KeyedCollection<string, ConfigParameter> configParameters, ConfigParameterPage page);
    }

    public interface IMAExtensible2GetSchema
    {
        Schema GetSchema(KeyedCollection<string, ConfigParameter> configParameters);
    }

    public interface IMAExtensible2CallImport
    {
        int ImportDefaultPageSize { get; }
        int ImportMaxPageSize { get; }
        OpenImportConnectionResults OpenImportConnection(KeyedCollection<string, ConfigParameter> configParameters, Schema types, OpenImportConnectionRunStep importRunStep);
        GetImportEntriesResults GetImportEntries(GetImportEntriesRunStep importRunStep);
        CloseImportConnectionResults CloseImportConnection(CloseImportConnectionRunStep importRunStepInfo);
    }

    public interface IMAExtensible2CallExport
    {
        int ExportDefaultPageSize { get; set; }
        int ExportMaxPageSize { get; set; }
        void OpenExportConnection(KeyedCollection<string, ConfigParameter> configParameters, Schema types, OpenExportConnectionRunStep exportRunStep);
        PutExportEntriesResults PutExportEntries(IList<CSEntryChange> csentries);
        void CloseExportConnection(CloseExportConnectionRunStep exportRunStep);
    }

    public interface IMAExtensible2FileImport
    {
        WriteImportFileResults WriteImportFile(KeyedCollection<string, ConfigParameter> configParameters, Schema types, WriteImportFileRunStep importRunStep);
    }

    public interface IMAExtensible2FileExport
    {
        void ReadExportFile(KeyedCollection<string, ConfigParameter> configParameters, Schema types, ReadExportFileRunStep exportRunStep);
    }

    public enum ConfigParameterPage { Connectivity, Global, Partition, RunStep }

    public enum ConfigParameterType { String, EncryptedString, CheckBox, Label, Divider, DropDown }

    public class ConfigParameterDefinition
    {
        public string Name { get; private set; }
        public ConfigParameterType Type { get; private set; }
        public string DefaultValue { get; private set; }

        private static ConfigParameterDefinition Create(string name, ConfigParameterType type, string defaultValue)
        {
            return new ConfigParameterDefinition { Name = name, Type = type, DefaultValue = defaultValue };
        }

        /// <summary>
        /// The regex argument is ignored in this stub, whereas the library keeps it so the engine
        /// can check entered values against it.
        /// </summary>
        public static ConfigParameterDefinition CreateStringParameter(string name, string regex, string defaultValue = "")
        {
            return Create(name, ConfigParameterType.String, defaultValue);
        }

        /// <summary>
        /// As with plain strings, the regex is ignored here.
        /// </summary>
        public static ConfigParameterDefinition CreateEncryptedStringParameter(string name, string regex)
        {
            return Create(name, ConfigParameterType.EncryptedString, "");
        }

        public static ConfigParameterDefinition CreateCheckBoxParameter(string name, bool defaultValue)
        {
            return Create(name, ConfigParameterType.CheckBox, defaultValue ? "1" : "0");
        }

        // With no default the engine shows the first choice of the comma-separated list.
        public static ConfigParameterDefinition CreateDropDownParameter(string name, string values, bool extensible, string defaultValue = null)
        {
            return Create(name, ConfigParameterType.DropDown, defaultValue ?? values.Split(',')[0]);
        }

        public static ConfigParameterDefinition CreateLabelParameter(string text)
        {
            return Create(text, ConfigParameterType.Label, null);
        }

        public static ConfigParameterDefinition CreateDividerParameter()
        {
            return Create(null, ConfigParameterType.Divider, null);
        }
    }

    public class ConfigParameter
    {
        public ConfigParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        public SecureString SecureValue
        {
            get
            {
                SecureString secure = new SecureString();
                foreach (char c in Value ?? "")
                {
                    secure.AppendChar(c);
                }
                return secure;
            }
        }
    }

    // The engine's side: the configuration parameters by name.
    public class ConfigParameterKeyedCollection : KeyedCollection<string, ConfigParameter>
    {
        protected override string GetKeyForItem(ConfigParameter item)
        {
            return item.Name;
        }
    }

    public enum ParameterValidationResultCode { Success, Failure }

    public class ParameterValidationResult
    {
        public ParameterValidationResultCode Code { get; set; } = ParameterValidationResultCode.Success;
        public string ErrorParameter { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// These four enums hold fewer members than the library's; for example, the library's
    /// MADistinguishedNameStyle also has Ldap, and its MAExportType also has
    /// MultivaluedReferenceAttributeUpdate.
    /// </summary>
    public enum MAExportType { AttributeReplace, AttributeUpdate, ObjectReplace }
    public enum MAObjectConfirmation { Normal }
    public enum MADistinguishedNameStyle { None, Generic }
    public enum MANormalizations { None }

    /// <summary>
    /// Only part of the library's capability flags are here; the library also has flags such as
    /// SupportImport and SupportExport.
    /// </summary>
    public class MACapabilities
    {
        public MAObjectConfirmation ObjectConfirmation { get; set; }
        public bool ExportPasswordInFirstPass { get; set; }
        public bool ConcurrentOperation { get; set; }
        public bool ObjectRename { get; set; }
        public bool DeleteAddAsReplace { get; set; }
        public bool DeltaImport { get; set; }
        public MADistinguishedNameStyle DistinguishedNameStyle { get; set; }
        public MAExportType ExportType { get; set; }
        public bool NoReferenceValuesInFirstExport { get; set; }
        public MANormalizations Normalizations { get; set; }
        public bool FullExport { get; set; }
    }

    public enum OperationType { Full, Delta, FullObject }

    public class Partition
    {
        public Partition(string dn)
        {
            DN = dn;
        }

        public string DN { get; private set; }
    }

    public class OpenImportConnectionRunStep
    {
        public OpenImportConnectionRunStep(Partition stepPartition, OperationType importType, int pageSize)
        {
            StepPartition = stepPartition;
            ImportType = importType;
            PageSize = pageSize;
        }

        public Partition StepPartition { get; private set; }
        public OperationType ImportType { get; private set; }
        public int PageSize { get; private set; }
    }

    /// <summary>
    /// Carries no data in this stub, whereas the library's run step passes in the CustomData from
    /// the previous call.
    /// </summary>
    public class GetImportEntriesRunStep { }

    public class CloseImportConnectionRunStep { }

    public class OpenExportConnectionRunStep
    {
        public OpenExportConnectionRunStep(Partition stepPartition, OperationType exportType, int batchSize)
        {
            StepPartition = stepPartition;
            ExportType = exportType;
            BatchSize = batchSize;
        }

        public Partition StepPartition { get; private set; }
        public OperationType ExportType { get; private set; }
        public int BatchSize { get; private set; }
    }

    public class CloseExportConnectionRunStep { }

    public class WriteImportFileRunStep
    {
        public WriteImportFileRunStep(string filePath, OperationType importType)
        {
            FilePath = filePath;
            ImportType = importType;
        }

        public string FilePath { get; private set; }
        public OperationType ImportType { get; private set; }
    }

    public class ReadExportFileRunStep
    {
        public ReadExportFileRunStep(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }

    public class OpenImportConnectionResults
    {
        public OpenImportConnectionResults(string customData)
        {
            CustomData = customData;
        }

        public string CustomData { get; set; }
    }

    public class GetImportEntriesResults
    {
        public List<CSEntryChange> CSEntries { get; set; } = new List<CSEntryChange>();
        public string CustomData { get; set; }
        public bool MoreToImport { get; set; }
    }

    public class CloseImportConnectionResults
    {
        public string CustomData { get; set; }
    }

    /// <summary>
    /// Empty in this stub, whereas the library's result carries the per-entry results of the
    /// export.
    /// </summary>
    public class PutExportEntriesResults { }

    public class WriteImportFileResults { }

    public class InvalidDNException : Exception
    {
        public InvalidDNException(string message) : base(message) { }
    }

    public class UnexpectedDataException : Exception { }

    // Folders of this machine: the current directory unless the host side sets them.
    public static class Utils
    {
        private static string extensionsDirectory;

        public static string ExtensionsDirectory
        {
            get { return extensionsDirectory ?? Directory.GetCurrentDirectory(); }
            set { extensionsDirectory = value; }
        }
    }

    public static class MAUtils
    {
        private static string maFolder;

        public static string MAFolder
        {
            get { return maFolder ?? Directory.GetCurrentDirectory(); }
            set { maFolder = value; }
        }
    }
}
