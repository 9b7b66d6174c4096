// Stand-in for the criteria evaluator of DevExpress.Data (DevExpress.Data.Filtering.Helpers):
// evaluates a criteria tree over an object, reading properties through a context descriptor.
using System;
using System.Collections;
using System.Reflection;
using DevExpress.Data.Filtering;

namespace DevExpress.Data.Filtering.Helpers {
    /// <summary>
    /// Evaluates a criteria tree against one object, reading its properties through a context
    /// descriptor. ExpressionEvaluatorCore keeps a stack of contexts: Evaluate pushes the given
    /// context, walks the tree as a visitor and pops the context when it is done. A property
    /// operand reads from the top context, and each "^." prefix steps one context further down the
    /// stack. An aggregate pushes the context of each collection item while it evaluates that item.
    /// The default descriptor reads public properties and fields by reflection.
    /// CriteriaTypeResolverBase works out the type an expression would produce without evaluating
    /// it.
    /// </summary>
    public interface IClientCriteriaVisitor : ICriteriaVisitor {
        object Visit(OperandProperty theOperand);
        object Visit(AggregateOperand theOperand);
    }

    public class EvaluatorProperty {
        int upDepth;
        string propertyPath;
        EvaluatorProperty(int upDepth, string propertyPath) {
            this.upDepth = upDepth;
            this.propertyPath = propertyPath;
        }
        public int UpDepth { get { return upDepth; } }
        public string PropertyPath { get { return propertyPath; } }
        public static EvaluatorProperty Create(OperandProperty property) {
            string path = property.PropertyName;
            int depth = 0;
            while(path.StartsWith("^.")) {
                depth++;
                path = path.Substring(2);
            }
            return new EvaluatorProperty(depth, path);
        }
    }

    public abstract class EvaluatorContextDescriptor {
        protected EvaluatorContextDescriptor() { }
        public abstract object GetPropertyValue(object source, EvaluatorProperty propertyPath);
        public abstract EvaluatorContext GetNestedContext(object source, string propertyPath);
        public abstract IEnumerable GetCollectionContexts(object source, string collectionName);
    }

    /// <summary>
    /// Reads public properties and fields by reflection; a dotted path walks references, and
    /// "This" is the object itself.
    /// </summary>
    public class EvaluatorContextDescriptorDefault : EvaluatorContextDescriptor {
        public static object GetPathValue(object source, string path) {
            object current = source;
            foreach(string part in path.Split('.')) {
                if(current == null) return null;
                if(part == "This") continue;
                current = GetMemberValue(current, part);
            }
            return current;
        }
        protected static object GetMemberValue(object source, string name) {
            Type type = source.GetType();
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if(property != null) return property.GetValue(source, null);
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if(field != null) return field.GetValue(source);
            throw new ArgumentException("No property '" + name + "' in " + type.FullName);
        }
        public override object GetPropertyValue(object source, EvaluatorProperty propertyPath) {
            return GetPathValue(source, propertyPath.PropertyPath);
        }
        public override EvaluatorContext GetNestedContext(object source, string propertyPath) {
            object nested = GetPathValue(source, propertyPath);
            return nested == null ? null : new EvaluatorContext(this, nested);
        }
        public override IEnumerable GetCollectionContexts(object source, string collectionName) {
            IEnumerable collection = (collectionName == null || collectionName.Length == 0) ? (IEnumerable)source : (IEnumerable)GetPathValue(source, collectionName);
            return collection == null ? null : new CollectionContexts(this, collection);
        }
    }

    public class EvaluatorContext {
        EvaluatorContextDescriptor descriptor;
        object source;
        public EvaluatorContext(EvaluatorContextDescriptor descriptor, object source) {
            this.descriptor = descriptor;
            this.source = source;
        }
        public EvaluatorContextDescriptor Descriptor { get { return descriptor; } }
        public object Source { get { return source; } }
    }

    public class CollectionContexts : IEnumerable {
        EvaluatorContextDescriptor descriptor;
        IEnumerable source;
        public CollectionContexts(EvaluatorContextDescriptor descriptor, IEnumerable source) {
            this.descriptor = descriptor;
            this.source = source;
        }
        public IEnumerator GetEnumerator() {
            ArrayList contexts = new ArrayList();
            foreach(object item in source) {
                contexts.Add(new EvaluatorContext(descriptor, item));
            }
            return contexts.GetEnumerator();
        }
    }

    public class ExpressionEvaluatorCore : IClientCriteriaVisitor {
        bool caseSensitive;
        ArrayList contexts = new ArrayList();
        public ExpressionEvaluatorCore(bool caseSensitive) {
            this.caseSensitive = caseSensitive;
        }
        EvaluatorContext Context { get { return (EvaluatorContext)contexts[contexts.Count - 1]; } }
        public object Evaluate(EvaluatorContext context, CriteriaOperator criteria) {
            if(ReferenceEquals(criteria, null)) return null;
            contexts.Add(context);
            try {
                return criteria.Accept(this);
            } finally {
                contexts.RemoveAt(contexts.Count - 1);
            }
        }
        public bool Fit(EvaluatorContext context, CriteriaOperator criteria) {
            if(ReferenceEquals(criteria, null)) return true;
            object result = Evaluate(context, criteria);
            return result is bool && (bool)result;
        }
        object Process(CriteriaOperator operand) {
            return ReferenceEquals(operand, null) ? null : operand.Accept(this);
        }
        static bool IsNumeric(object value) {
            return value is int || value is long || value is short || value is byte || value is double || value is float || value is decimal || value is uint || value is ulong || value is ushort || value is sbyte;
        }
        public static int Compare(object left, object right, bool caseSensitive) {
            if(left is Enum) left = Convert.ToInt64(left);
            if(right is Enum) right = Convert.ToInt64(right);
            if(IsNumeric(left) && IsNumeric(right) && left.GetType() != right.GetType()) {
                if(left is double || left is float || right is double || right is float)
                    return Convert.ToDouble(left).CompareTo(Convert.ToDouble(right));
                return Convert.ToDecimal(left).CompareTo(Convert.ToDecimal(right));
            }
            if(left is string && right is string)
                return string.Compare((string)left, (string)right, !caseSensitive, System.Globalization.CultureInfo.InvariantCulture);
            return ((IComparable)left).CompareTo(right);
        }
        bool AreEqual(object left, object right) {
            if(left == null || right == null) return left == null && right == null;
            if(left is IComparable && (IsNumeric(left) || left is string || left is Enum || left is DateTime))
                return Compare(left, right, caseSensitive) == 0;
            return left.Equals(right);
        }
        public object Visit(BinaryOperator theOperator) {
            object left = Process(theOperator.LeftOperand);
            object right = Process(theOperator.RightOperand);
            switch(theOperator.OperatorType) {
                case BinaryOperatorType.Equal: return AreEqual(left, right);
                case BinaryOperatorType.NotEqual: return !AreEqual(left, right);
            }
            if(left == null || right == null) {
                return theOperator.OperatorType <= BinaryOperatorType.LessOrEqual ? (object)false : null;
            }
            switch(theOperator.OperatorType) {
                case BinaryOperatorType.Greater: return Compare(left, right, caseSensitive) > 0;
                case BinaryOperatorType.Less: return Compare(left, right, caseSensitive) < 0;
                case BinaryOperatorType.GreaterOrEqual: return Compare(left, right, caseSensitive) >= 0;
                case BinaryOperatorType.LessOrEqual: return Compare(left, right, caseSensitive) <= 0;
            }
            if(left is string || right is string) {
                if(theOperator.OperatorType == BinaryOperatorType.Plus) return left.ToString() + right.ToString();
            }
            if(left is double || left is float || right is double || right is float) {
                double l = Convert.ToDouble(left), r = Convert.ToDouble(right);
                switch(theOperator.OperatorType) {
                    case BinaryOperatorType.Plus: return l + r;
                    case BinaryOperatorType.Minus: return l - r;
                    case BinaryOperatorType.Multiply: return l * r;
                    case BinaryOperatorType.Divide: return l / r;
                    default: return l % r;
                }
            }
            if(left is decimal || right is decimal || theOperator.OperatorType == BinaryOperatorType.Divide) {
                decimal l = Convert.ToDecimal(left), r = Convert.ToDecimal(right);
                switch(theOperator.OperatorType) {
                    case BinaryOperatorType.Plus: return l + r;
                    case BinaryOperatorType.Minus: return l - r;
                    case BinaryOperatorType.Multiply: return l * r;
                    case BinaryOperatorType.Divide: return l / r;
                    default: return l % r;
                }
            }
            long a = Convert.ToInt64(left), b = Convert.ToInt64(right);
            long result;
            switch(theOperator.OperatorType) {
                case BinaryOperatorType.Plus: result = a + b; break;
                case BinaryOperatorType.Minus: result = a - b; break;
                case BinaryOperatorType.Multiply: result = a * b; break;
                default: result = a % b; break;
            }
            if(left is long || right is long) return result;
            return (int)result;
        }
        public object Visit(UnaryOperator theOperator) {
            object operand = Process(theOperator.Operand);
            switch(theOperator.OperatorType) {
                case UnaryOperatorType.IsNull: return operand == null;
                case UnaryOperatorType.Not: return operand == null ? null : (object)!(bool)operand;
                default:
                    if(operand == null) return null;
                    if(operand is double) return -(double)operand;
                    if(operand is decimal) return -(decimal)operand;
                    if(operand is long) return -(long)operand;
                    return -Convert.ToInt32(operand);
            }
        }
        public object Visit(GroupOperator theOperator) {
            bool isAnd = theOperator.OperatorType == GroupOperatorType.And;
            foreach(CriteriaOperator operand in theOperator.Operands) {
                object value = Process(operand);
                bool b = value is bool && (bool)value;
                if(isAnd && !b) return false;
                if(!isAnd && b) return true;
            }
            return isAnd;
        }
        public object Visit(InOperator theOperator) {
            object left = Process(theOperator.LeftOperand);
            foreach(CriteriaOperator operand in theOperator.Operands) {
                if(AreEqual(left, Process(operand))) return true;
            }
            return false;
        }
        public object Visit(BetweenOperator theOperator) {
            object test = Process(theOperator.TestExpression);
            object begin = Process(theOperator.BeginExpression);
            object end = Process(theOperator.EndExpression);
            if(test == null || begin == null || end == null) return false;
            return Compare(test, begin, caseSensitive) >= 0 && Compare(test, end, caseSensitive) <= 0;
        }
        public object Visit(OperandValue theOperand) {
            return theOperand.Value;
        }
        public object Visit(FunctionOperator theOperator) {
            CriteriaOperatorCollection operands = theOperator.Operands;
            switch(theOperator.OperatorType) {
                case FunctionOperatorType.Iif: {
                    object condition = Process(operands[0]);
                    return Process(condition is bool && (bool)condition ? operands[1] : operands[2]);
                }
                case FunctionOperatorType.IsNull: {
                    object value = Process(operands[0]);
                    if(operands.Count == 1) return value == null;
                    return value != null ? value : Process(operands[1]);
                }
            }
            object first = Process(operands[0]);
            switch(theOperator.OperatorType) {
                case FunctionOperatorType.Len: return first == null ? null : (object)first.ToString().Length;
                case FunctionOperatorType.Upper: return first == null ? null : first.ToString().ToUpperInvariant();
                case FunctionOperatorType.Lower: return first == null ? null : first.ToString().ToLowerInvariant();
                // Any function type other than Iif, IsNull, Len, Upper and Lower ends up here and
                // gives the text of all its operands joined together. The DevExpress evaluator
                // gives each function type its own meaning, and only Concat joins strings that
                // way.
                default: {
                    System.Text.StringBuilder text = new System.Text.StringBuilder();
                    foreach(CriteriaOperator operand in operands) {
                        text.Append(Process(operand));
                    }
                    return text.ToString();
                }
            }
        }
        public object Visit(OperandProperty theOperand) {
            EvaluatorProperty property = EvaluatorProperty.Create(theOperand);
            EvaluatorContext context = (EvaluatorContext)contexts[contexts.Count - 1 - property.UpDepth];
            if(property.PropertyPath == "This" || property.PropertyPath.Length == 0) return context.Source;
            return context.Descriptor.GetPropertyValue(context.Source, property);
        }
        public object Visit(AggregateOperand theOperand) {
            IEnumerable items = theOperand.IsTopLevel
                ? Context.Descriptor.GetCollectionContexts(Context.Source, "")
                : Context.Descriptor.GetCollectionContexts(Context.Source, theOperand.CollectionProperty.PropertyName);
            int count = 0;
            object total = null;
            ArrayList values = new ArrayList();
            if(items != null) {
                foreach(EvaluatorContext item in items) {
                    contexts.Add(item);
                    try {
                        object fit = Process(theOperand.Condition);
                        if(!ReferenceEquals(theOperand.Condition, null) && !(fit is bool && (bool)fit)) continue;
                        count++;
                        if(theOperand.AggregateType != Aggregate.Count && theOperand.AggregateType != Aggregate.Exists) {
                            object value = Process(theOperand.AggregatedExpression);
                            if(value != null) values.Add(value);
                        }
                    } finally {
                        contexts.RemoveAt(contexts.Count - 1);
                    }
                }
            }
            switch(theOperand.AggregateType) {
                case Aggregate.Exists: return count > 0;
                case Aggregate.Count: return count;
            }
            if(values.Count == 0) return null;
            foreach(object value in values) {
                if(total == null) {
                    total = value;
                    continue;
                }
                switch(theOperand.AggregateType) {
                    case Aggregate.Min: if(Compare(value, total, caseSensitive) < 0) total = value; break;
                    case Aggregate.Max: if(Compare(value, total, caseSensitive) > 0) total = value; break;
                    default: total = Visit(new BinaryOperator(new OperandValue(total), new OperandValue(value), BinaryOperatorType.Plus)); break;
                }
            }
            if(theOperand.AggregateType == Aggregate.Avg) {
                if(total is decimal) return (decimal)total / values.Count;
                return Convert.ToDouble(total) / values.Count;
            }
            return total;
        }
    }

    public class CriteriaTypeResolverBase : ICriteriaVisitor {
        public CriteriaTypeResolverBase() { }
        public Type Process(CriteriaOperator criteria) {
            return ReferenceEquals(criteria, null) ? typeof(object) : (Type)criteria.Accept(this);
        }
        public object Visit(BetweenOperator theOperator) { return typeof(bool); }
        public object Visit(InOperator theOperator) { return typeof(bool); }
        public object Visit(GroupOperator theOperator) { return typeof(bool); }
        public object Visit(BinaryOperator theOperator) {
            if(theOperator.OperatorType <= BinaryOperatorType.LessOrEqual) return typeof(bool);
            Type left = Process(theOperator.LeftOperand);
            Type right = Process(theOperator.RightOperand);
            if(left == typeof(string) || right == typeof(string)) return typeof(string);
            if(left == typeof(double) || right == typeof(double)) return typeof(double);
            if(left == typeof(decimal) || right == typeof(decimal) || theOperator.OperatorType == BinaryOperatorType.Divide) return typeof(decimal);
            return left;
        }
        public object Visit(UnaryOperator theOperator) {
            return theOperator.OperatorType == UnaryOperatorType.Minus ? Process(theOperator.Operand) : typeof(bool);
        }
        public object Visit(OperandValue theOperand) {
            return theOperand.Value == null ? typeof(object) : theOperand.Value.GetType();
        }
        public object Visit(FunctionOperator theOperator) {
            switch(theOperator.OperatorType) {
                case FunctionOperatorType.Iif: return Process(theOperator.Operands[1]);
                case FunctionOperatorType.IsNull: return theOperator.Operands.Count == 1 ? typeof(bool) : Process(theOperator.Operands[0]);
                case FunctionOperatorType.Len: return typeof(int);
                default: return typeof(string);
            }
        }
    }
}
