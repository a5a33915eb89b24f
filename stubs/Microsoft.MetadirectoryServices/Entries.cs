// Stand-in for the FIM Synchronization Service's extension API (Microsoft.MetadirectoryServicesEx):
// the schema an agent reports and the entry changes it imports and exports. Every collection is
// keyed by name, so an unknown name throws as the engine's collections do.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.MetadirectoryServices
{
    internal class NamedCollection<T> : KeyedCollection<string, T>
    {
        private readonly Func<T, string> nameOf;

        public NamedCollection(Func<T, string> nameOf, IEnumerable<T> items = null)
        {
            this.nameOf = nameOf;
            foreach (T item in items ?? Enumerable.Empty<T>())
            {
                Add(item);
            }
        }

        protected override string GetKeyForItem(T item)
        {
            return nameOf(item);
        }
    }

    public enum AttributeType { String, Integer, Reference, Binary, Boolean }

    public class SchemaAttribute
    {
        public string Name { get; private set; }
        public AttributeType DataType { get; private set; }
        public bool IsMultiValued { get; private set; }
        public bool IsAnchor { get; private set; }

        public static SchemaAttribute CreateAnchorAttribute(string name, AttributeType dataType)
        {
            return new SchemaAttribute { Name = name, DataType = dataType, IsAnchor = true };
        }

        public static SchemaAttribute CreateSingleValuedAttribute(string name, AttributeType dataType)
        {
            return new SchemaAttribute { Name = name, DataType = dataType };
        }

        public static SchemaAttribute CreateMultiValuedAttribute(string name, AttributeType dataType)
        {
            return new SchemaAttribute { Name = name, DataType = dataType, IsMultiValued = true };
        }
    }

    public class SchemaType
    {
        public string Name { get; private set; }
        public KeyedCollection<string, SchemaAttribute> Attributes { get; } = new NamedCollection<SchemaAttribute>(a => a.Name);

        public KeyedCollection<string, SchemaAttribute> AnchorAttributes
        {
            get { return new NamedCollection<SchemaAttribute>(a => a.Name, Attributes.Where(a => a.IsAnchor)); }
        }

        /// <summary>
        /// The locked argument is ignored in this stub, whereas the library's SchemaType keeps it
        /// as its Locked setting.
        /// </summary>
        public static SchemaType Create(string name, bool locked)
        {
            return new SchemaType { Name = name };
        }
    }

    public class Schema
    {
        public KeyedCollection<string, SchemaType> Types { get; } = new NamedCollection<SchemaType>(t => t.Name);

        public static Schema Create()
        {
            return new Schema();
        }
    }

    public enum ObjectModificationType { Unconfigured, Add, Replace, Update, Delete }

    public enum MAImportError { Success, Unexpected, InvalidObjectType, ObjectModificationTypeMissing, AttributeValueConversionFailure }

    public enum ValueModificationType { Add, Delete }

    public enum AttributeModificationType { Add, Replace, Update, Delete }

    public class ValueChange
    {
        public ValueModificationType ModificationType { get; private set; }
        public object Value { get; private set; }

        public static ValueChange CreateValueAdd(object value)
        {
            return new ValueChange { ModificationType = ValueModificationType.Add, Value = value };
        }

        public static ValueChange CreateValueDelete(object value)
        {
            return new ValueChange { ModificationType = ValueModificationType.Delete, Value = value };
        }
    }

    public class AttributeChange
    {
        public string Name { get; private set; }
        public AttributeModificationType ModificationType { get; private set; }
        public IList<ValueChange> ValueChanges { get; private set; }

        private static AttributeChange Create(string name, AttributeModificationType type, IEnumerable<ValueChange> valueChanges)
        {
            return new AttributeChange { Name = name, ModificationType = type, ValueChanges = valueChanges.ToList() };
        }

        public static AttributeChange CreateAttributeAdd(string name, object value)
        {
            return CreateAttributeAdd(name, new List<object> { value });
        }

        public static AttributeChange CreateAttributeAdd(string name, IList<object> values)
        {
            return Create(name, AttributeModificationType.Add, values.Select(ValueChange.CreateValueAdd));
        }

        public static AttributeChange CreateAttributeReplace(string name, object value)
        {
            return CreateAttributeReplace(name, new List<object> { value });
        }

        public static AttributeChange CreateAttributeReplace(string name, IList<object> values)
        {
            return Create(name, AttributeModificationType.Replace, values.Select(ValueChange.CreateValueAdd));
        }

        public static AttributeChange CreateAttributeUpdate(string name, IList<ValueChange> valueChanges)
        {
            return Create(name, AttributeModificationType.Update, valueChanges);
        }

        public static AttributeChange CreateAttributeDelete(string name)
        {
            return Create(name, AttributeModificationType.Delete, Enumerable.Empty<ValueChange>());
        }
    }

    public class AnchorAttribute
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public static AnchorAttribute Create(string name, object value)
        {
            return new AnchorAttribute { Name = name, Value = value };
        }
    }

    public class CSEntryChange
    {
        public string ObjectType { get; set; }
        public string DN { get; set; }
        public ObjectModificationType ObjectModificationType { get; set; }
        public MAImportError ErrorCodeImport { get; set; }
        public IList<AnchorAttribute> AnchorAttributes { get; } = new List<AnchorAttribute>();
        public KeyedCollection<string, AttributeChange> AttributeChanges { get; } = new NamedCollection<AttributeChange>(c => c.Name);

        public IList<string> ChangedAttributeNames
        {
            get { return AttributeChanges.Select(c => c.Name).ToList(); }
        }

        public static CSEntryChange Create()
        {
            return new CSEntryChange();
        }
    }
}
