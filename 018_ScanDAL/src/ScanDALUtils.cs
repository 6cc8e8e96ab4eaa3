using System;
using System.Text;

namespace ScanDAL
{
    /// <summary>
    /// Base64 wrapping of the connection string, so it passes the HD.Scan command line as one
    /// argument without quotes or spaces.
    /// </summary>
    public static class ScanDALUtils
    {
        public static string EncodeTo64(string toEncode)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        }

        /// <summary>Throws FormatException for text that is not Base64.</summary>
        public static string DecodeFrom64(string encodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encodedData));
        }
    }
}
