// Shared by the replacements in stubs/: where their files lie (settings in Web.config, relative to the site root)
// and the PDF they issue (iTextSharp, with XMP metadata).
using System;
using System.Configuration;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Digitalsign712
{
    internal static class StubFiles
    {
        public static string SitePath(string setting)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[setting]);
        }

        public static byte[] Pdf(string title, params string[] lines)
        {
            using (MemoryStream output = new MemoryStream())
            {
                Document document = new Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(document, output);
                document.AddTitle(title);
                writer.CreateXmpMetadata();
                document.Open();
                document.Add(new Paragraph(title, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
                foreach (string line in lines)
                    document.Add(new Paragraph(line));
                document.Add(new Paragraph("Digitally signed document issued " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")));
                document.Close();
                return output.ToArray();
            }
        }
    }
}
