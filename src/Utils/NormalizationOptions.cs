/*
 * Settings for text normalization: a target letter case, strings of substitute and untouched
 * symbols, and one ConversionAction for each Unicode general category, named like the
 * UnicodeCategory members. A separate Forbidden action and a list of forbidden other-punctuation
 * characters are also held. All settings are public fields that are never validated, so whatever
 * reads them must cope with unset values.
 */
using System.Collections.Generic;

namespace Quaretix.InShop.Utils
{
    public class NormalizationOptions
    {
        public CharactersCase CaseConversion;

        public string SymbolsSubstitute;
        public string SymbolsForbiddenSubstitute;

        public string SymbolsUntouched;
        public string SpacesSubstitute;

        public ConversionAction ClosePunctuation;  // what to do with this type of character
        public ConversionAction ConnectorPunctuation;
        public ConversionAction Control;
        public ConversionAction CurrencySymbol;
        public ConversionAction DashPunctuation;
        public ConversionAction DecimalDigitNumber;
        public ConversionAction EnclosingMark;
        public ConversionAction FinalQuotePunctuation;
        public ConversionAction Format;
        public ConversionAction InitialQuotePunctuation;
        public ConversionAction LetterNumber;
        public ConversionAction LineSeparator;
        public ConversionAction MathSymbol;
        public ConversionAction ModifierLetter;
        public ConversionAction ModifierSymbol;
        public ConversionAction NonSpacingMark;
        public ConversionAction OpenPunctuation;
        public ConversionAction OtherLetter;
        public ConversionAction OtherNotAssigned;
        public ConversionAction OtherNumber;
        public ConversionAction OtherPunctuation;
        public ConversionAction OtherSymbol;
        public ConversionAction ParagraphSeparator;
        public ConversionAction PrivateUse;
        public ConversionAction SpaceSeparator;
        public ConversionAction SpacingCombiningMark;
        public ConversionAction Surrogate;
        public ConversionAction TitlecaseLetter;
        public ConversionAction Forbidden;
        /// <summary>
        /// Starts empty; the characters stored here are compared one by one.
        /// </summary>
        public List<char> ForbiddenOtherPunctuation;

        /// <summary>
        /// Only the list is created here, so the string fields stay null and every enum field keeps
        /// its zero value until the caller sets it.
        /// </summary>
        public NormalizationOptions()
        {
            ForbiddenOtherPunctuation = new List<char>();
        }
    }
}
