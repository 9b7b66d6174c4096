// Stand-in for the criteria classes of DevExpress.Data (DevExpress.Data.Filtering): the operator
// tree that the persistence layer builds, compares, prints and parses.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace DevExpress.Data.Filtering {
    public interface ICriteriaVisitor {
        object Visit(BetweenOperator theOperator);
        object Visit(BinaryOperator theOperator);
        object Visit(UnaryOperator theOperator);
        object Visit(InOperator theOperator);
        object Visit(GroupOperator theOperator);
        object Visit(OperandValue theOperand);
        object Visit(FunctionOperator theOperator);
    }
    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum }
    /// <summary>
    /// This stub has only six functions, unlike DevExpress, whose FunctionOperatorType also covers
    /// many string, date and math functions.
    /// </summary>
    public enum FunctionOperatorType { Iif, IsNull, Len, Upper, Lower, Concat }
    public enum GroupOperatorType { And, Or }
    /// <summary>
    /// This stub has no Plus or BitwiseNot, unlike DevExpress, whose UnaryOperatorType has both.
    /// </summary>
    public enum UnaryOperatorType { Not, IsNull, Minus }
    /// <summary>
    /// This stub has no bitwise operators, unlike DevExpress, whose BinaryOperatorType also has
    /// BitwiseAnd, BitwiseOr and BitwiseXor.
    /// </summary>
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, GreaterOrEqual, LessOrEqual, Plus, Minus, Multiply, Divide, Modulo }

    public abstract class CriteriaOperator : ICloneable {
        public abstract object Accept(ICriteriaVisitor visitor);
        public abstract object Clone();
        protected internal abstract void Write(StringBuilder text);
        protected abstract object[] Parts { get; }

        public static CriteriaOperator And(CriteriaOperator left, CriteriaOperator right) {
            return GroupOperator.Combine(GroupOperatorType.And, left, right);
        }
        public static CriteriaOperator Or(CriteriaOperator left, CriteriaOperator right) {
            return GroupOperator.Combine(GroupOperatorType.Or, left, right);
        }
        public CriteriaOperator IsNull() {
            return new UnaryOperator(UnaryOperatorType.IsNull, this);
        }
        public CriteriaOperator Not() {
            return new UnaryOperator(UnaryOperatorType.Not, this);
        }
        /// <summary>
        /// In this stub Parse takes no parameter values, unlike DevExpress, where Parse also
        /// accepts values for ? placeholders in the text.
        /// </summary>
        public static CriteriaOperator Parse(string text) {
            return new CriteriaParser(text).ParseAll();
        }
        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) {
            return And(left, right);
        }
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) {
            return Or(left, right);
        }
        public static CriteriaOperator operator /(CriteriaOperator left, CriteriaOperator right) {
            return new BinaryOperator(left, right, BinaryOperatorType.Divide);
        }
        public static CriteriaOperator operator ==(CriteriaOperator left, CriteriaOperator right) {
            return new BinaryOperator(left, right, BinaryOperatorType.Equal);
        }
        public static CriteriaOperator operator !=(CriteriaOperator left, CriteriaOperator right) {
            return new BinaryOperator(left, right, BinaryOperatorType.NotEqual);
        }
        public static string ToString(CriteriaOperator criteria) {
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }
        public override string ToString() {
            StringBuilder text = new StringBuilder();
            Write(text);
            return text.ToString();
        }
        protected static void WriteOperand(StringBuilder text, CriteriaOperator operand) {
            if(ReferenceEquals(operand, null)) {
                text.Append("null");
            } else if(operand is OperandValue || operand is OperandProperty || operand is FunctionOperator || operand is AggregateOperand) {
                operand.Write(text);
            } else {
                text.Append('(');
                operand.Write(text);
                text.Append(')');
            }
        }
        public override bool Equals(object obj) {
            CriteriaOperator other = obj as CriteriaOperator;
            if(ReferenceEquals(other, null) || other.GetType() != GetType())
                return false;
            object[] mine = Parts;
            object[] theirs = other.Parts;
            for(int i = 0; i < mine.Length; i++) {
                if(!PartEquals(mine[i], theirs[i]))
                    return false;
            }
            return true;
        }
        static bool PartEquals(object a, object b) {
            ICollection listA = a as ICollection;
            ICollection listB = b as ICollection;
            if(listA == null || listB == null || a is string)
                return object.Equals(a, b);
            if(listA.Count != listB.Count)
                return false;
            IEnumerator ea = listA.GetEnumerator();
            IEnumerator eb = listB.GetEnumerator();
            while(ea.MoveNext() && eb.MoveNext()) {
                if(!object.Equals(ea.Current, eb.Current))
                    return false;
            }
            return true;
        }
        public override int GetHashCode() {
            int hash = GetType().GetHashCode();
            foreach(object part in Parts) {
                ICollection list = part as ICollection;
                if(list != null && !(part is string)) {
                    foreach(object item in list)
                        hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
                } else {
                    hash = hash * 31 + (part == null ? 0 : part.GetHashCode());
                }
            }
            return hash;
        }
        protected static CriteriaOperator CloneOperand(CriteriaOperator operand) {
            return ReferenceEquals(operand, null) ? null : (CriteriaOperator)operand.Clone();
        }
    }

    public class CriteriaOperatorCollection : CollectionBase {
        public CriteriaOperatorCollection() { }
        public CriteriaOperatorCollection(CriteriaOperator[] operands) {
            foreach(CriteriaOperator operand in operands)
                Add(operand);
        }
        /// <summary>A null operand, such as an unknown operand of an In operator, is left out.</summary>
        public void Add(CriteriaOperator item) {
            if(!ReferenceEquals(item, null))
                List.Add(item);
        }
        public CriteriaOperator this[int index] { get { return (CriteriaOperator)List[index]; } }
        public CriteriaOperatorCollection CloneAll() {
            CriteriaOperatorCollection result = new CriteriaOperatorCollection();
            foreach(CriteriaOperator operand in this)
                result.Add((CriteriaOperator)operand.Clone());
            return result;
        }
        internal void WriteList(StringBuilder text) {
            for(int i = 0; i < Count; i++) {
                if(i > 0) text.Append(", ");
                text.Append(this[i].ToString());
            }
        }
    }

    public class OperandValue : CriteriaOperator {
        object value;
        public OperandValue() { }
        public OperandValue(object value) {
            this.value = value;
        }
        public object Value {
            get { return value; }
            set { this.value = value; }
        }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            return new OperandValue(value);
        }
        protected override object[] Parts { get { return new object[] { value }; } }
        protected internal override void Write(StringBuilder text) {
            IFormatProvider inv = CultureInfo.InvariantCulture;
            if(value == null) text.Append("null");
            else if(value is string) text.Append('\'').Append(((string)value).Replace("'", "''")).Append('\'');
            else if(value is bool) text.Append((bool)value ? "true" : "false");
            else if(value is int || value is short || value is byte) text.Append(Convert.ToString(value, inv));
            else if(value is long) text.Append(((long)value).ToString(inv)).Append('L');
            else if(value is decimal) text.Append(((decimal)value).ToString(inv)).Append('m');
            else if(value is double || value is float) {
                string s = Convert.ToDouble(value).ToString("R", inv);
                if(s.IndexOfAny(new char[] { '.', 'E', 'N', 'I' }) < 0) s += ".0";
                text.Append(s);
            }
            else if(value is DateTime) text.Append('#').Append(((DateTime)value).ToString("o", inv)).Append('#');
            else if(value is Guid) text.Append('{').Append(value.ToString()).Append('}');
            else if(value is Enum) text.Append(Convert.ToInt64(value).ToString(inv));
            else text.Append('\'').Append(value.ToString().Replace("'", "''")).Append('\'');
        }
    }

    public class OperandProperty : CriteriaOperator {
        string propertyName;
        public OperandProperty() { }
        public OperandProperty(string propertyName) {
            this.propertyName = propertyName;
        }
        public string PropertyName {
            get { return propertyName; }
            set { propertyName = value; }
        }
        public AggregateOperand this[CriteriaOperator condition] {
            get { return new AggregateOperand(this, null, Aggregate.Exists, condition); }
        }
        public override object Accept(ICriteriaVisitor visitor) {
            return ((DevExpress.Data.Filtering.Helpers.IClientCriteriaVisitor)visitor).Visit(this);
        }
        public override object Clone() {
            return new OperandProperty(propertyName);
        }
        protected override object[] Parts { get { return new object[] { propertyName }; } }
        protected internal override void Write(StringBuilder text) {
            text.Append('[').Append(propertyName).Append(']');
        }
    }

    public class AggregateOperand : CriteriaOperator {
        OperandProperty collectionProperty;
        CriteriaOperator aggregatedExpression;
        Aggregate aggregateType;
        CriteriaOperator condition;
        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition) {
            this.collectionProperty = collectionProperty;
            this.aggregatedExpression = aggregatedExpression;
            this.aggregateType = type;
            this.condition = condition;
        }
        public AggregateOperand(string collectionProperty, string aggregatedExpression, Aggregate type, CriteriaOperator condition)
            : this(collectionProperty == null ? null : new OperandProperty(collectionProperty), aggregatedExpression == null ? null : new OperandProperty(aggregatedExpression), type, condition) {
        }
        public OperandProperty CollectionProperty { get { return collectionProperty; } }
        public CriteriaOperator AggregatedExpression { get { return aggregatedExpression; } }
        public Aggregate AggregateType { get { return aggregateType; } }
        public CriteriaOperator Condition { get { return condition; } }
        public bool IsTopLevel { get { return ReferenceEquals(collectionProperty, null); } }
        public AggregateOperand Sum(CriteriaOperator expression) {
            return new AggregateOperand(collectionProperty, expression, Aggregate.Sum, condition);
        }
        public override object Accept(ICriteriaVisitor visitor) {
            return ((DevExpress.Data.Filtering.Helpers.IClientCriteriaVisitor)visitor).Visit(this);
        }
        public override object Clone() {
            return new AggregateOperand((OperandProperty)CloneOperand(collectionProperty), CloneOperand(aggregatedExpression), aggregateType, CloneOperand(condition));
        }
        protected override object[] Parts { get { return new object[] { collectionProperty, aggregatedExpression, aggregateType, condition }; } }
        protected internal override void Write(StringBuilder text) {
            if(!IsTopLevel) {
                collectionProperty.Write(text);
                if(!ReferenceEquals(condition, null)) {
                    text.Append('[').Append(condition.ToString()).Append(']');
                }
                text.Append('.');
            }
            text.Append(aggregateType.ToString());
            if(IsTopLevel || !ReferenceEquals(aggregatedExpression, null)) {
                text.Append('(');
                if(!ReferenceEquals(aggregatedExpression, null)) text.Append(aggregatedExpression.ToString());
                text.Append(')');
            }
        }
    }

    public class FunctionOperator : CriteriaOperator {
        FunctionOperatorType operatorType;
        CriteriaOperatorCollection operands;
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) {
            this.operatorType = type;
            this.operands = new CriteriaOperatorCollection(operands);
        }
        public FunctionOperatorType OperatorType { get { return operatorType; } }
        public CriteriaOperatorCollection Operands { get { return operands; } }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            FunctionOperator result = new FunctionOperator(operatorType);
            result.operands = operands.CloneAll();
            return result;
        }
        protected override object[] Parts { get { return new object[] { operatorType, operands }; } }
        protected internal override void Write(StringBuilder text) {
            text.Append(operatorType.ToString()).Append('(');
            operands.WriteList(text);
            text.Append(')');
        }
    }

    public class GroupOperator : CriteriaOperator {
        GroupOperatorType operatorType;
        CriteriaOperatorCollection operands;
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) {
            this.operatorType = type;
            this.operands = new CriteriaOperatorCollection(operands);
        }
        public GroupOperatorType OperatorType { get { return operatorType; } }
        public CriteriaOperatorCollection Operands { get { return operands; } }
        /// <summary>
        /// A null side is no condition at all, so the other side is returned as it is.
        /// </summary>
        public static CriteriaOperator Combine(GroupOperatorType type, CriteriaOperator left, CriteriaOperator right) {
            if(ReferenceEquals(left, null))
                return right;
            if(ReferenceEquals(right, null))
                return left;
            return new GroupOperator(type, left, right);
        }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            GroupOperator result = new GroupOperator(operatorType);
            result.operands = operands.CloneAll();
            return result;
        }
        protected override object[] Parts { get { return new object[] { operatorType, operands }; } }
        protected internal override void Write(StringBuilder text) {
            for(int i = 0; i < operands.Count; i++) {
                if(i > 0) text.Append(' ').Append(operatorType.ToString()).Append(' ');
                WriteOperand(text, operands[i]);
            }
        }
    }

    public class InOperator : CriteriaOperator {
        CriteriaOperator leftOperand;
        CriteriaOperatorCollection operands;
        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands) {
            this.leftOperand = leftOperand;
            this.operands = new CriteriaOperatorCollection(operands);
        }
        public CriteriaOperator LeftOperand { get { return leftOperand; } }
        public CriteriaOperatorCollection Operands { get { return operands; } }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            InOperator result = new InOperator(CloneOperand(leftOperand));
            result.operands = operands.CloneAll();
            return result;
        }
        protected override object[] Parts { get { return new object[] { leftOperand, operands }; } }
        protected internal override void Write(StringBuilder text) {
            WriteOperand(text, leftOperand);
            text.Append(" In (");
            operands.WriteList(text);
            text.Append(')');
        }
    }

    public class UnaryOperator : CriteriaOperator {
        UnaryOperatorType operatorType;
        CriteriaOperator operand;
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) {
            this.operatorType = type;
            this.operand = operand;
        }
        public CriteriaOperator Operand { get { return operand; } }
        public UnaryOperatorType OperatorType { get { return operatorType; } }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            return new UnaryOperator(operatorType, CloneOperand(operand));
        }
        protected override object[] Parts { get { return new object[] { operatorType, operand }; } }
        protected internal override void Write(StringBuilder text) {
            if(operatorType == UnaryOperatorType.IsNull) {
                WriteOperand(text, operand);
                text.Append(" Is Null");
                return;
            }
            text.Append(operatorType == UnaryOperatorType.Not ? "Not " : "-");
            WriteOperand(text, operand);
        }
    }

    public class BinaryOperator : CriteriaOperator {
        static readonly string[] Symbols = new string[] { "=", "<>", ">", "<", ">=", "<=", "+", "-", "*", "/", "%" };
        CriteriaOperator leftOperand;
        CriteriaOperator rightOperand;
        BinaryOperatorType operatorType;
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type) {
            this.leftOperand = left;
            this.rightOperand = right;
            this.operatorType = type;
        }
        /// <summary>
        /// The property equals the value.
        /// </summary>
        public BinaryOperator(string propertyName, object value)
            : this(new OperandProperty(propertyName), new OperandValue(value), BinaryOperatorType.Equal) {
        }
        public CriteriaOperator LeftOperand { get { return leftOperand; } }
        public CriteriaOperator RightOperand { get { return rightOperand; } }
        public BinaryOperatorType OperatorType { get { return operatorType; } }
        internal static string GetSymbol(BinaryOperatorType type) {
            return Symbols[(int)type];
        }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            return new BinaryOperator(CloneOperand(leftOperand), CloneOperand(rightOperand), operatorType);
        }
        protected override object[] Parts { get { return new object[] { leftOperand, rightOperand, operatorType }; } }
        protected internal override void Write(StringBuilder text) {
            WriteOperand(text, leftOperand);
            text.Append(' ').Append(GetSymbol(operatorType)).Append(' ');
            WriteOperand(text, rightOperand);
        }
    }

    public class BetweenOperator : CriteriaOperator {
        CriteriaOperator testExpression;
        CriteriaOperator beginExpression;
        CriteriaOperator endExpression;
        public BetweenOperator(CriteriaOperator test, CriteriaOperator begin, CriteriaOperator end) {
            this.testExpression = test;
            this.beginExpression = begin;
            this.endExpression = end;
        }
        public CriteriaOperator TestExpression { get { return testExpression; } }
        public CriteriaOperator BeginExpression { get { return beginExpression; } }
        public CriteriaOperator EndExpression { get { return endExpression; } }
        public override object Accept(ICriteriaVisitor visitor) {
            return visitor.Visit(this);
        }
        public override object Clone() {
            return new BetweenOperator(CloneOperand(testExpression), CloneOperand(beginExpression), CloneOperand(endExpression));
        }
        protected override object[] Parts { get { return new object[] { testExpression, beginExpression, endExpression }; } }
        protected internal override void Write(StringBuilder text) {
            WriteOperand(text, testExpression);
            text.Append(" Between (");
            WriteOperand(text, beginExpression);
            text.Append(", ");
            WriteOperand(text, endExpression);
            text.Append(')');
        }
    }
}
