/*
 * Serves a grid in server mode from persistent objects of one class: it supplies an objects cache,
 * turns a grid column's property descriptor into a persistent criteria expression, and publishes
 * item properties and a list name through shared XPBaseCollection routines. The
 * displayable-properties string given at construction reaches those routines through the nested
 * ItemProperties helper, which reads it back from this data source.
 */
using System;
using System.ComponentModel;

using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.Helpers {
	public class XpoServerModeGridObjectDataSource : XpoServerModeGridDataSourceBase {
		string _DisplayableProperties;
		public XpoServerModeGridObjectDataSource(Session initialSession, XPClassInfo initialClassInfo, CriteriaOperator initialFixedCriteria, string displayableProperties)
			: base(initialSession, initialClassInfo, initialFixedCriteria) {
			_DisplayableProperties = displayableProperties;
		}
		public string DisplayableProperties {
			get {
				// A null value becomes an empty string and is stored, so the helper never receives
				// null.
				if(_DisplayableProperties == null){
					_DisplayableProperties = string.Empty;
                }
				return _DisplayableProperties;
			}
		}
		protected override XpoServerModeGridCacheBase CreateCache(ServerExceptionThrownEventHandler serverExceptionThrownEventHandler) {
			return new XpoServerModeGridObjectsCache(this, serverExceptionThrownEventHandler);
		}
		protected override CriteriaOperator ExtractExpression(PropertyDescriptor propertyDescriptor) {
			// A missing descriptor or an empty name yields null rather than an expression.
			if(propertyDescriptor == null || propertyDescriptor.Name == null || propertyDescriptor.Name.Length == 0) return null;
			CriteriaOperator propertyCriteria = new OperandProperty(propertyDescriptor.Name);
			ExpandedCriteriaHolder expanded = PersistentCriterionExpander.Expand(ClassInfo, Session, propertyCriteria);
			// Expansions that still need in-memory post-processing are rejected with the property
			// text and the cause, instead of returning partial criteria.
			if(expanded.RequiresPostProcessing) {
				throw new ArgumentException(Res.GetString("PersistentAliasExpander_NonPersistentCriteria", CriteriaOperator.ToString(propertyCriteria), expanded.PostProcessingCause));
			} else {
				return expanded.ExpandedCriteria;
			}
		}
        private ItemProperties itemProperties; 
        protected override PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            // Built on first request and reused for later calls.
            if(itemProperties == null)
                itemProperties = new ItemProperties(this);
            return XPBaseCollection.GetItemProperties( itemProperties, listAccessors);
        }
        protected override string GetListName(PropertyDescriptor[] listAccessors) {
            return XPBaseCollection.GetListName(listAccessors);
        }
        class ItemProperties : XPBaseCollection.ItemProperties {            
            public ItemProperties(XpoServerModeGridObjectDataSource context) : base(context) {}
            public override string GetDisplayableProperties() {
                return ((XpoServerModeGridObjectDataSource)Context).DisplayableProperties;
            }
        }
	}
}
