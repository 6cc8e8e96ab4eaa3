// Stand-in for the EO.Pdf library (not served by the registry): a document of pages holding
// placed images, written as a plain PDF file.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EO.Pdf.Contents;
using EO.Pdf.Drawing;

namespace EO.Pdf
{
    public class PdfDocument
    {
        public PdfDocument()
        {
            Pages = new PdfPageCollection();
        }

        public PdfPageCollection Pages { get; }

        public void Save(Stream stream)
        {
            new PdfWriter(stream).Write(this);
        }
    }

    public class PdfPageCollection : List<PdfPage>
    {
        public PdfPage Add()
        {
            var page = new PdfPage();
            Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        public PdfSize Size { get; set; } = PdfPageSizes.A4;

        public PdfContentCollection Contents { get; } = new PdfContentCollection();
    }

    public class PdfContentCollection : List<PdfImageContent>
    {
    }

    internal class PdfWriter
    {
        private readonly Stream _out;
        private readonly List<long> _offsets = new List<long>();
        private long _pos;

        public PdfWriter(Stream output)
        {
            _out = output;
        }

        private static string N(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        private void Raw(string s) => Raw(Encoding.ASCII.GetBytes(s));

        private void Raw(byte[] b)
        {
            _out.Write(b, 0, b.Length);
            _pos += b.Length;
        }

        private void BeginObject(int number)
        {
            while (_offsets.Count < number)
                _offsets.Add(0);
            _offsets[number - 1] = _pos;
            Raw(number + " 0 obj\n");
        }

        private void StreamObject(int number, string dict, byte[] data)
        {
            BeginObject(number);
            Raw("<< " + dict + " /Length " + data.Length + " >>\nstream\n");
            Raw(data);
            Raw("\nendstream\nendobj\n");
        }

        /// <summary>Objects: 1 catalog, 2 page tree, 3 font, then per page: page, content, images.</summary>
        public void Write(PdfDocument doc)
        {
            Raw("%PDF-1.4\n");
            var pageNumbers = new List<int>();
            int next = 4;
            var pageObjects = new List<(PdfPage page, int pageNo, int contentNo, int firstImageNo)>();
            foreach (PdfPage page in doc.Pages)
            {
                pageObjects.Add((page, next, next + 1, next + 2));
                pageNumbers.Add(next);
                next += 2 + page.Contents.Count;
            }

            BeginObject(1);
            Raw("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            BeginObject(2);
            var kids = new StringBuilder();
            foreach (int n in pageNumbers)
                kids.Append(n).Append(" 0 R ");
            Raw("<< /Type /Pages /Kids [" + kids + "] /Count " + pageNumbers.Count + " >>\nendobj\n");
            BeginObject(3);
            Raw("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>\nendobj\n");

            foreach (var (page, pageNo, contentNo, firstImageNo) in pageObjects)
            {
                var xobjects = new StringBuilder();
                var content = new StringBuilder();
                for (int i = 0; i < page.Contents.Count; i++)
                {
                    PdfMatrix m = page.Contents[i].GfxMatrix;
                    xobjects.Append("/Im").Append(i).Append(' ').Append(firstImageNo + i).Append(" 0 R ");
                    content.Append("q ").Append(N(m.A)).Append(' ').Append(N(m.B)).Append(' ').Append(N(m.C)).Append(' ')
                        .Append(N(m.D)).Append(' ').Append(N(m.E)).Append(' ').Append(N(m.F)).Append(" cm /Im").Append(i).Append(" Do Q\n");
                }
                if (!Runtime.IsLicensed)
                {
                    content.Append("BT /F1 10 Tf 20 ").Append(N(page.Size.Height - 20)).Append(" Td (Created with an unlicensed EO.Pdf) Tj ET\n");
                }

                BeginObject(pageNo);
                Raw("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(page.Size.Width) + " " + N(page.Size.Height) + "] /Resources << /Font << /F1 3 0 R >> /XObject << " + xobjects + ">> >> /Contents " + contentNo + " 0 R >>\nendobj\n");
                StreamObject(contentNo, "", Encoding.ASCII.GetBytes(content.ToString()));
                for (int i = 0; i < page.Contents.Count; i++)
                {
                    PdfImage img = page.Contents[i].Image;
                    StreamObject(firstImageNo + i, "/Type /XObject /Subtype /Image /Width " + img.PixelWidth + " /Height " + img.PixelHeight + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode", img.JpegBytes);
                }
            }

            long xref = _pos;
            var sb = new StringBuilder();
            sb.Append("xref\n0 ").Append(_offsets.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (long o in _offsets)
                sb.Append(o.ToString("D10")).Append(" 00000 n \n");
            sb.Append("trailer\n<< /Size ").Append(_offsets.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            Raw(sb.ToString());
        }
    }
}

namespace EO.Pdf.Contents
{
    public class PdfImageContent
    {
        public PdfImageContent(PdfImage image)
        {
            Image = image;
        }

        public PdfImage Image { get; }

        public PdfMatrix GfxMatrix { get; } = new PdfMatrix();
    }
}
