// Stand-in for the criteria parser of DevExpress.Data: reads back the text that
// CriteriaOperator.ToString writes.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace DevExpress.Data.Filtering {
    public class CriteriaParserException : Exception {
        public CriteriaParserException(string message) : base(message) { }
    }

    class CriteriaParser {
        readonly string text;
        int pos;
        public CriteriaParser(string text) {
            this.text = text == null ? string.Empty : text;
        }
        public CriteriaOperator ParseAll() {
            SkipSpaces();
            if(pos >= text.Length)
                return null;
            CriteriaOperator result = ParseOr();
            SkipSpaces();
            if(pos < text.Length)
                throw Error("unexpected text");
            return result;
        }
        Exception Error(string message) {
            return new CriteriaParserException(message + " at " + pos + " in '" + text + "'");
        }
        void SkipSpaces() {
            while(pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }
        bool TrySymbol(string symbol) {
            SkipSpaces();
            if(string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) != 0)
                return false;
            pos += symbol.Length;
            return true;
        }
        void Expect(string symbol) {
            if(!TrySymbol(symbol))
                throw Error("'" + symbol + "' expected");
        }
        bool TryWord(string word) {
            SkipSpaces();
            int end = pos + word.Length;
            if(end > text.Length || string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            if(end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                return false;
            pos = end;
            return true;
        }
        CriteriaOperator ParseGroup(GroupOperatorType type) {
            CriteriaOperator first = type == GroupOperatorType.Or ? ParseGroup(GroupOperatorType.And) : ParseNot();
            // This stub reads And and Or only as words, while DevExpress also accepts && and ||.
            if(!TryWord(type.ToString()))
                return first;
            GroupOperator group = new GroupOperator(type, first);
            do {
                group.Operands.Add(type == GroupOperatorType.Or ? ParseGroup(GroupOperatorType.And) : ParseNot());
            } while(TryWord(type.ToString()));
            return group;
        }
        CriteriaOperator ParseOr() {
            return ParseGroup(GroupOperatorType.Or);
        }
        CriteriaOperator ParseNot() {
            // In this stub only the word Not negates, while DevExpress also accepts !.
            if(TryWord("Not"))
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            return ParseComparison();
        }
        CriteriaOperator ParseComparison() {
            CriteriaOperator left = ParseAdditive();
            if(TryWord("Is")) {
                if(!TryWord("Null")) throw Error("'Null' expected");
                return new UnaryOperator(UnaryOperatorType.IsNull, left);
            }
            if(TryWord("In")) {
                Expect("(");
                InOperator inOperator = new InOperator(left);
                foreach(CriteriaOperator operand in ParseList(")"))
                    inOperator.Operands.Add(operand);
                return inOperator;
            }
            if(TryWord("Between")) {
                Expect("(");
                CriteriaOperator begin = ParseOr();
                Expect(",");
                CriteriaOperator end = ParseOr();
                Expect(")");
                return new BetweenOperator(left, begin, end);
            }
            // This stub reads only these comparison spellings, while DevExpress also accepts ==
            // and !=.
            string[] symbols = new string[] { "<>", ">=", "<=", "=", ">", "<" };
            BinaryOperatorType[] types = new BinaryOperatorType[] { BinaryOperatorType.NotEqual, BinaryOperatorType.GreaterOrEqual, BinaryOperatorType.LessOrEqual, BinaryOperatorType.Equal, BinaryOperatorType.Greater, BinaryOperatorType.Less };
            for(int i = 0; i < symbols.Length; i++) {
                if(TrySymbol(symbols[i]))
                    return new BinaryOperator(left, ParseAdditive(), types[i]);
            }
            return left;
        }
        CriteriaOperator ParseAdditive() {
            CriteriaOperator left = ParseMultiplicative();
            while(true) {
                if(TrySymbol("+")) left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Plus);
                else if(TrySymbol("-")) left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Minus);
                else return left;
            }
        }
        CriteriaOperator ParseMultiplicative() {
            CriteriaOperator left = ParseUnary();
            while(true) {
                if(TrySymbol("*")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Multiply);
                else if(TrySymbol("/")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Divide);
                else if(TrySymbol("%")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Modulo);
                else return left;
            }
        }
        CriteriaOperator ParseUnary() {
            SkipSpaces();
            if(pos + 1 < text.Length && text[pos] == '-' && char.IsDigit(text[pos + 1])) {
                pos++;
                OperandValue number = ParseNumber();
                number.Value = Negate(number.Value);
                return number;
            }
            if(TrySymbol("-"))
                return new UnaryOperator(UnaryOperatorType.Minus, ParseUnary());
            return ParsePrimary();
        }
        static object Negate(object value) {
            if(value is int) return -(int)value;
            if(value is long) return -(long)value;
            if(value is decimal) return -(decimal)value;
            return -(double)value;
        }
        ArrayList ParseList(string close) {
            ArrayList result = new ArrayList();
            if(TrySymbol(close))
                return result;
            do {
                result.Add(ParseOr());
            } while(TrySymbol(","));
            Expect(close);
            return result;
        }
        CriteriaOperator ParsePrimary() {
            SkipSpaces();
            if(pos >= text.Length)
                throw Error("operand expected");
            char c = text[pos];
            if(c == '(') {
                pos++;
                CriteriaOperator inner = ParseOr();
                Expect(")");
                return inner;
            }
            if(c == '\'') return new OperandValue(ParseString());
            if(c == '#') {
                int end = text.IndexOf('#', pos + 1);
                if(end < 0) throw Error("'#' expected");
                string date = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return new OperandValue(DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
            }
            if(c == '{') {
                int end = text.IndexOf('}', pos);
                if(end < 0) throw Error("'}' expected");
                Guid guid = new Guid(text.Substring(pos + 1, end - pos - 1));
                pos = end + 1;
                return new OperandValue(guid);
            }
            if(char.IsDigit(c)) return ParseNumber();
            if(c == '[') return ParsePropertyOrAggregate();
            if(TryWord("null")) return new OperandValue(null);
            if(TryWord("true")) return new OperandValue(true);
            if(TryWord("false")) return new OperandValue(false);
            // In this stub a ? placeholder fails here with 'name expected', unlike DevExpress,
            // whose parser reads it as a parameter.
            string name = ParseIdentifier();
            foreach(Aggregate aggregate in Enum.GetValues(typeof(Aggregate))) {
                if(name == aggregate.ToString()) {
                    Expect("(");
                    ArrayList args = ParseList(")");
                    return new AggregateOperand(null, args.Count > 0 ? (CriteriaOperator)args[0] : null, aggregate, null);
                }
            }
            FunctionOperatorType function;
            try {
                function = (FunctionOperatorType)Enum.Parse(typeof(FunctionOperatorType), name);
            } catch(ArgumentException) {
                throw Error("unknown function '" + name + "'");
            }
            Expect("(");
            ArrayList operands = ParseList(")");
            return new FunctionOperator(function, (CriteriaOperator[])operands.ToArray(typeof(CriteriaOperator)));
        }
        string ParseIdentifier() {
            int start = pos;
            while(pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
            if(start == pos) throw Error("name expected");
            return text.Substring(start, pos - start);
        }
        string ParseString() {
            StringBuilder result = new StringBuilder();
            pos++;
            while(true) {
                if(pos >= text.Length) throw Error("unterminated string");
                char c = text[pos++];
                if(c == '\'') {
                    if(pos < text.Length && text[pos] == '\'') {
                        result.Append('\'');
                        pos++;
                        continue;
                    }
                    return result.ToString();
                }
                result.Append(c);
            }
        }
        OperandValue ParseNumber() {
            int start = pos;
            while(pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.' || text[pos] == 'E' || ((text[pos] == '+' || text[pos] == '-') && text[pos - 1] == 'E'))) pos++;
            string number = text.Substring(start, pos - start);
            IFormatProvider inv = CultureInfo.InvariantCulture;
            if(pos < text.Length && text[pos] == 'L') { pos++; return new OperandValue(long.Parse(number, inv)); }
            if(pos < text.Length && text[pos] == 'm') { pos++; return new OperandValue(decimal.Parse(number, NumberStyles.Float, inv)); }
            if(number.IndexOfAny(new char[] { '.', 'E' }) >= 0) return new OperandValue(double.Parse(number, NumberStyles.Float, inv));
            return new OperandValue(int.Parse(number, inv));
        }
        CriteriaOperator ParsePropertyOrAggregate() {
            OperandProperty property = new OperandProperty(ReadBracketed());
            CriteriaOperator condition = null;
            SkipSpaces();
            if(pos < text.Length && text[pos] == '[') {
                pos++;
                condition = ParseOr();
                Expect("]");
            }
            if(!TrySymbol("."))
                return ReferenceEquals(condition, null) ? (CriteriaOperator)property : new AggregateOperand(property, null, Aggregate.Exists, condition);
            Aggregate type = (Aggregate)Enum.Parse(typeof(Aggregate), ParseIdentifier());
            CriteriaOperator expression = null;
            if(TrySymbol("(")) {
                ArrayList args = ParseList(")");
                if(args.Count > 0) expression = (CriteriaOperator)args[0];
            }
            return new AggregateOperand(property, expression, type, condition);
        }
        string ReadBracketed() {
            int end = text.IndexOf(']', pos);
            if(end < 0) throw Error("']' expected");
            string name = text.Substring(pos + 1, end - pos - 1);
            pos = end + 1;
            return name;
        }
    }
}
