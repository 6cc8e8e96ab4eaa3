/*
 * Answers user lookups from a collection passed in by the caller, not from an IMemorySource. Users
 * can be found by Id or by login name, and ReadAll returns that same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class UserDao : IUserDao
    {
        private readonly ICollection<UserPoco> _users;

        public UserDao(ICollection<UserPoco> users)
        {
            _users = users;
        }

        public void Delete(UserPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Delete(IEnumerable<UserPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public ICollection<UserPoco> FindByKey(IEnumerable<UserPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public UserPoco FindOneByKey(UserPoco poco, bool includeRelations = true)
        {
            // The null-conditional operator keeps a null poco from throwing here. With duplicate
            // Ids, the first user in collection order is returned.
            return _users.FirstOrDefault(u => u.Id == poco?.Id);
        }

        public UserPoco FindOneByLoginName(UserPoco poco, bool includeRelations = true)
        {
            // Login names are compared with ==, and the first match wins. Because poco is
            // dereferenced directly, a null poco throws here, unlike in FindOneByKey.
            return _users.FirstOrDefault(u => u.LoginName == poco.LoginName);
        }

        public void Insert(UserPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Insert(IEnumerable<UserPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public ICollection<UserPoco> ReadAll(bool includeRelations = true)
        {
            // Returns the held collection itself, not a copy, so a caller that changes the result
            // changes the users this DAO sees.
            return _users;
        }

        public bool Update(UserPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Update(IEnumerable<UserPoco> pocos)
        {
            throw new NotImplementedException();
        }
    }
}
