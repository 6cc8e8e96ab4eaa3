/*
 * Declares that a position exposes its header as an IFreigabeVM.
 */
using JALRINIX.Client.Modules.Common;

namespace JALRINIX.Client.Modules
{
    public interface IPositionVM
    {
        IFreigabeVM BelegKopf { get; }
    }
}
