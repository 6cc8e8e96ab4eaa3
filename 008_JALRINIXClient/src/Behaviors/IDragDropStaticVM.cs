/*
 * Declares a drag-and-drop contract: CannotDrag returns a string and CanDrop returns a bool.
 */
namespace JALRINIX.Client.Behaviors
{
    public interface IDragDropStaticVM
    {
        string CannotDrag();

        bool CanDrop();
    }
}
