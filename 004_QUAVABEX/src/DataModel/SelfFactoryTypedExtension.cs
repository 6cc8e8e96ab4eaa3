namespace QUAVABEX.DataModel
{
    // Seperated interface from the funtionality which creates a new instance  to prevent sharing of observers and dependency observer suppressions.
    public static class SelfFactoryTypedExtension
    {
        /// <summary>
        /// Casts the untyped result back to the receiver's static type T. An incompatible result
        /// throws InvalidCastException.
        /// </summary>
        public static T CreateInstance<T>(this T thiz) where T : ISelfFactory => (T)thiz.CreateInstanceInternal();
    }
}
