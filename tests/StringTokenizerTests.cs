/*
 * Runs the tokenizer over short texts and compares the kind, text and 1-based line and column of
 * each token, up to and including EOF. Options set through initializers change how quotes,
 * whitespace and symbol characters are tokenised.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class StringTokenizerTests
    {
        /// <summary>
        /// Collects tokens until EOF, which is included, so it relies on Next returning EOF at the
        /// end.
        /// </summary>
        static List<Token> All(StringTokenizer tokenizer)
        {
            var tokens = new List<Token>();
            Token token;
            do
            {
                token = tokenizer.Next();
                tokens.Add(token);
            } while (token.Kind != TokenKind.EOF);
            return tokens;
        }

        [Fact]
        public void GivesKindsTextsLinesAndColumns()
        {
            List<Token> tokens = All(new StringTokenizer("ab_1 12.5 7.x\r\n{\"q\"}:\n\t'#"));

            // "7.x" splits into Number 7, Unknown "." and Word "x" because no digit follows the
            // dot. "\r\n" is one EOL token, after which the column resets to 1. A quoted string
            // keeps its quotes, a single quote is only a Symbol, and EOF sits one column past the
            // last character.
            Assert.Equal(new[]
            {
                "Word:ab_1@1:1", "WhiteSpace: @1:5", "Number:12.5@1:6", "WhiteSpace: @1:10", "Number:7@1:11", "Unknown:.@1:12",
                "Word:x@1:13", "EOL:\r\n@1:14", "Symbol:{@2:1", "QuotedString:\"q\"@2:2", "Symbol:}@2:5", "Symbol::@2:6",
                "EOL:\n@2:7", "WhiteSpace:\t@3:1", "Symbol:'@3:2", "Unknown:#@3:3", "EOF:@3:4",
            }, tokens.Select(t => t.Kind + ":" + t.Value + "@" + t.Line + ":" + t.Column));
        }

        [Fact]
        public void StaysAtEndOfText()
        {
            var tokenizer = new StringTokenizer("a");
            tokenizer.Next();
            // Past the end, Next keeps returning EOF.
            Assert.Equal(TokenKind.EOF, tokenizer.Next().Kind);
            Assert.Equal(TokenKind.EOF, tokenizer.Next().Kind);
        }

        [Fact]
        public void QuotedStringsFollowTheirOptions()
        {
            // By default a backslash does not escape a quote, so "a\" ends early, "b" becomes a
            // Word and "" an empty quoted string.
            Assert.Equal(new[] { "\"a\\\"", "Word", "\"\"", "EOF" },
                All(new StringTokenizer("\"a\\\"b\"\"")).Select(t => t.Kind == TokenKind.QuotedString ? t.Value : t.Kind.ToString()));

            // With the option set, the escaped quote stays inside, and an unclosed quote runs to
            // the end of the text.
            var escaping = new StringTokenizer("\"a\\\"b\" \"open") { IgnoreEscapeQuotationInQuoteString = true, IgnoreWhiteSpace = true };
            Assert.Equal(new[] { "\"a\\\"b\"", "\"open", "" }, All(escaping).Select(t => t.Value));

            // With QuoteString off, quote characters come back as Unknown.
            var unquoted = new StringTokenizer("\"a\"") { QuoteString = false };
            Assert.Equal(new[] { TokenKind.Unknown, TokenKind.Word, TokenKind.Unknown, TokenKind.EOF }, All(unquoted).Select(t => t.Kind).ToArray());
        }

        [Fact]
        public void SkipsWhiteSpaceAndLineEndsButCountsThem()
        {
            var tokenizer = new StringTokenizer("a \r\n\r b\n  [") { IgnoreWhiteSpace = true, SymbolChars = new[] { '[' } };
            Assert.Equal(new[] { "a@1:1", "b@3:2", "[@4:3", "@4:4" }, All(tokenizer).Select(t => t.Value + "@" + t.Line + ":" + t.Column));
        }
    }
}
