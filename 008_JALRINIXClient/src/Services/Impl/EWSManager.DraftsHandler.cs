using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Outlook;

namespace JALRINIX.Client.Services.Impl
{
    public partial class EWSManager
    {
        /// <summary>
        /// Watches the Outlook drafts folder once per manager: each item added there goes to
        /// OnItemAdd. Without Outlook (EWS or Thunderbird) nothing is watched.
        /// </summary>
        private void setHandler()
        {
            if (handlerSet || _appOutlook == null)
                return;

            try
            {
                _mapiNameSpace = _appOutlook.GetNamespace("MAPI");
                _draftFolder = _mapiNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                _draftFolder.Items.ItemAdd += OnItemAdd;
                handlerSet = true;
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (System.Exception e)
            {
                _logger?.LogError(e, "Der Entwürfe-Ordner von Outlook konnte nicht überwacht werden.");
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
