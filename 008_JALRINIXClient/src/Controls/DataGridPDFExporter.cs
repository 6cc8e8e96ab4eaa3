using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EO.Pdf;
using EO.Pdf.Contents;
using EO.Pdf.Drawing;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Writes a check list as PDF (one line per recall, with a box to tick) into a directory and opens it.
    /// The pages are drawn as images and placed on A4 pages of an EO.Pdf document.
    /// </summary>
    public class DataGridPDFExporter
    {
        private const float Dpi = 150f;

        private readonly string _verzeichnis;
        private readonly string _dateiname;
        private readonly float _schriftgroesse;
        private readonly bool _querformat;
        private readonly string _kopfzeile;
        private readonly string _fusszeile;

        public DataGridPDFExporter(string verzeichnis, string dateiname, float schriftgroesse, bool querformat, string kopfzeile, string fusszeile)
        {
            _verzeichnis = verzeichnis;
            _dateiname = dateiname;
            _schriftgroesse = schriftgroesse;
            _querformat = querformat;
            _kopfzeile = kopfzeile;
            _fusszeile = fusszeile;
        }

        /// <summary>Path of the last written file.</summary>
        public string DateiPfad { get; private set; }

        public Task ExportRueckrufe(List<RueckrufPoco> rueckrufe)
        {
            var zeilen = rueckrufe.Select(r => new[]
            {
                "\u2610",
                r.PZN?.ToString() ?? r.Zulassungsnummer,
                r.Artikel,
                r.HerstellerBezeichnung,
                r.Grund,
                r.Lagerstand?.ToString(),
                string.Join(", ", (r.Chargen ?? new List<RueckrufChargePoco>()).Select(c => c.Bezeichnung)),
                r.PrimaerLagerort,
            }).ToList();
            var kopf = new[] { "", "PZN", "Artikel", "Hersteller", "Grund", "Lager", "Chargen", "Lagerort" };
            var breiten = new[] { 3f, 8f, 28f, 16f, 20f, 5f, 12f, 8f };
            return Task.Run(() => Export(kopf, breiten, zeilen));
        }

        private void Export(string[] kopf, float[] breiten, List<string[]> zeilen)
        {
            var size = _querformat ? new PdfSize(PdfPageSizes.A4.Height, PdfPageSizes.A4.Width) : PdfPageSizes.A4;
            int pxW = (int)(size.Width / 72f * Dpi), pxH = (int)(size.Height / 72f * Dpi);
            float rand = Dpi / 2.54f; // 1 cm
            var doc = new PdfDocument();
            using (var font = new Font("Arial", _schriftgroesse, GraphicsUnit.Point))
            using (var bold = new Font("Arial", _schriftgroesse, FontStyle.Bold, GraphicsUnit.Point))
            {
                float zeilenHoehe = font.GetHeight(Dpi) * 1.4f;
                float summe = breiten.Sum();
                float[] spalten = breiten.Select(b => b / summe * (pxW - 2 * rand)).ToArray();
                int i = 0, seite = 0;
                do
                {
                    seite++;
                    using (var bmp = new Bitmap(pxW, pxH))
                    {
                        bmp.SetResolution(Dpi, Dpi);
                        using (var g = Graphics.FromImage(bmp))
                        {
                            g.Clear(Color.White);
                            float y = rand;
                            if (!string.IsNullOrEmpty(_kopfzeile))
                            {
                                g.DrawString(_kopfzeile, bold, Brushes.Black, rand, y);
                                y += g.MeasureString(_kopfzeile, bold).Height + zeilenHoehe / 2;
                            }
                            Zeile(g, kopf, spalten, rand, y, bold);
                            y += zeilenHoehe;
                            g.DrawLine(Pens.Black, rand, y - 2, pxW - rand, y - 2);
                            while (i < zeilen.Count && y + zeilenHoehe < pxH - rand - zeilenHoehe)
                            {
                                Zeile(g, zeilen[i++], spalten, rand, y, font);
                                y += zeilenHoehe;
                            }
                            g.DrawString($"{_fusszeile}    Seite {seite}", font, Brushes.Black, rand, pxH - rand - zeilenHoehe);
                        }
                        var page = doc.Pages.Add();
                        page.Size = size;
                        var content = new PdfImageContent(new PdfImage(bmp));
                        content.GfxMatrix.Scale(size.Width, size.Height);
                        page.Contents.Add(content);
                    }
                }
                while (i < zeilen.Count);
            }

            Directory.CreateDirectory(_verzeichnis);
            DateiPfad = Path.Combine(_verzeichnis, $"{_dateiname}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
            using (var fs = File.Create(DateiPfad))
            {
                doc.Save(fs);
            }
            try
            {
                Process.Start(DateiPfad);
            }
            catch (Exception)
            {
                // no PDF viewer registered: the file stays in the directory
            }
        }

        private static void Zeile(Graphics g, string[] werte, float[] spalten, float x, float y, Font font)
        {
            for (int s = 0; s < spalten.Length; s++)
            {
                var rect = new RectangleF(x, y, spalten[s] - 4, font.GetHeight(g) * 1.2f);
                g.DrawString(werte[s] ?? "", font, Brushes.Black, rect, new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter });
                x += spalten[s];
            }
        }
    }
}
