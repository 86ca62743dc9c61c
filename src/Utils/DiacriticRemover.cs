/*
 * Turns free text into ASCII identifiers. RemoveDiacritic maps accented letters from a fixed table
 * to base letters, and NormalizeToStringIdentifier builds on it to replace every other character
 * with underscores and capitalize each underscore-separated segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Quaretix.InShop.Utils
{
    public class DiacriticRemover
    {
        public static string RemoveDiacritic(string str)
        {
            StringBuilder strBuilder = new StringBuilder(str.Length);
            foreach (char s in str)
            {
                // The two literals are parallel: a character's index in the first picks the
                // replacement at the same index in the second, so both must keep the same length
                // and order. Characters not in the table are copied unchanged.
                int index = "áäčďéěíĺľňóôőöŕšťúůűüýřžÁÄČĎÉĚÍĹĽŇÓÔŐÖŔŠŤÚŮŰÜÝŘŽ".IndexOf(s);
                strBuilder.Append(index > -1 ? "aacdeeillnoooorstuuuuyrzAACDEEILLNOOOORSTUUUUYRZ"[index] : s);
            }
            return strBuilder.ToString();
        }

        public static string NormalizeToStringIdentifier(string id)
        {
            string dm = RemoveDiacritic(id).Trim();
            string allowedCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
            StringBuilder sbDm = new StringBuilder();
            foreach (char c in dm)
            {
                if (allowedCharacters.IndexOf(c) == -1) sbDm.Append("_");
                else sbDm.Append(c);
            }
            dm = sbDm.ToString();
            while (dm.StartsWith("_"))
            {
                dm = dm.Remove(0, 1);
            }
            while (dm.EndsWith("_"))
            {
                dm = dm.Remove(dm.Length - 1, 1);
            }
            // Replace works on non-overlapping matches, so "___" becomes "__" after one pass. The
            // loop repeats until no double underscore remains.
            while (dm.IndexOf("__") > -1)
            {
                dm = dm.Replace("__", "_");
            }
            sbDm = new StringBuilder();
            // The first character and each one after an underscore are upper-cased, and the rest
            // are kept. For "  red-apple 2 " the earlier steps give "red_apple_2", and this gives
            // "Red_Apple_2". Input with no allowed characters yields an empty string.
            bool nextUpperCase = true;
            for (int i = 0; i <= dm.Length - 1; i++)
                if (dm[i] == ' ') // space is separator
                {
                    nextUpperCase = true;
                }
                else if (dm[i] == '_')
                {
                    nextUpperCase = true;
                    sbDm.Append(dm[i]);
                }
                else
                {
                    sbDm.Append(nextUpperCase ? char.ToUpper(dm[i]) : dm[i]);
                    nextUpperCase = false;
                }
            
            return sbDm.ToString();
        }
    }
}
