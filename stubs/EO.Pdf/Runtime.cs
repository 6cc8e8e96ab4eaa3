// Stand-in for the EO.Pdf library (not served by the registry). Its licence check stays in
// force: no key is accepted, so documents are written in the unlicensed form, with a notice on
// every page.
namespace EO.Pdf
{
    public static class Runtime
    {
        /// <summary>True once a valid licence key was added; no key is valid here.</summary>
        internal static bool IsLicensed { get; private set; }

        public static void AddLicense(string licenseKey)
        {
            IsLicensed = false;
        }
    }
}
