/*
 * Contract for listing drives and subfolders, creating a folder by path and getting the SQL host
 * name.
 */
using System.Collections.Generic;

namespace EvriTia
{
    public interface ISqlPathAccess
    {
        List<DSQLFolder> GetFixedDrives();
        List<DSQLFolder> GetSubFolders(string sPath);
        bool CreateSubFolder(string sPath);
        string GetSQLHostName();
    }
}
