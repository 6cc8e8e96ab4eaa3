using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Manages custom users, passwords and the built-in system and SAP users.
    /// </summary>
    public interface IUserManagementService
    {
        /// <summary>
        /// Setzt das CustomPWD auf nichts, sowie einen neues generiertes Salt welches im ProtectedPassword gespeichert wird
        /// Damit ist es nicht mehr möglich diesesn User anzumelden da CustomPWD != ProtectedPassword ist
        /// Mit dieser Funktion kann das Passwort für einzelne User erst wieder gesetzt werden
        /// </summary>
        /// <param name="User">Der User für welchen das Passwort zurückgesetzt werden soll</param>
        /// <returns>true bei erfolgreichen zurücksetzen des Passwortes sonst false</returns>
        bool ResetPasswort(UserPoco User);

        /// <returns>UserPoko bei erfolgreichem Erstellen. UserPoko.ID gefüllt.
        /// null bei Fehler.</returns>
        UserPoco CreateUser(UserPoco user);

        /// <summary>
        /// DeleteUser and UpdateUser report failure as false rather than throwing.
        /// </summary>
        bool DeleteUser(UserPoco user);

        bool UpdateUser(UserPoco user);

        /// <summary>
        /// Only custom users; system users come from GetSystemUsers.
        /// </summary>
        List<UserPoco> ReadAllCustomUsers();

        /// <summary>
        /// True when no custom user exists yet, e.g. before first setup.
        /// </summary>
        bool NoCustomUsersExists();

        /// <summary>
        /// Counterpart to ResetPasswort: sets a new password for the user.
        /// </summary>
        void SetPassword(string pwd, UserPoco User);

        List<string> GetSystemUsers();

        /// <summary>
        /// Die Funktion erstellt einen SHA512 Hash aus einem String aus je 256 Zeichen
        /// </summary>
        /// <param name="pwd">Das Passwort aus Input oder Datenbank</param>
        /// <param name="salt">das generierte Salt aus dem CreateRandomSaltString</param>
        string GetHashedPassword(string pwd, string salt);

        /// <summary>
        /// Built-in user that SAP-triggered actions are attributed to.
        /// </summary>
        UserPoco GetSapUser();
    }
}
