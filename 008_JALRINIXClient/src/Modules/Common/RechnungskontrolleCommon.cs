/*
 * Holds two plain status structs used by the invoice-check views: BelegStatus carries the state
 * flags of a document, and FreigabeStatus carries who released it, when and under which collective
 * release number. Both expose public fields that callers fill directly, with read-only properties
 * over them for binding, and each builds a German summary text in ToString. The enclosing class
 * has no state or behaviour of its own.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using QUAVABEX.DataModel;

namespace JALRINIX.Client.Modules.Common
{
    public class RechnungskontrolleCommon
    {
        public RechnungskontrolleCommon()
        {
        }

        // STATUS
        public struct BelegStatus
        {
            /// <summary>
            /// Fields are public so code that builds a status can set them directly; a default
            /// struct has every flag false.
            /// </summary>
            public bool _freigegeben;
            public bool _freigegebenExplizit;
            public bool _nochEtwasZuErledigen;
            public bool _hatDifferenz;
            public bool _evidenzAngelegt;
            public bool _kannEvidenzenStreichen;
            public bool _alleStreichungenVonEvidenzenDurchgefuehrt;
            public bool _canViewOrEditEvidenzen;
            public bool _canViewOrEditBemerkung;
            public bool _canEditEvidenzenStreichen;
            public bool _istBeleg;
            public bool _istRechnungKopf;
            public bool _istManuell;
            public bool _istFreizugebenderBeleg;
            public bool _freigabeButtonGrau;

            public bool Freigegeben { get { return _freigegeben; } }
            public bool FreigegebenExplizit { get { return _freigegebenExplizit; } }
            public bool NochEtwasZuErledigen { get { return _nochEtwasZuErledigen; } }
            public bool HatDifferenz { get { return _hatDifferenz; } }
            public bool EvidenzAngelegt { get { return _evidenzAngelegt; } }
            public bool KannEvidenzenStreichen { get { return _kannEvidenzenStreichen; } }
            public bool AlleStreichungenVonEvidenzenDurchgefuehrt { get { return _alleStreichungenVonEvidenzenDurchgefuehrt; } }
            public bool CanViewOrEditEvidenzen { get { return _canViewOrEditEvidenzen; } }
            public bool CanViewOrEditBemerkung { get { return _canViewOrEditBemerkung; } }
            public bool CanEditEvidenzenStreichen { get { return _canEditEvidenzenStreichen; } }
            public bool IstBeleg { get { return _istBeleg; } }
            public bool IstRechnungKopf { get { return _istRechnungKopf; } }
            public bool IstManuell { get { return _istManuell; } }
            public bool IstFreizugebenderBeleg { get { return _istFreizugebenderBeleg; } }
            /// <summary>
            /// Has no own field: it is the inverse of _istFreizugebenderBeleg, so a default struct
            /// counts as a Streichbeleg.
            /// </summary>
            public bool IstStreichBeleg { get { return !_istFreizugebenderBeleg; } }
            public bool FreigabeButtonGrau { get { return _freigabeButtonGrau; } }

            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                // The first part is always appended, so the string is never shorter than two
                // characters and removing the trailing ", " cannot fail.
                if (Freigegeben) { s.Append("Freigegeben, "); } else { s.Append("Offen, "); }
                if (HatDifferenz) { s.Append("Differenz, "); }
                if (EvidenzAngelegt) { s.Append("Evidenz angelegt, "); }
                if (KannEvidenzenStreichen) { s.Append("kann Evidenz streichen, "); }
                if (AlleStreichungenVonEvidenzenDurchgefuehrt) { s.Append("alle Streichungen von Evidenzen bearbeitet, "); }
                // Every appended part ends with ", " and the last one is cut off; e.g. Freigegeben
                // plus HatDifferenz gives "Freigegeben, Differenz".
                return s.Remove(s.Length - 2, 2).ToString();
            }
        }

        // FREIGABE
        public struct FreigabeStatus
        {
            public string _freigegebenDurch;
            public string _freigegebenAm;
            public int? _freigegebenNummer;

            public string FreigegebenDurch { get { return _freigegebenDurch; } }
            public string FreigegebenAm { get { return _freigegebenAm; } }
            public int? FreigegebenNummer { get { return _freigegebenNummer; } }
            /// <summary>
            /// Exposes the ToString text as a property so a binding can show it as a tooltip.
            /// </summary>
            public string ToolTipFreigabe { get { return ToString(); } }

            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                // A null FreigegebenAm means not released, regardless of the other fields; the
                // date is already a string and is inserted as given.
                if (FreigegebenAm == null)
                {
                    s.Append("nicht freigegeben");
                }
                else
                {
                    s.Append("Am ");
                    s.Append(FreigegebenAm);
                    s.Append(" freigegeben");
                    if (FreigegebenDurch != null)
                    {
                        s.Append(" durch " + FreigegebenDurch);
                    }
                    if (FreigegebenNummer.HasValue)
                    {
                        // N0 formats the number with the current culture's group separator, so
                        // 1234 appears as "SF1.234" or "SF1,234" depending on culture.
                        s.Append($" als Sammelfreigabe SF{FreigegebenNummer:N0}");
                    }
                }
                return s.ToString();
            }
        }
    }
}
