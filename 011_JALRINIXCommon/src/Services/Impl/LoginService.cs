/*
 * Checks a user name and password against stored users and keeps the result in LoggedInUser.
 * Subscribers to OnLoggedInUserChanged are told on each successful login and on logout. Login
 * first clears the current user and looks the name up through the user DAO. It then takes one of
 * three paths. Under a debugger or a Dev/Test channel it creates missing users and logs in without
 * comparing the password. For names outside the system-user list it needs an active user whose
 * salted hash matches. For a system name, only the superuser with a fixed password gets in, and
 * that account is created on first use. GetWawiUser and GetSystemUser find or create fixed
 * technical accounts by login name.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace JALRINIX.Common.Services.Impl
{
    public class LoginService : ILoginService
    {
        private readonly IUserDao _userdao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IUserManagementService _userManagementService;
        /// <summary>
        /// Null until a Login succeeds, and set back to null at the start of every Login call and
        /// by Logout.
        /// </summary>
        public UserPoco LoggedInUser { get; private set; }

        public LoginService(
            IUserDao userDao,
            IEinstellungenService einstellungenService,
            IUserManagementService userManagementService
            )
        {
            this._userdao = userDao;
            // Only the settings service is null-checked, since every Login call and GetWawiUser
            // read settings from it.
            this._einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            this._userManagementService = userManagementService;
        }

        public event Action<UserPoco> OnLoggedInUserChanged;

        public bool Login(string username, string passwort)
        {
            // Clearing first means a failed attempt leaves nobody logged in, even if a user was
            // logged in before the call.
            this.LoggedInUser = null;
            UserPoco User = null;

            #region Pruefen ob der Anwendende User existiert
            // Falls back to the executing assembly when GetEntryAssembly returns null; the version
            // text is stored on the user as LastLoginHDVersion.
            var VersionString = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly())
                .GetName()
                .Version
                .ToString();

            if (username != null)
            {
                User = this.UserExists(username);
            }
            else
            {
                return false;
            }
            #endregion

            #region Pruefen ob der Anwendende User die Berechtigung hat sich anzumelden
            // The lower-cased name is used only for the superuser and system-user comparisons,
            // while lookup and new records keep the name as typed.
            var LowerUsername = username.ToLower();

            //Development Funktionalitaeten
            bool isDev = Debugger.IsAttached
                || this._einstellungenService.GetEinstellungen().Channel == "Dev"
                || this._einstellungenService.GetEinstellungen().Channel == "Test";
            // In this path an existing user logs in without a password comparison, and a missing
            // user is inserted first and then given the entered password through SetPassword.
            if (isDev)
            {
                //User-Anlage
                if (User == null)
                {
                    User = new UserPoco
                    {
                        LoginName = username,
                        LastLoginHDVersion = VersionString,
                        LastLoginTimestamp = DateTime.Now
                    };

                    //User mit einem Superuser namen wird auch wirklich Superuser
                    if (LowerUsername == "superuser")
                    {
                        User.IstSuperuser = true;
                    }

                    this._userdao.Insert(User);
                    this._userManagementService.SetPassword(passwort, User);
                }

                //Login
                this.LoggedInUser = User;
            }
            else if (!this._userManagementService.GetSystemUsers().Contains(LowerUsername))
            {
                //Auslesen des Hashed Passwortes und abgleich mit dem Eingegeben Passwortes
                if (User == null || !User.Aktiv)
                {
                    // Missing or inactive users are rejected before any hash is computed; a wrong
                    // password falls through with LoggedInUser still null and ends in the final
                    // return false.
                    return false;
                }
                else
                {
                    if (this.CheckPasswort(User, passwort))
                    {
                        this.LoggedInUser = User;
                    }
                }
            }
            else if (passwort == "<SUPERUSER_PASSWORD>" && LowerUsername == "superuser")
            {
                //User-Anlage
                if (User == null)
                {
                    User = new UserPoco
                    {
                        LoginName = "superuser",
                        Aktiv = true,
                        IstSuperuser = true,
                        LastLoginHDVersion = VersionString,
                        LastLoginTimestamp = DateTime.Now
                    };
                    this._userdao.Insert(User);
                }

                //Login
                this.LoggedInUser = User;
            }
            #endregion

            #region OnLoggedInUser Event Funktionalitaet
            // Subscribers are notified before the version and timestamp are refreshed and written
            // with Update; they receive the same object that is changed afterwards.
            if (this.LoggedInUser != null)
            {
                this.OnLoggedInUserChanged?.Invoke(this.LoggedInUser);

                User.LastLoginHDVersion = VersionString;
                User.LastLoginTimestamp = DateTime.Now;
                this._userdao.Update(User);

                return true;
            }
            #endregion

            return false;
        }

        public bool Logout()
        {
            this.LoggedInUser = null;
            // Raises the event with null so subscribers can clear user-bound state; the method
            // returns true every time.
            this.OnLoggedInUserChanged?.Invoke(this.LoggedInUser);

            return true;
        }

        public bool GetIsBridalinUser()
        {
            var BridalinUsername = "superuser";
            // The comparison ignores case, so "SUPERUSER" also counts.
            return this.LoggedInUser != null && String.Compare(this.LoggedInUser.LoginName, BridalinUsername, true) == 0;
        }

        public UserPoco GetWawiUser()
        {
            // Only AIT2 and AIT get their own login names; every other WawiTyp, including unknown
            // values, maps to "WaWi".
            var WawiUsernameTemplate = this._einstellungenService.GetEinstellungen().WawiTyp switch
            {
                WawiTyp.AIT2 => "AIT2",
                WawiTyp.AIT => "AIT",
                WawiTyp.Unbekannt => "WaWi",
                WawiTyp.Apotronik => "WaWi",
                _ => "WaWi",
            };

            UserPoco NewWawiUser = new UserPoco
            {
                LoginName = WawiUsernameTemplate,
            };

            // Find-or-create: when no user with this login name exists, the template object itself
            // is inserted and returned.
            var UserEntry = this._userdao.FindOneByLoginName(NewWawiUser, true);
            if (UserEntry == null)
            {
                this._userdao.Insert(NewWawiUser);
                UserEntry = NewWawiUser;
            }

            return UserEntry;
        }

        public UserPoco GetSystemUser()
        {
            var BridalinUsername = "System";

            UserPoco NewWawiUser = new UserPoco
            {
                LoginName = BridalinUsername,
            };

            // Same find-or-create pattern as GetWawiUser, with the fixed login name "System".
            var UserEntry = this._userdao.FindOneByLoginName(NewWawiUser, true);
            if (UserEntry == null)
            {
                this._userdao.Insert(NewWawiUser);
                UserEntry = NewWawiUser;
            }

            return UserEntry;
        }

        /// <summary>
        /// Returns null when the DAO finds no user, which Login treats as an unknown user.
        /// </summary>
        private UserPoco UserExists(string username)
        {
            var FormatedUsername = username;

            var User = new UserPoco
            {
                LoginName = FormatedUsername
            };
            User = this._userdao.FindOneByLoginName(User, true);

            return User;
        }

        private Boolean CheckPasswort(UserPoco User, String passwort)
        {
            // Hashes the entered password with the user's stored salt and compares the result with
            // the stored hash as plain string equality.
            return this._userManagementService.GetHashedPassword(passwort, User.Salt) == User.PasswordHashed;
        }
    }
}
