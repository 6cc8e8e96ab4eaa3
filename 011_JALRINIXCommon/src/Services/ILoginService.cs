using JALRINIX.Common.Model.Poco;
using System;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Benutzerverwaltung
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// Ereigniss bei einer Änderung des eingeloggten Benutzers.
        /// </summary>
        event Action<UserPoco> OnLoggedInUserChanged;

        /// <summary>
        /// eingeloggter Benutzer
        /// 'K' == keine Anmeldung bzw. ihr Teilanmeldung
        /// </summary>
        UserPoco LoggedInUser { get; }

        /// <summary>
        /// Einloggen eines Benutzers
        /// </summary>
        /// <param name="username">Benutzername.</param>
        /// <param name="passwort">Klartextpasswort</param>
        /// <returns></returns>
        bool Login(string username, string passwort);

        /// <summary>
        /// Benutzerlogout
        /// </summary>
        /// <returns></returns>
        bool Logout();

        /// <summary>
        /// Reports whether the current user is a Sanodat user; the Wawi and system accounts are
        /// fixed user objects.
        /// </summary>
        bool GetIsBridalinUser();

        UserPoco GetWawiUser();

        UserPoco GetSystemUser();
    }
}
