/*
 * Parses a trade identifier string into a normalized value: it trims and upper-cases the text,
 * takes the first three letters as a prefix checked against a fixed list, and takes the next two
 * letters as an optional branch. Valid prefixes are grouped by the Is* properties, and the
 * constructor uses those groups to pick one canonical prefix per group. Equality and hashing use
 * only the normalized Full text.
 */
using System;

using QUAVABEX.DataModel;

using System.Collections.Immutable;

namespace JALRINIX.Common.Model.Data
{
    public readonly struct GhKennung : IEquatable<GhKennung>
    {
        public const string HER = "HER";
        public const string JGM = "JGM";
        public const string KOE = "KOE";
        public const string KWI = "KWI";
        public const string PHA = "PHA";
        public const string PHO = "PHO";
        public const string RIC = "RIC";
        public const string BIC = "BIC";
        public const string FLO = "FLO";
        public const string GMP = "GMP";
        public const string HES = "HES";
        public const string HOP = "HOP";
        public const string JAC = "JAC";
        public const string MAY = "MAY";

        /// <summary>
        /// Holds every accepted prefix; the constructor checks prefixes against this list.
        /// </summary>
        public static readonly ImmutableArray<string> ValidGhKennungPrefix =
            new string[] { HER, JGM, KOE, KWI, PHA, PHO, RIC, BIC, FLO, GMP, HES, HOP, JAC, MAY }.ToImmutableArray();

        public GhKennung(string full)
        {
            // Assigning default first makes every field definitely assigned, so the constructor
            // can call instance members such as IsObleza below.
            this = new GhKennung();

            // A null input stays null, which leaves Prefix empty and IsValid false.
            Full = full?.Trim().ToUpperInvariant();
            Prefix = "";
            Branch = OptionalValue<string>.Empty;
            if (Full is not null)
            {
                if (Full.Length >= 3)
                {
                    var prefix = Full.Substring(0, 3);

                    // An unknown prefix leaves Prefix as "" and IsValid false, but the branch
                    // below is still read.
                    if (ValidGhKennungPrefix.Contains(prefix))
                    {
                        Prefix = prefix;

                        IsValid = true;
                    }

                    // Needs at least five characters, so "PHO1" has no branch, while " pho12x "
                    // gives Full "PHO12X", Prefix "PHO" and Branch "12".
                    if (Full.Length >= 5)
                        Branch = (OptionalValue<string>)Full.Substring(3, 2);
                }
            }
            PrefixCanonical = "";
            // Prefixes belong to at most one group, so branch order does not change the result.
            // FLO is valid but in no group, so its PrefixCanonical stays "".
            if (IsValid)
            {
                if (this.IsObleza)
                    this.PrefixCanonical = HER;
                else if (this.IsJacoby)
                    this.PrefixCanonical = JGM;
                else if (this.IsKwizda)
                    this.PrefixCanonical = KWI;
                else if (this.IsPharmosan)
                    this.PrefixCanonical = PHA;
                else if (this.IsPhoenix)
                    this.PrefixCanonical = PHO;
                else if (this.IsRichter)
                    this.PrefixCanonical = RIC;
            }
        }

        public string Full { get; }

        public string Prefix { get; }

        public string PrefixCanonical { get; }

        public OptionalValue<string> Branch { get; }

        public bool IsValid { get; }

        public bool IsObleza => this.Prefix == HER;

        /// <summary>
        /// For example, "BIC..." is Jacoby and gets PrefixCanonical JGM.
        /// </summary>
        public bool IsJacoby => this.IsValid && (this.Prefix == JGM || this.Prefix == GMP || this.Prefix == HOP || this.Prefix == JAC || this.Prefix == KOE || this.Prefix == BIC);

        public bool IsKwizda => this.Prefix == KWI || this.Prefix == MAY;

        public bool IsPharmosan => this.Prefix == PHA;

        public bool IsPhoenix => this.Prefix == PHO || this.Prefix == HES;

        public bool IsRichter => this.Prefix == RIC;

        /// <summary>
        /// Compares only the normalized text, so " abc" and "ABC" are equal.
        /// </summary>
        public bool Equals(GhKennung other) => this.Full == other.Full;

        public override bool Equals(object obj) => obj is GhKennung other && this.Equals(other);

        /// <summary>
        /// A null Full hashes to 0, matching the equality of two null values.
        /// </summary>
        public override int GetHashCode() => this.Full?.GetHashCode() ?? 0;

        public static bool operator ==(GhKennung left, GhKennung right) => left.Equals(right);

        public static bool operator !=(GhKennung left, GhKennung right) => !left.Equals(right);
    }
}
