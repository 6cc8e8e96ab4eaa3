/*
 * Declares copying into an ICopyable destination, in a plain and a deep variant.
 */
namespace QUAVABEX.DataModel {

    public interface ICopyIntoAble {
        void CopyIntoInternal (ICopyable destination);

        void CopyDeepIntoInternal (ICopyable destination);
    }
}
