namespace QUAVABEX.DataModel
{
    /// <summary>
    /// An object that can make a new instance of itself (ISelfFactory) and copy its state into
    /// another instance (ICopyIntoAble); CopyableTrait builds Copy and CopyDeep on it.
    /// </summary>
    public interface ICopyable : ISelfFactory, ICopyIntoAble
    {
    }
}
