/*
 * Supplies a fixed ILoginService for import runs: the logged-in user is one preset record with Id
 * -1 and login name "Import", and the system and WaWi users are records with Ids -3 and -2.
 */
using System;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;

namespace JALRINIX.Import
{
    internal class DummyLoginService : ILoginService
    {
        private UserPoco _user;

        public DummyLoginService()
        {
            _user = new UserPoco
            {
                Id = -1,
                LoginName = "Import"
            };
        }

        public UserPoco LoggedInUser => _user;

        public event Action<UserPoco> OnLoggedInUserChanged;

        public bool GetIsBridalinUser()
        {
            return true;
        }

        /// <summary>
        /// Each call builds a new UserPoco, so two results are separate objects with equal field
        /// values.
        /// </summary>
        public UserPoco GetSystemUser()
        {
            return new UserPoco
            {
                Id = -3,
                LoginName = "System"
            };
        }

        public UserPoco GetWawiUser()
        {
            return new UserPoco
            {
                Id = -2,
                LoginName = "WaWi"
            };
        }

        public bool Login(string username, string passwort)
        {
            throw new NotImplementedException();
        }

        public bool Logout()
        {
            return true;
        }
    }
}
