/*
 * Small helpers for paths, reading text files and loose conversion of untyped values to bool, int
 * and string. Also doubles quotes for SQL text and strips simple HTML tags. Most helpers catch
 * errors and return an empty or default value instead of throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;

namespace Quaretix.InShop.Misc.Utils
{
    public static class Functions
    {
        public static string AddBackSlash(string Path)
        {
            // Adds a backslash only to a non-empty path that lacks one: C:\data gives C:\data\ and
            // an empty path stays empty. Path must not be null.
            if (Path != "" && !Path.EndsWith(@"\"))
            {
                return Path + @"\";
            }

            return Path;
        }

        public static string LoadTextFile(string filename)
        {
            // Reads with the windows-1250 code page by default.
            return LoadTextFile(filename, Encoding.GetEncoding("windows-1250"));
        }

        public static string LoadTextFile(string filename, System.Text.Encoding encoding)
        {
            string strSource = "";

            try
            {
                using (StreamReader reader = new StreamReader(filename, encoding))
                {
                    strSource = reader.ReadToEnd();
                    reader.Close();
                }
                return strSource;
            }
            catch (Exception)
            {
                // Any read failure returns an empty string, so callers cannot tell an empty file
                // from a failed read.
                return "";
            }
        }


        public static string ReturnSeparators(string value)
        {
            // The &#00 test skips the replace chain when no code is present; "a&#0044b" becomes
            // "a,b".
            if (value.Contains("&#00"))
            {
                return value.Replace("&#0009", "\t").Replace("&#0013", "\n").Replace("&#0044", ",").Replace("&#0059", ";");
            }
            else return value;
        }

        public static bool AsBool(object value)
        {
            if (value == null) return false;

            // Matching uses the lower-cased ToString text: "YES" and 1 give true, while "0" and ""
            // give false. Any text Convert.ToBoolean rejects also gives false.
            string strValue = value.ToString().ToLower();

            if (strValue == "1" || strValue == "yes" || strValue == "ano" || strValue == "true")
            {
                return true;
            }
            else if (strValue == "0" || strValue == "no" || strValue == "ne" || strValue == "false" || strValue == "")
            {
                return false;
            }
            else
            {
                try
                {
                    return System.Convert.ToBoolean(strValue);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Null or empty text returns defValue, but text that is not recognised still returns
        /// false.
        /// </summary>
        internal static bool AsBoolDef(object value, bool defValue)
        {
            if (value == null) return defValue;

            string strValue = value.ToString().ToLower();
            if (strValue == "") return defValue;

            if (strValue == "1" || strValue == "yes" || strValue == "ano" || strValue == "true")
            {
                return true;
            }
            else if (strValue == "0" || strValue == "no" || strValue == "ne" || strValue == "false" || strValue == "")
            {
                return false;
            }
            else
            {
                try
                {
                    return System.Convert.ToBoolean(strValue);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        

        public static int AsIntegerDef(object value, int defValue)
        {
            if (value == null) return defValue;
            // Int32 values return as they are. Other values go through Convert.ToInt32 on the
            // original object, so 5L gives 5 and "12" gives 12, while "abc" or an out-of-range
            // long gives defValue.
            if (value.GetType() == typeof(Int32)) return Convert.ToInt32(value);

            string strValue = value.ToString().ToLower();
            if (strValue == "") return defValue;
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defValue;
            }
        }

        public static string StrToSql(string value)
        {
            if (value == null) return "";
            // Doubles single quotes, so it's becomes it''s. Null gives an empty string.
            return value.Replace("'", "''");
        }

        public static string AsString(object value, string defValue)
        {
            if (value == null) return defValue;
            else return value.ToString();
        }
        public static string AsString(object value)
        {
            return AsString(value, "");
        }

        public static string HtmlToStr(string html)
        {
            string str = html;

            // When both tags are found, keeps only the text between the body tag's closing > and
            // </body>. Exact <p>, <div> and <span> open tags are dropped and their close tags
            // become newlines. Tags with attributes stay as they are.
            int bodyPos = str.IndexOf("<body", StringComparison.InvariantCultureIgnoreCase);

            if (bodyPos > -1)
            {
                bodyPos = str.IndexOf('>', bodyPos + 1);
                int bodyPosEnd = str.IndexOf("</body>", bodyPos + 1, StringComparison.InvariantCultureIgnoreCase);
                if (bodyPosEnd > 0)
                {
                    str = str.Substring(bodyPos + 1, bodyPosEnd - bodyPos - 1);
                }
            }

            str = str.Replace("<p>", "");
            str = str.Replace("</p>", "\n");
            str = str.Replace("<div>", "");
            str = str.Replace("</div>", "\n");
            str = str.Replace("<span>", "");
            str = str.Replace("</span>", "\n");
            return str;
        }
    }
}
