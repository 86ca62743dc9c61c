namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Splits a text into tokens (words, numbers, quoted strings, white space, line ends, symbols),
    /// each with the line and column, both from 1, where it starts. At the end it gives an EOF
    /// token, again on every later call.
    /// </summary>
    public class StringTokenizer
    {
        public StringTokenizer(string text)
        {
            this.text = text ?? string.Empty;
            SymbolChars = new char[] { ',', '{', '}', '[', ']', ':', '\'' };
            QuoteString = true;
        }

        #region PublicProperties

        public char[] SymbolChars { get; set; }

        public bool QuoteString { get; set; }

        /// <summary>
        /// When true, a backslash inside a quoted string takes the next character with it, so \"
        /// does not end the string; the token keeps the text as written.
        /// </summary>
        public bool IgnoreEscapeQuotationInQuoteString { get; set; }

        /// <summary>
        /// When true, no WhiteSpace nor EOL tokens are given; lines and columns are still counted.
        /// </summary>
        public bool IgnoreWhiteSpace { get; set; }

        #endregion

        public Token Next()
        {
            while (true)
            {
                Token token = readToken();
                if (IgnoreWhiteSpace && (token.Kind == TokenKind.WhiteSpace || token.Kind == TokenKind.EOL))
                    continue;
                return token;
            }
        }

        #region PrivateMethods

        private Token readToken()
        {
            int startLine = line;
            int startColumn = column;
            if (pos >= text.Length)
                return new Token(TokenKind.EOF, string.Empty, startLine, startColumn);

            char c = text[pos];
            int start = pos;
            TokenKind kind;

            if (c == '\r' || c == '\n')
            {
                pos += (c == '\r' && peek(1) == '\n') ? 2 : 1;
                kind = TokenKind.EOL;
            }
            else if (c == ' ' || c == '\t')
            {
                while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t'))
                    pos++;
                kind = TokenKind.WhiteSpace;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                pos++;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                    pos++;
                kind = TokenKind.Word;
            }
            else if (char.IsDigit(c))
            {
                skipDigits();
                if (peek(0) == '.' && char.IsDigit(peek(1)))
                {
                    pos++;
                    skipDigits();
                }
                kind = TokenKind.Number;
            }
            else if (c == '"' && QuoteString)
            {
                pos++;
                while (pos < text.Length && text[pos] != '"')
                {
                    if (text[pos] == '\\' && IgnoreEscapeQuotationInQuoteString && pos + 1 < text.Length)
                        pos++;
                    pos++;
                }
                if (pos < text.Length)
                    pos++;
                kind = TokenKind.QuotedString;
            }
            else
            {
                pos++;
                kind = SymbolChars != null && System.Array.IndexOf(SymbolChars, c) >= 0 ? TokenKind.Symbol : TokenKind.Unknown;
            }

            string value = text.Substring(start, pos - start);
            advancePosition(value);
            return new Token(kind, value, startLine, startColumn);
        }

        private void skipDigits()
        {
            while (pos < text.Length && char.IsDigit(text[pos]))
                pos++;
        }

        private char peek(int offset)
        {
            return pos + offset < text.Length ? text[pos + offset] : '\0';
        }

        /// <summary>
        /// Moves line and column past a token's text: a line end, or a quoted string spanning lines.
        /// </summary>
        private void advancePosition(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\n' || (value[i] == '\r' && (i + 1 >= value.Length || value[i + 1] != '\n')))
                {
                    line++;
                    column = 1;
                }
                else if (value[i] != '\r')
                    column++;
            }
        }

        #endregion

        #region PrivateFields

        private readonly string text;
        private int pos;
        private int line = 1;
        private int column = 1;

        #endregion
    }
}
