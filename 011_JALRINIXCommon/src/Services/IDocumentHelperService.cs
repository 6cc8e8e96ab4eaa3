/*
 * Contract for attaching, loading, updating and exporting documents that belong to a BasePoco.
 * Upload members take raw bytes, a collection-change event or explicit new items. Download members
 * fill a caller-supplied ObservableCollection in place. ExportDokumente selects by tree node, tab
 * type and date range, writes to a path, and reports progress through a callback.
 */
using JALRINIX.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System;
using System.Threading;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obleza.DB;
using Unity;
using static JALRINIX.Common.Services.Impl.DocumentHelperService;
using JALRINIX.Common.Services.Impl;

namespace JALRINIX.Common.Services
{
    public interface IDocumentHelperService
    {
        #region Upload
        void AddDocumentFromMemoryStream(byte[] data, string docTyp, BasePoco forPoco, bool istEigen, string docName = null);
        /// <summary>
        /// Takes the raw NotifyCollectionChangedEventArgs, so it can be wired straight to a
        /// collection's change handler.
        /// </summary>
        int CheckAddDocument(
            NotifyCollectionChangedEventArgs e,
            BasePoco forPoco);
        int AddDocument(
           IEnumerable<DocumentAttached> newItems,
           IList<DocumentAttached> dokumente,
           BasePoco forPoco);
        #endregion

        #region Download
        void LoadDokumente(
            ObservableCollection<DocumentAttached> dokumente,
            BasePoco forPoco,
            ZuordnungsTyp? overrideType = null);
        /// <summary>
        /// This overload adds an explicit freshLoad flag that the shorter overload lacks.
        /// </summary>
        void LoadDokumente(
           ObservableCollection<DocumentAttached> dokumente,
           BasePoco forPoco,
           bool freshLoad,
           ZuordnungsTyp? overrideType = null);
        #endregion

        #region Update
        void UpdateDokument(DocumentAttached dokument);

        void DeleteDokumentMetadaten(DocumentAttached dokument);

        void UpdateDokumentMetadaten(DocumentAttached dokument);

        bool ExportDokumente(ArchiveTreeModel treeModel, ArchiveNodePoco rekoLieferant,
            RechnungskontrolleTab typ, DateTime von, DateTime bis, string exportPfad, CancellationToken cancellationToken, Action<string> updateProgress);

        /// <summary>
        /// Returns bool? rather than bool, so callers must handle null as a third outcome.
        /// </summary>
        bool? TryParseAndSet(string propertyPath, string text, object rootObj, ILogger logger = null);

        #endregion
    }
}
