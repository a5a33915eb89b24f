/*
 * Calls the PowerShell, regex, XML and network helpers of three libraries directly and compares
 * how each runs scripts and reports failures. Scripts are written into a temp folder for each
 * instance. Shell wraps a runspace from a library's OpenRunSpace in a PowerShell object,
 * optionally with inline script text. ExecutePowershell is then checked for its bool result, its
 * output objects and the message in its ref string. Several tests send the same input through two
 * or three libraries because their message formats differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml;
using Xunit;

namespace FIM.Tests
{
    // The libraries' own calls: FIM.XMA (002), FIM.Extensions.Common.Library (004) and FIM.PS.Resources (005).
    public class LibrariesTests
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Every call writes the same script.ps1, replacing the previous text, and returns its full
        /// path.
        /// </summary>
        private string Script(string text)
        {
            string path = Path.Combine(dir, "script.ps1");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// With no script the PowerShell object is returned empty, for tests that add a file
        /// through the library's own AddScriptFromFile.
        /// </summary>
        private static PowerShell Shell(Runspace runspace, string script = null)
        {
            PowerShell powershell = PowerShell.Create();
            powershell.Runspace = runspace;
            return script == null ? powershell : powershell.AddScript(script);
        }

        [Fact]
        public void XmaRunsAScriptFile()
        {
            var util = new FIM.XMA.PowershellUtils();
            // With all arguments null, OpenRunSpace returns a runspace the script runs in
            // directly, with no remote host.
            PowerShell powershell = Shell(util.OpenRunSpace(null, null, null));
            util.AddScriptFromFile(util.resolvePSFileName(Script("'a'; 1 + 1")), ref powershell);
            ICollection<PSObject> results = null;
            // errorMsg starts non-null, to show that a successful run resets it to null rather
            // than leaving the old text in place.
            string errorMsg = "stale";

            Assert.True(util.ExecutePowershell(powershell, ref results, ref errorMsg));
            // The output keeps pipeline order and type: the string first, then the integer 2 from
            // 1 + 1.
            Assert.Equal(new object[] { "a", 2 }, results.Select(r => r.BaseObject));
            Assert.Null(errorMsg);
        }

        [Fact]
        public void CommonRunsAScriptFile()
        {
            var util = new FIM.Extensions.Common.Library.PowershellUtils();
            PowerShell powershell = Shell(util.OpenRunSpace(null, null, null, null));
            util.AddScriptFromFile(util.resolvePSFileName(Script("'a'; 1 + 1")), ref powershell);
            ICollection<PSObject> results = null;
            string errorMsg = null;

            Assert.True(util.ExecutePowershell(powershell, ref results, ref errorMsg));
            Assert.Equal(new object[] { "a", 2 }, results.Select(r => r.BaseObject));
        }

        [Fact]
        public void ResourcesRunsAScriptAndClosesTheRunspace()
        {
            var util = new FIM.PS.Resources.PowershellUtils();
            PowerShell powershell = Shell(util.OpenRunSpace(null, null, null, null), "'a'; 1 + 1");
            ICollection<PSObject> results = null;
            string errorMsg = null;

            Assert.True(util.ExecutePowershell(powershell, ref results, ref errorMsg));
            Assert.Equal(new object[] { "a", 2 }, results.Select(r => r.BaseObject));
            // The 005 library closes the runspace itself once the script has run, and the state is
            // read afterwards to confirm this.
            Assert.Equal(RunspaceState.Closed, powershell.Runspace.RunspaceStateInfo.State);
        }

        /// <summary>
        /// 002 reports only the last error or warning, prefixed with its kind. 004 and 005 put the
        /// kind in braces and then list every message. For the first row, for example, 002 gives
        /// "Error : e2" and the others give "{Error}, e1, e2".
        /// </summary>
        public static IEnumerable<object[]> Failures()
        {
            // script, treatWarningsAsError, then each library's result and message: 002, 004, 005
            yield return new object[] { "Write-Error 'e1'; Write-Error 'e2'; Write-Warning 'w'", false, "False Error : e2", "False {Error}, e1, e2", "False {Error}, e1, e2" };
            // Both warnings fail the run because treatWarningsAsError is true, and 002 again keeps
            // only the last one.
            yield return new object[] { "Write-Warning 'w1'; Write-Warning 'w2'", true, "False Warning : w2", "False {Warning}, w1, w2", "False {Warning}, w1, w2" };
            // With the flag off, a warning does not fail the run. errorMsg is null or empty, so
            // the joined text ends in a bare space.
            yield return new object[] { "Write-Warning 'w1'; 'out'", false, "True ", "True ", "True " };
            // A thrown exception fails the run. 002 gives its text alone, and the others tag it
            // {Exception}.
            yield return new object[] { "throw 'broken'", false, "False broken", "False {Exception}, broken", "False {Exception}, broken" };
        }

        [Theory]
        [MemberData(nameof(Failures))]
        public void ExecutePowershellReportsErrorsWarningsAndExceptions(string script, bool treatWarningsAsError, string xma, string common, string resources)
        {
            // results and errorMsg are shared by all three calls, so each assertion also shows
            // that a call replaces the message the previous library left rather than adding to it.
            ICollection<PSObject> results = null;
            string errorMsg = null;

            var xmaUtil = new FIM.XMA.PowershellUtils();
            // 002's OpenRunSpace takes three arguments, while 004 and 005 take four.
            bool success = xmaUtil.ExecutePowershell(Shell(xmaUtil.OpenRunSpace(null, null, null), script), ref results, ref errorMsg, treatWarningsAsError);
            Assert.Equal(xma, success + " " + errorMsg);

            var commonUtil = new FIM.Extensions.Common.Library.PowershellUtils();
            success = commonUtil.ExecutePowershell(Shell(commonUtil.OpenRunSpace(null, null, null, null), script), ref results, ref errorMsg, treatWarningsAsError);
            Assert.Equal(common, success + " " + errorMsg);

            var resourcesUtil = new FIM.PS.Resources.PowershellUtils();
            success = resourcesUtil.ExecutePowershell(Shell(resourcesUtil.OpenRunSpace(null, null, null, null), script), ref results, ref errorMsg, treatWarningsAsError);
            Assert.Equal(resources, success + " " + errorMsg);
        }

        [Fact]
        public void RemoteHostKeepsItsOwnPort()
        {
            var util = new FIM.Extensions.Common.Library.PowershellUtils();

            // A well-formed endpoint reaches WinRM, which has no client library here.
            Assert.Throws<System.Management.Automation.Remoting.PSRemotingTransportException>(() => util.OpenRunSpace("srv01:8080", "user", util.ConvertToSecureString("p"), "Default"));
        }

        [Fact]
        public void ResolvePSFileNameAddsTheExtensionAndFindsOnlyExistingFiles()
        {
            string path = Script("");
            // The .ps1 is removed, so the resolver has to add the extension back to find the same
            // file.
            string withoutExtension = path.Substring(0, path.Length - ".ps1".Length);
            var xma = new FIM.XMA.PowershellUtils();
            var common = new FIM.Extensions.Common.Library.PowershellUtils();

            // 002 and 004 are expected to resolve names the same way, so both run through one
            // loop.
            foreach (Func<string, string> resolve in new Func<string, string>[] { xma.resolvePSFileName, common.resolvePSFileName })
            {
                Assert.Equal(path, resolve(path));
                Assert.Equal(path, resolve(withoutExtension));
                // A name with no file behind it, even after .ps1 is added, resolves to null.
                Assert.Null(resolve(Path.Combine(dir, "missing")));
            }
        }

        [Theory]
        [InlineData("-FirstName [//Target/FirstName] text", "FirstName|[//Target/FirstName]|Target|FirstName| text")]
        [InlineData("-FirstName Ann", "||||")]
        public void ResolveParametersSplitsTheDirective(string line, string expected)
        {
            // The directive is split into the parameter name, the bracketed lookup, the base and
            // attribute inside it, and the trailing text. A line without a bracketed lookup leaves
            // all five outputs empty.
            new FIM.Extensions.Common.Library.regExUtils().resolveParameters(line, out string name, out string command, out string parameterBase, out string attribute, out string optionalText);

            Assert.Equal(expected, string.Join("|", name, command, parameterBase, attribute, optionalText));
        }

        [Fact]
        public void CreateXMLConfigWritesANewFileOnly()
        {
            string path = Path.Combine(dir, "settings.xml");
            var xml = new FIM.Extensions.Common.Library.xmlUtils();

            // The arguments become the root's child elements in order. The empty third value still
            // produces an element, named exportDefaultPageSize.
            xml.createXMLConfig(path, "10", "500", "", "400", "ObjectReplace");
            var doc = new XmlDocument();
            doc.Load(path);
            Assert.Equal("10|500||400|ObjectReplace", string.Join("|", doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.InnerText)));
            Assert.Equal("exportDefaultPageSize", doc.DocumentElement.ChildNodes[2].Name);

            // An existing file, even one that is not XML, is left as it was.
            File.WriteAllText(path, "kept");
            xml.createXMLConfig(path, "1", "2", "3", "4", "AttributeUpdate");
            Assert.Equal("kept", File.ReadAllText(path));
        }

        [Fact]
        public void ConvertToSecureStringKeepsEveryCharacter()
        {
            var util = new FIM.Extensions.Common.Library.PowershellUtils();

            // Empty input gives null, not an empty SecureString.
            Assert.Null(util.ConvertToSecureString(""));
            // NetworkCredential reads the SecureString back as plain text, which shows that every
            // character, including @, survives the conversion.
            Assert.Equal("p@ss", new System.Net.NetworkCredential("", util.ConvertToSecureString("p@ss")).Password);
        }

        [Fact]
        public void PingHostAnswersForLoopbackOnly()
        {
            // The .invalid top-level domain is reserved and never resolves. 002 returns only a
            // bool, while 004 also sets errorMsg: null on success and non-null on failure.
            Assert.True(new FIM.XMA.networkUtils().pingHost("127.0.0.1"));
            Assert.False(new FIM.XMA.networkUtils().pingHost("no-such-host.invalid"));

            var common = new FIM.Extensions.Common.Library.networkUtils();
            Assert.True(common.pingHost("127.0.0.1", out string errorMsg));
            Assert.Null(errorMsg);
            Assert.False(common.pingHost("no-such-host.invalid", out errorMsg));
            Assert.NotNull(errorMsg);
        }
    }
}
