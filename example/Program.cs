/*
 * Runs the library end to end on sample data: it parses a JSON order and reads values by path,
 * prints the next working day for two countries, strips diacritics from a name, and builds a PDF
 * that is then stamped and saved again.
 */
using System;
using System.IO;
using Quaretix.InShop.Utils;
using Quaretix.InShop.Utils.JSON;
using Quaretix.InShop.Utils.Pdf;

namespace Quaretix.InShop.Utils.Example
{
    /// <summary>
    /// Uses the library as a caller would: reads a JSON text, tells working days, makes a PDF.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            JSONObject order = JSONParser.Parse2("{ \"order\": { \"id\": 42, \"items\": [ { \"name\": \"Čaj\" }, { \"name\": \"Káva\" } ] } }");
            Console.WriteLine("order.id = " + order.GetValue("order.id"));
            Console.WriteLine("order.items[1].name = " + order.GetValue("order.items[1].name"));
            Console.WriteLine("as one line: " + order.ToJSONString(0, new JSONOptions { OneLineString = true }));

            DateTime christmasEve = new DateTime(2026, 12, 24);
            // Both countries get the same date and step, so any difference between the two printed
            // dates comes from each country's holiday set.
            Console.WriteLine("next CZ working day after 2026-12-24: " + new WorkingDays("CZ").GetWorkDay(christmasEve, 1).ToString("yyyy-MM-dd"));
            Console.WriteLine("next DE working day after 2026-12-24: " + new WorkingDays("DE").GetWorkDay(christmasEve, 1).ToString("yyyy-MM-dd"));
            Console.WriteLine("identifier: " + DiacriticRemover.NormalizeToStringIdentifier("Žluťoučký kůň"));

            string pdfPath = Path.Combine(Path.GetTempPath(), "quaretix-example.pdf");
            // The PDF has to be on disk before the next call, because writeToPdf takes a file path
            // rather than bytes.
            File.WriteAllBytes(pdfPath, PdfUtils.htmlToPdf("<html><body><h1>Invoice 42</h1><p>Thank you.</p></body></html>", "A4"));
            byte[] stamped = PdfUtils.writeToPdf(pdfPath, "PAID", new AddPdfTextSetting { Position = EnumAddTextPosition.TOPRIGHT });
            // The stamped bytes replace the unstamped file at the same path.
            File.WriteAllBytes(pdfPath, stamped);
            Console.WriteLine("stamped PDF: " + pdfPath + " (" + stamped.Length + " bytes)");
        }
    }
}
