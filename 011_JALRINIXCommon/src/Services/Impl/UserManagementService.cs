/*
 * Manages user accounts through the user DAO. It creates, updates, deletes and resets passwords,
 * each inside a RepeatableRead transaction, and refuses any of these for login names in a fixed
 * system-user list, compared in lowercase. Passwords are stored as base64 PBKDF2 output
 * (Rfc2898DeriveBytes) with a random salt. GetHashedPassword recomputes that hash from a stored
 * salt so callers can compare it with PasswordHashed. SetPassword saves through UpdateUser, so the
 * system-user check applies to it as well, and GetSapUser fetches or creates the import account
 * under a serializable transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Obleza.DB;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl
{
    public class UserManagementService : IUserManagementService
    {
        /// <summary>
        /// GetHashedPassword must reproduce SetPassword exactly, so changing iterations or
        /// passwortByteLength stops existing stored hashes from matching; the salt size only
        /// affects newly created salts.
        /// </summary>
        private const int iterations = 10000;
        private const int saltByteCount = 32;
        private const int passwortByteLength = 80;
        private const string userNameSAP = "sapimport";
        private readonly IUserDao _userDao;
        /// <summary>
        /// Entries are compared against LoginName.ToLower(), so they must stay lowercase; the SAP
        /// import name is included, which blocks CreateUser, UpdateUser and DeleteUser for it.
        /// </summary>
        private readonly List<string> _systemUsers = new List<string> { "superuser", "ait2", "ait", "wawi", "system", userNameSAP };
        private readonly ITransactionManagerSingleDS _txManager;

        public UserManagementService(IUserDao userDao, ITransactionManagerSingleDS txManager)
        {
            _userDao = userDao;
            _txManager = txManager;
        }

        public void SetPassword(string pwd, UserPoco User)
        {
            if (pwd == null) return;
            // Passing a salt size makes Rfc2898DeriveBytes generate a fresh random salt, so
            // setting the same password twice yields different Salt and PasswordHashed values.
            var deriveBytes = new Rfc2898DeriveBytes(pwd, saltByteCount, iterations);
            User.Salt = System.Convert.ToBase64String(deriveBytes.Salt);
            User.PasswordHashed = System.Convert.ToBase64String(deriveBytes.GetBytes(passwortByteLength));
            // UpdateUser's bool result is discarded here, so for a system user the new salt and
            // hash remain only on the object in memory.
            UpdateUser(User);
        }

        public string GetHashedPassword(string pwd, string salt)
        {
            if ((salt == null) || (pwd == null)) return null;
            // The salt must be the base64 text written by SetPassword; FromBase64String throws a
            // FormatException on any other input.
            var deriveBytes = new Rfc2898DeriveBytes(pwd, System.Convert.FromBase64String(salt), iterations);
            return System.Convert.ToBase64String(deriveBytes.GetBytes(passwortByteLength));
        }

        public bool ResetPasswort(UserPoco User)
        {
            try
            {
                if (IsSystemUser(User))
                    return false;
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                SetPassword("123", User);
                _txManager.CommitTransaction();
            }
            catch (System.Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }

            return true;
        }

        public UserPoco CreateUser(UserPoco User)
        {
            try
            {
                if (IsSystemUser(User))
                    return null;

                // This check returns null for a known login before any transaction starts; the
                // duplicate-key catch below covers a row inserted between this check and Insert.
                if (_userDao.FindOneByLoginName(User) != null)
                    return null;

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _userDao.Insert(User);
                // Insert comes first so the row exists when SetPassword stores the salt and hash
                // through an update.
                SetPassword("123", User);
                _txManager.CommitTransaction();
                return User;
            }
            catch (System.Exception ex)
            {
                _txManager.RollbackTransaction();
                // A duplicate-key error is recognized only by this message text, rolled back and
                // turned into null; every other exception is rethrown after the rollback.
                if (ex.Message.Contains("Ein doppelter Schlüssel kann in das dbo.User-Objekt nicht eingefügt werden")) return null;
                throw;
            }
        }

        public bool DeleteUser(UserPoco User)
        {
            try
            {
                if (IsSystemUser(User))
                    return false;

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _userDao.Delete(User);
                _txManager.CommitTransaction();
            }
            catch (System.Exception ex)
            {
                _txManager.RollbackTransaction();
                // A reference-constraint conflict (the user is still referenced by another table)
                // is rolled back and reported as false instead of throwing.
                if (ex.Message.Contains("Die DELETE-Anweisung steht in Konflikt mit der REFERENCE-Einschränkung")) return false;
                throw;
            }
            
            return true;
        }

        public bool UpdateUser(UserPoco User)
        {
            try
            {
                if (IsSystemUser(User))
                    return false;

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _userDao.Update(User);
                _txManager.CommitTransaction();
            }
            catch (System.Exception ex)
            {
                _txManager.RollbackTransaction();
                if (ex.Message.Contains("Ein doppelter Schlüssel kann in das dbo.User-Objekt nicht eingefügt werden")) return false;
                throw;
            }

            return true;
        }

        public List<UserPoco> ReadAllCustomUsers()
        {
            // The filter lowercases each LoginName before comparing it, so a differently cased
            // system login is still excluded.
            return _userDao.ReadAll(true).Where(user => !_systemUsers.Contains(user.LoginName.ToLower())).ToList();
        }

        private bool IsSystemUser(UserPoco User)
        {
            if (_systemUsers.Contains(User.LoginName.ToLower()))
                return true;
            return false;
        }

        public bool NoCustomUsersExists()
        {
            return ReadAllCustomUsers().Count() == 0;
        }

        public List<string> GetSystemUsers()
        {
            // Returns the field itself, so a caller that changes this list changes which users the
            // service treats as system users.
            return _systemUsers;
        }

        public UserPoco GetSapUser()
        {
            try
            {
                // Serializable isolation keeps the lookup and the conditional insert in one
                // transaction at the strictest level.
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                // Unlike IsSystemUser, this comparison is case-sensitive, and SingleOrDefault
                // throws if more than one user has this login.
                var sapUser = _userDao.ReadAll(true).SingleOrDefault(au => au.LoginName == userNameSAP);

                if (sapUser != null)
                {
                    _txManager.CommitTransaction();
                    return sapUser;
                }

                // The new user gets no password; CreateUser refuses this name, so in this service
                // only this path inserts it.
                sapUser = new UserPoco() { LoginName = userNameSAP };
                _userDao.Insert(sapUser);
                _txManager.CommitTransaction();
                return sapUser;
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }
    }
}
