/*
 * Bulk deletion of stored data, optionally with users or minus given types.
 */
using System;

namespace JALRINIX.Common.Services
{
    public interface IDatabaseService
    {
        void DeleteAll();

        void DeleteAllWithUsers();

        void DeleteExcept(params Type[] resetDataToExclude);

        bool IsDeleteDefined(Type type);
    }
}
