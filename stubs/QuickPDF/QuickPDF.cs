// Stand-in for the QuickPDF library (not served by the registry). Its licence check stays in
// force: no key is accepted here, so the library always reports itself as locked and callers
// take their unlicensed path.
namespace SoldaNia.norsaNex
{
    public class QuickPDF
    {
        private bool _unlocked;

        /// <summary>1 when a valid licence key was given, otherwise 0.</summary>
        public int Unlocked()
        {
            return _unlocked ? 1 : 0;
        }
    }
}
