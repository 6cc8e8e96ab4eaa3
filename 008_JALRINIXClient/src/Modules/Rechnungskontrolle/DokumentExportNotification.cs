/*
 * Prism Confirmation that carries the export request's supplier node, active tab, date range and
 * target path between caller and export dialog.
 */
using System;
using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public class DokumentExportNotification : Confirmation {
        public ArchiveNodePoco RekoLieferant { get; set; }
        public string ActiveTab { get; set; }
        public DateTime? VonDatum { get; set; }
        public DateTime? BisDatum { get; set; }
        public string ExportPfad { get; set; }
    }
}
