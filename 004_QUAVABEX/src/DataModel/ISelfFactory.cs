/*
 * Declares a member that returns another ISelfFactory instance.
 */
namespace QUAVABEX.DataModel {

    public interface ISelfFactory {
        ISelfFactory CreateInstanceInternal ();
    }
}
