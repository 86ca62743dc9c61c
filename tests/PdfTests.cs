using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Quaretix.InShop.Utils.Pdf;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class PdfTests
    {
        [Fact]
        public void MakesPdfFromHtmlAndStampsText()
        {
            byte[] pdf = PdfUtils.htmlToPdf("<html><body><p>Hello</p></body></html>", "A4");
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pdf);
            byte[] stamped = PdfUtils.writeToPdf(path, "Stamp", new AddPdfTextSetting());
            using (PdfDocument doc = PdfReader.Open(new MemoryStream(stamped), PdfDocumentOpenMode.Import))
                Assert.Equal(1, doc.PageCount);
        }
    }
}
