/*
 * Holds the ViewProperty entries of an XPView and keeps each entry's owner link in step with
 * membership. The insert, remove and clear hooks from CollectionBase set or reset the owner and
 * make the view drop its cached properties. Direct list edits and the Add overloads therefore take
 * the same path. Entries can be looked up by position or by criteria expression.
 */
using System;
using System.Collections;

namespace DevExpress.Xpo {
    using DevExpress.Data.Filtering;

    [System.ComponentModel.ListBindable(false)]
    public sealed class ViewPropertiesCollection : System.Collections.CollectionBase {
        XPView owner;
        public ViewPropertiesCollection(XPView owner) {
            this.owner = owner;
        }
        /// <summary>
        /// Goes through the IList interface so that CollectionBase runs its insert hooks.
        /// </summary>
        public void Add(ViewProperty property) {
            ((IList)this).Add(property);
        }
        public void AddRange(ViewProperty[] properties) {
            foreach(ViewProperty it in properties) {
                Add(it);
            }
        }
        public void Add(ViewPropertiesCollection properties) {
            foreach(ViewProperty it in properties) {
                Add(it);
            }
        }
        /// <summary>
        /// Each added property gets this owner and each removed or cleared one is detached. Either
        /// way the owner's cached properties are cleared. A null owner is allowed.
        /// </summary>
        protected override void OnInsertComplete(int index, object value) {
            ((ViewProperty)value).SetOwner(owner);
            if(owner != null) owner.ClearProps();
        }
        protected override void OnRemoveComplete(int index, object value) {
            ((ViewProperty)value).SetOwner(null);
            if(owner != null) owner.ClearProps();
        }
        /// <summary>
        /// Owners are detached before the list empties, because OnClearComplete can no longer see
        /// the items.
        /// </summary>
        protected override void OnClear() {
            foreach(ViewProperty property in this) property.SetOwner(null);
        }
        protected override void OnClearComplete() {
            if(owner != null) owner.ClearProps();
        }
        public ViewProperty this[int index] { get { return (ViewProperty)List[index]; } }

        /// <summary>
        /// Returns the first entry whose Property equals the expression by value, or null when none
        /// does; a null expression matches an entry whose Property is null.
        /// </summary>
        public ViewProperty this[CriteriaOperator expression] {
            get {
                foreach(ViewProperty property in this) {
                    if(Object.Equals(expression, property.Property))
                        return property;
                }
                return null;
            }
        }
    }
}
