
/*
 * Declares a view-model contract holding only a settable integer Id.
 */
namespace JALRINIX.Client.Modules.Common
{
    public interface IGutschriftVM
    {
        int Id { get; set; }

    }

}
