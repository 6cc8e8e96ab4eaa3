/*
 * Extension methods that copy an ICopyable: each gets a new instance of T from the source, then
 * has the source fill it either shallowly or deeply.
 */
namespace QUAVABEX.DataModel
{
    public static class CopyableTrait
    {
        public static T Copy<T>(this T thiz) where T : ICopyable
        {
            T copy = thiz.CreateInstance<T>();
            ((ICopyable)thiz).CopyIntoInternal(copy);
            return copy;
        }

        public static T CopyDeep<T>(this T thiz) where T : ICopyable
        {
            T copy = thiz.CreateInstance<T>();
            ((ICopyable)thiz).CopyDeepIntoInternal(copy);
            return copy;
        }
    }
}
