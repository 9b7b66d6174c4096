/*
 * Describes one column of an XPView: its name, criteria expression, sort direction, grouping and
 * whether it is fetched. Setting Name, Property or Fetch asks the owning view, if there is one, to
 * clear its cached properties. Sorting and Group change without that call. ViewPropertyConverter
 * lets an instance be serialized as a call to the string-based constructor.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace DevExpress.Xpo {
    using DevExpress.Data.Filtering;

    [TypeConverter(typeof(ViewPropertyConverter))]
    public class ViewProperty {
        string name;
        SortDirection sorting;
        CriteriaOperator property;
        bool group;
        bool fetch;
        /// <summary>
        /// Set through SetOwner. ViewPropertiesCollection assigns it on insert and sets it to null
        /// on removal.
        /// </summary>
        XPView owner;
        internal void SetOwner( XPView owner ) {
            this.owner = owner;
        }
        void ResetView() {
            if( owner != null )
                owner.ClearProps();
        }
        public string Name {
            get { return name; }
            set {
                name = value;
                ResetView();
            }
        }
        [DefaultValue(SortDirection.None)]
        public SortDirection Sorting {
            get { return sorting; }
            set {
                sorting = value;
            }
        }
        [TypeConverter("DevExpress.Xpo.Design.CriteriaConverter, DevExpress.Xpo.v7.1.Design")]
        public CriteriaOperator Property {
            get { return property; }
            set {
                property = value;
                ResetView();
            }
        }
        [DefaultValue(false)]
        public bool Group {
            get { return group; }
            set {
                group = value;
            }
        }
        [DefaultValue(true)]
        public bool Fetch {
            get { return fetch; }
            set {
                fetch = value;
                ResetView();
            }
        }
        /// <summary>
        /// Defaults match the DefaultValue attributes: not sorted, fetched and not grouped, with an
        /// empty name and a null expression.
        /// </summary>
        public ViewProperty() {
            sorting = SortDirection.None;
            fetch = true;
            name = string.Empty;
        }
        /// <summary>
        /// Stores the values without calling ResetView, because a new instance has no owner yet.
        /// </summary>
        public ViewProperty(string name, SortDirection sorting, CriteriaOperator property, bool group, bool fetch) {
            this.name = name;
            this.sorting = sorting;
            this.property = property;
            this.group = group;
            this.fetch = fetch;
        }
        /// <summary>
        /// The text is parsed with CriteriaOperator.Parse before delegating, so invalid expression
        /// text fails here.
        /// </summary>
        public ViewProperty(string name, SortDirection sorting, string property, bool group, bool fetch)
            : this(name, sorting, CriteriaOperator.Parse(property), group, fetch) {
        }
    }
    class ViewPropertyConverter : TypeConverter {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            if(destinationType == typeof(InstanceDescriptor)) return true;
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object val, Type destinationType) {
            ViewProperty property = val as ViewProperty;
            if(destinationType == typeof(InstanceDescriptor) && property != null) {
                // Looks up the string-typed overload so that the descriptor can carry the
                // expression as text.
                ConstructorInfo info = typeof(ViewProperty).GetConstructor(new Type[] {typeof(string), typeof(SortDirection), typeof(string), typeof(bool), typeof(bool)});
                if(info != null) {
                    // A null expression is written as string.Empty, and the rebuilt instance
                    // passes that to CriteriaOperator.Parse.
                    return new InstanceDescriptor(info, new object[] { property.Name, property.Sorting,
                        ReferenceEquals(property.Property,null) ? string.Empty : property.Property.ToString(), property.Group, property.Fetch });
                }
            }
            // Other target types, or a value that is not a ViewProperty, fall back to the base
            // conversion.
            return base.ConvertTo(context, culture, val, destinationType);
        }
    }
}
