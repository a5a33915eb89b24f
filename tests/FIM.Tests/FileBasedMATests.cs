/*
 * Drives the file-based ECMA2 extension (003) through the calls the sync engine makes: listing the
 * Global parameters, writing an import run file that names the configured import file, and
 * re-encoding export run text into the configured export file. Each test gets a new temporary
 * folder, assigned to MAUtils.MAFolder, so the bare file names in the settings resolve inside it.
 */
using System.IO;
using System.Linq;
using System.Text;
using FIM.ECMA2.FileBased.Powershell;
using Microsoft.MetadirectoryServices;
using Xunit;

namespace FIM.Tests
{
    // 003 as the engine calls it, with the MA folder and run files in a temp folder.
    public class FileBasedMATests
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly EzmaExtension ma = new EzmaExtension();

        /// <summary>
        /// xUnit builds a new instance for each test, so the static folder is reset to that test's
        /// own temp directory before the test runs.
        /// </summary>
        public FileBasedMATests()
        {
            MAUtils.MAFolder = dir;
        }

        [Fact]
        public void GlobalPageOffersTheFilesAndEncoding()
        {
            var global = ma.GetConfigParameters(new ConfigParameterKeyedCollection(), ConfigParameterPage.Global);

            Assert.Equal(new[] { "Full Object Import File", "Full Import File", "Delta Import File", "Export File", "Export Encoding" }, global.Select(d => d.Name));
            Assert.Equal("UTF8", global.Last().DefaultValue);
        }

        [Theory]
        [InlineData(OperationType.Full, "full.csv")]
        [InlineData(OperationType.Delta, "delta.csv")]
        [InlineData(OperationType.FullObject, "object.csv")]
        public void ImportWritesTheConfiguredFileIntoTheRunFile(OperationType type, string expected)
        {
            // Configure turns name=value pairs into the engine's parameter collection. All three
            // import files are set, so the result shows the step type choosing the right one.
            var config = SyncHost.Program.Configure(ma, new[] { "Full Import File=full.csv", "Delta Import File=delta.csv", "Full Object Import File=object.csv" });
            string runFile = Path.Combine(dir, "run.txt");

            ma.WriteImportFile(config, Schema.Create(), new WriteImportFileRunStep(runFile, type));

            // Only the end of the first line is compared, so the test still passes if a path is
            // written in front of the file name.
            Assert.EndsWith(expected, File.ReadAllLines(runFile)[0]);
        }

        [Theory]
        [InlineData("ASCII", new byte[] { (byte)'i', (byte)'d', (byte)'?' })]
        [InlineData("Unicode", new byte[] { 0xFF, 0xFE, (byte)'i', 0, (byte)'d', 0, 0xEB, 0 })]
        [InlineData("UTF8", new byte[] { 0xEF, 0xBB, 0xBF, (byte)'i', (byte)'d', 0xC3, 0xAB })]
        public void ExportWritesTheRunTextInTheConfiguredEncoding(string encoding, byte[] expected)
        {
            string runFile = Path.Combine(dir, "run.txt");
            // The run text is saved as UTF-8 and contains a non-ASCII letter, so each encoding
            // writes it differently. ASCII cannot hold that letter, and its row expects '?' in its
            // place.
            File.WriteAllText(runFile, "idë", Encoding.UTF8);
            var config = SyncHost.Program.Configure(ma, new[] { "Export File=out.csv", "Export Encoding=" + encoding });

            ma.ReadExportFile(config, Schema.Create(), new ReadExportFileRunStep(runFile));

            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(dir, "out.csv")));
        }
    }
}
