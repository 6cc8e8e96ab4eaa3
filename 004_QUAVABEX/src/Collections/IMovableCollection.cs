/*
 * Declares moving one element from an old index to a new one.
 */
namespace QUAVABEX.Collections {
    public interface IMovableCollection {
        void Move (int oldIndex, int newIndex);
    }
}
