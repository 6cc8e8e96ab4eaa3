/*
 * Declares a contract with a settable Id and pin flag, plus two read-only document-status flags.
 */
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public interface IPinableVM
    {
        int Id { get; set; }
        bool IsBelegPinned { get; set; }
        bool EigeneDokumenteVorhanden { get; }
        bool ShowDokumentStatusSymbol { get; }

    }
}
