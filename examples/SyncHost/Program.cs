// Plays the FIM Synchronization Service's part for the management agents, so each of their jobs
// can be run from the command line:
//   SyncHost powershell <parameters|validate|schema|full-import|delta-import|export> ["Name=value" ...]
//   SyncHost file <parameters|validate|full-import|delta-import|fullobject-import|export RUNFILE> ["Name=value" ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.MetadirectoryServices;

namespace SyncHost
{
    public static class Program
    {
        /// <summary>
        /// Every page in the enum's declared order (Connectivity, Global, Partition, RunStep), used
        /// to build, list and validate the parameters.
        /// </summary>
        private static readonly ConfigParameterPage[] Pages = (ConfigParameterPage[])Enum.GetValues(typeof(ConfigParameterPage));
        /// <summary>
        /// One partition named "default" is shared by the import and export run steps.
        /// </summary>
        private static readonly Partition StepPartition = new Partition("default");

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SyncHost powershell <step> [\"Name=value\" ...] | SyncHost file <step> [run file] [\"Name=value\" ...]");
                return 2;
            }
            try
            {
                if (args[0] == "file")
                {
                    var fileMa = new FIM.ECMA2.FileBased.Powershell.EzmaExtension();
                    bool export = args[1] == "export";
                    // A file export needs the run file as its third argument, so its pairs start
                    // one place later; without it args[2] throws and Main reports exit code 1.
                    // Configure runs before the step, so a bad pair fails before any work is done.
                    RunFile(fileMa, args[1], export ? args[2] : null, Configure(fileMa, args.Skip(export ? 3 : 2)));
                }
                else
                {
                    var ma = new FIM.PowershellMA.EZMA.FimSync_Ezma.EzmaExtension();
                    RunPowershell(ma, args[1], Configure(ma, args.Skip(2)));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("failed: " + ex.Message);
                return 1;
            }
        }

        private static void RunPowershell(FIM.PowershellMA.EZMA.FimSync_Ezma.EzmaExtension ma, string step, ConfigParameterKeyedCollection config)
        {
            switch (step)
            {
                case "parameters": PrintParameters(ma, ma.Capabilities); break;
                // The PowerShell agent is checked on three pages only, while the file agent below
                // is checked on every page, RunStep included.
                case "validate": Validate(ma, config, ConfigParameterPage.Connectivity, ConfigParameterPage.Global, ConfigParameterPage.Partition); break;
                case "schema": PrintSchema(GetSchema(ma, config)); break;
                case "full-import": Import(ma, config, OperationType.Full, true); break;
                case "delta-import": Import(ma, config, OperationType.Delta, true); break;
                case "export": Export(ma, config); break;
                default: throw new ArgumentException("unknown step " + step);
            }
        }

        private static void RunFile(FIM.ECMA2.FileBased.Powershell.EzmaExtension ma, string step, string runFile, ConfigParameterKeyedCollection config)
        {
            switch (step)
            {
                case "parameters": PrintParameters(ma, ma.Capabilities); break;
                case "validate": Validate(ma, config, Pages); break;
                case "full-import": WriteImportFile(ma, config, OperationType.Full); break;
                case "delta-import": WriteImportFile(ma, config, OperationType.Delta); break;
                case "fullobject-import": WriteImportFile(ma, config, OperationType.FullObject); break;
                case "export":
                    // The empty schema from Schema.Create is handed in. The printed path comes
                    // from the "Export File" parameter under MAFolder, and a configuration without
                    // that name makes the indexer throw KeyNotFoundException.
                    ma.ReadExportFile(config, Schema.Create(), new ReadExportFileRunStep(runFile));
                    Console.WriteLine("written: " + Path.Combine(MAUtils.MAFolder, config["Export File"].Value));
                    break;
                default: throw new ArgumentException("unknown step " + step);
            }
        }

        private static void WriteImportFile(IMAExtensible2FileImport ma, ConfigParameterKeyedCollection config, OperationType type)
        {
            // GetTempFileName creates an empty file, which the agent fills and which is printed
            // afterwards.
            string runFile = Path.GetTempFileName();
            ma.WriteImportFile(config, Schema.Create(), new WriteImportFileRunStep(runFile, type));
            Console.WriteLine("run file " + runFile + ":");
            Console.Write(File.ReadAllText(runFile));
        }

        // As the engine does: every parameter defined on any page starts at its default, then the
        // given pairs override.
        public static ConfigParameterKeyedCollection Configure(IMAExtensible2GetParameters ma, IEnumerable<string> pairs)
        {
            var config = new ConfigParameterKeyedCollection();
            foreach (ConfigParameterPage page in Pages)
            {
                // The configuration built so far is passed in, so definitions on later pages can
                // depend on values from earlier ones.
                foreach (ConfigParameterDefinition definition in ma.GetConfigParameters(config, page))
                {
                    // Labels and dividers hold no value. Testing the type first also keeps a
                    // divider's null name away from Contains, which throws on a null key. A name
                    // defined on more than one page keeps its first default.
                    if (definition.Type != ConfigParameterType.Label && definition.Type != ConfigParameterType.Divider && !config.Contains(definition.Name))
                    {
                        config.Add(new ConfigParameter(definition.Name, definition.DefaultValue));
                    }
                }
            }
            foreach (string pair in pairs)
            {
                // The split is at the first '=', so "Schema File=a=b" gives the name "Schema File"
                // and the value "a=b"; a pair with no '=' or with '=' first is rejected.
                int equals = pair.IndexOf('=');
                if (equals < 1)
                {
                    throw new ArgumentException("expected Name=value: " + pair);
                }
                string name = pair.Substring(0, equals);
                // Remove does nothing for an unknown name, so a pair may also add a parameter that
                // no page defines; a later pair for the same name wins.
                config.Remove(name);
                config.Add(new ConfigParameter(name, pair.Substring(equals + 1)));
            }
            return config;
        }

        private static void PrintParameters(IMAExtensible2GetParameters ma, MACapabilities capabilities)
        {
            foreach (ConfigParameterPage page in Pages)
            {
                Console.WriteLine(page + ":");
                // Unlike Configure, each page gets an empty configuration here, so definitions see
                // no earlier values.
                foreach (ConfigParameterDefinition definition in ma.GetConfigParameters(new ConfigParameterKeyedCollection(), page))
                {
                    Console.WriteLine("  " + definition.Name + " (" + definition.Type + ") = " + definition.DefaultValue);
                }
            }
            Console.WriteLine("Capabilities:");
            // Every public property of the capabilities object is listed through reflection.
            foreach (var property in capabilities.GetType().GetProperties())
            {
                Console.WriteLine("  " + property.Name + " = " + property.GetValue(capabilities));
            }
        }

        private static void Validate(IMAExtensible2GetParameters ma, ConfigParameterKeyedCollection config, params ConfigParameterPage[] pages)
        {
            foreach (ConfigParameterPage page in pages)
            {
                ParameterValidationResult result = ma.ValidateConfigParameters(config, page);
                // Success prints just the code; any other code adds the parameter and the message
                // that the agent reported.
                Console.WriteLine(page + ": " + result.Code + (result.Code == ParameterValidationResultCode.Success ? "" : " [" + result.ErrorParameter + "] " + result.ErrorMessage));
            }
        }

        private static Schema GetSchema(IMAExtensible2GetSchema ma, ConfigParameterKeyedCollection config)
        {
            Schema schema = ma.GetSchema(config);
            // A null schema stops the step here, and Main turns the exception into exit code 1.
            if (schema == null)
            {
                throw new InvalidOperationException("no schema (see \"Schema File\")");
            }
            return schema;
        }

        private static void PrintSchema(Schema schema)
        {
            foreach (SchemaType type in schema.Types)
            {
                Console.WriteLine(type.Name + ":");
                foreach (SchemaAttribute attribute in type.Attributes)
                {
                    Console.WriteLine("  " + attribute.Name + " " + attribute.DataType + (attribute.IsAnchor ? " anchor" : "") + (attribute.IsMultiValued ? " multi-valued" : ""));
                }
            }
        }

        public static List<CSEntryChange> Import(FIM.PowershellMA.EZMA.FimSync_Ezma.EzmaExtension ma, ConfigParameterKeyedCollection config, OperationType type, bool print)
        {
            Schema schema = GetSchema(ma, config);
            // The key lookup is case-sensitive, so only "pagesize" overrides the agent's default
            // page size, and "PageSize" does not; a value that is not a number makes int.Parse
            // throw.
            int pageSize = config.Contains("pagesize") ? int.Parse(config["pagesize"].Value) : ma.ImportDefaultPageSize;
            var entries = new List<CSEntryChange>();
            // Open, then page through, then close. The loop calls GetImportEntries at least once
            // and stops only when MoreToImport is false.
            ma.OpenImportConnection(config, schema, new OpenImportConnectionRunStep(StepPartition, type, pageSize));
            GetImportEntriesResults page;
            do
            {
                page = ma.GetImportEntries(new GetImportEntriesRunStep());
                entries.AddRange(page.CSEntries);
            }
            while (page.MoreToImport);
            ma.CloseImportConnection(new CloseImportConnectionRunStep());
            if (print)
            {
                // Entries are printed only when asked and only after the connection is closed;
                // Export passes false.
                entries.ForEach(PrintEntry);
            }
            return entries;
        }

        private static void PrintEntry(CSEntryChange entry)
        {
            Console.WriteLine(entry.ObjectModificationType + " " + entry.ObjectType + " DN=" + entry.DN + " error=" + entry.ErrorCodeImport);
            foreach (AnchorAttribute anchor in entry.AnchorAttributes)
            {
                Console.WriteLine("  anchor " + anchor.Name + "=" + anchor.Value);
            }
            foreach (AttributeChange change in entry.AttributeChanges)
            {
                // Each value change shows as its type and value, such as "Add x", and the changes
                // are joined by commas.
                Console.WriteLine("  " + change.Name + " " + change.ModificationType + ": " + string.Join(", ", change.ValueChanges.Select(v => v.ModificationType + " " + v.Value)));
            }
        }

        // The staged changes are the entries of a delta import that carry no import error.
        private static void Export(FIM.PowershellMA.EZMA.FimSync_Ezma.EzmaExtension ma, ConfigParameterKeyedCollection config)
        {
            // Only entries imported without error go on. The delta import fetches the schema once,
            // and opening the export calls GetSchema a second time.
            List<CSEntryChange> staged = Import(ma, config, OperationType.Delta, false).Where(e => e.ErrorCodeImport == MAImportError.Success).ToList();
            ma.OpenExportConnection(config, GetSchema(ma, config), new OpenExportConnectionRunStep(StepPartition, OperationType.Delta, ma.ExportDefaultPageSize));
            // Sends batches of the agent's default export page size: 250 staged entries with a
            // size of 100 give calls with 100, 100 and 50. With nothing staged, the connection is
            // still opened and closed but no batch is sent.
            for (int start = 0; start < staged.Count; start += ma.ExportDefaultPageSize)
            {
                ma.PutExportEntries(staged.Skip(start).Take(ma.ExportDefaultPageSize).ToList());
            }
            ma.CloseExportConnection(new CloseExportConnectionRunStep());
            Console.WriteLine("exported " + staged.Count + " entries");
        }
    }
}
