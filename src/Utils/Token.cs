/*
 * Holds one token's kind, its text and the line and column where it sits in the source, all fixed
 * at construction and exposed only through read-only properties.
 */
namespace Quaretix.InShop.Utils
{
    public class Token
    {
        /// <summary>
        /// Stores the arguments as given with no null or range checks, so the caller decides the
        /// numbering.
        /// </summary>
        public Token(TokenKind kind, string value, int line, int column)
        {
            this.kind = kind;
            this.value = value;
            this.line = line;
            this.column = column;
        }


        #region PublicProperties

        public int Column
        {
            get { return column; }
        }

        public TokenKind Kind
        {
            get { return kind; }
        }

        public int Line
        {
            get { return line; }
        }

        public string Value
        {
            get { return value; }
        }

        #endregion

        #region PrivateFields

        private int line;
        private int column;
        private string value;
        private TokenKind kind;

        #endregion
    }
}
