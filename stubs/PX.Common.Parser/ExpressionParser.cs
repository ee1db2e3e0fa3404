// Stand-in for the ERP host: the formula language parser (tokens, grammar, hooks for names and aggregates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PX.Common.Parser
{
    public class ParserException : Exception
    {
        public ParserException(string message) : base(message) { }
        public ParserException(string message, Exception inner) : base(message, inner) { }
    }

    public enum TokenKind { Number, String, Name, Parameter, Function, Operator, LParen, RParen, Comma, End }

    public sealed class Token
    {
        public TokenKind Kind;
        public string Text;
        public object Value;
        public int Position;
        public override string ToString() => Kind == TokenKind.End ? "end of expression" : "'" + Text + "'";
    }

    public static class Tokenizer
    {
        private static readonly string[] Operators = { "<>", "!=", "<=", ">=", "==", "&&", "||", "+", "-", "*", "/", "%", "=", "<", ">", "!", "&" };

        public static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            text = text ?? string.Empty;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int start = i;
                if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    if (i < text.Length && (text[i] == 'e' || text[i] == 'E') && i + 1 < text.Length
                        && (char.IsDigit(text[i + 1]) || ((text[i + 1] == '+' || text[i + 1] == '-') && i + 2 < text.Length && char.IsDigit(text[i + 2]))))
                    {
                        i += 2;
                        while (i < text.Length && char.IsDigit(text[i])) i++;
                    }
                    string s = text.Substring(start, i - start);
                    if (!decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                        throw new ParserException($"Invalid number '{s}' at position {start + 1}.");
                    tokens.Add(new Token { Kind = TokenKind.Number, Text = s, Value = d, Position = start });
                }
                else if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length) throw new ParserException($"Unterminated string starting at position {start + 1}.");
                        if (text[i] == c)
                        {
                            if (i + 1 < text.Length && text[i + 1] == c) { sb.Append(c); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    tokens.Add(new Token { Kind = TokenKind.String, Text = text.Substring(start, i - start), Value = sb.ToString(), Position = start });
                }
                else if (c == '[')
                {
                    int close = text.IndexOf(']', i);
                    if (close < 0) throw new ParserException($"Missing ']' for the name starting at position {start + 1}.");
                    string name = text.Substring(i + 1, close - i - 1).Trim();
                    if (name.Length == 0) throw new ParserException($"Empty name '[]' at position {start + 1}.");
                    i = close + 1;
                    tokens.Add(new Token { Kind = TokenKind.Name, Text = name, Position = start });
                }
                else if (c == '@' || char.IsLetter(c) || c == '_')
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.')) i++;
                    string word = text.Substring(start, i - start);
                    if (c == '@')
                    {
                        if (word.Length == 1) throw new ParserException($"Missing parameter name after '@' at position {start + 1}.");
                        tokens.Add(new Token { Kind = TokenKind.Parameter, Text = word.Substring(1), Position = start });
                        continue;
                    }
                    int j = i;
                    while (j < text.Length && char.IsWhiteSpace(text[j])) j++;
                    string upper = word.ToUpperInvariant();
                    if (upper == "AND" || upper == "OR" || upper == "NOT" || upper == "MOD")
                        tokens.Add(new Token { Kind = TokenKind.Operator, Text = upper == "AND" ? "&&" : upper == "OR" ? "||" : upper == "NOT" ? "!" : "%", Position = start });
                    else if (j < text.Length && text[j] == '(')
                        tokens.Add(new Token { Kind = TokenKind.Function, Text = word, Position = start });
                    else
                        tokens.Add(new Token { Kind = TokenKind.Name, Text = word, Position = start });
                }
                else if (c == '(') { tokens.Add(new Token { Kind = TokenKind.LParen, Text = "(", Position = i++ }); }
                else if (c == ')') { tokens.Add(new Token { Kind = TokenKind.RParen, Text = ")", Position = i++ }); }
                else if (c == ',') { tokens.Add(new Token { Kind = TokenKind.Comma, Text = ",", Position = i++ }); }
                else
                {
                    string op = null;
                    foreach (var o in Operators)
                        if (string.CompareOrdinal(text, i, o, 0, o.Length) == 0) { op = o; break; }
                    if (op == null) throw new ParserException($"Unexpected character '{c}' at position {start + 1}.");
                    i += op.Length;
                    if (op == "&") op = "+"; // text concatenation
                    tokens.Add(new Token { Kind = TokenKind.Operator, Text = op == "!=" ? "<>" : op == "==" ? "=" : op, Position = start });
                }
            }
            tokens.Add(new Token { Kind = TokenKind.End, Text = string.Empty, Position = text.Length });
            return tokens;
        }
    }

    /// <summary>
    /// Grammar (lowest first): or, and, not, comparison (= &lt;&gt; &lt; &gt; &lt;= &gt;=), + -, * / %, unary - + !,
    /// primary (number, string, [name], name, @parameter, function(args), (expr)).
    /// True/False/Null are literals.
    /// </summary>
    public abstract class ExpressionParser
    {
        private readonly string text;
        private List<Token> tokens;
        private int pos;
        private readonly Stack<FunctionNode> openFunctions = new Stack<FunctionNode>();

        protected ExpressionParser(string text)
        {
            this.text = text;
        }

        public string Text => text;
        public ExpressionContext Context { get; private set; }

        protected abstract ExpressionContext CreateContext();
        protected abstract NameNode CreateNameNode(ExpressionNode node, string tokenString);
        protected virtual void ValidateName(NameNode node, string tokenString) { }
        protected virtual bool IsAggregate(string nodeName) => false;
        protected virtual FunctionNode CreateFunctionNode(string name, bool aggregate) =>
            aggregate ? new AggregateNode(name, Context) : new FunctionNode(name, Context);

        /// <summary>The function call that encloses the name being parsed (null at top level).</summary>
        protected FunctionNode CurrentFunction => openFunctions.Count > 0 ? openFunctions.Peek() : null;

        public ExpressionNode Parse()
        {
            if (string.IsNullOrWhiteSpace(text)) throw new ParserException("The expression is empty.");
            Context = CreateContext();
            tokens = Tokenizer.Tokenize(text);
            pos = 0;
            openFunctions.Clear();
            var node = ParseOr();
            if (Peek.Kind != TokenKind.End) throw Unexpected(Peek);
            return node;
        }

        private Token Peek => tokens[pos];
        private Token Next() => tokens[pos++];

        private ParserException Unexpected(Token t) =>
            t.Kind == TokenKind.End
                ? new ParserException("Unexpected end of expression: an operand is missing.")
                : new ParserException($"Unexpected {t} at position {t.Position + 1}.");

        private bool IsOp(params string[] ops)
        {
            if (Peek.Kind != TokenKind.Operator) return false;
            return Array.IndexOf(ops, Peek.Text) >= 0;
        }

        private ExpressionNode ParseOr()
        {
            var left = ParseAnd();
            while (IsOp("||")) { Next(); left = new BinaryNode("||", left, ParseAnd()); }
            return left;
        }

        private ExpressionNode ParseAnd()
        {
            var left = ParseNot();
            while (IsOp("&&")) { Next(); left = new BinaryNode("&&", left, ParseNot()); }
            return left;
        }

        private ExpressionNode ParseNot()
        {
            if (IsOp("!")) { Next(); return new UnaryNode("!", ParseNot()); }
            return ParseComparison();
        }

        private ExpressionNode ParseComparison()
        {
            var left = ParseAdditive();
            while (IsOp("=", "<>", "<", ">", "<=", ">="))
            {
                string op = Next().Text;
                left = new BinaryNode(op, left, ParseAdditive());
            }
            return left;
        }

        private ExpressionNode ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (IsOp("+", "-"))
            {
                string op = Next().Text;
                left = new BinaryNode(op, left, ParseMultiplicative());
            }
            return left;
        }

        private ExpressionNode ParseMultiplicative()
        {
            var left = ParseUnary();
            while (IsOp("*", "/", "%"))
            {
                string op = Next().Text;
                left = new BinaryNode(op, left, ParseUnary());
            }
            return left;
        }

        private ExpressionNode ParseUnary()
        {
            if (IsOp("-", "+", "!"))
            {
                string op = Next().Text;
                return new UnaryNode(op, ParseUnary());
            }
            return ParsePrimary();
        }

        private ExpressionNode ParsePrimary()
        {
            var t = Next();
            switch (t.Kind)
            {
                case TokenKind.Number:
                case TokenKind.String:
                    return new ConstNode(t.Value);
                case TokenKind.LParen:
                    {
                        var inner = ParseOr();
                        if (Peek.Kind != TokenKind.RParen)
                            throw Peek.Kind == TokenKind.End ? new ParserException("Missing ')'.") : Unexpected(Peek);
                        Next();
                        return inner;
                    }
                case TokenKind.Function:
                    return ParseFunction(t);
                case TokenKind.Parameter:
                    return MakeName(t.Text, t, true);
                case TokenKind.Name:
                    {
                        string upper = t.Text.ToUpperInvariant();
                        if (upper == "TRUE") return new ConstNode(true);
                        if (upper == "FALSE") return new ConstNode(false);
                        if (upper == "NULL") return new ConstNode(null);
                        return MakeName(t.Text, t, false);
                    }
                default:
                    throw Unexpected(t);
            }
        }

        private ExpressionNode MakeName(string name, Token t, bool isParameter)
        {
            var node = CreateNameNode(CurrentFunction, name);
            if (node == null) throw new ParserException($"Unknown name '{name}' at position {t.Position + 1}.");
            node.IsParameter = isParameter;
            node.Aggregate = FindEnclosingAggregate();
            ValidateName(node, name);
            return node;
        }

        private AggregateNode FindEnclosingAggregate()
        {
            foreach (var f in openFunctions)
                if (f is AggregateNode a) return a;
            return null;
        }

        private ExpressionNode ParseFunction(Token t)
        {
            Next(); // (
            bool aggregate = IsAggregate(t.Text);
            if (!aggregate && !Context.HasFunction(t.Text))
                throw new ParserException($"Unknown function '{t.Text}' at position {t.Position + 1}.");
            var fn = CreateFunctionNode(t.Text, aggregate);
            openFunctions.Push(fn);
            if (Peek.Kind != TokenKind.RParen)
            {
                while (true)
                {
                    fn.Arguments.Add(ParseOr());
                    if (Peek.Kind == TokenKind.Comma) { Next(); continue; }
                    break;
                }
            }
            if (Peek.Kind != TokenKind.RParen)
                throw Peek.Kind == TokenKind.End ? new ParserException($"Missing ')' after the arguments of '{t.Text}'.") : Unexpected(Peek);
            Next();
            openFunctions.Pop();
            Context.CheckArguments(fn.Name, fn.Arguments.Count, aggregate);
            return fn;
        }
    }
}
