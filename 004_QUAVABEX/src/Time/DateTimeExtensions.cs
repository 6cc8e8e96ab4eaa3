/*
 * Custom format strings for DateTime.ToString and parsing, for month-year, day-month-year, time of
 * day and date with time. A single d or M is unpadded and dd or MM pads to two digits, so for 5
 * March 2021 DATEFORMAT_dMyy gives 5.3.21 and DATEFORMAT_ddMMyy gives 05.03.21.
 */
namespace QUAVABEX.Time
{
    public class DateTimeExtensions
    {
        /// <summary>siehe DateTime.ToString</summary>
        public const string DATEFORMAT_MM_dot_yy = "MM.yy";
        public const string DATEFORMAT_M_dot_yy = "M.yy";
        /// <summary>Tabellenkalkulation</summary>
        public const string DATEFORMAT_MM_slash_yy = "M/yy";
        /// <summary>
        /// The comma is copied as a literal, while the slash in the constant above is replaced by
        /// the current culture's date separator.
        /// </summary>
        public const string DATEFORMAT_MM_comma_yy = "M,yy";

        /// <summary>Berichtswesen 2.0</summary>
        public const string DATEFORMAT_MM_dot_yyyy = "MM.yyyy";
        public const string DATEFORMAT_M_dot_yyyy = "M.yyyy";

        /// <summary>Zeit in Timetracking Excel-Vorlage</summary>
        public const string DATEFORMAT_ddMMyyyy = "dd.MM.yyyy";
        public const string DATEFORMAT_ddMyyyy = "dd.M.yyyy";
        public const string DATEFORMAT_dMMyyyy = "d.MM.yyyy";
        public const string DATEFORMAT_dMyyyy = "d.M.yyyy";

        public const string DATEFORMAT_ddMMyy = "dd.MM.yy";
        public const string DATEFORMAT_dMMyy = "d.MM.yy";
        public const string DATEFORMAT_ddMyy = "dd.M.yy";
        public const string DATEFORMAT_dMyy = "d.M.yy";

        /// <summary>
        /// Has no separator, so March 2021 gives 0321, and Myy gives 321.
        /// </summary>
        public const string DATEFORMAT_MMyy = "MMyy";
        public const string DATEFORMAT_Myy = "Myy";

        public const string DATEFORMAT_HHmm = "HH:mm";
        public const string DATEFORMAT_HHmmss = "HH:mm:ss";

        public const string DATEFORMAT_ddMMyyyy_HHmm = "dd.MM.yyyy HH:mm";
        public const string DATEFORMAT_ddMMyyyy_HHmmss = "dd.MM.yyyy HH:mm:ss";
    }
}
