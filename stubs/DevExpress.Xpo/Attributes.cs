// Stand-in for the mapping attributes of the persistence layer (DevExpress.Xpo) that the modules
// and the persistence layer put on classes and members.
using System;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PersistentAttribute : Attribute {
        string mapTo;
        public PersistentAttribute() { }
        public PersistentAttribute(string mapTo) {
            this.mapTo = mapTo;
        }
        public string MapTo { get { return mapTo; } }
        public static Type AttributeType { get { return typeof(PersistentAttribute); } }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonPersistentAttribute : Attribute {
        public NonPersistentAttribute() { }
        public static Type AttributeType { get { return typeof(NonPersistentAttribute); } }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PersistentAliasAttribute : Attribute {
        string aliasExpression;
        public PersistentAliasAttribute(string aliasExpression) {
            this.aliasExpression = aliasExpression;
        }
        public string AliasExpression { get { return aliasExpression; } }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MapToAttribute : Attribute {
        string mappingName;
        public MapToAttribute(string mappingName) {
            this.mappingName = mappingName;
        }
        public string MappingName { get { return mappingName; } }
    }

    public sealed class MemberDesignTimeVisibilityAttribute : Attribute {
        bool isVisible;
        public MemberDesignTimeVisibilityAttribute(bool isVisible) {
            this.isVisible = isVisible;
        }
        public bool IsVisible { get { return isVisible; } }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute {
        bool autoGenerate;
        public KeyAttribute() { }
        public KeyAttribute(bool autoGenerate) {
            this.autoGenerate = autoGenerate;
        }
        public bool AutoGenerate { get { return autoGenerate; } }
    }

    /// <summary>
    /// This stub has only the parameterless form, while the library's DelayedAttribute also has
    /// forms with arguments, such as an update-modified-only flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DelayedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AggregatedAttribute : Attribute {
        public AggregatedAttribute() { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValueConverterAttribute : Attribute {
        ValueConverter converter;
        public ValueConverterAttribute(Type converterType) {
            this.converter = (ValueConverter)Activator.CreateInstance(converterType);
        }
        public ValueConverter Converter { get { return converter; } }
    }

    /// <summary>
    /// The library's SizeAttribute also defines the constants Unlimited (-1) and
    /// DefaultStringMappingFieldSize (100), which this stub lacks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute {
        int size;
        public SizeAttribute(int size) {
            this.size = size;
        }
        public int Size { get { return size; } }
    }

    public sealed class DisplayNameAttribute : Attribute {
        string displayName;
        public DisplayNameAttribute(string displayName) {
            this.displayName = displayName;
        }
        public string DisplayName { get { return displayName; } }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute {
        string name;
        Type elementType;
        public AssociationAttribute(string name) {
            this.name = name;
        }
        public AssociationAttribute(string name, Type elementType) : this(name) {
            this.elementType = elementType;
        }
        public string Name { get { return name; } }
        public Type ElementType { get { return elementType; } }
        /// <summary>
        /// Here ElementTypeName and AssemblyName are always empty, even when the constructor gets
        /// an element type. UseAssociationNameAsIntermediateTableName is fixed at false with no
        /// setter. In the library the first two name the element type and its assembly, and the
        /// flag can be set.
        /// </summary>
        public string ElementTypeName { get { return string.Empty; } }
        public string AssemblyName { get { return string.Empty; } }
        public bool UseAssociationNameAsIntermediateTableName { get { return false; } }
    }

    /// <summary>
    /// This stub has only the constructor that takes a field string, while the library's
    /// IndexedAttribute can also be applied with no arguments, as a plain [Indexed].
    /// </summary>
    public sealed class IndexedAttribute : Attribute {
        string additionalFields;
        bool unique;
        public IndexedAttribute(string additionalFields) {
            this.additionalFields = additionalFields;
        }
        public string AdditionalFields { get { return additionalFields; } }
        public bool Unique { get { return unique; } set { unique = value; } }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class CustomAttribute : Attribute {
        string name;
        string value;
        public CustomAttribute(string name, string value) {
            this.name = name;
            this.value = value;
        }
        public string Name { get { return name; } }
        public string Value { get { return value; } }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NullValueAttribute : Attribute {
        object value;
        public NullValueAttribute(object value) {
            this.value = value;
        }
        public object Value { get { return value; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class OptimisticLockingAttribute : Attribute {
        bool enabled = true;
        public OptimisticLockingAttribute() { }
        public OptimisticLockingAttribute(bool enabled) {
            this.enabled = enabled;
        }
        public bool Enabled { get { return enabled; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeferredDeletionAttribute : Attribute {
        bool enabled = true;
        public DeferredDeletionAttribute() { }
        public DeferredDeletionAttribute(bool enabled) {
            this.enabled = enabled;
        }
        public bool Enabled { get { return enabled; } }
    }

    public enum DefaultMembersPersistence { Default, OnlyDeclaredAsPersistent }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultMembersPersistenceAttribute : Attribute {
        DefaultMembersPersistence defaultMembersPersistence;
        public DefaultMembersPersistenceAttribute(DefaultMembersPersistence defaultMembersPersistence) {
            this.defaultMembersPersistence = defaultMembersPersistence;
        }
        public DefaultMembersPersistence DefaultMembersPersistence { get { return defaultMembersPersistence; } }
    }
}
