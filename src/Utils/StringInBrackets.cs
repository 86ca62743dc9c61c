/*
 * Pairs a string with the bracket style it goes with, as a mutable value type.
 */
namespace Quaretix.InShop.Utils
{
    public struct StringInBrackets
    {
        public string Str;
        public BracketsType Brackets;
        public StringInBrackets(string Str, BracketsType Brackets)
        {
            this.Str = Str;
            this.Brackets = Brackets;
        }
    }
}
