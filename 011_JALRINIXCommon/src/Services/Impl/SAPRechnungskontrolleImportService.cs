/*
 * Creates placeholder "difference" records at several levels of a document hierarchy, and checks a
 * document's header values against each other and against its tax-segment totals. Each Create
 * method builds a new object and sets a difference flag. It links the new object to its parent
 * through a fresh instance that carries only the parent's Id, then inserts it through the matching
 * DAO and returns it. Value-difference records carry the gap between the head value and the sum of
 * its positions. Buchungsdaten-difference records carry no value. Each check returns a pair of a
 * finding flag and a protocol text, which is empty when there is no finding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Logging;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl
{
    public class SAPRechnungskontrolleImportService:ISAPRechnungskontrolleImportService
    {
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IAlphascheinMatchDao _alphascheinMatchDao;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly ITransactionManagerSingleDS _txManager;

        public SAPRechnungskontrolleImportService(IAlphascheinDao alphascheinDao, IAlphascheinPositionDao alphascheinPositionDao, IAlphascheinMatchDao alphascheinMatchDao, ITageslieferscheinDao tageslieferscheinDao, ITransactionManagerSingleDS txManager)
        {
            _alphascheinDao = alphascheinDao;
            _alphascheinPositionDao = alphascheinPositionDao;
            _alphascheinMatchDao = alphascheinMatchDao;
            _tageslieferscheinDao = tageslieferscheinDao;
            _txManager = txManager;
        }

        /// <summary>
        /// Erstellt eine Differenz Position z.B. am Alphaschein
        /// </summary>
        /// <param name="kopf">Der Beleg zu dem die Position erstellt wird</param>
        /// <param name="kopfWert">Wert im Kopf</param>
        /// <param name="wertSummePositionen">Wert den die Positionen in der Summe kosten</param>
        public AlphascheinPositionPoco CreateDifferenzPosition(AlphascheinPoco kopf, decimal kopfWert, decimal wertSummePositionen)
        {
            AlphascheinPositionPoco result = new AlphascheinPositionPoco();
            // The parent is referenced by a new object holding only its Id, so the inserted
            // position links by key rather than through the caller's loaded object.
            result.Kopf = new AlphascheinPoco{Id = kopf.Id};
            // Value-difference positions get -2 in both position numbers, while the Buchungsdaten
            // variants below use -3.
            result.PosNr = -2;
            result.PosNrSAP = -2;
            result.IstDifferenz = true;
            if (kopf.Gutschrift != null)
            {
                // A Gutschrift of type GutschriftReceived is labelled "Gutschrift", and every
                // other type is labelled "Lastschrift".
                result.Bezeichnung = "Wertdifferenz in "+(kopf.Gutschrift.Typ == GutschriftTyp.GutschriftReceived ? "Gutschrift" : "Lastschrift");
            }
            else
            {
                result.Bezeichnung = "Wertdifferenz am Lieferschein";
            }
            // NettoPreis keeps the full head value, while NettoWert keeps only the gap. For
            // example, head 100 and positions 97.50 give NettoWert 2.50, and the gap is negative
            // when the positions exceed the head.
            result.NettoPreis = kopfWert;
            result.NettoWert = kopfWert - wertSummePositionen;
            result.Menge = 0m;
            _alphascheinPositionDao.Insert(result);

            // Each difference position gets one match record with quantity 1, inserted after the
            // position it references.
            AlphascheinMatchPoco m = new AlphascheinMatchPoco();
            m.AlphascheinPosition = result;
            m.Menge = 1m;
            _alphascheinMatchDao.Insert(m);

            return result;
        }

        /// <summary>
        /// At this level the difference is a whole Alphaschein under the Tageslieferschein, with no
        /// match record. For example, Tageslieferschein Id 17 with Wert 50 and positions 45 yields
        /// Belegnummer "D17" and Wert 5.
        /// </summary>
        public AlphascheinPoco CreateDifferenzPosition(TageslieferscheinPoco kopf, decimal wertSummePositionen)
        {
            AlphascheinPoco result = new AlphascheinPoco();
            result.Tageslieferschein = new TageslieferscheinPoco{Id = kopf.Id};
            result.Typ = AlphascheinTyp.InvoicePosition;
            result.PosNrSAP = -2;
            result.IstDifferenz = true;
            // The "D" prefix plus the parent Id forms the Belegnummer; the Buchungsdaten variants
            // use "DB" instead.
            result.Belegnummer = string.Format("D{0}",kopf.Id);
            result.Wert = kopf.Wert - wertSummePositionen;
            result.Menge = 0m;
            result.RekoLieferant = kopf.RekoLieferant;
            _alphascheinDao.Insert(result);
            return result;
        }


        /// <summary>
        /// Same pattern one level higher: a difference Tageslieferschein under the Rechnung. Unlike
        /// the Alphaschein variant, it sets neither PosNrSAP nor Menge.
        /// </summary>
        public TageslieferscheinPoco CreateDifferenzPosition(RechnungPoco kopf, decimal wertSummePositionen)
        {
            TageslieferscheinPoco result = new TageslieferscheinPoco();
            result.Kopf = new RechnungPoco{Id = kopf.Id};
            result.Typ = TageslieferscheinTyp.InvoicePosition;
            result.IstDifferenz = true;
            result.Belegnummer = string.Format("D{0}", kopf.Id);
            result.Wert = kopf.Wert - wertSummePositionen;
            result.RekoLieferant = kopf.RekoLieferant;
            _tageslieferscheinDao.Insert(result);
            return result;
        }


        /// <summary>
        /// No value fields are set here, only the flag and the -3 position numbers.
        /// </summary>
        public AlphascheinPositionPoco CreateDifferenzBuchungsdatenPosition(AlphascheinPoco kopf)
        {
            AlphascheinPositionPoco result = new AlphascheinPositionPoco();
            result.Kopf = new AlphascheinPoco { Id = kopf.Id };
            result.PosNr = -3;
            result.PosNrSAP = -3;
            result.IstDifferenzBuchungsdaten = true;
            // Without a Gutschrift on the head, Bezeichnung is left unset.
            if (kopf.Gutschrift!=null)
            {
                result.Bezeichnung = "Wertdifferenz in den Buchungsdaten!";
            }

            result.Menge = 0m;
            _alphascheinPositionDao.Insert(result);

            AlphascheinMatchPoco m = new AlphascheinMatchPoco();
            m.AlphascheinPosition = result;
            m.Menge = 1m;
            _alphascheinMatchDao.Insert(m);

            return result;
        }

        /// <summary>
        /// Resolves the Alphaschein that belongs to the Gutschrift, then adds the Buchungsdaten
        /// position through the Alphaschein overload.
        /// </summary>
        public AlphascheinPositionPoco CreateDifferenzBuchungsdatenPosition(GutschriftPoco kopf)
        {
            AlphascheinPoco alphaschein = new AlphascheinPoco();
            // When the Gutschrift has no Alphaschein, a "DB"-numbered Alphaschein of type
            // InvoicePositionGutschrift is inserted first to hold the position.
            if (kopf.Alphaschein == null)
            {
                alphaschein.Gutschrift = new GutschriftPoco { Id = kopf.Id };
                alphaschein.Typ = AlphascheinTyp.InvoicePositionGutschrift;
                alphaschein.PosNrSAP = -3;
                alphaschein.IstDifferenzBuchungsdaten = true;
                alphaschein.Belegnummer = string.Format("DB{0}", kopf.Id);
                alphaschein.Menge = 0m;
                alphaschein.RekoLieferant = kopf.RekoLieferant;
                _alphascheinDao.Insert(alphaschein);
            }
            else
            {
                alphaschein = kopf.Alphaschein;
            }
            // A newly created Alphaschein has Gutschrift set, so its position receives the label
            // text. An existing one gets the label only if its own Gutschrift is populated.
            return CreateDifferenzBuchungsdatenPosition(alphaschein);
        }

        /// <summary>
        /// Erstellt eine Differenz Position in den Buchungsdaten z.B. des Lieferscheins
        /// </summary>
        /// <param name="kopf">Der Beleg zu dem die Position erstellt wird</param>
        public AlphascheinPoco CreateDifferenzBuchungsdatenPosition(TageslieferscheinPoco kopf)
        {
            // Like the value-difference sibling for Tageslieferscheine, but without Wert and
            // marked with -3 and a "DB" Belegnummer.
            AlphascheinPoco result = new AlphascheinPoco();
            result.Tageslieferschein = new TageslieferscheinPoco { Id = kopf.Id };
            result.Typ = AlphascheinTyp.InvoicePosition;
            result.PosNrSAP = -3;
            result.IstDifferenzBuchungsdaten = true;
            result.Belegnummer = string.Format("DB{0}", kopf.Id);
            result.Menge = 0m;
            result.RekoLieferant = kopf.RekoLieferant;
            _alphascheinDao.Insert(result);
            return result;
        }

        /// <summary>
        /// Like the value-difference sibling for Rechnungen, but without Wert and with a "DB"
        /// Belegnummer.
        /// </summary>
        public TageslieferscheinPoco CreateDifferenzBuchungsdatenPosition(RechnungPoco kopf)
        {
            TageslieferscheinPoco result = new TageslieferscheinPoco();
            result.Kopf = new RechnungPoco { Id = kopf.Id };
            result.Typ = TageslieferscheinTyp.InvoicePosition;
            result.IstDifferenzBuchungsdaten = true;
            result.Belegnummer = string.Format("DB{0}", kopf.Id);
            result.RekoLieferant = kopf.RekoLieferant;
            _tageslieferscheinDao.Insert(result);
            return result;
        }

        /// <summary>
        /// Prüft ob keine TaxSegementation vorhanden ist (bei Funktionsrabatten ist die Summe über alle Postionen = 0)
        /// Ausnahme wenn Wert und WertBrutto 0 ist sind Taxsegmente auch nicht nötig
        /// </summary>
        public (bool, string) HatKeineTaxSegmentation(List<BelegSummenPoco> belegsummen, IRekoElement beleg, bool isFunktionsRabatt)
        {
            // A Funktionsrabatt ends the check with no finding before anything else is looked at.
            if (isFunktionsRabatt)
            {
                return (false, string.Empty);
            }
            // A null WertBrutto counts as 0, so Wert 0 with WertBrutto null also skips the check.
            if (beleg.Wert==0 && (beleg.WertBrutto??0) == 0)
            {
                //Rechnungen mit Wert und WertBrutto 0 enthalten auch keine TaxSegmenatatien
                return (false ,string.Empty);
            }

            // Only a completely empty list is a finding; any entries, of any SummenTyp, count as
            // present.
            if (!belegsummen.Any())
            {
                return (true, "Keine TaxSegmentation vorhanden. ");
            }
            return (false, string.Empty);
        }

        /// <summary>
        /// Pürft ob Differenz in Buchungsdaten vorhanden ist
        /// wird für Alphaschein und Rechnungen geprüft
        /// </summary>
        /// <param name="belegsummen">Die Summen je  TaxSegment</param>
        /// <param name="beleg">Der betroffene Beleg</param>
        /// <returns>Ob Differenz vorhanden oder nicht und Protokoll</returns>
        public (bool,string) IstDifferenzBuchungsdaten(List<BelegSummenPoco> belegsummen, IRekoElement beleg, bool isFunktionsRabatt)
        {
            // A Funktionsrabatt is exempt here as well.
            if (isFunktionsRabatt)
            {
                return (false, String.Empty);
            }
            // Only MWSt rows contribute their Netto amounts, and an empty list sums to 0. For
            // example, Wert 100 with rows of 60 and 40 has no difference, while rows of 60 and
            // 39.99 report one.
            decimal sumBuchData = belegsummen.Where(x => x.SummenTyp == SummenTyp.MWSt).Sum(x => x.Netto);
            // The comparison is exact on decimals, with no tolerance for rounding.
            if (beleg.Wert!= sumBuchData)
            {
                return (true, $"DifferenzBuchungsdaten beleg.Wert={beleg.Wert} sumBuchData={sumBuchData} ");
            }
            return (false, String.Empty);
        }

        /// <summary>
        /// Prüft ob WertMwst plus Wert in der Summe BruttoWert ergeben.
        /// </summary>
        public (bool, string) IstKopfWerteInkonsistent(IRekoElement beleg)
        {
            // Null MWSt and null Brutto both count as 0. For example, 100 + 19 = 119 is
            // consistent, and Wert 100 with both null is reported because 100 ≠ 0.
            if (beleg.Wert + (beleg.WertMWSt??0) !=   (beleg.WertBrutto??0))
            {
                return (true, $"KopfwerteInkonsistent beleg.Wert={beleg.Wert} beleg.WertMWSt={beleg.WertMWSt??0} beleg.WertBrutto={beleg.WertBrutto??0} ");
            }
            return (false, String.Empty);
        }
    }
}
