/*
 * Defines the contract for Beleg records and the typed documents linked to them. The
 * CreateBelegFor… methods build a BelegPoco from an existing Lieferschein, Sammellieferschein,
 * Gutschrift or Rechnung inside an ArchiveTreeModel. The CreateBelegAnd… methods go the other way:
 * they take a BelegPoco and return the typed document, with optional attached files. The remaining
 * members sync, update, transfer, delete, move, look up and copy documents between Belege.
 */
using QUAVABEX.Logging;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JALRINIX.Common.Services
{
    public interface IBelegService {
        BelegPoco CreateBelegForLieferschein(ArchiveTreeModel archiveTreeModel, AlphascheinPoco lieferschein);

        BelegPoco CreateBelegForLieferscheinZusatzbeleg(ArchiveTreeModel archiveTreeModel, AlphascheinPoco lieferschein, ArchiveNodeTyp typ);

        /// <summary>
        /// This overload takes the supplier node, number and date directly, so it needs no
        /// AlphascheinPoco.
        /// </summary>
        BelegPoco CreateBelegForLieferscheinZusatzbeleg(ArchiveTreeModel archiveTreeModel, ArchiveNodePoco rekoLieferant, string belegnummer, DateTime belegdatum, ArchiveNodeTyp typ);

        BelegPoco CreateBelegForSammelLieferschein(ArchiveTreeModel archiveTreeModel, TageslieferscheinPoco sammelLieferschein);

        BelegPoco CreateBelegForGutschrift(ArchiveTreeModel archiveTreeModel, GutschriftPoco gutschrift);

        BelegPoco CreateBelegForRechnung(ArchiveTreeModel archiveTreeModel, RechnungPoco rechnung);

        DokumentPoco AddEPharmGhDokumentToBeleg(BelegPoco beleg, EPharmGhDocumentTyp documentType, string documentRef, string supplierBranch);

        DokumentPoco AddOblezaDokumentToBeleg(BelegPoco beleg, OblezaDokumentPoco oblezaDokument);

        /// <summary>
        /// The files argument defaults to null, so callers may leave out attachments.
        /// </summary>
        AlphascheinPoco CreateBelegAndLieferschein(BelegPoco beleg, List<DocumentAttached> files = null);

        TageslieferscheinPoco CreateBelegAndSammelLieferschein(BelegPoco beleg, List<DocumentAttached> files = null);

        RechnungPoco CreateBelegAndRechnung(BelegPoco beleg, List<DocumentAttached> files = null);

        GutschriftPoco CreateBelegAndGutschrift(BelegPoco beleg, List<DocumentAttached> files = null);

        /// <summary>
        /// This returns GutschriftPoco, the same type as CreateBelegAndGutschrift, so both kinds
        /// share one document type.
        /// </summary>
        GutschriftPoco CreateBelegAndLastschrift(BelegPoco beleg, List<DocumentAttached> files = null);

        void SyncBelegFromRekoBeleg(BelegPoco beleg);

        void UpdateBelegAndRekoBeleg(BelegPoco beleg);

        void TransferBelegAndRekoBeleg(BelegPoco from, BelegPoco to);

        void DeleteBelegAndRekoBeleg(BelegPoco beleg);

        /// <summary>
        /// Moves a whole collection to one new node and type in a single call.
        /// </summary>
        void MoveBelegAndRekoBeleg(ICollection<BelegPoco> belege, ArchiveNodePoco newRekoLieferant, ArchiveNodeTyp belegTyp);

        BelegPoco GetBelegForLieferschein(AlphascheinPoco poco);

        BelegPoco GetBelegForSammelLieferschein(TageslieferscheinPoco poco);

        BelegPoco GetBelegForRechnung(RechnungPoco poco);

        BelegPoco GetBelegForGutschrift(GutschriftPoco poco);

        /// <summary>
        /// Argument order matters: documents are copied from quelle into ziel.
        /// </summary>
        void CopyDokumenteForBeleg(BelegPoco quelle, BelegPoco ziel);

        ICollection<BelegPoco> ReadAllBelege();
    }
}
