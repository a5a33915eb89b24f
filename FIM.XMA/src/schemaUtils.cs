/*
 * Builds a synchronization schema type from a hashtable and appends it to a schema passed by
 * reference. The hashtable supplies the object type name and an array of attribute definition
 * strings. Each definition is parsed into name, type, anchor and multivalue settings, and these
 * pick which SchemaAttribute factory creates the attribute.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections;
using Microsoft.MetadirectoryServices;

namespace FIM.XMA
{ 
    public class schemaUtils
    {
        #region SchemaMethods
        /// <summary>
        /// Reads the keys objtype and attributes, matched case-insensitively, and ignores any other
        /// key. Keys must be strings and the attributes value must be an object[], otherwise the
        /// enumeration or the cast throws.
        /// </summary>
        public void AddToSchemaFromHashTable(Hashtable hashtable, ref Schema schema)
        {
            SchemaType type = null;
            string objecttype = null;

            object[] attributes = null;
            string attributeName = null;
            string attributeType = null;
            bool attributeAnchor = false;
            bool attributeMultivalue = false;

            // retrieve atttributes and object type info from passed on hashtable
            foreach (string key in hashtable.Keys)
            {

                switch (key.ToLower())
                {
                    case "objtype":
                        objecttype = hashtable[key].ToString();
                        break;
                    case "attributes":
                        // Without an attributes key this stays null, and the attribute loop below
                        // throws a NullReferenceException.
                        attributes = (object[])hashtable[key];
                        break;
                }
            }

            // Create a schema type
            type = SchemaType.Create(objecttype, false);

            // process an array of attributes and add them to the type
            foreach (object attrib in attributes)
            {
                // Anchor and multivalue are reset for every attribute, so an omitted flag means
                // false instead of inheriting the previous attribute's setting.
                attributeAnchor = false;
                attributeMultivalue = false;
                string attribDefinition = attrib.ToString();
                // A definition looks like "name=employeeId,type=string,anchor=true". It is split
                // on commas into options, and each option is split on '=' into a key and a value.
                // Option keys are case-sensitive and unknown keys are ignored. Only the text
                // between the first and second '=' is kept as the value.
                string[] options = attribDefinition.Split(',');
                foreach (string attribOption in options)
                {
                    // set the options from the incoming attribute                    
                    switch (attribOption.Split('=')[0])
                    {
                        case "name":
                            attributeName = attribOption.Split('=')[1];
                            break;
                        case "type":
                            attributeType = attribOption.Split('=')[1];
                            break;
                        case "anchor":
                            // Convert.ToBoolean accepts "true" or "false" in any letter case and
                            // throws FormatException for anything else.
                            attributeAnchor = Convert.ToBoolean(attribOption.Split('=')[1]);
                            break;
                        case "multivalue":
                            attributeMultivalue = Convert.ToBoolean(attribOption.Split('=')[1]);
                            break;                        
                    }
                }

                // set the right (anchor)attribute type
                switch (attributeType.ToLower())
                {
                    // The type value is matched case-insensitively, and a type outside these five
                    // adds no attribute and raises no error. Anchor takes precedence over
                    // multivalue, so anchor=true,multivalue=true yields an anchor attribute.
                    case "string":
                        if (attributeAnchor)
                        {
                            // For "name=employeeId,type=String,anchor=true", attributeName is
                            // employeeId and attributeType lowers to string, so this branch
                            // creates a string anchor attribute.
                            type.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, AttributeType.String));
                        }
                        else
                        {
                            if (attributeMultivalue)
                            {
                                type.Attributes.Add(SchemaAttribute.CreateMultiValuedAttribute(attributeName, AttributeType.String));
                            }
                            else
                            {
                                type.Attributes.Add(SchemaAttribute.CreateSingleValuedAttribute(attributeName, AttributeType.String));
                            }
                        }
                        break;
                    case "integer":
                        if (attributeAnchor)
                        {
                            type.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, AttributeType.Integer));
                        }
                        else
                        {
                            if (attributeMultivalue)
                            {
                                type.Attributes.Add(SchemaAttribute.CreateMultiValuedAttribute(attributeName, AttributeType.Integer));
                            }
                            else
                            {
                                type.Attributes.Add(SchemaAttribute.CreateSingleValuedAttribute(attributeName, AttributeType.Integer));
                            }
                        }
                        break;
                    // Reference attributes ignore the anchor flag, so type=reference with
                    // anchor=true becomes a single- or multi-valued reference attribute, never an
                    // anchor.
                    case "reference":
                        if (attributeMultivalue)
                        {
                            type.Attributes.Add(SchemaAttribute.CreateMultiValuedAttribute(attributeName, AttributeType.Reference));
                        }
                        else
                        {
                            type.Attributes.Add(SchemaAttribute.CreateSingleValuedAttribute(attributeName, AttributeType.Reference));
                        }
                        break;
                    // Binary and boolean follow the same order as string and integer: anchor
                    // first, then multi-valued, then single-valued.
                    case "binary":
                        if (attributeAnchor)
                        {
                            type.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, AttributeType.Binary));
                        }
                        else
                        {
                            if (attributeMultivalue)
                            {
                                type.Attributes.Add(SchemaAttribute.CreateMultiValuedAttribute(attributeName, AttributeType.Binary));
                            }
                            else
                            {
                                type.Attributes.Add(SchemaAttribute.CreateSingleValuedAttribute(attributeName, AttributeType.Binary));
                            }
                        }
                        break;
                    case "boolean":
                        if (attributeAnchor)
                        {
                            type.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, AttributeType.Boolean));
                        }
                        else
                        {
                            if (attributeMultivalue)
                            {
                                type.Attributes.Add(SchemaAttribute.CreateMultiValuedAttribute(attributeName, AttributeType.Boolean));
                            }
                            else
                            {
                                type.Attributes.Add(SchemaAttribute.CreateSingleValuedAttribute(attributeName, AttributeType.Boolean));
                            }
                        }
                        break;
                }
            }

            // add to the schema
            schema.Types.Add(type);
        }
        #endregion
    }
}
