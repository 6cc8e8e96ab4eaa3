using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Common;

namespace JALRINIX.Client.Controls
{
    public interface IDocumentSelectionInterface
    {
        event EmbeddedWindowHelper.DocumentSelectionEvent GetDocumentSelection; // Wird von den Dokumenten-Rubr. vor dem Verlassen aus dem Dokument geworfen
        /// <summary>
        /// An event with no subscribers is null, so raising it needs a null check.
        /// </summary>
        event EmbeddedWindowHelper.SetQueueSelectedItemEvent SetQueueSelectedItem;
        event EmbeddedWindowHelper.SetDocumentsForViewModelEvent SetDocumentsForViewModel;
    }
}
