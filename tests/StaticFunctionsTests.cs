/*
 * Pins down the shared conversion, parsing, formatting, exception-text, file and registry helpers
 * by feeding them fixed inputs and asserting exact results. Each fact covers one family of
 * helpers, and most cases pair a valid input with an empty, null or malformed one to fix the
 * fallback that comes back. Two nested types supply inputs the framework cannot give directly: an
 * exception with a fixed stack trace and a chain of holders for reflection paths. The file and
 * registry facts create their own temporary file or key and remove it in a finally block, so
 * nothing is left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Quaretix.InShop.Misc.Utils;
using Quaretix.InShop.Utils.Pdf;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class StaticFunctionsTests
    {
        [Fact]
        public void ConvertsValuesToSystemTypes()
        {
            Assert.Equal(12, StaticFunctions.ConvertToSystemType("12", typeof(int)));
            // An empty string converts to the type's default, 0, rather than throwing.
            Assert.Equal(0, StaticFunctions.ConvertToSystemType("", typeof(int)));
            // Only some words count as true here: "on" gives true, while "yes" gives false.
            Assert.Equal(true, StaticFunctions.ConvertToSystemType("on", typeof(bool)));
            Assert.Equal(false, StaticFunctions.ConvertToSystemType("yes", typeof(bool)));
            Assert.Equal(5L, StaticFunctions.ConvertToSystemType(5, typeof(long)));
            Assert.Equal(2.5m, StaticFunctions.ConvertToSystemType(2.5, typeof(decimal)));
            // Nullable targets keep null as null and convert text to the underlying type.
            Assert.Null(StaticFunctions.ConvertToSystemType(null, typeof(int?)));
            Assert.Equal(3, StaticFunctions.ConvertToSystemType("3", typeof(int?)));
            // Enums accept a name in any case or the underlying number, so 3 maps to CENTER.
            Assert.Equal(EnumAddTextPosition.TOPLEFT, StaticFunctions.ConvertToSystemType("topleft", typeof(EnumAddTextPosition)));
            Assert.Equal(EnumAddTextPosition.CENTER, StaticFunctions.ConvertToSystemType(3, typeof(EnumAddTextPosition)));
            // A semicolon separates array items.
            Assert.Equal(new[] { "a", "b" }, StaticFunctions.ConvertToSystemType("a;b", typeof(string[])));
            Assert.Equal(new TimeSpan(1, 2, 3), StaticFunctions.ConvertToSystemType("01:02:03", typeof(TimeSpan)));
            // Text that cannot be parsed as a TimeSpan falls back to TimeSpan.Zero.
            Assert.Equal(TimeSpan.Zero, StaticFunctions.ConvertToSystemType("bad", typeof(TimeSpan)));
            Guid g = Guid.NewGuid();
            Assert.Equal(g, StaticFunctions.ConvertToSystemType(g.ToString(), typeof(Guid)));
            // When conversion to int fails, the input comes back unchanged as the string "x".
            Assert.Equal("x", StaticFunctions.ConvertToSystemType("x", typeof(int)));

            Assert.Equal(4, StaticFunctions.ConvertTo<int>("4"));
            // The generic form has no default, so bad text surfaces as InvalidCastException, while
            // the overload with a default returns 9 instead.
            Assert.Throws<InvalidCastException>(() => StaticFunctions.ConvertTo<int>("abc"));
            Assert.Equal(9, StaticFunctions.ConvertTo("abc", 9));
            Assert.True(StaticFunctions.ConvertToBool("1", false));
            Assert.True(StaticFunctions.ConvertToBool(null, true));
            Assert.Equal(5, StaticFunctions.ConvertToInt("abc", 5));
            // A double of 6.2 converts to 6 instead of falling back to the default.
            Assert.Equal(6, StaticFunctions.ConvertToInt(6.2, 5));
            Assert.Equal(7L, StaticFunctions.ConvertToLong("7", 1));
            Assert.Equal(1L, StaticFunctions.ConvertToLong("x", 1));
            Assert.Equal(new DateTime(2024, 1, 2), StaticFunctions.ConvertToDateTime("2024-01-02", DateTime.MinValue));
            Assert.Equal(DateTime.MaxValue, StaticFunctions.ConvertToDateTime("not a date", DateTime.MaxValue));
            Assert.Equal(1.5f, StaticFunctions.ConvertToFloat("1.5"));
            Assert.Equal(2.25, StaticFunctions.ConvertToDouble("2.25"));
            // ConvertToDouble takes no default, so bad text surfaces as FormatException.
            Assert.Throws<FormatException>(() => StaticFunctions.ConvertToDouble("x"));
        }

        [Fact]
        public void ConvertsFromTexts()
        {
            // Enum names are matched ignoring case ("TopMiddle" gives TOPMIDDLE), but an unknown
            // name throws InvalidCastException.
            Assert.Equal(EnumAddTextPosition.TOPMIDDLE, StaticFunctions.ConvertFromXmlValueType("TopMiddle", typeof(EnumAddTextPosition)));
            Assert.Throws<InvalidCastException>(() => StaticFunctions.ConvertFromXmlValueType("Nowhere", typeof(EnumAddTextPosition)));
            Assert.Equal(true, StaticFunctions.ConvertFromXmlValueType("1", typeof(bool)));
            Assert.Equal(15, StaticFunctions.ConvertFromXmlValueType("15", typeof(int)));
            Assert.True(StaticFunctions.BoolFromString("TRUE"));
            // A recognised false text ("0") wins over the default true, and unrecognised text
            // ("maybe") returns the default.
            Assert.False(StaticFunctions.BoolFromString("0", true));
            Assert.True(StaticFunctions.BoolFromString("maybe", true));
            Assert.False(StaticFunctions.BoolFromString(null));
            // Empty or null input gives the type's MinValue, not zero.
            Assert.Equal(int.MinValue, StaticFunctions.ConvertValueFromString("", typeof(int)));
            Assert.Equal(DateTime.MinValue, StaticFunctions.ConvertValueFromString(null, typeof(DateTime)));
            Assert.Equal(42L, StaticFunctions.ConvertValueFromString("42", typeof(long)));
            Assert.True(StaticFunctions.IsCheckBoxChecked("Checked"));
            Assert.False(StaticFunctions.IsCheckBoxChecked("off"));
            Assert.False(StaticFunctions.IsCheckBoxChecked(null));
            // The second argument comes back only when the first is null, so the result type
            // follows whichever value is returned.
            Assert.Equal(5, StaticFunctions.isNull(null, 5));
            Assert.Equal("a", StaticFunctions.isNull("a", 5));

            // AsBool accepts "YES", the number 1 and "Ano", and anything else, null included, is
            // false.
            Assert.True(Functions.AsBool("YES"));
            Assert.True(Functions.AsBool(1));
            Assert.True(Functions.AsBool("Ano"));
            Assert.False(Functions.AsBool("abc"));
            Assert.False(Functions.AsBool(null));
            // The default applies only to empty or null input, so an unrecognised word like "abc"
            // gives false, not the default.
            Assert.True(Functions.AsBoolDef("", true));
            Assert.True(Functions.AsBoolDef(null, true));
            Assert.False(Functions.AsBoolDef("Ne", true));
            Assert.False(Functions.AsBoolDef("abc", true));
            Assert.Equal(5, Functions.AsIntegerDef(5L, 0));
            Assert.Equal(12, Functions.AsIntegerDef("12", 0));
            Assert.Equal(3, Functions.AsIntegerDef("abc", 3));
            // long.MaxValue does not fit in an int, so the default 3 comes back.
            Assert.Equal(3, Functions.AsIntegerDef(long.MaxValue, 3));
            Assert.Equal(3, Functions.AsIntegerDef("", 3));
            Assert.Equal("d", Functions.AsString(null, "d"));
            Assert.Equal("", Functions.AsString(null));
            Assert.Equal("5", Functions.AsString(5));
        }

        [Fact]
        public void SplitsAndJoinsSettingsLinesAndLists()
        {
            // Keys ignore case, and a repeated key ("a=3") overwrites the earlier value. Only the
            // first '=' splits, so "B=x=y" yields "x=y", and an entry without '=' gets an empty
            // value.
            Dictionary<string, string> settings = StaticFunctions.SplitLineToDictionary("a=1;B=x=y;c;a=3", ';');
            Assert.Equal("3", settings["A"]);
            Assert.Equal("x=y", settings["b"]);
            Assert.Equal("", settings["c"]);
            Assert.Empty(StaticFunctions.SplitLineToDictionary(null, ';'));
            // Join keeps the first position and spelling of each key ("B") and writes an empty
            // value as "c=". Null input gives null.
            Assert.Equal("a=3;B=x=y;c=", StaticFunctions.Join(settings, ';'));
            Assert.Null(StaticFunctions.Join(null, ';'));
            // SplitNameValue always returns two parts and splits on '=' unless told otherwise. A
            // missing separator leaves the second part empty.
            Assert.Equal(new[] { "", "v" }, StaticFunctions.SplitNameValue("=v"));
            Assert.Equal(new[] { "120", "60" }, StaticFunctions.SplitNameValue("120x60", 'x'));
            Assert.Equal(new[] { "n", "" }, StaticFunctions.SplitNameValue("n"));

            // The list is joined with a semicolon.
            Assert.Equal("a;b", StaticFunctions.StringListToCommaString(new List<string> { "a", "b" }));
            Assert.Equal("1, 2, 3", StaticFunctions.ArrayToString(new ArrayList { 1, 2, 3 }, ", "));
            // A null separator concatenates the items directly.
            Assert.Equal("123", StaticFunctions.ArrayToString(new ArrayList { 1, 2, 3 }, null));
            var table = new Hashtable { { "k", 1 } };
            // Changing the source after cloning must not reach the copy.
            Hashtable copy = StaticFunctions.CloneTable(table);
            table["k"] = 2;
            Assert.Equal(1, copy["k"]);
            // Both index lookups ignore case and return -1 when nothing matches.
            Assert.Equal(1, StaticFunctions.IndexInArray(new[] { "a", "B" }, "b"));
            Assert.Equal(-1, StaticFunctions.IndexInArray(new[] { "a" }, "c"));
            Assert.Equal(0, StaticFunctions.IndexInList(new List<string> { "A" }, "a"));
            Assert.Equal(-1, StaticFunctions.IndexInList(new List<string>(), "a"));

            // Each crumb is an ArrayList of name, link, description and an optional icon. When a
            // list runs short its last value is reused, so "C" gets "l2". An empty description
            // list gives null, and an empty icon adds no fourth item.
            ArrayList links = StaticFunctions.CreateCrumbLinks(new ArrayList { "A", "B", "C" }, new ArrayList { "l1", "l2" },
                new ArrayList(), new ArrayList { "i1", "" });
            Assert.Equal(new object[] { "A", "l1", null, "i1" }, ((ArrayList)links[0]).ToArray());
            Assert.Equal(new object[] { "B", "l2", null }, ((ArrayList)links[1]).ToArray());
            Assert.Equal(new object[] { "C", "l2", null }, ((ArrayList)links[2]).ToArray());
            // The single description "d1" is reused for "B", and null icons add nothing.
            links = StaticFunctions.CreateCrumbLinks(new ArrayList { "A", "B" }, new ArrayList { "l1" }, new ArrayList { "d1" }, null);
            Assert.Equal(new object[] { "B", "l1", "d1" }, ((ArrayList)links[1]).ToArray());
        }

        /// <summary>
        /// Overrides StackTrace with fixed frames, so the shortening of stack text can be checked
        /// without throwing. Two frames are framework frames, and two carry a file path and line.
        /// </summary>
        class TracedException : Exception
        {
            public TracedException(string message, Exception inner = null) : base(message, inner) { }

            public override string StackTrace =>
                "   at System.IO.File.ReadAllText(String path)\r\n" +
                "   at System.Linq.Enumerable.First(IEnumerable`1 source)\r\n" +
                "   at MyApp.Store.Program.Load(String name, Int32 count) in C:\\src\\MyApp\\Program.cs:line 42\r\n" +
                "   at MyApp.Store.Program.Main(String[] args) in C:\\src\\MyApp\\Program.cs:line 10";
        }

        /// <summary>
        /// Links holders into a chain so that a dotted field path can be followed by reflection.
        /// </summary>
        class Holder
        {
            public Holder Inner;
            public int Code = 7;
        }

        [Fact]
        public void WritesExceptionTexts()
        {
            var inner = new ArgumentException("inner text");
            var outer = new InvalidOperationException("outer text", inner);
            outer.Data["key"] = "value";
            outer.Data["HelpLink.x"] = "hidden";
            outer.Data["items"] = new object[] { 1, null, 3, 4, 5 };

            // Outermost first: Data is written as key=value, and keys starting with "HelpLink."
            // are left out. An array shows its count in parentheses, its first four items, then
            // "...", with null written as NULL. Inner exceptions follow on new lines as ".
            // INNER1:".
            string text = StaticFunctions.ExceptionsToString(outer, false, true, false);
            Assert.Equal("InvalidOperationException:outer text,Data={key=value,items=(5){1,NULL,3,4,...}}" + Environment.NewLine
                + ". INNER1:ArgumentException:inner text", text);
            // With these flags the text starts from the innermost exception, labels the outer one
            // OUTER1 and leaves out Data.
            Assert.Equal("ArgumentException:inner text" + Environment.NewLine + ". OUTER1:InvalidOperationException:outer text",
                StaticFunctions.ExceptionsToString(outer, true, false, false));
            // An empty message still leaves the trailing colon.
            Assert.Equal("Exception:", StaticFunctions.ExceptionToString(new Exception(), false, false));
            var mail = new Exception("mail", inner);
            // An exception stored in Data is written as its short type:message text.
            mail.Data["inner"] = inner;
            Assert.Equal("Exception:mail,Data={inner=ArgumentException:inner text}" + Environment.NewLine + ". INNER1:ArgumentException:inner text",
                StaticFunctions.ExceptionsToString(mail, false, true, false));
            Assert.Equal("NULL", StaticFunctions.ExceptionToString(null, true, true));

            // When shortened, framework frames are dropped behind an "omitted" marker. Namespaces
            // and parameter types go, parameter names stay, and a path shrinks to its file name
            // with ":line" becoming ":". The frames are joined on one line.
            string shortened = StaticFunctions.ExceptionToString(new TracedException("failed"), false, true);
            Assert.StartsWith("TracedException:failed", shortened);
            Assert.Contains("omitted", shortened);
            Assert.DoesNotContain("Enumerable.First", shortened);
            Assert.Contains("at Program.Load(name,count) in Program.cs:42 at Program.Main(args) in Program.cs:10", shortened);
            // Unshortened, the stack trace is appended verbatim.
            Assert.EndsWith(new TracedException("x").StackTrace, StaticFunctions.ExceptionToString(new TracedException("x"), false, false));

            // Each segment of the dotted path reads a field of the previous result.
            Assert.Equal(7, StaticFunctions.ReadValueByReflection<int>(new Holder { Inner = new Holder { Code = 7 } }, "Inner.Code"));
            var win32 = new System.ComponentModel.Win32Exception(5, "denied");
            // For Win32Exception the ErrorCode is appended after the message.
            Assert.Equal("Win32Exception:denied,ErrorCode:" + win32.ErrorCode, StaticFunctions.ExceptionToString(win32, false, false));
            // True only when the first type derives from the second, so the reverse order is
            // false.
            Assert.True(StaticFunctions.IsAncestorType(typeof(ArgumentNullException), typeof(Exception)));
            Assert.False(StaticFunctions.IsAncestorType(typeof(Exception), typeof(ArgumentException)));
            // The snapshot taken one frame up still includes the calling test's name.
            Assert.Contains("WritesExceptionTexts", StaticFunctions.StackSnapshot(1));
        }

        [Fact]
        public void SearchesExceptionsDeeply()
        {
            var inner = new TracedException("Needle inside");
            inner.Data["where"] = "in data";
            Exception outer;
            try { throw new Exception("outer", inner); } catch (Exception e) { outer = e; }

            // As these cases show, the first flag searches type names, the second messages, the
            // fourth stack traces and the fifth Data. The sixth makes the search ignore case, and
            // the last argument caps the depth. Here "needle" matches "Needle inside" only when
            // case is ignored.
            Assert.True(StaticFunctions.ExceptionDeepSearch(outer, "needle", false, true, false, false, false, true, null));
            Assert.False(StaticFunctions.ExceptionDeepSearch(outer, "needle", false, true, false, false, false, false, null));
            // A depth of 1 stops at the outer exception, whose message lacks the text, while depth
            // 2 reaches the inner one and its Data.
            Assert.False(StaticFunctions.ExceptionDeepSearch(outer, "Needle", false, true, false, false, false, false, 1));
            Assert.True(StaticFunctions.ExceptionDeepSearch(outer, "in data", false, false, false, false, true, false, 2));
            Assert.True(StaticFunctions.ExceptionDeepSearch(outer, "TracedException", true, false, false, false, false, false, null));
            Assert.True(StaticFunctions.ExceptionDeepSearch(outer, "Program.cs", false, false, false, true, false, false, null));
            Assert.False(StaticFunctions.ExceptionDeepSearch(null, "x", true, true, true, true, true, true, null));
            var mail = new Exception("mail", inner);
            mail.Data["inner"] = inner;
            // The inner exception is reachable both as InnerException and through Data, and the
            // search still ends with false.
            Assert.False(StaticFunctions.ExceptionDeepSearch(mail, "absent", false, true, false, false, true, false, null));
            // Empty search text is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => StaticFunctions.ExceptionDeepSearch(outer, "", true, true, true, true, true, true, null));
        }

        [Fact]
        public void FormatsAndChecksValues()
        {
            // Days get a " d" prefix, hours are unpadded, and minutes and seconds use two digits.
            // Under an hour the hour part is dropped ("1:15").
            Assert.Equal("2 d 3:04:05", StaticFunctions.FormatDuration(new TimeSpan(2, 3, 4, 5)));
            Assert.Equal("1 d 0:00:00", StaticFunctions.FormatDuration(TimeSpan.FromDays(1)));
            Assert.Equal("1:30:00", StaticFunctions.FormatDuration(TimeSpan.FromMinutes(90)));
            Assert.Equal("1:00:00", StaticFunctions.FormatDuration(TimeSpan.FromHours(1)));
            Assert.Equal("1:15", StaticFunctions.FormatDuration(TimeSpan.FromSeconds(75)));
            // Fractional seconds follow a comma, and durations under a second end in " ms".
            Assert.Equal("0:05,5", StaticFunctions.FormatDuration(TimeSpan.FromSeconds(5.5)));
            Assert.EndsWith(" ms", StaticFunctions.FormatDuration(TimeSpan.FromMilliseconds(500)));
            // The zero, one or many text is chosen by value, and the many pattern receives the
            // number through {0}.
            Assert.Equal("nothing", StaticFunctions.FormatCount(0, "nothing", "one item", "{0} items"));
            Assert.Equal("one item", StaticFunctions.FormatCount(1, "nothing", "one item", "{0} items"));
            Assert.Equal("7 items", StaticFunctions.FormatCount(7, "nothing", "one item", "{0} items"));
            // With only two texts, a non-integer 1.5 uses the plural pattern, and with no texts
            // the plain number comes back.
            Assert.Equal(string.Format("{0} items", 1.5), StaticFunctions.FormatCount(1.5, "nothing", "{0} items"));
            Assert.Equal("3", StaticFunctions.FormatCount(3));

            // The value is written as an ODBC timestamp escape with milliseconds.
            // DateTime.MinValue is raised to the lower bound of the SQL datetime range.
            Assert.Equal("{ts '2024-01-02 03:04:05.006'}", StaticFunctions.DateTimeToSql(new DateTime(2024, 1, 2, 3, 4, 5, 6)));
            Assert.Equal("{ts '1753-01-01 00:00:00.000'}", StaticFunctions.DateTimeToSql(DateTime.MinValue));
            Assert.True(StaticFunctions.isEmail("jan.novak@example.cz"));
            // An address needs a dot in its domain part to pass.
            Assert.False(StaticFunctions.isEmail("jan@novak"));
            Assert.False(StaticFunctions.isEmail(""));
            Assert.True(StaticFunctions.IsUrl("https://example.cz/a?b=1&c=2"));
            Assert.True(StaticFunctions.IsUrl("www.example.cz"));
            Assert.False(StaticFunctions.IsUrl("example"));
            Assert.False(StaticFunctions.IsUrl(null));

            // Single quotes are doubled, and null becomes an empty string.
            Assert.Equal("it''s", Functions.StrToSql("it's"));
            Assert.Equal("", Functions.StrToSql(null));
            // The html and body wrappers go, p and div contents end with a newline, and other tags
            // such as b are kept with their attributes.
            Assert.Equal("a\nb\n<b class='x'>c</b>", Functions.HtmlToStr("<html><body class='x'><p>a</p><div>b</div><b class='x'>c</b></body></html>"));
            // Numeric entities come back as tab, comma, semicolon and a newline.
            Assert.Equal("a\tb,c;d\n", Functions.ReturnSeparators("a&#0009b&#0044c&#0059d&#0013"));
            // A backslash is appended only when missing, and an empty string stays empty.
            Assert.Equal("C:\\data\\", Functions.AddBackSlash("C:\\data"));
            Assert.Equal("C:\\data\\", Functions.AddBackSlash("C:\\data\\"));
            Assert.Equal("", Functions.AddBackSlash(""));
        }

        [Fact]
        public void CleansTexts()
        {
            Assert.Equal("Zlutoucky kun upel dabelske ody", DiacriticRemover.RemoveDiacritic("Žluťoučký kůň úpěl ďábelské ódy"));
            // Leading and trailing spaces and underscores are trimmed, punctuation is removed,
            // each word is capitalised and words are joined by a single underscore.
            Assert.Equal("Zlutoucky_Kun_Upel", DiacriticRemover.NormalizeToStringIdentifier("  _žluťoučký kůň -- úpěl!_ "));
            Assert.Equal("Zlutoucky kun", StaticFunctions.RemoveDiacritics("Žluťoučký kůň"));
            // Removing just these combining marks yields plain letters, so the helper works on
            // decomposed text.
            Assert.Equal("Zlutoucky", StaticFunctions.RemoveChars("Žluťoučký", new[] { '\u030C', '\u0301', '\u030A' }));
            // Removals run in order: "-b" first turns "a--b-c" into "a--c", then "-" leaves "ac".
            // The reverse order would give "abc".
            Assert.Equal("ac", StaticFunctions.RemoveFromString("a--b-c", new[] { "-b", "-" }));
        }

        [Fact]
        public void ReadsTextFiles()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The byte order mark picks the encoding: EF BB BF for UTF8, FF FE for Unicode, FE
                // FF for big-endian. No mark falls back to Encoding.Default.
                File.WriteAllBytes(path, new byte[] { 0xEF, 0xBB, 0xBF, 0x61 });
                Assert.Equal(Encoding.UTF8, StaticFunctions.GetFileEncoding(path));
                File.WriteAllBytes(path, new byte[] { 0xFF, 0xFE, 0x61, 0 });
                Assert.Equal(Encoding.Unicode, StaticFunctions.GetFileEncoding(path));
                File.WriteAllBytes(path, new byte[] { 0xFE, 0xFF, 0, 0x61 });
                Assert.Equal(Encoding.BigEndianUnicode, StaticFunctions.GetFileEncoding(path));
                File.WriteAllBytes(path, new byte[] { 0x61 });
                Assert.Equal(Encoding.Default, StaticFunctions.GetFileEncoding(path));

                // The file holds windows-1250 bytes, and LoadTextFile without an encoding must
                // still return the accented text.
                File.WriteAllBytes(path, Encoding.GetEncoding("windows-1250").GetBytes("Příliš žluťoučký"));
                Assert.Equal("Příliš žluťoučký", Functions.LoadTextFile(path));
                Assert.Equal("Příliš žluťoučký", Functions.LoadTextFile(path, Encoding.GetEncoding(1250)));
                File.WriteAllText(path, "<html>ü</html>");
                Assert.Equal("<html>ü</html>", StaticFunctions.GetHtml(path));
            }
            finally
            {
                File.Delete(path);
            }
            // After deletion LoadTextFile returns an empty string, while GetHtml throws
            // FileNotFoundException.
            Assert.Equal("", Functions.LoadTextFile(path));
            Assert.Throws<FileNotFoundException>(() => StaticFunctions.GetHtml(path));
        }

        [Fact]
        public void ReadsRegistryValues()
        {
            // A unique section name under LocalMachine keeps runs apart. Creating it needs rights
            // to write there.
            string section = "test-" + Guid.NewGuid().ToString("N");
            string key = @"SOFTWARE\QUARETIX\INSHOP\" + section;
            using (RegistryKey written = Registry.LocalMachine.CreateSubKey(key))
                written.SetValue("Name", "value");
            try
            {
                Assert.Equal("value", StaticFunctions.GetRegistryValue(section, "Name"));
                // A missing value gives null or the given default, and a missing section gives the
                // default too.
                Assert.Null(StaticFunctions.GetRegistryValue(section, "Other"));
                Assert.Equal("def", StaticFunctions.GetRegistryValue(section, "Other", "def"));
                Assert.Equal("def", StaticFunctions.GetRegistryValue(section + "-none", "Name", "def"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }
    }
}
