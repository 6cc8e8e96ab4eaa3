/*
 * Declares an internal contract with a single settable IsMarked flag.
 */
namespace JALRINIX.Client.Modules.Common
{
    interface IMarkableVM
    {
        bool IsMarked { get; set; }
    }
}
