/*
 * Numbers the pages of a PDF held in memory. iTextSharp reads the bytes, overlays a centred footer
 * on every page, and writes the result to a new byte array.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Digitalsign712.Models
{
    public class PdfWaterMark
    {
        // stamps "Page i of n" on each page; bytes that are not a PDF come back unchanged
        public byte[] AddPageNumbersForHistory(byte[] pdf)
        {
            // Only the four-byte %PDF header is checked; null and anything shorter than four bytes
            // also return as they are.
            if (pdf == null || pdf.Length < 4 || System.Text.Encoding.ASCII.GetString(pdf, 0, 4) != "%PDF")
                return pdf;
            PdfReader reader = new PdfReader(pdf);
            using (MemoryStream output = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                int pages = reader.NumberOfPages;
                for (int i = 1; i <= pages; i++)
                {
                    Rectangle size = reader.GetPageSize(i);
                    PdfContentByte over = stamper.GetOverContent(i);
                    over.BeginText();
                    over.SetFontAndSize(font, 9);
                    // Centred at half the page width and 20 points above the bottom edge, in 9 pt
                    // Helvetica.
                    over.ShowTextAligned(Element.ALIGN_CENTER, "Page " + i + " of " + pages, size.Width / 2, 20, 0);
                    over.EndText();
                }
                // The stamper must be closed before the stream is read, because closing writes the
                // finished PDF.
                stamper.Close();
                return output.ToArray();
            }
        }
    }
}
