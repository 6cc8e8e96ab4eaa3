/*
 * Keeps one value of type T behind a private lock, so a read, a write or the swap in SetData each
 * happen as one atomic step; SetData returns the value it replaced.
 */
namespace QUAVABEX.Threading
{
    public class SynchronizedValue<T>
    {
        public T data
        {
            get { lock (_lck) { return _data; } }
            set { lock (_lck) { _data = value; } }
        }
        private readonly object _lck = new object();
        private T _data;


        public T SetData(T value) {
            lock (_lck) {
                var retVal = _data;
                _data = value;
                return retVal;
            }
        }

        public SynchronizedValue() : this(default) { }
        public SynchronizedValue(T data) {
            this.data = data;
        } 
    }
}
