/*
 * Pairs a criteria expression produced by filter expansion with an optional cause saying the
 * result still needs post-processing. A null criteria means always true, and a comparison of 1
 * with 2 means always false. The shared True and False instances carry no cause.
 */
using System;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo.Helpers {
	public class ExpandedCriteriaHolder {
		/// <summary>
		/// Compares two different constants, so it never holds. IsFalse detects it by value
		/// equality, not by reference.
		/// </summary>
		public static readonly CriteriaOperator AlwaysFalseCriteria = new OperandValue(1) == new OperandValue(2);
		public static ExpandedCriteriaHolder Indeterminate(string causeProperty) {
			return new ExpandedCriteriaHolder(null, causeProperty);
		}
		public static ExpandedCriteriaHolder Indeterminate(OperandProperty indeterminateProperty) {
			string name = indeterminateProperty.PropertyName;
			// An empty name keeps the cause non-null, so RequiresPostProcessing stays true.
			if(name == null) {
				name = string.Empty;
			}
			return Indeterminate(name);
		}
		public readonly CriteriaOperator ExpandedCriteria;
		public readonly string PostProcessingCause;	// may not be null if RequiresPostProcessing
		public bool RequiresPostProcessing { get { return PostProcessingCause != null; } }
		public ExpandedCriteriaHolder(CriteriaOperator expandedCriteria) : this(expandedCriteria, null) { }
        public ExpandedCriteriaHolder(CriteriaOperator expandedCriteria, string postProcessingCause) {
			ExpandedCriteria = expandedCriteria;
			PostProcessingCause = postProcessingCause;
		}
		public bool IsTrue { get { return object.ReferenceEquals(ExpandedCriteria, null); } }
        public bool IsFalse { get { return object.Equals(ExpandedCriteria, AlwaysFalseCriteria); } }
		public static readonly ExpandedCriteriaHolder True = new ExpandedCriteriaHolder(null);
		public static readonly ExpandedCriteriaHolder False = new ExpandedCriteriaHolder(AlwaysFalseCriteria);
	}
}
