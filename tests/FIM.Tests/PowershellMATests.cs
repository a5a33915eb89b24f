/*
 * Drives the PowerShell ECMA2 extension (001) through configuration, validation, schema, paged
 * import and export, with scripts written into a temp folder for each instance. Config always puts
 * a Schema File pair pointing at SchemaScript first, so every test has a person type with id as
 * anchor, mail, and multi-valued member. Import wraps a script body in the param block the
 * extension binds and runs it through the SyncHost helper. Export opens a delta export on
 * OU=People, sends one entry and closes the connection even if the export throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FIM.PowershellMA.EZMA.FimSync_Ezma;
using Microsoft.MetadirectoryServices;
using Xunit;

namespace FIM.Tests
{
    // 001 as the engine calls it, with real PowerShell and scripts written into a temp folder.
    public class PowershellMATests
    {
        /// <summary>
        /// Each attributes string is a comma-separated list of key=value pairs. anchor=true and
        /// multivalue=true set the flags the schema test checks.
        /// </summary>
        private const string SchemaScript = "@{ objtype = 'person'; attributes = @('name=id,type=string,anchor=true', 'name=mail,type=string', 'name=member,type=string,multivalue=true') }";

        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly EzmaExtension ma = new EzmaExtension();

        private string Script(string name, string text)
        {
            string path = Path.Combine(dir, name + ".ps1");
            File.WriteAllText(path, text);
            return path;
        }

        private ConfigParameterKeyedCollection Config(params string[] pairs)
        {
            // A caller's own Schema File pair comes after the prepended one. The validation theory
            // passes an empty one and expects the failure to name Schema File.
            return SyncHost.Program.Configure(ma, pairs.Prepend("Schema File=" + Script("schema", SchemaScript)));
        }

        private List<CSEntryChange> Import(OperationType type, string importScript)
        {
            // The param names are the ones the extension passes: run step type, partition, page
            // size, and how many entries were already returned.
            return SyncHost.Program.Import(ma, Config("Global Import Powershell File Name=" + Script("import", "param($RunStepType, $RunStepPartition, $PageSize, $ImportLastCount)\n" + importScript)), type, false);
        }

        [Fact]
        public void ConfigurationPagesDefineTheScriptsAndConnection()
        {
            Func<ConfigParameterPage, IEnumerable<string>> names = page => ma.GetConfigParameters(new ConfigParameterKeyedCollection(), page).Select(d => d.Name);

            Assert.Contains("Schema File", names(ConfigParameterPage.Connectivity));
            Assert.Contains("Enable remote powershell", names(ConfigParameterPage.Connectivity));
            // The Global page lists both script names and then a third parameter with no name,
            // hence the null.
            Assert.Equal(new[] { "Global Import Powershell File Name", "Global Export Powershell File Name", null }, names(ConfigParameterPage.Global));
            Assert.Contains("Powershell File Name", names(ConfigParameterPage.Partition));
        }

        [Fact]
        public void ValidationAcceptsExistingScripts()
        {
            // Both scripts exist, though empty, and that is enough for Connectivity and Global
            // validation to succeed.
            var config = Config("Global Import Powershell File Name=" + Script("import", ""), "Global Export Powershell File Name=" + Script("export", ""));

            Assert.Equal(ParameterValidationResultCode.Success, ma.ValidateConfigParameters(config, ConfigParameterPage.Connectivity).Code);
            Assert.Equal(ParameterValidationResultCode.Success, ma.ValidateConfigParameters(config, ConfigParameterPage.Global).Code);
        }

        /// <summary>
        /// With remote powershell on and an unreachable host, the failure is named 'RemoteServer
        /// error'. An empty User Name is reported instead, though, as the third row shows with the
        /// same host.
        /// </summary>
        [Theory]
        [InlineData("Schema File", "Schema File=")]
        [InlineData("RemoteServer error", "Enable remote powershell=1", "Remote Server=no-such-host.invalid", "User Name=admin")]
        [InlineData("User Name", "Enable remote powershell=1", "Remote Server=no-such-host.invalid", "User Name=")]
        public void ValidationFailures(string errorParameter, params string[] pairs)
        {
            ParameterValidationResult result = ma.ValidateConfigParameters(Config(pairs), ConfigParameterPage.Connectivity);

            Assert.Equal(ParameterValidationResultCode.Failure, result.Code);
            Assert.Equal(errorParameter, result.ErrorParameter);
        }

        [Fact]
        public void SchemaComesFromTheSchemaScript()
        {
            // GetSchema runs the schema script and keeps the attributes in the order the script
            // lists them.
            SchemaType person = ma.GetSchema(Config()).Types["person"];

            Assert.Equal(new[] { "id", "mail", "member" }, person.Attributes.Select(a => a.Name));
            Assert.True(person.Attributes["id"].IsAnchor);
            Assert.True(person.Attributes["member"].IsMultiValued);
        }

        [Fact]
        public void FullImportReadsPagesUntilAShortPage()
        {
            // The script emits ids from ImportLastCount up to min(ImportLastCount + PageSize, 5) -
            // 1. With a page size of 2, counts 0, 2 and 4 give u0–u1, u2–u3 and u4, and the last
            // page is short. mail carries the run step type.
            var config = Config("Global Import Powershell File Name=" + Script("import",
                "param($RunStepType, $RunStepPartition, $PageSize, $ImportLastCount)\n" +
                "$last = [int]$ImportLastCount; $last..([Math]::Min($last + [int]$PageSize, 5) - 1) | ForEach-Object { @{ '.objectType' = 'person'; '.ObjectModificationType' = 'Add'; id = \"u$_\"; mail = $RunStepType } }"));
            // The last run step argument is the page size, 2.
            ma.OpenImportConnection(config, ma.GetSchema(config), new OpenImportConnectionRunStep(new Partition("default"), OperationType.Full, 2));

            var pages = new List<GetImportEntriesResults>();
            do
            {
                pages.Add(ma.GetImportEntries(new GetImportEntriesRunStep()));
            }
            while (pages.Last().MoreToImport && pages.Count < 5);
            ma.CloseImportConnection(new CloseImportConnectionRunStep());

            Assert.Equal(new[] { 2, 2, 1 }, pages.Select(p => p.CSEntries.Count));
            CSEntryChange last = pages.Last().CSEntries.Single();
            Assert.Equal("u4", last.DN);
            Assert.Equal("u4", last.AnchorAttributes.Single().Value);
            Assert.Equal("Full", last.AttributeChanges["mail"].ValueChanges.Single().Value);
        }

        [Fact]
        public void ImportErrorsAreSetPerEntry()
        {
            // Expected codes per row: a missing .objectType gives InvalidObjectType. Rename,
            // Update and Delete in a full import give Unexpected. An attribute not in the schema,
            // phone, gives AttributeValueConversionFailure. Replace with known attributes
            // succeeds. Each hashtable still yields its own entry.
            var entries = Import(OperationType.Full,
                "@{ '.ObjectModificationType' = 'Add'; id = 'u1' }\n" +
                "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Rename'; id = 'u2' }\n" +
                "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Update'; id = 'u3' }\n" +
                "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Delete'; id = 'u4' }\n" +
                "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Add'; id = 'u5'; phone = '1' }\n" +
                "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Replace'; id = 'u6'; mail = 'a@b' }");

            Assert.Equal(new[] { MAImportError.InvalidObjectType, MAImportError.Unexpected, MAImportError.Unexpected, MAImportError.Unexpected,
                MAImportError.AttributeValueConversionFailure, MAImportError.Success }, entries.Select(e => e.ErrorCodeImport));
        }

        [Fact]
        public void ImportLogHoldsTheLastRunAndCannotFailAPage()
        {
            const string script = "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Add'; id = 'u1' }";
            // GetFullPath gives the absolute form of the fixed log path the extension writes to.
            // After two imports only one DN line is expected, so each run replaces the log.
            string log = Path.GetFullPath("C:\\psLog.txt");
            Import(OperationType.Full, script);
            Import(OperationType.Full, script);
            Assert.Single(File.ReadAllLines(log), line => line.StartsWith("DN = "));

            File.Delete(log);
            // A directory at the log path makes writing the log fail. The import must still return
            // its one entry, and the finally removes the directory so later runs can write the log
            // again.
            Directory.CreateDirectory(log);
            try
            {
                Assert.Single(Import(OperationType.Full, script));
            }
            finally
            {
                Directory.Delete(log);
            }
        }

        [Fact]
        public void MultiValuedInsertAndRemoveMergeIntoOneChange()
        {
            // In a delta, the 'member|insert' and 'member|remove' keys both target member and are
            // merged into a single Update change holding the value changes.
            CSEntryChange entry = Import(OperationType.Delta,
                "@{ '.objectType' = 'person'; '.ObjectModificationType' = 'Update'; id = 'u1'; 'member|insert' = @('g1', 'g2'); 'member|remove' = @('g3') }").Single();

            // The changes hold id and member, so filtering out id leaves the member change.
            AttributeChange member = entry.AttributeChanges.Single(c => c.Name != "id");
            Assert.Equal(MAImportError.Success, entry.ErrorCodeImport);
            Assert.Equal(AttributeModificationType.Update, member.ModificationType);
            // The value changes are sorted because their order is not part of the expectation.
            Assert.Equal(new[] { "Add g1", "Add g2", "Delete g3" }, member.ValueChanges.Select(v => v.ModificationType + " " + v.Value).OrderBy(v => v));
        }

        private void Export(string exportScript, CSEntryChange entry)
        {
            var config = Config("Global Export Powershell File Name=" + Script("export", exportScript));
            // The partition OU=People and the Delta type reach the script as $RunStepPartition and
            // $RunStepType.
            ma.OpenExportConnection(config, ma.GetSchema(config), new OpenExportConnectionRunStep(new Partition("OU=People"), OperationType.Delta, 10));
            try
            {
                ma.PutExportEntries(new List<CSEntryChange> { entry });
            }
            finally
            {
                // Closing in finally ends the connection even when PutExportEntries throws, as in
                // ExportScriptErrorThrows.
                ma.CloseExportConnection(new CloseExportConnectionRunStep());
            }
        }

        [Fact]
        public void ExportHandsTheEntryToTheScript()
        {
            string received = Path.Combine(dir, "received.txt");
            CSEntryChange entry = CSEntryChange.Create();
            entry.ObjectModificationType = ObjectModificationType.Update;
            entry.DN = "u1";
            entry.AnchorAttributes.Add(AnchorAttribute.Create("id", "u1"));
            entry.AttributeChanges.Add(AttributeChange.CreateAttributeUpdate("member", new[] { ValueChange.CreateValueAdd("g1"), ValueChange.CreateValueDelete("g2") }));

            // The script writes every argument on one line joined by ';'. The hashtables are
            // indexed by attribute name, and ChangedAttributes holds the change type, Update.
            Export("param($ModificationType, $DN, $AnchorAttributes, $ChangedAttributes, $AddValues, $RemoveValues, $RunStepType, $RunStepPartition)\n" +
                "Set-Content -Path '" + received + "' -Value \"$ModificationType;$DN;$($AnchorAttributes.id);$($ChangedAttributes.member);$($AddValues.member);$($RemoveValues.member);$RunStepType;$RunStepPartition\"", entry);

            Assert.Equal("Update;u1;u1;Update;g1;g2;Delta;OU=People", File.ReadAllText(received).Trim());
        }

        [Fact]
        public void ExportScriptErrorThrows()
        {
            // An error written by the export script surfaces as a plain Exception whose message is
            // {Error}, then the text.
            var ex = Assert.Throws<Exception>(() => Export("Write-Error 'target refused'", CSEntryChange.Create()));
            Assert.Equal("{Error}, target refused", ex.Message);
        }
    }
}
