using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Geplanter Rabatt einer Kontraktposition oder Mischgruppe in einer Aktionen-Session:
    /// bestellte Menge und Wert, der errechnete Rabatt und die Rabatte je Auftrag. Unveränderlich;
    /// die Set-Methoden liefern eine geänderte Kopie.
    /// </summary>
    public readonly struct RabattGeplant : IEquatable<RabattGeplant>
    {
        public readonly int MengeBestellung;
        public readonly decimal WertBestellung;
        /// <summary>Rabatt für den Kontrakt (offener Betrag über alle Aufträge).</summary>
        public readonly decimal RabattForKontrakt;
        public readonly UserPoco FreigegebenDurch;
        public readonly ImmutableList<AktionenAuftragRabattPoco> AuftragRabatte;
        public readonly int RabattNaturalDraufgabe;
        public readonly AktionWarning Warning;
        public readonly bool MindestmengeUnterschritten;
        /// <summary>Der Rabatt gilt über den Kontrakt hinaus (globaler Rabatt).</summary>
        public readonly bool IsApplicableGlobally;
        public readonly decimal RabattBereitsAusbezahlt;
        public readonly decimal RabattFillupAbzug;
        public readonly decimal RabattBisherKorrektur;

        public RabattGeplant(
            int mengeBestellung,
            decimal wertBestellung,
            decimal rabatt,
            UserPoco freigegebenDurch,
            IEnumerable<AktionenAuftragRabattPoco> auftragRabatte,
            int rabattNaturalDraufgabe,
            AktionWarning warning = AktionWarning.None,
            bool mindestmengeUnterschritten = false,
            bool isApplicableGlobally = false,
            decimal rabattBereitsAusbezahlt = 0m,
            decimal rabattFillupAbzug = 0m,
            decimal rabattBisherKorrektur = 0m)
        {
            MengeBestellung = mengeBestellung;
            WertBestellung = wertBestellung;
            RabattForKontrakt = rabatt;
            FreigegebenDurch = freigegebenDurch;
            AuftragRabatte = auftragRabatte as ImmutableList<AktionenAuftragRabattPoco>
                ?? (auftragRabatte?.ToImmutableList() ?? ImmutableList<AktionenAuftragRabattPoco>.Empty);
            RabattNaturalDraufgabe = rabattNaturalDraufgabe;
            Warning = warning;
            MindestmengeUnterschritten = mindestmengeUnterschritten;
            IsApplicableGlobally = isApplicableGlobally;
            RabattBereitsAusbezahlt = rabattBereitsAusbezahlt;
            RabattFillupAbzug = rabattFillupAbzug;
            RabattBisherKorrektur = rabattBisherKorrektur;
        }

        /// <summary>Rabatt, der global gilt; 0 wenn der Rabatt nur für den Kontrakt gilt.</summary>
        public decimal RabattGlobally => IsApplicableGlobally ? RabattForKontrakt : 0m;

        /// <summary>Naturalrabatt (Stück), der global gilt; 0 wenn nur für den Kontrakt.</summary>
        public int RabattNaturalDraufgabeGlobally => IsApplicableGlobally ? RabattNaturalDraufgabe : 0;

        private RabattGeplant With(
            int? mengeBestellung = null, decimal? wertBestellung = null, decimal? rabatt = null,
            UserPoco freigegebenDurch = null, bool setFreigegebenDurch = false,
            AktionWarning? warning = null, bool? mindestmengeUnterschritten = null, bool? isApplicableGlobally = null,
            decimal? rabattBereitsAusbezahlt = null, decimal? rabattFillupAbzug = null, decimal? rabattBisherKorrektur = null)
        {
            return new RabattGeplant(
                mengeBestellung ?? MengeBestellung,
                wertBestellung ?? WertBestellung,
                rabatt ?? RabattForKontrakt,
                setFreigegebenDurch ? freigegebenDurch : FreigegebenDurch,
                AuftragRabatte,
                RabattNaturalDraufgabe,
                warning ?? Warning,
                mindestmengeUnterschritten ?? MindestmengeUnterschritten,
                isApplicableGlobally ?? IsApplicableGlobally,
                rabattBereitsAusbezahlt ?? RabattBereitsAusbezahlt,
                rabattFillupAbzug ?? RabattFillupAbzug,
                rabattBisherKorrektur ?? RabattBisherKorrektur);
        }

        public RabattGeplant SetWarning(AktionWarning warning) => With(warning: warning);
        public RabattGeplant SetRabatt(decimal rabatt) => With(rabatt: rabatt);
        public RabattGeplant SetFreigegebenDurch(UserPoco freigegebenDurch) => With(freigegebenDurch: freigegebenDurch, setFreigegebenDurch: true);
        public RabattGeplant SetIsApplicableGlobally(bool isApplicableGlobally) => With(isApplicableGlobally: isApplicableGlobally);
        public RabattGeplant SetRabattBereitsAusbezahlt(decimal rabattBereitsAusbezahlt) => With(rabattBereitsAusbezahlt: rabattBereitsAusbezahlt);
        public RabattGeplant SetRabattFillupAbzug(decimal rabattFillupAbzug) => With(rabattFillupAbzug: rabattFillupAbzug);
        public RabattGeplant SetRabattBisherKorrektur(decimal rabattBisherKorrektur) => With(rabattBisherKorrektur: rabattBisherKorrektur);
        public RabattGeplant SetMindestmengeUnterschritten(bool mindestmengeUnterschritten) => With(mindestmengeUnterschritten: mindestmengeUnterschritten);
        public RabattGeplant SetMengeBestellung(int mengeBestellung, decimal wertBestellung) => With(mengeBestellung: mengeBestellung, wertBestellung: wertBestellung);

        public bool Equals(RabattGeplant other)
        {
            return MengeBestellung == other.MengeBestellung
                && WertBestellung == other.WertBestellung
                && RabattForKontrakt == other.RabattForKontrakt
                && (ReferenceEquals(FreigegebenDurch, other.FreigegebenDurch) || (FreigegebenDurch != null && FreigegebenDurch.EqualsKey(other.FreigegebenDurch)))
                && (ReferenceEquals(AuftragRabatte, other.AuftragRabatte) || (AuftragRabatte != null && other.AuftragRabatte != null && AuftragRabatte.SequenceEqual(other.AuftragRabatte)))
                && RabattNaturalDraufgabe == other.RabattNaturalDraufgabe
                && Warning == other.Warning
                && MindestmengeUnterschritten == other.MindestmengeUnterschritten
                && IsApplicableGlobally == other.IsApplicableGlobally
                && RabattBereitsAusbezahlt == other.RabattBereitsAusbezahlt
                && RabattFillupAbzug == other.RabattFillupAbzug
                && RabattBisherKorrektur == other.RabattBisherKorrektur;
        }

        public override bool Equals(object obj) => obj is RabattGeplant other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                return (((MengeBestellung * 397) ^ WertBestellung.GetHashCode()) * 397) ^ RabattForKontrakt.GetHashCode();
            }
        }

        public static bool operator ==(RabattGeplant left, RabattGeplant right) => left.Equals(right);
        public static bool operator !=(RabattGeplant left, RabattGeplant right) => !left.Equals(right);

        public override string ToString()
        {
            return $"{nameof(MengeBestellung)}: {MengeBestellung}, {nameof(WertBestellung)}: {WertBestellung}, {nameof(RabattForKontrakt)}: {RabattForKontrakt}, {nameof(RabattGlobally)}: {RabattGlobally}, {nameof(Warning)}: {Warning}";
        }
    }
}
