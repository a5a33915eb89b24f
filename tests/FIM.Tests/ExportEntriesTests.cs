/*
 * Checks that exportEntries.UpdateExportHashTables unpacks one update CSEntryChange into the ref
 * arguments an export script receives: the modification type and DN as strings, the anchors by
 * name, and per-attribute tables of change types, added values and removed values.
 */
using System.Collections;
using FIM.XMA;
using Microsoft.MetadirectoryServices;
using Xunit;

namespace FIM.Tests
{
    public class ExportEntriesTests
    {
        [Fact]
        public void UpdateExportHashTablesFillsTheTablesTheExportScriptReceives()
        {
            CSEntryChange cs = CSEntryChange.Create();
            cs.ObjectModificationType = ObjectModificationType.Update;
            cs.DN = "u1";
            cs.AnchorAttributes.Add(AnchorAttribute.Create("id", "u1"));
            // member gets one value added and one removed, so it should appear in both the added
            // and removed tables, while mail, deleted as a whole, should appear only in changed.
            cs.AttributeChanges.Add(AttributeChange.CreateAttributeUpdate("member",
                new[] { ValueChange.CreateValueAdd("a"), ValueChange.CreateValueDelete("b") }));
            cs.AttributeChanges.Add(AttributeChange.CreateAttributeDelete("mail"));

            string modificationType = null, dn = null;
            Hashtable anchors = new Hashtable(), changed = new Hashtable(), added = new Hashtable(), removed = new Hashtable();
            new exportEntries().UpdateExportHashTables(cs, ref modificationType, ref dn, ref anchors, ref changed, ref added, ref removed);

            Assert.Equal("Update", modificationType);
            Assert.Equal("u1", dn);
            Assert.Equal("u1", anchors["id"]);
            // There are two changed entries, member and mail, and mail is recorded with the value
            // Update even though it was an attribute delete.
            Assert.Equal(2, changed.Count);
            Assert.Equal("Update", changed["mail"]);
            Assert.Equal(new ArrayList { "a" }, added["member"]);
            Assert.Equal(new ArrayList { "b" }, removed["member"]);
            Assert.False(added.ContainsKey("mail"));
        }
    }
}
