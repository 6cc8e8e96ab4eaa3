/*
 * Shared German texts for users: a generic error message and two texts that point the user to
 * customer support.
 */
namespace JALRINIX.Common
{
    public static class Messages
    {
        public const string REPEATED_ERROR_BRIDALIN_KUNDENBETREUER = "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
        public const string BRIDALIN_KUNDENBETREUER = "Bitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.";
        public const string GENERIC_ERROR = "Es ist ein Fehler aufgetreten.";
    }
}
