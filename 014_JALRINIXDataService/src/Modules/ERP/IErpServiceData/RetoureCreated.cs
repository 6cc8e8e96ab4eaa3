/*
 * Bundles the result of creating returns: the returns that were created and, for each one that
 * failed, that return paired with its exception, both held as immutable lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.DataService.Modules.ERP.IErpServiceData
{
    /// <summary>
    /// Wird vom Retouren Service zurückgegeben
    /// </summary>
    public readonly struct RetoureCreated
    {
        /// <summary>
        /// Materialises both sequences as immutable lists. A null for either argument throws
        /// ArgumentNullException.
        /// </summary>
        public RetoureCreated(IEnumerable<RetourePoco> created, IEnumerable<(RetourePoco, Exception)> pksWithErrors)
        {
            Created = created?.ToImmutableList() ?? throw new ArgumentNullException(nameof(created));
            PksWithErrors = pksWithErrors?.ToImmutableList() ?? throw new ArgumentNullException(nameof(pksWithErrors));
        }
        /// <summary>
        /// Stores already-immutable lists as given, with the same null checks. Passing
        /// ImmutableList arguments selects this overload.
        /// </summary>
        public RetoureCreated(ImmutableList<RetourePoco> created, ImmutableList<(RetourePoco, Exception)> pksWithErrors)
        {
            Created = created ?? throw new ArgumentNullException(nameof(created));
            PksWithErrors = pksWithErrors ?? throw new ArgumentNullException(nameof(pksWithErrors));
        }

        public readonly ImmutableList<RetourePoco> Created;
        public readonly ImmutableList<(RetourePoco Retoure, Exception Exception)> PksWithErrors;

        /// <summary>
        /// A shared instance with no created returns and no errors. default(RetoureCreated) is not
        /// the same, because its fields are null.
        /// </summary>
        public static RetoureCreated Empty { get; } = new RetoureCreated(ImmutableList<RetourePoco>.Empty, ImmutableList<(RetourePoco, Exception)>.Empty);
    }
}
