/*
 * Exercises PdfUtils: rendering HTML to PDF pages of a given size, and stamping text onto existing
 * PDF files. Helpers save bytes to temporary files, build empty PDFs with PdfSharp and read each
 * page's uncompressed content stream back as ASCII. The checks count "Tj" text-showing operators
 * per page, look for fill colours and "re" rectangles, and rebuild text line positions from "Td"
 * moves. AddPdfTextSetting is also checked for its text form and its property type converters.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Quaretix.InShop.Utils.Pdf;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class PdfTests
    {
        static string SavePdf(byte[] bytes)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Builds a PDF with the given number of blank pages, so a stamped page shows only the
        /// stamp's own operators.
        /// </summary>
        static string EmptyPdf(int pages)
        {
            using (var doc = new PdfDocument())
            {
                for (int i = 0; i < pages; i++)
                    doc.AddPage();
                var stream = new MemoryStream();
                doc.Save(stream);
                return SavePdf(stream.ToArray());
            }
        }

        /// <summary>
        /// Import mode is needed so that the page content streams can be read back.
        /// </summary>
        static PdfDocument Open(byte[] bytes) => PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);

        /// <summary>The drawing operators of each page, as text.</summary>
        static string[] PageContents(byte[] pdf)
        {
            // A page can have several content streams, so their unfiltered bytes are joined into
            // one string per page.
            using (PdfDocument doc = Open(pdf))
                return doc.Pages.Cast<PdfPage>().Select(page => string.Concat(page.Contents.Elements
                    .Select(item => ((PdfSharp.Pdf.Advanced.PdfReference)item).Value as PdfDictionary)
                    .Select(content => Encoding.ASCII.GetString(content.Stream.UnfilteredValue)))).ToArray();
        }

        /// <summary>
        /// The word-boundary anchors count the operator only as a whole token.
        /// </summary>
        static int Count(string text, string op) => Regex.Matches(text, @"\b" + op + @"\b").Count;

        static double Number(Group group) => double.Parse(group.Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Where each text line starts (x, y in points from the bottom): Td moves relative to the line before, within BT ... ET.</summary>
        static double[][] TextPositions(string content)
        {
            var result = new System.Collections.Generic.List<double[]>();
            double x = 0, y = 0;
            foreach (Match m in Regex.Matches(content, @"\bBT\b|([-\d.]+) ([-\d.]+) Td\b"))
            {
                // A text object begins at the origin again, so the running x and y sums restart at
                // each BT.
                if (m.Value == "BT")
                    x = y = 0;
                else
                    result.Add(new[] { x += Number(m.Groups[1]), y += Number(m.Groups[2]) });
            }
            return result.ToArray();
        }

        [Fact]
        public void MakesPdfFromHtmlAndStampsText()
        {
            string path = SavePdf(PdfUtils.htmlToPdf("<html><body><p>Hello</p></body></html>", "A4"));
            // Counted before stamping, so one extra Tj proves that exactly one line was added.
            int before = Count(PageContents(File.ReadAllBytes(path))[0], "Tj");

            byte[] stamped = PdfUtils.writeToPdf(path, "Stamp", new AddPdfTextSetting());

            Assert.Equal(before + 1, Count(PageContents(stamped)[0], "Tj"));
        }

        [Theory]
        [InlineData("A4", 595, 842)]
        [InlineData("-A4", 842, 595)]
        [InlineData("", 595, 842)]
        [InlineData("120x60", 340, 170)]
        [InlineData("0xabc", 595, 841)]
        public void HtmlPagesHaveTheirSize(string size, int width, int height)
        {
            using (PdfDocument doc = Open(PdfUtils.htmlToPdf("<html><body><p>Size</p></body></html>", size)))
            {
                Assert.Equal(width, (int)doc.Pages[0].Width.Point);
                Assert.Equal(height, (int)doc.Pages[0].Height.Point);
            }
        }

        [Theory]
        [InlineData(EnumAddTextOnPages.FIRST, 1, "1000")]
        [InlineData(EnumAddTextOnPages.FIRST, 3, "0010")]
        [InlineData(EnumAddTextOnPages.LAST, 1, "0001")]
        [InlineData(EnumAddTextOnPages.EACH, 2, "0111")]
        [InlineData(EnumAddTextOnPages.EACHSECOND, 1, "1010")]
        [InlineData(EnumAddTextOnPages.EACHSECOND, 2, "0101")]
        public void StampsOnlyTheChosenPages(EnumAddTextOnPages onPages, int firstPage, string expected)
        {
            string path = EmptyPdf(4);
            byte[] stamped = PdfUtils.writeToPdf(path, "A\r\nB", new AddPdfTextSetting { OnPages = onPages, FirstPage = firstPage });

            // "A\r\nB" stamps two lines, so a stamped page shows two Tj; "?" marks a page with a
            // partial stamp. FirstPage counts from 1, and EACHSECOND steps two pages from it.
            Assert.Equal(expected, string.Concat(PageContents(stamped).Select(c => Count(c, "Tj") == 2 ? "1" : Count(c, "Tj") == 0 ? "0" : "?")));
        }

        [Fact]
        public void StampsSeveralTextsWithColoursBackgroundAndPositions()
        {
            string path = EmptyPdf(2);
            var texts = new AddPdfTextsWithSetting();
            // "|" separates lines, so this setting stamps three lines; with no OnPages given it
            // lands only on the first page.
            texts.Add("one|two|three", new AddPdfTextSetting { Position = EnumAddTextPosition.TOPLEFT, MarginLeft = 20, Color = Color.Red });
            texts.Add(new[] { "last" }, new AddPdfTextSetting
            {
                Position = EnumAddTextPosition.BOTTOMRIGHT, OnPages = EnumAddTextOnPages.LAST, UseBackground = true,
                BackgroundColor = Color.Yellow, ShiftX = -10, Font = new Font("DejaVu Sans", 12, FontStyle.Bold),
            });
            texts.Add("a|middle line|b", new AddPdfTextSetting { OnPages = EnumAddTextOnPages.LAST, UseBackground = true });
            texts.Add("middle line", new AddPdfTextSetting { OnPages = EnumAddTextOnPages.LAST });

            // The copy constructor keeps every text and setting of the original list.
            string[] pages = PageContents(PdfUtils.writeToPdf(path, new AddPdfTextsWithSetting(texts)));

            Assert.Equal(3, Count(pages[0], "Tj"));
            Assert.Contains("1 0 0 rg", pages[0]);
            Assert.DoesNotContain(" re", pages[0]);
            // The last page gets 1 + 3 + 1 = 5 lines from the three settings limited to the last
            // page.
            Assert.Equal(5, Count(pages[1], "Tj"));
            Assert.Contains(" re", pages[1]);
            Assert.Contains("1 1 0 rg", pages[1]);

            // A 20 mm left margin is 20 × 72 / 25.4 ≈ 56.7 points from the page edge.
            Assert.InRange(TextPositions(pages[0])[0][0], 56, 58);
            double[][] lines = TextPositions(pages[1]);
            Assert.True(lines[0][0] > 300);

            // Three centred lines: the middle one sits where one centred line does, and the background
            // (3 pt around the text) is the longest line wide and three lines high, centred on the page.
            Assert.Equal(lines[4][1], lines[2][1], 1);
            // lines[1] to lines[3] are "a", "middle line" and "b", so this is the distance between
            // two lines.
            double step = lines[1][1] - lines[2][1];
            // The last rectangle drawn is the background of the three-line block, given as x, y,
            // width and height.
            Match box = Regex.Matches(pages[1], @"([-\d.]+) ([-\d.]+) ([-\d.]+) ([-\d.]+) re\b").Cast<Match>().Last();
            Assert.Equal(lines[2][0] - 3, Number(box.Groups[1]), 1);
            Assert.Equal(3 * step + 6, Number(box.Groups[4]), 1);
            // The box centre is 421 points, half the 842-point A4 height.
            Assert.Equal(421, Number(box.Groups[2]) + Number(box.Groups[4]) / 2, 1);
        }

        [Fact]
        public void SettingsTravelAsText()
        {
            var setting = new AddPdfTextSetting
            {
                Color = Color.FromArgb(0x12, 0x34, 0x56), BackgroundColor = Color.Yellow, UseBackground = true,
                Font = new Font("DejaVu Serif", 21, FontStyle.Italic), Position = EnumAddTextPosition.BOTTOMMIDDLE,
                OnPages = EnumAddTextOnPages.EACHSECOND, FirstPage = 2, MarginTop = 1, MarginLeft = 2, MarginRight = 3, MarginBottom = 4, ShiftX = 5, ShiftY = -6,
            };
            // The text form is a ';'-separated list of Name=value pairs; named colours keep their
            // name and others are written as #RRGGBB.
            string line = setting.ToString();
            Assert.Contains("TextColor=#123456", line);
            Assert.Contains("BackColor=Yellow", line);

            // Both the text-reading and the copy constructors must restore every field, and
            // writing again must give the identical text.
            foreach (var back in new[] { new AddPdfTextSetting(line), new AddPdfTextSetting(setting) })
            {
                Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), back.Color.ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), back.BackgroundColor.ToArgb());
                Assert.True(back.UseBackground);
                Assert.Equal("DejaVu Serif", back.Font.FontFamily.Name);
                Assert.Equal(21, back.Font.SizeInPoints);
                Assert.Equal(FontStyle.Italic, back.Font.Style);
                Assert.Equal(EnumAddTextPosition.BOTTOMMIDDLE, back.Position);
                Assert.Equal(EnumAddTextOnPages.EACHSECOND, back.OnPages);
                Assert.Equal(2, back.FirstPage);
                Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, -6f }, new[] { back.MarginTop, back.MarginLeft, back.MarginRight, back.MarginBottom, back.ShiftX, back.ShiftY });
                Assert.Equal(line, back.ToString());
            }

            var plain = new AddPdfTextSetting();
            // Keys are matched without regard to case, three-digit hex colours are accepted,
            // unknown keys are skipped, and FirstPage 0 is raised to 1.
            plain.ReadFromString("textcolor=#f00;FirstPage=0;Unknown=1");
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), plain.Color.ToArgb());
            Assert.Equal(1, plain.FirstPage);
        }

        [Fact]
        public void ConvertersShowCzechTexts()
        {
            // The converters attached to the properties show Czech display texts.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(AddPdfTextSetting));
            TypeConverter position = properties["Position"].Converter;
            TypeConverter pages = properties["OnPages"].Converter;
            TypeConverter background = properties["UseBackground"].Converter;

            Assert.Equal("Uprostřed", position.ConvertToString(EnumAddTextPosition.CENTER));
            // ConvertFromString accepts either the display text or the enum member name.
            Assert.Equal(EnumAddTextPosition.BOTTOMRIGHT, position.ConvertFromString("Dole napravo"));
            Assert.Equal(EnumAddTextPosition.TOPLEFT, position.ConvertFromString("TOPLEFT"));
            Assert.Equal("Každou druhou", pages.ConvertToString(EnumAddTextOnPages.EACHSECOND));
            Assert.Equal(EnumAddTextOnPages.LAST, pages.ConvertFromString("Jen na poslední"));
            Assert.Equal("Ano", background.ConvertToString(true));
            Assert.Equal("Ne", background.ConvertToString(false));
            Assert.Equal(true, background.ConvertFromString("Ano"));
            // The yes/no converter ignores case and also accepts "True".
            Assert.Equal(false, background.ConvertFromString("ne"));
            Assert.Equal(true, background.ConvertFromString("True"));
        }
    }
}
