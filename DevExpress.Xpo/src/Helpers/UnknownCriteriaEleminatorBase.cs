/*
 * A base visitor that rebuilds a criteria tree into ExpandedCriteriaHolder results and passes up a
 * post-processing cause from any subexpression that needs one. Most operators give up with
 * Indeterminate once an operand needs post-processing. Group and In operators may keep a partial
 * criterion together with the cause, depending on their type and on underNot. Constant true and
 * false operands are folded away. Derived classes handle properties and values and implement
 * ProcessInContext, which is used for aggregate bodies and conditions.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.Helpers {
	public abstract class UnknownCriteriaEleminatorBase : StronglyTypedCriteriaVisitorBase {
		protected UnknownCriteriaEleminatorBase(XPClassInfo[] upLevelsClassInfo) : base(upLevelsClassInfo) { }
		/// <summary>
		/// True while the current node lies under an odd number of Not operators. The Not visit
		/// flips it on entry and restores it in a finally block.
		/// </summary>
		bool underNot;
		protected sealed override object Visit(AggregateOperand theOperand) {
			ExpandedCriteriaHolder opCol = Process(theOperand.CollectionProperty);
			if(opCol.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(opCol.PostProcessingCause);
			OperandProperty opColProp = (OperandProperty)opCol.ExpandedCriteria;
			// The body and the condition are processed against the levels derived from the
			// collection property, not against the current levels.
			XPClassInfo[] uplevels = GetUpLevels(opColProp);
			ExpandedCriteriaHolder opBody = this.ProcessInContext(uplevels, theOperand.AggregatedExpression);
			if(opBody.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(opBody.PostProcessingCause);
			ExpandedCriteriaHolder opCond = this.ProcessInContext(uplevels, theOperand.Condition);
			if(opCond.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(opCond.PostProcessingCause);
			// A condition folded to false turns the whole aggregate into a constant: Exists gives
			// False, Count gives 0, and any other aggregate type gives a null value.
			if(opCond.IsFalse)
				return GetFalseConditionAggregate(theOperand.AggregateType);
			CriteriaOperator ret = new AggregateOperand(opColProp, opBody.ExpandedCriteria, theOperand.AggregateType, opCond.ExpandedCriteria);
			return new ExpandedCriteriaHolder(ret);
		}
		ExpandedCriteriaHolder GetFalseConditionAggregate(Aggregate aggregate) {
			switch(aggregate) {
				case Aggregate.Exists:
					return ExpandedCriteriaHolder.False;
				case Aggregate.Count:
					return new ExpandedCriteriaHolder(new OperandValue(0));
				default:
					return new ExpandedCriteriaHolder(new OperandValue(null));
			}
		}
		protected sealed override object Visit(FunctionOperator theOperator) {
			FunctionOperator ret = new FunctionOperator(theOperator.OperatorType, new CriteriaOperator[0]);
			// Operands are processed in order, and the first one that needs post-processing makes
			// the whole function Indeterminate.
			foreach(CriteriaOperator operand in theOperator.Operands) {
				ExpandedCriteriaHolder x = this.Process(operand);
				if(x.RequiresPostProcessing)
					return ExpandedCriteriaHolder.Indeterminate(x.PostProcessingCause);
				ret.Operands.Add(x.ExpandedCriteria);
			}
			return new ExpandedCriteriaHolder(ret);
		}
		/// <summary>
		/// Null operands are skipped and not counted. A false operand is dropped inside Or but
		/// makes an And False at once. A true operand without a cause is dropped inside And but
		/// makes an Or True. A true operand with a cause is counted but not combined. The last
		/// cause seen is the one kept.
		/// </summary>
		protected sealed override object Visit(GroupOperator theOperator) {
			bool oneOrMoreFalse = false;
			int contextOperandsCount = 0;
			CriteriaOperator result = null;
			string postFilterCause = null;
			foreach(CriteriaOperator operand in theOperator.Operands) {
				if(ReferenceEquals(operand, null))
					continue;
				ExpandedCriteriaHolder x = Process(operand);
				if(x.RequiresPostProcessing) {
					postFilterCause = x.PostProcessingCause;
				}
				if(x.IsFalse) {
					oneOrMoreFalse = true;
					if(theOperator.OperatorType == GroupOperatorType.Or)
						continue;
					return ExpandedCriteriaHolder.False;
				}
				contextOperandsCount++;
				if(x.IsTrue) {
					if(x.RequiresPostProcessing)
						continue;
					if(theOperator.OperatorType == GroupOperatorType.And)
						continue;
					return ExpandedCriteriaHolder.True;
				}
				result = GroupOperator.Combine(theOperator.OperatorType, result, x.ExpandedCriteria);
			}
			// This is reached only by Or, because And returns on the first false. For example,
			// Or(false, false) gives False.
			if(oneOrMoreFalse && contextOperandsCount == 0)
				return ExpandedCriteriaHolder.False;
			// if we got a GroupOperator with more than one context operand and have something to post-filter,
			// then this GO is not able to be processed in whole.
			if(contextOperandsCount > 1 && postFilterCause != null) {
				// An Or, or an And under an odd number of Nots, with more than one counted operand
				// and a cause becomes Indeterminate as a whole. Otherwise the combined operands
				// are returned with the cause.
				if(theOperator.OperatorType == (underNot ? GroupOperatorType.And : GroupOperatorType.Or))
					return ExpandedCriteriaHolder.Indeterminate(postFilterCause);
			}
			return new ExpandedCriteriaHolder(result, postFilterCause);
		}
		protected sealed override object Visit(InOperator theOperator) {
			ExpandedCriteriaHolder op0 = this.Process(theOperator.LeftOperand);
			if(op0.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(op0.PostProcessingCause);
			InOperator ret = new InOperator(op0.ExpandedCriteria, new CriteriaOperator[0]);
			string postFilterCause = null;
			// Outside a Not, an operand needing post-processing makes the whole In Indeterminate.
			// Under a Not, its expanded criterion is still added and the cause is carried up.
			foreach(CriteriaOperator operand in theOperator.Operands) {
				ExpandedCriteriaHolder x = this.Process(operand);
				if(x.RequiresPostProcessing) {
					postFilterCause = x.PostProcessingCause;
					if(!underNot) {
						return ExpandedCriteriaHolder.Indeterminate(postFilterCause);
					}
				}
				ret.Operands.Add(x.ExpandedCriteria);
			}
			if(postFilterCause != null && ret.Operands.Count == 0)
				return ExpandedCriteriaHolder.Indeterminate(postFilterCause);
			return new ExpandedCriteriaHolder(ret, postFilterCause);
		}
		protected sealed override object Visit(UnaryOperator theOperator) {
			// Negating a true operand that carries a cause gives Indeterminate rather than False,
			// so a partially evaluated criterion is never negated into a definite constant.
			if(theOperator.OperatorType == UnaryOperatorType.Not) {
				underNot = !underNot;
				try {
					ExpandedCriteriaHolder x = this.Process(theOperator.Operand);
					if(x.IsTrue) {
						if(x.RequiresPostProcessing)
							return ExpandedCriteriaHolder.Indeterminate(x.PostProcessingCause);
						return ExpandedCriteriaHolder.False;
					}
					if(x.IsFalse) {
						return ExpandedCriteriaHolder.True;
					}
					return new ExpandedCriteriaHolder(x.ExpandedCriteria.Not(), x.PostProcessingCause);
				} finally {
					underNot = !underNot;
				}
			}
			// For every other unary operator, any cause in the operand makes the result
			// Indeterminate.
			ExpandedCriteriaHolder operand = this.Process(theOperator.Operand);
			if(operand.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(operand.PostProcessingCause);
			CriteriaOperator ret = new UnaryOperator(theOperator.OperatorType, operand.ExpandedCriteria);
			return new ExpandedCriteriaHolder(ret);
		}
		protected sealed override object Visit(BinaryOperator theOperator) {
			ExpandedCriteriaHolder op0 = this.Process(theOperator.LeftOperand);
			if(op0.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(op0.PostProcessingCause);
			ExpandedCriteriaHolder op1 = this.Process(theOperator.RightOperand);
			if(op1.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(op1.PostProcessingCause);
			BinaryOperator result = new BinaryOperator(op0.ExpandedCriteria, op1.ExpandedCriteria, theOperator.OperatorType);
			// Both sides are rebuilt from the expanded operands, and if either side is null an
			// ArgumentNullException is thrown.
			if(ReferenceEquals(result.LeftOperand, null))
				throw new ArgumentNullException("result.LeftOperand", Res.GetString("Generator_OneOfBinaryOperatorsOperandsIsNull"));
			if(ReferenceEquals(result.RightOperand, null))
				throw new ArgumentNullException("result.RightOperand", Res.GetString("Generator_OneOfBinaryOperatorsOperandsIsNull"));
			return new ExpandedCriteriaHolder(result);
		}
		protected sealed override object Visit(BetweenOperator theOperator) {
			ExpandedCriteriaHolder op0 = this.Process(theOperator.TestExpression);
			if(op0.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(op0.PostProcessingCause);
			ExpandedCriteriaHolder op1 = this.Process(theOperator.BeginExpression);
			if(op1.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(op1.PostProcessingCause);
			ExpandedCriteriaHolder op2 = this.Process(theOperator.EndExpression);
			if(op2.RequiresPostProcessing)
				return ExpandedCriteriaHolder.Indeterminate(op2.PostProcessingCause);
			CriteriaOperator ret = new BetweenOperator(op0.ExpandedCriteria, op1.ExpandedCriteria, op2.ExpandedCriteria);
			return new ExpandedCriteriaHolder(ret);
		}
		protected ExpandedCriteriaHolder Process(CriteriaOperator operand) {
			// A missing operand, such as an absent aggregate condition, counts as True, which
			// means unconstrained.
			if(ReferenceEquals(operand, null))
				return ExpandedCriteriaHolder.True;
			return (ExpandedCriteriaHolder)operand.Accept(this);
		}
		/// <summary>
		/// Implemented by derived classes to process an operand against a different set of up-level
		/// class infos.
		/// </summary>
		protected abstract ExpandedCriteriaHolder ProcessInContext(XPClassInfo[] upLevels, CriteriaOperator operand);
	}
}
