/*
 * Rebuilds a criteria tree for a set of class infos changed in a transaction. A property reference
 * becomes Indeterminate when it walks through a reference to a changed class, or when it sits in a
 * nested level whose first up-level class has changed. Other property references and constant
 * values are cloned as they are. GetHintCriteria starts with objType as the only level, and nested
 * aggregate contexts get a fresh instance sharing the same changed-class collection.
 */
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo;
using DevExpress.Xpo.Generators;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo.Helpers {
	public class PersistentCriteriaInTransactionHintCriteriaGenerator : UnknownCriteriaEleminatorBase {
		PersistentCriteriaInTransactionHintCriteriaGenerator(XPClassInfo[] upLevels, ICollection changedClassInfos) : base(upLevels) {
			this.ChangedClassInfos = changedClassInfos;
		}
		readonly ICollection ChangedClassInfos;
		protected override ExpandedCriteriaHolder ProcessInContext(XPClassInfo[] upLevels, CriteriaOperator operand) {
			return new PersistentCriteriaInTransactionHintCriteriaGenerator(upLevels, this.ChangedClassInfos).Process(operand);
		}
		/// <summary>
		/// Returns true if any changed class is assignable to testClassInfo. An empty collection
		/// gives false.
		/// </summary>
		bool IsClassInfoChanged(XPClassInfo testClassInfo) {
			foreach(XPClassInfo ci in ChangedClassInfos) {
				if(ci.IsAssignableTo(testClassInfo))
					return true;
			}
			return false;
		}
		protected override object Visit(OperandProperty theOperand) {
			if(UpLevelsClassInfos.Length > 1 && IsClassInfoChanged(UpLevelsClassInfos[0])) // based on not-static collection property means all dependent object will change in any way
				return ExpandedCriteriaHolder.Indeterminate(theOperand);
			EvaluatorProperty ep = EvaluatorProperty.Create(theOperand);
			// The last member is the property being read, so only the references crossed before it
			// are checked. For "A.B.C", the reference types of A and B are tested and C is not.
			MemberInfoCollection mics = new MemberInfoCollection(this.UpLevelsClassInfos[ep.UpDepth], ep.PropertyPath);
			for(int i = 0; i < mics.Count - 1; i++) {// persistent associations means that associated objects may have been changed
				if(IsClassInfoChanged(mics[i].ReferenceType))
					return ExpandedCriteriaHolder.Indeterminate(theOperand);
			}
			return new ExpandedCriteriaHolder((CriteriaOperator)theOperand.Clone());
		}
		protected override object Visit(OperandValue theOperand) {
			return new ExpandedCriteriaHolder((CriteriaOperator)theOperand.Clone());
		}
		/// <summary>
		/// Processes pc at the top level of objType and returns the rewritten criterion.
		/// </summary>
		public static CriteriaOperator GetHintCriteria(XPClassInfo objType, ICollection touchedClasses, CriteriaOperator pc) {
			return new PersistentCriteriaInTransactionHintCriteriaGenerator(new XPClassInfo[] { objType }, touchedClasses).Process(pc).ExpandedCriteria;
		}
	}
}
