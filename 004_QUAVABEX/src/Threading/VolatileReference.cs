namespace QUAVABEX.Threading
{
  /// <summary>
  /// Holds a reference in a volatile field, so reads and writes of it are volatile.
  /// </summary>
  /// <typeparam name="T">The type of the referenced data.</typeparam>  
  public sealed class VolatileReference<T> where T : class
  {
    /// <summary>
    /// A public field so callers read and write it directly with volatile semantics.
    /// </summary>
    public volatile T data;

    /// <summary>
    /// Starts out holding null.
    /// </summary>
    public VolatileReference() : this(default) { }

    public VolatileReference(T data)
    {
      this.data = data;
    }
  }
}
