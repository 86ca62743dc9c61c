using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Simple SQL Injection and XSS input quality evaluator (soft and rigid check for SQLInjection and XSS)
    /// 
    /// Usage:
    /// <code>
    /// var iq = InputQualityEvaluator.CheckInputQuality(inputText);
    /// </code>
    /// 
    /// Returns <see cref="InputQuality"/> based on heuristics
    /// </summary>
    public class InputQualityEvaluator
    {

        /// <summary>
        /// combined statistic heuristics - weights are multiplied by appearing count of expressions in input text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static InputQuality CheckInputQuality(string text)
        {
            if (string.IsNullOrEmpty(text)) return InputQuality.OK;
            text = text.ToLower();
            List<string> words = splitToWords(text);
            int strongSqlWordsCount = words.Count(word => IsStrongSQLWord(word));
            int softSqlWordsCount = words.Count(word => IsSoftSQLWord(word));
            int suspicionScore = 0;
            suspicionScore += softSqlWordsCount;
            suspicionScore += 2 * strongSqlWordsCount;
            int specialCharsCount = text.ToCharArray().Count(c => Array.IndexOf(SQLChars, c) > -1);
            suspicionScore += specialCharsCount;
            int numberEquationCount1 = LogicalSqlRegex.Matches(text).Count + NumericBooleanSqlRegex.Matches(text).Count;
            if (numberEquationCount1 > 0) suspicionScore += 5 * numberEquationCount1;
            else
            {
                int numberEquationCount2 = EquationSqlRegex.Matches(text).Count;
                suspicionScore += 3 * numberEquationCount2;
            }
            suspicionScore += Math.Min(SqlSelectExpressionRegex1.Matches(text).Count, 2) * 8;
            suspicionScore += Math.Min(SqlSelectExpressionRegex2.Matches(text).Count, 2) * 4;
            suspicionScore += Math.Min(SqlFunctionRegex.Matches(text).Count, 2) * 5;
            suspicionScore += Math.Min(SqlStructureRegex.Matches(text).Count, 3) * 3;
            suspicionScore += Math.Min(SqlLogicRegex.Matches(text).Count, 2) * 3;
            suspicionScore += Math.Min(SqlWeirdPayloadRegex.Matches(text).Count, 2) * 5;
            suspicionScore += Math.Min(XssRegex.Matches(text).Count, 2) * 10;
            suspicionScore += Math.Min(HtmlRegex.Matches(text).Count, 2) * 2;
            int xssWordsCount = words.Count(word => IsXSSWord(word));
            suspicionScore += xssWordsCount * 3;
            suspicionScore += Math.Min(DoubleEncodingRegex.Matches(text).Count, 2) * 5;

            if (suspicionScore >= 10)
                return InputQuality.REJECT;
            if (suspicionScore >= 5)
                return InputQuality.SUSPICIOUS;
            return InputQuality.OK;
        }

        private static List<string> splitToWords(string text)
        {
            List<string> words = new List<string>();
            string[] arr = text.Split(new char[] { ' ','.', ',', '-', '/', '?', '!', '"', ')', '(', '<', '>', '=', ';', '*' });
            foreach (var word in arr)
            {
                if (word != null && !string.IsNullOrEmpty(word.Trim()))
                {
                    words.Add(word.Trim());
                }
            }
            return words;
        }

        private static bool IsSoftSQLWord(string word)
        {
            int i = Array.IndexOf<string>(SoftSQLWords, word);
            return i != -1;
        }
        private static bool IsStrongSQLWord(string word)
        {
            int i = Array.IndexOf<string>(StrongSQLWords, word);
            return i != -1;
        }
        private static bool IsXSSWord(string word)
        {
            int i = Array.IndexOf<string>(XSSWords, word);
            return i != -1;
        }


        /// <summary>
        /// Define regular expressions
        /// </summary>

        // 1) Classic logical SQL injection patterns, e.g., 1' or '1'='1, OR 1=1, and then ļOR/0 = 0
        private static readonly Regex LogicalSqlRegex = new Regex(
            @"\b(or|and)\b\s+[-+]?\d+(\s*[*\/+-]\s*\d+)*\s*=\s*[-+]?\d+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 2) Simple numeric equation like 1=1, 0=0, 23=23 or 1<2, etc.
        private static readonly Regex EquationSqlRegex = new Regex(
            @"[-+]?\d+\s*(=|<>|!=|<|>)\s*[-+]?\d+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 3) Detects partial numeric injection like "12 or 14-14 = 13+13"
        //    which won't always match the generic 'must end with a number' requirement
        //    but uses arithmetic exprs
        private static readonly Regex NumericBooleanSqlRegex = new Regex(
            @"\b-?\d+\s+(or|and)\s+\d+\s*[*\/+-]\s*\d+\s*=\s*\d+\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 4) Subquery expression: (SELECT 7362-7362), optionally with "from something"
        private static readonly Regex SqlSelectExpressionRegex1 = new Regex(
            @"\(\s*select\s+[-+]?\d+(\s*[*\/+-]\s*\d+)+(\s+from\s+[a-zA-Z_][a-zA-Z0-9_]*)?\s*\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex SqlSelectExpressionRegex2 = new Regex(
            @"\bselect\s+[-+]?\d+(\s*[*\/+-]\s*\d+)+(\s+from\s+[a-zA-Z_][a-zA-Z0-9_]*)?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 5) Common SQL function calls that attackers often use
        //    e.g., NOW(), SLEEP(, XOR(, *IF(, CHR(...)...
        private static readonly Regex SqlFunctionRegex = new Regex(
            @"\b(now\s*\(\s*\)|sleep\s*\(|xor\s*\(|\*\s*if\s*\(|chr\s*\()",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 6) Look for symbolic tokens that typically appear in SQL injection: '()' '))' '/*' '*/' '--'
        private static readonly Regex SqlStructureRegex = new Regex(
            @"(\(\)|\)\)|/\*|\*/|--)",
            RegexOptions.Compiled);

        private const string LogicalSQLPattern = @"\b(or|and)\b\s+[-+]?\d+(\s*[*\/+-]\s*\d+)*\s*=\s*[-+]?\d+";
        private const string EquationPattern = @"[-+]?\d+\s*(=|<>|!=|<|>)\s*[-+]?\d+";
        private const string DoubleEncodingPattern = @"%25[0-9a-fA-F]{2}";

        // 7) Quoted equality like '=' or "=" and the || concatenation operator
        private static readonly Regex SqlLogicRegex = new Regex(
            @"(['""]\s*=\s*['""]|\|\|)",
            RegexOptions.Compiled);

        // 8) Suspicious "oddball" payloads ( '0:0: ) seen in the examples
        private static readonly Regex SqlWeirdPayloadRegex = new Regex(
            @"'0:0:",
            RegexOptions.Compiled);

        private static string[] SoftSQLWords = { "select", "from", "sleep", "delay", "exec", "execute"};
        private static string[] StrongSQLWords = { "chr", "xor", "sysdate", "waitfor", "pg_sleep", "receive_message", "dbcc"};

        private static string[] XSSWords = {"script", "src", "svg", "onload", "eval"};
        private static string[] XSSExpressions = {"<script", "src=", "<svg", "<iframe", "<embed", "<object", "onload=", "eval("};

        private static char[] SQLChars = { '\'', '*', '=', ';', '(', ')', '|', '\\' };

        // 9) XSS-style patterns: <script>, <svg>, onload=, etc.
        private static readonly Regex XssRegex = new Regex(
            @"<\s*(script|svg|iframe|embed|object)\b|" +
            @"\b(onload|onerror|onclick|onmouseover)\s*=|" +
            @"\b(src|href)\s*=|" +
            @"\beval\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 10) General HTML check (e.g., < some tag >)
        private static readonly Regex HtmlRegex = new Regex(
            @"<[^>]+>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 11) Double URL encoding check (%25XX) used to bypass naive filters
        private static readonly Regex DoubleEncodingRegex = new Regex(
            @"%25[0-9a-fA-F]{2}",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
