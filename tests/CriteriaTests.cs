/*
 * Checks criteria operators in two ways. First, a compound criterion is written out with ToString
 * and parsed back, and must give an operator with the same equality, hash code and text. Second,
 * ExpressionEvaluatorCore is run on plain Item objects, resolving member paths, string
 * comparisons, arithmetic and collection aggregates, including filtered collections and a
 * reference to the outer object.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using Xunit;

namespace TorbeTec.Tests {
    public class CriteriaTests {
        public class Item {
            public string Name;
            public int Count;
            public decimal Price;
            public Item Parent;
            public List<Item> Children = new List<Item>();
            public Item(string name, int count, decimal price) { Name = name; Count = count; Price = price; }
        }

        [Fact]
        public void ToStringIsParsedBackToAnEqualOperator() {
            // The operands are chosen to test the text form: an int bound and a long bound, a
            // quoted string with an apostrophe, a null inside In, and a two-step member path.
            CriteriaOperator criteria = CriteriaOperator.And(
                new BetweenOperator(new OperandProperty("Count"), new OperandValue(1), new OperandValue(5L)),
                CriteriaOperator.Or(new InOperator(new OperandProperty("Name"), new OperandValue("a'b"), new OperandValue(null)),
                    new UnaryOperator(UnaryOperatorType.Not, new OperandProperty("Parent.Name").IsNull())));
            criteria = CriteriaOperator.And(criteria, new AggregateOperand(new OperandProperty("Children"), new OperandProperty("Price"), Aggregate.Sum, new BinaryOperator("Name", "x")));
            // A DateTime and a Guid operand are added so their literal forms must also survive the
            // round trip.
            criteria = CriteriaOperator.And(criteria, new BinaryOperator(new OperandValue(new DateTime(2020, 1, 2)), new OperandValue(Guid.Empty), BinaryOperatorType.NotEqual));
            CriteriaOperator parsed = CriteriaOperator.Parse(criteria.ToString());
            Assert.Equal(criteria, parsed);
            Assert.Equal(criteria.GetHashCode(), parsed.GetHashCode());
            Assert.Equal(criteria.ToString(), CriteriaOperator.ToString(parsed));
            // A literal of 1 and a literal of 1L parse to operators that are not equal, so the
            // type of a literal is part of equality.
            Assert.NotEqual(CriteriaOperator.Parse("[Count] = 1"), CriteriaOperator.Parse("[Count] = 1L"));
        }

        static object Evaluate(object source, string criteria) {
            // The Item members are public fields, and the default context descriptor has to reach
            // them by name, including along paths such as Parent.Name.
            return new ExpressionEvaluatorCore(false).Evaluate(new EvaluatorContext(new EvaluatorContextDescriptorDefault(), source), CriteriaOperator.Parse(criteria));
        }

        [Fact]
        public void EvaluatorHandlesPathsComparisonsArithmeticAndAggregates() {
            Item root = new Item("Root", 3, 2.5m);
            root.Parent = new Item("Top", 0, 0m);
            root.Children.Add(new Item("a", 1, 1m));
            root.Children.Add(new Item("B", 2, 4m));
            root.Children.Add(new Item("c", 6, 10m));
            // 'top' matches "Top", so string equality ignores case here. Count is 3 and still
            // falls inside Between (1, 3), so both bounds are inclusive.
            Assert.Equal(true, Evaluate(root, "[Parent.Name] = 'top' And [Count] Between (1, 3) And Not [Name] Is Null"));
            // root.Parent.Parent is null, so the path yields a value that fails the comparison
            // instead of throwing. Neither side of the Or holds, so the result is false.
            Assert.Equal(false, Evaluate(root, "[Name] In ('x', 'y') Or [Parent.Parent.Name] = 'Top'"));
            // 3 * 2 + 2.5 gives 8.5 as a decimal, because Price is decimal.
            Assert.Equal(8.5m, Evaluate(root, "[Count] * 2 + [Price]"));
            // Dividing the int 3 by 2 gives 1.5m, not 1, so division of integers is not truncated.
            Assert.Equal(1.5m, Evaluate(root, "[Count] / 2"));
            Assert.Equal(3, Evaluate(root, "[Children].Count"));
            // Only B (Count 2, Price 4) and c (Count 6, Price 10) pass the filter, so the sum is 4
            // + 10 = 14.
            Assert.Equal(14m, Evaluate(root, "[Children][[Count] > 1].Sum([Price])"));
            // The average of the prices 1, 4 and 10 is 15 / 3 = 5.
            Assert.Equal(5m, Evaluate(root, "[Children].Avg([Price])"));
            // The minimum name is "a" and not "B", which an ordinal compare would pick first, so
            // Min also compares strings without case.
            Assert.Equal("a", Evaluate(root, "[Children].Min([Name])"));
            Assert.Equal(6, Evaluate(root, "[Children].Max([Count])"));
            // 'b' matches the child named "B", and ^ steps out to the root object, whose Name is
            // "Root".
            Assert.Equal(true, Evaluate(root, "[Children][[Name] = 'b' And [^.Name] = 'Root'].Exists"));
        }
    }
}
