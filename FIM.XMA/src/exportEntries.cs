/*
 * Flattens one export change into caller-supplied tables. The object-level modification type and
 * DN go into ref strings, and anchors go into a name-to-value table. Changed attribute names go
 * into a table keyed by name, and each attribute's value changes go into separate added and
 * removed lists keyed by attribute name. Every table is filled with Hashtable.Add, so a name
 * already present in a passed-in table throws.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.MetadirectoryServices;

namespace FIM.XMA
{
    public class exportEntries
    {
        public void UpdateExportHashTables(CSEntryChange cs, ref string ModificationType, ref string dn, ref Hashtable AnchorAttributes, ref Hashtable ChangedAttributes, ref Hashtable AddAttributeValues, ref Hashtable RemovedAttributeValues)
        {
            ModificationType = cs.ObjectModificationType.ToString();
            dn = cs.DN;

            foreach (AnchorAttribute anchor in cs.AnchorAttributes)
            {
                AnchorAttributes.Add(anchor.Name, anchor.Value);
            }

            foreach (string changedAttribute in cs.ChangedAttributeNames)
            {   
                // Every changed attribute is tagged with the object's modification type string,
                // not with a per-attribute change kind.
                ChangedAttributes.Add(changedAttribute, ModificationType);
            }

            IList<AttributeChange> attributeChanges = cs.AttributeChanges;
            foreach(AttributeChange ac in attributeChanges)
            {
                ArrayList addedValues = new ArrayList();
                ArrayList removedValues = new ArrayList();
                
                foreach(ValueChange vc in ac.ValueChanges)
                {
                    // Values are stored as strings via ToString, and any value change other than
                    // Add or Delete aborts with UnexpectedDataException.
                    switch (vc.ModificationType)
                    {
                        case ValueModificationType.Add:
                            addedValues.Add(vc.Value.ToString());
                            break;

                        case ValueModificationType.Delete:
                            removedValues.Add(vc.Value.ToString());
                            break;

                        default:
                            throw new UnexpectedDataException();
                    }

                }

                // An attribute with only deletions gets no entry here, and one with only additions
                // gets none below.
                if(addedValues.Count > 0) {
                    AddAttributeValues.Add(ac.Name, addedValues);
                }
                if (removedValues.Count > 0)
                {
                    RemovedAttributeValues.Add(ac.Name, removedValues);
                }
            }
        }

    }
}
