/*
 * Works out the result type of a criteria expression evaluated against a given persistent class.
 * ResolveType binds a resolver to that class and passes the criteria to the inherited Process,
 * which hands property and aggregate operands to the two visitor methods here. Property paths are
 * resolved through class metadata. Aggregates over a collection recurse through a new resolver
 * bound to the collection's element class.
 */
using System;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata.Helpers;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Xpo.Helpers {
    public class CriteriaTypeResolver : CriteriaTypeResolverBase, IClientCriteriaVisitor {
        XPClassInfo classInfo;

        object IClientCriteriaVisitor.Visit(OperandProperty theOperand) {
            MemberInfoCollection path = new MemberInfoCollection(classInfo, theOperand.PropertyName, false);
            // The last member of the path decides the type; a reference to another persistent
            // class yields its key property's type, so a "Customer" reference resolves to the
            // customer key type.
            XPMemberInfo theInfo = path[path.Count - 1];
            return (theInfo.ReferenceType == null ? theInfo : theInfo.ReferenceType.KeyProperty).MemberType;
        }

        object IClientCriteriaVisitor.Visit(AggregateOperand theOperand) {
            // Exists and Count have fixed types whatever the aggregated expression is; other
            // aggregates take the expression's type.
            switch(theOperand.AggregateType) {
                case Aggregate.Exists:
                    return typeof(bool);
                case Aggregate.Count:
                    return typeof(int);
            }
            if(!object.ReferenceEquals(theOperand.CollectionProperty, null)) {
                MemberInfoCollection path = new MemberInfoCollection(classInfo, theOperand.CollectionProperty.PropertyName, false);
                return ResolveType(path[path.Count - 1].CollectionElementType, theOperand.AggregatedExpression);
            } else {
                return Process(theOperand.AggregatedExpression);
            }
        }
        private CriteriaTypeResolver(XPClassInfo info) {
            this.classInfo = info;
        }
        public static Type ResolveType(XPClassInfo info, CriteriaOperator criteria) {
            return new CriteriaTypeResolver(info).Process(criteria);
        }
    }
}
